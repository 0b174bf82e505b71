// Stands in for IBM.Data.DB2.DB2Command of IBM's DB2 client (which needs IBM's native DB2 client
// library). The statement runs on the connection's SQLite file; a schema (library) before a table of
// the file is dropped, "SOLROREL.BUCHUNG" reads table BUCHUNG. SQLite's errors come back as
// DB2Exception with DB2's SQL message code.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace IBM.Data.DB2
{
    public sealed class DB2Command : DbCommand
    {
        /// <summary>A string literal, a quoted name, or "qualifier.name".</summary>
        private static readonly Regex Parts = new Regex(@"'(?:[^']|'')*'|""(?:[^""]|"""")*""|(?<![\w.])([A-Za-z_][\w$#@]*)\s*\.\s*([A-Za-z_][\w$#@]*)");

        private SQLiteCommand _command;

        public override string CommandText { get; set; } = string.Empty;
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new DB2Connection Connection { get; set; }

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (DB2Connection)value; }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { throw new NotSupportedException("The DB2 stand-in takes no parameters."); }
        }

        protected override DbTransaction DbTransaction
        {
            get { return null; }
            set
            {
                if (value != null)
                    throw new NotSupportedException("The DB2 stand-in runs no transactions.");
            }
        }

        /// <summary>The rows of the statement; the reader is the data file's own.</summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            if (Connection == null)
                throw new InvalidOperationException("The command has no connection.");
            if (_command != null)
                _command.Dispose();
            _command = Connection.SQLite.CreateCommand();
            _command.CommandText = Rewrite(CommandText, Connection);
            _command.CommandTimeout = CommandTimeout;
            try
            {
                return _command.ExecuteReader(behavior);
            }
            catch (SQLiteException ex)
            {
                throw DB2Exception.FromSQLite(ex);
            }
        }

        public override object ExecuteScalar()
        {
            throw new NotSupportedException();
        }

        public override int ExecuteNonQuery()
        {
            throw new NotSupportedException();
        }

        public override void Prepare()
        {
        }

        public override void Cancel()
        {
        }

        protected override DbParameter CreateDbParameter()
        {
            throw new NotSupportedException("The DB2 stand-in takes no parameters.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _command != null)
            {
                _command.Dispose();
                _command = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>Drops the schema of "schema.table" where the data file has the table; literals stay as they are.</summary>
        private static string Rewrite(string sql, DB2Connection connection)
        {
            return Parts.Replace(sql ?? string.Empty, match =>
                match.Groups[2].Success && connection.Tables.Contains(match.Groups[2].Value) ? match.Groups[2].Value : match.Value);
        }
    }
}
