using System.Collections.Generic;
using System.Data.Common;

namespace TALDAVIA.Base.DynamicSQL
{
    /// <summary>
    /// Builds an INSERT of one row that takes every value through a parameter, one a column,
    /// named by the column's Identifier.Parameter.
    /// </summary>
    public class InsertStatementBuilder : StatementBuilder
    {
        /// <summary>
        /// The name of the table the row goes into.
        /// </summary>
        public string Into { get; set; }

        public InsertStatementBuilder()
            : base(Dialect.Default)
        {
        }

        /// <summary>
        /// Resets the columns and the table.
        /// </summary>
        public override void Clear()
        {
            base.Clear();
            Into = null;
        }

        public override string ToString()
        {
            List<string> columns = new List<string>();
            List<string> parameters = new List<string>();
            foreach (Column column in _columns)
            {
                columns.Add(Dialect.Quote(column.Name));
                parameters.Add(column.Parameter);
            }

            return "INSERT INTO " + Dialect.Quote(Into) + " (" + string.Join(", ", columns) + ") VALUES (" + string.Join(", ", parameters) + ")";
        }

        /// <summary>
        /// A new command from the factory, holding this statement and its parameters.
        /// </summary>
        public DbCommand ToCommand(DbCommandFactory factory)
        {
            DbCommand command = factory();
            command.CommandText = ToString();
            ToCommandParameters(command);
            return command;
        }

        /// <summary>
        /// Adds to the command one parameter a column, set to the column's Value (an empty string
        /// unless the column was given another, null giving DBNull).
        /// </summary>
        public void ToCommandParameters(DbCommand command)
        {
            foreach (Column column in _columns)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = column.Parameter;
                parameter.Value = column.Value ?? System.DBNull.Value;
                command.Parameters.Add(parameter);
            }
        }
    }
}
