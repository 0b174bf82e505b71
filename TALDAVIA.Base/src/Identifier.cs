using System.Text;

namespace TALDAVIA.Base.DynamicSQL
{
    /// <summary>
    /// A name with an optional alias, shared by tables and columns. It holds no quotes; the
    /// Dialect decorates it when a statement is rendered.
    /// </summary>
    public class Identifier
    {
        public virtual string Name { get { return _name; } set { _name = value; } }
        private string _name = string.Empty;

        /// <summary>
        /// An empty alias means none: the identifier is rendered by its name alone.
        /// </summary>
        public virtual string Alias { get { return _alias; } set { _alias = value; } }
        private string _alias = string.Empty;

        /// <summary>
        /// The name of the command parameter that a builder's ToCommand creates for this
        /// identifier: "@" and the name, with every character that may not stand in a parameter
        /// name (a space, a slash...) turned into an underscore, all in lower case: SQL names do
        /// not depend on case but a command's parameter collection may, so "Sstreetname" and
        /// "SstreetName" find the same parameter. "Role ID" gives "@role_id".
        /// </summary>
        public virtual string Parameter
        {
            get
            {
                StringBuilder parameter = new StringBuilder("@");
                foreach (char c in Name ?? string.Empty)
                    parameter.Append(char.IsLetterOrDigit(c) || c == '_' ? char.ToLowerInvariant(c) : '_');
                return parameter.ToString();
            }
        }

        public Identifier()
        {
        }

        public Identifier(string name)
            : this(name, string.Empty)
        {
        }

        public Identifier(string name, string alias)
        {
            _name = name;
            _alias = alias;
        }

        /// <summary>
        /// Copies the name and alias, so the copy can be changed without touching the original.
        /// </summary>
        public Identifier(Identifier identifier)
            : this(identifier.Name, identifier.Alias)
        {
        }

        /// <summary>
        /// The bare name, without alias or quotes.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
