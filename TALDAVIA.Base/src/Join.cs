using System.Collections.Generic;

namespace TALDAVIA.Base.DynamicSQL
{
    /// <summary>
    /// A table of a FROM clause with the tables joined to it, in the order of the clauses.
    /// </summary>
    public class Join
    {
        public enum JoinType
        {
            LeftJoin,
            LeftOuter
        }

        /// <summary>
        /// One joined table and the condition it is joined on.
        /// </summary>
        public class Clause
        {
            public JoinType Type { get; set; }
            public Table Target { get; set; }
            public string Expression { get; set; }
        }

        public Table Source { get; private set; }

        public IList<Clause> Clauses { get { return _clauses; } }
        private readonly List<Clause> _clauses = new List<Clause>();

        public Join(Table source, params Clause[] clauses)
        {
            Source = source;
            _clauses.AddRange(clauses);
        }
    }
}
