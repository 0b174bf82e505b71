namespace TALDAVIA.Base.DynamicSQL
{
    /// <summary>
    /// Builds a syntax tree, to remain Dialect agnostic because we can and should build it when and where we want in any language.
    /// It is unreasonable to use different languages to have a type safe, but reasonable to use one language that compiles to all dialects.
    /// </summary>
    public class StatementBuilder
    {
        /// <summary>
        /// Exposes the live map, so changes made through Columns also change the builder's state.
        /// </summary>
        public ColumnMap Columns { get { return _columns; } }
        protected ColumnMap _columns = new ColumnMap();

        public Dialect Dialect { get; private set; }

        public StatementBuilder(Dialect aDialect)
        {
            this.Dialect = aDialect;
        }

        /// <summary>
        /// Only the columns are reset; the Dialect chosen at construction stays.
        /// </summary>
        public virtual void Clear()
        {
            _columns.Clear();
        }
    }
}
