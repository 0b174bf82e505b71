// Stands in for System.Data.OracleClient.OracleCommand of Oracle's client (which needs OCI). The
// statement is rewritten for SQLite (OracleSql) and run on the connection's data file; SQLite's
// errors come back as OracleException with Oracle's ORA code.
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;

namespace System.Data.OracleClient
{
    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection _parameters = new OracleParameterCollection();

        public OracleCommand()
        {
        }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new OracleConnection Connection { get; set; }

        public new OracleParameterCollection Parameters
        {
            get { return _parameters; }
        }

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (OracleConnection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _parameters; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return null; }
            set
            {
                if (value != null)
                    throw new NotSupportedException("The Oracle stand-in runs no transactions.");
            }
        }

        public new OracleDataReader ExecuteReader()
        {
            return ExecuteReader(CommandBehavior.Default);
        }

        public new OracleDataReader ExecuteReader(CommandBehavior behavior)
        {
            SQLiteCommand command = Build();
            try
            {
                return new OracleDataReader(command, command.ExecuteReader(), (behavior & CommandBehavior.CloseConnection) != 0 ? Connection : null);
            }
            catch (SQLiteException ex)
            {
                command.Dispose();
                throw OracleException.FromSQLite(ex);
            }
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return ExecuteReader(behavior);
        }

        /// <summary>The first column of the first row, or null when there is no row.</summary>
        public override object ExecuteScalar()
        {
            using (OracleDataReader reader = ExecuteReader())
                return reader.Read() ? reader.GetValue(0) : null;
        }

        public override int ExecuteNonQuery()
        {
            using (SQLiteCommand command = Build())
            {
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (SQLiteException ex)
                {
                    throw OracleException.FromSQLite(ex);
                }
            }
        }

        public override void Prepare()
        {
        }

        public override void Cancel()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            return new OracleParameter();
        }

        /// <summary>
        /// The SQLite command for the rewritten statement, each ":name" bound to the parameter of that
        /// name. A bind with no parameter gives ORA-01008 as on Oracle.
        /// </summary>
        private SQLiteCommand Build()
        {
            if (Connection == null)
                throw new InvalidOperationException("Connection property has not been initialized.");
            SQLiteConnection sqlite = Connection.SQLite;

            var statement = OracleSql.Rewrite(CommandText, Connection.Tables);
            var command = sqlite.CreateCommand();
            command.CommandText = statement.Text;
            command.CommandTimeout = CommandTimeout;
            foreach (string bind in statement.Binds)
            {
                int index = _parameters.IndexOf(bind);
                if (index < 0)
                {
                    command.Dispose();
                    throw new OracleException(1008, "not all variables bound");
                }
                command.Parameters.Add(new SQLiteParameter(":" + bind, ToSQLite(((OracleParameter)_parameters[index]).Value)));
            }
            return command;
        }

        /// <summary>
        /// A parameter value as SQLite stores it: Oracle's empty string is NULL, a date becomes the
        /// date text the data files hold, a decimal an integer or a double.
        /// </summary>
        private static object ToSQLite(object value)
        {
            if (value == null || value is DBNull)
                return DBNull.Value;
            if (value is string && ((string)value).Length == 0)
                return DBNull.Value;
            if (value is DateTime)
                return OracleFunctions.DateText((DateTime)value);
            if (value is decimal)
                return decimal.Truncate((decimal)value) == (decimal)value && Math.Abs((decimal)value) <= long.MaxValue ? (object)decimal.ToInt64((decimal)value) : decimal.ToDouble((decimal)value);
            if (value is bool)
                return (bool)value ? 1L : 0L;
            if (value is Enum)
                return Convert.ToInt64(value, CultureInfo.InvariantCulture);
            return value;
        }
    }
}
