// Stands in for System.Data.OracleClient.OracleConnection of Oracle's client (which needs OCI and an
// Oracle server). The connect descriptor's service name selects a SQLite file "<service_name>.db" in
// the folder named by the environment variable ORACLE_STANDIN_DATA; statements run on that file.
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Text.RegularExpressions;

namespace System.Data.OracleClient
{
    public sealed class OracleConnection : DbConnection
    {
        /// <summary>The environment variable naming the folder that holds one SQLite file per service name.</summary>
        public const string DataFolderVariable = "ORACLE_STANDIN_DATA";

        private string _connectionString = string.Empty;
        private SQLiteConnection _sqlite;
        private HashSet<string> _tables;

        public OracleConnection()
        {
        }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                if (_sqlite != null)
                    throw new InvalidOperationException("The connection is already open.");
                _connectionString = value ?? string.Empty;
            }
        }

        public override string Database
        {
            get { return string.Empty; }
        }

        public override string DataSource
        {
            get { return new OracleConnectionStringBuilder(_connectionString).DataSource; }
        }

        public override string ServerVersion
        {
            get
            {
                if (_sqlite == null)
                    throw new InvalidOperationException("Invalid operation. The connection is closed.");
                return _sqlite.ServerVersion;
            }
        }

        public override ConnectionState State
        {
            get { return _sqlite == null ? ConnectionState.Closed : ConnectionState.Open; }
        }

        /// <summary>The open SQLite connection the commands run on.</summary>
        internal SQLiteConnection SQLite
        {
            get
            {
                if (_sqlite == null)
                    throw new InvalidOperationException("Invalid operation. The connection is closed.");
                return _sqlite;
            }
        }

        /// <summary>Names of the tables and views of the data file.</summary>
        internal HashSet<string> Tables
        {
            get { return _tables; }
        }

        /// <summary>
        /// Resolves the descriptor to a data file and opens it. An unknown service or a missing data
        /// file gives ORA-12514, an unset or missing data folder ORA-12541, a descriptor without a host
        /// ORA-12545, a protocol other than TCP ORA-12538. User and password are taken as given.
        /// </summary>
        public override void Open()
        {
            if (_sqlite != null)
                throw new InvalidOperationException("The connection is already open.");

            SQLiteConnection sqlite = Connect(DataFile(new OracleConnectionStringBuilder(_connectionString).DataSource));
            try
            {
                OracleFunctions.Bind(sqlite);
                var tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                using (var command = sqlite.CreateCommand())
                {
                    command.CommandText = "SELECT name FROM sqlite_master WHERE type IN ('table', 'view')";
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                            tables.Add(reader.GetString(0));
                }
                _tables = tables;
            }
            catch (SQLiteException ex)
            {
                sqlite.Dispose();
                throw OracleException.FromSQLite(ex);
            }

            _sqlite = sqlite;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (_sqlite == null)
                return;
            _sqlite.Dispose();
            _sqlite = null;
            _tables = null;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        public new OracleCommand CreateCommand()
        {
            return new OracleCommand { Connection = this };
        }

        protected override DbCommand CreateDbCommand()
        {
            return CreateCommand();
        }

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException("The Oracle stand-in runs no transactions.");
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("An Oracle connection has no database to change to.");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Close();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The data file for a data source: the descriptor's service_name (or SID), else the data
        /// source itself as a name, looked up as "&lt;name&gt;.db" in the data folder.
        /// </summary>
        private static string DataFile(string dataSource)
        {
            dataSource = (dataSource ?? string.Empty).Trim();
            if (dataSource.Length == 0)
                throw new OracleException(12154, "TNS:could not resolve the connect identifier specified");

            string service = dataSource;
            if (dataSource.StartsWith("(", StringComparison.Ordinal))
            {
                string protocol = DescriptorValue(dataSource, "protocol");
                if (protocol.Length != 0 && !string.Equals(protocol, "tcp", StringComparison.OrdinalIgnoreCase) && !string.Equals(protocol, "tcps", StringComparison.OrdinalIgnoreCase))
                    throw new OracleException(12538, "TNS:no such protocol adapter");
                if (DescriptorValue(dataSource, "host").Length == 0)
                    throw new OracleException(12545, "Connect failed because target host or object does not exist");
                service = DescriptorValue(dataSource, "service_name");
                if (service.Length == 0)
                    service = DescriptorValue(dataSource, "sid");
            }

            string folder = Environment.GetEnvironmentVariable(DataFolderVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                throw new OracleException(12541, "TNS:no listener");

            if (service.Length != 0 && service.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                foreach (string file in Directory.GetFiles(folder, "*.db"))
                    if (string.Equals(Path.GetFileNameWithoutExtension(file), service, StringComparison.OrdinalIgnoreCase))
                        return file;

            throw new OracleException(12514, "TNS:listener does not currently know of service requested in connect descriptor");
        }

        /// <summary>The value of "(key=value)" in a connect descriptor, or "" when it has none.</summary>
        private static string DescriptorValue(string descriptor, string key)
        {
            Match match = Regex.Match(descriptor, @"\(\s*" + Regex.Escape(key) + @"\s*=\s*([^()]*?)\s*\)", RegexOptions.IgnoreCase);
            return match.Success ? match.Groups[1].Value : string.Empty;
        }

        private static SQLiteConnection Connect(string file)
        {
            var builder = new SQLiteConnectionStringBuilder { DataSource = file, FailIfMissing = true };
            var sqlite = new SQLiteConnection(builder.ConnectionString);
            try
            {
                sqlite.Open();
            }
            catch (SQLiteException ex)
            {
                sqlite.Dispose();
                throw new OracleException(12514, "TNS:listener does not currently know of service requested in connect descriptor", ex);
            }
            return sqlite;
        }
    }
}
