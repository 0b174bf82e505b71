namespace TALDAVIA.Base.DynamicSQL
{
    /// <summary>
    /// A table element, with method to render the DTO in a formatted manner.
    /// </summary>
    public class Table
    {
        /// <summary>
        /// Table keeps only an Identifier, so its name and alias live in one place.
        /// </summary>
        public Identifier Name { get; set; }

        public Table(string name) : this(new Identifier(name))
        {
        }

        /// <summary>
        /// Both string constructors wrap their arguments in a new Identifier, so tables never share
        /// one.
        /// </summary>
        public Table(string name, string alias) : this(new Identifier(name,alias))
        {
        }

        public Table(Identifier identifier)
        {
            Name = identifier;
        }

        /// <summary>
        /// Gets the string of our internal identifier data. This is returned to the rendering dialect, and not meant to include any decorations such as qoutes.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Throws if Name was set to null after construction.
            return Name.ToString();
        }
    }
}
