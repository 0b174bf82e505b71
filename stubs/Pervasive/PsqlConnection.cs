// Stands in for Pervasive.Data.SqlClient.PsqlConnection of the Pervasive PSQL client (neither the
// client nor its engine can be had here). The connection string's DBQ names the database folder;
// the tables live in one SQLite file there, pvfile.ddf (the name of Pervasive's table dictionary in
// that folder), and the catalog table X$File lists them.
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;

namespace Pervasive.Data.SqlClient
{
    public sealed class PsqlConnection
    {
        /// <summary>The SQLite file in the DBQ folder that holds the database's tables.</summary>
        public const string DataFileName = "pvfile.ddf";

        private SQLiteConnection _sqlite;

        public PsqlConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; set; }

        public ConnectionState State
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

        /// <summary>
        /// Opens the data file of the DBQ folder. DBQ is a Windows path, so its backslashes become this
        /// system's separators (SQLite opens the file itself, past Mono's path mapping).
        /// </summary>
        public void Open()
        {
            if (_sqlite != null)
                throw new InvalidOperationException("The connection is already open.");

            var builder = new DbConnectionStringBuilder(true) { ConnectionString = ConnectionString ?? string.Empty };
            object dbq;
            string folder = builder.TryGetValue("DBQ", out dbq) ? Convert.ToString(dbq).Trim() : string.Empty;
            if (folder.Length == 0)
                throw new PsqlException("No database (DBQ) given in the connection string.");
            string file = Path.Combine(folder.Replace('\\', Path.DirectorySeparatorChar), DataFileName);
            if (!File.Exists(file))
                throw new PsqlException("The database " + folder + " does not exist.");

            var sqlite = new SQLiteConnection(new SQLiteConnectionStringBuilder { DataSource = file, FailIfMissing = true }.ConnectionString);
            try
            {
                sqlite.Open();
                using (SQLiteCommand command = sqlite.CreateCommand())
                {
                    command.CommandText = "CREATE TEMP VIEW \"X$File\" AS SELECT name AS \"XF$Name\" FROM main.sqlite_master WHERE type = 'table'";
                    command.ExecuteNonQuery();
                }
            }
            catch (SQLiteException ex)
            {
                sqlite.Dispose();
                throw new PsqlException(ex.Message, ex);
            }
            _sqlite = sqlite;
        }

        public void Close()
        {
            if (_sqlite == null)
                return;
            _sqlite.Dispose();
            _sqlite = null;
        }

        public PsqlCommand CreateCommand()
        {
            return new PsqlCommand { Connection = this };
        }
    }
}
