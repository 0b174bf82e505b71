// Stands in for IBM.Data.DB2.DB2Connection of IBM's DB2 client (which needs IBM's native DB2 client
// library and a DB2 server). The connection string's Database selects a SQLite file
// "<Database>.db" in the folder named by the environment variable DB2_STANDIN_DATA; statements run
// on that file. Server, UID and PWD are accepted as given.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace IBM.Data.DB2
{
    public sealed class DB2Connection : DbConnection
    {
        /// <summary>The environment variable naming the folder that holds one SQLite file per database.</summary>
        public const string DataFolderVariable = "DB2_STANDIN_DATA";

        private string _connectionString;
        private SQLiteConnection _sqlite;
        private HashSet<string> _tables;

        public DB2Connection(string connectionString)
        {
            _connectionString = connectionString ?? string.Empty;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set { _connectionString = value ?? string.Empty; }
        }

        public override string Database
        {
            get { return Value("Database"); }
        }

        public override string DataSource
        {
            get { return Value("Server"); }
        }

        public override string ServerVersion
        {
            get { return SQLite.ServerVersion; }
        }

        public override ConnectionState State
        {
            get { return _sqlite == null ? ConnectionState.Closed : ConnectionState.Open; }
        }

        internal SQLiteConnection SQLite
        {
            get
            {
                if (_sqlite == null)
                    throw new InvalidOperationException("The connection is closed.");
                return _sqlite;
            }
        }

        /// <summary>The tables and views of the data file (any case).</summary>
        internal HashSet<string> Tables
        {
            get { return _tables; }
        }

        /// <summary>
        /// Opens the data file of the database. An unset or missing data folder gives SQL30081N (no
        /// server to talk to), a database without a data file SQL1013N.
        /// </summary>
        public override void Open()
        {
            if (_sqlite != null)
                throw new InvalidOperationException("The connection is already open.");

            string folder = Environment.GetEnvironmentVariable(DataFolderVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                throw new DB2Exception("SQL30081N  A communication error has been detected. Communication protocol being used: \"TCP/IP\".  SQLSTATE=08001");

            string database = Database.Trim();
            string file = null;
            if (database.Length != 0 && database.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                foreach (string candidate in Directory.GetFiles(folder, "*.db"))
                    if (string.Equals(Path.GetFileNameWithoutExtension(candidate), database, StringComparison.OrdinalIgnoreCase))
                        file = candidate;
            if (file == null)
                throw new DB2Exception("SQL1013N  The database alias name or database name \"" + database.ToUpperInvariant() + "\" could not be found.  SQLSTATE=42705");

            var sqlite = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file, FailIfMissing = true }.ConnectionString);
            try
            {
                sqlite.Open();
                var tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (SQLiteCommand command = sqlite.CreateCommand())
                {
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type IN ('table', 'view')";
                    using (SQLiteDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                            tables.Add(reader.GetString(0));
                }
                _tables = tables;
            }
            catch (SQLiteException ex)
            {
                sqlite.Dispose();
                throw DB2Exception.FromSQLite(ex);
            }
            _sqlite = sqlite;
        }

        public override void Close()
        {
            if (_sqlite == null)
                return;
            _sqlite.Dispose();
            _sqlite = null;
            _tables = null;
        }

        public new DB2Command CreateCommand()
        {
            return new DB2Command { Connection = this };
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException("The DB2 stand-in runs no transactions.");
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("The DB2 stand-in does not change databases.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        private string Value(string key)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = _connectionString };
            object value;
            return builder.TryGetValue(key, out value) ? Convert.ToString(value) : string.Empty;
        }
    }
}
