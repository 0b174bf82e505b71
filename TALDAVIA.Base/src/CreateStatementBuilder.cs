using System.Collections.Generic;

namespace TALDAVIA.Base.DynamicSQL
{
    /// <summary>
    /// Builds a CREATE TABLE whose column types follow the columns' values (see
    /// Dialect.ColumnType). The text ends with the parenthesis that closes the column list.
    /// </summary>
    public class CreateStatementBuilder : StatementBuilder
    {
        /// <summary>
        /// The name of the table to create.
        /// </summary>
        public string Table { get; set; }

        public CreateStatementBuilder()
            : base(Dialect.Default)
        {
        }

        /// <summary>
        /// Resets the columns and the table.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Table = null;
        }

        public override string ToString()
        {
            List<string> columns = new List<string>();
            foreach (Column column in _columns)
            {
                string type = Dialect.ColumnType(column.Value);
                columns.Add(Dialect.Quote(column.Name) + (type == null ? string.Empty : " " + type));
            }

            return "CREATE TABLE " + Dialect.Quote(Table) + " (" + string.Join(", ", columns) + ")";
        }
    }
}
