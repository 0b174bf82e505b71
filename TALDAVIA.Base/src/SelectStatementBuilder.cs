using System.Collections.Generic;
using System.Data.Common;

namespace TALDAVIA.Base.DynamicSQL
{
    /// <summary>
    /// Builds a SELECT: its columns (all of them when none is given), the tables and joins of its
    /// FROM clause and an optional WHERE condition, taken as written.
    /// </summary>
    public class SelectStatementBuilder : StatementBuilder
    {
        /// <summary>
        /// Holds Table and Join items (or a table name as a string), listed in the FROM clause in the order they were added.
        /// </summary>
        public IList<object> From { get { return _from; } }
        private readonly List<object> _from = new List<object>();

        /// <summary>
        /// The condition after WHERE; null or empty leaves the clause out.
        /// </summary>
        public string Where { get; set; }

        public SelectStatementBuilder()
            : base(Dialect.Default)
        {
        }

        public void AddTable(string name)
        {
            _from.Add(new Table(name));
        }

        public void AddAttribute(string name)
        {
            _columns.Add(new Column(name));
        }

        /// <summary>
        /// Resets the columns, the FROM clause and the condition, so the builder can be used for
        /// another query.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            _from.Clear();
            Where = null;
        }

        public override string ToString()
        {
            List<string> columns = new List<string>();
            foreach (Column column in _columns)
                columns.Add(Dialect.SelectColumn(column));

            List<string> from = new List<string>();
            foreach (object item in _from)
                from.Add(item is Join ? Dialect.FromJoin((Join)item) : Dialect.FromTable(item is string ? new Table((string)item) : (Table)item));

            string sql = "SELECT " + (columns.Count > 0 ? string.Join(", ", columns) : "*");
            if (from.Count > 0)
                sql += " FROM " + string.Join(", ", from);
            if (!string.IsNullOrEmpty(Where))
                sql += " WHERE " + Where;
            return sql;
        }

        /// <summary>
        /// A new command from the factory, holding this statement.
        /// </summary>
        public DbCommand ToCommand(DbCommandFactory factory)
        {
            DbCommand command = factory();
            command.CommandText = ToString();
            return command;
        }
    }
}
