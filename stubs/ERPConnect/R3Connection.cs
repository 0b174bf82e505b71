// Stands in for ERPConnect.R3Connection of the commercial ERPConnect library (SAP RFC for .NET),
// which no registry serves: a logon to an SAP application server. Open first checks the licence
// (LIC), which the stand-in always refuses. Behind that check the "server" is a local SQLite file
// "<host>.db" in the folder named by the environment variable ERPCONNECT_STANDIN_DATA, holding the
// SAP tables that ReadTable reads.
using System;
using System.Data.SQLite;
using System.IO;

namespace ERPConnect
{
    public class R3Connection : IDisposable
    {
        /// <summary>The environment variable naming the folder that holds one SQLite file per host.</summary>
        public const string DataFolderVariable = "ERPCONNECT_STANDIN_DATA";

        private readonly string _host;
        private readonly string _language;
        private readonly string _client;
        private SQLiteConnection _sqlite;

        public R3Connection(string host, int system, string user, string password, string language, string client)
        {
            _host = host ?? string.Empty;
            _language = language ?? string.Empty;
            _client = client ?? string.Empty;
        }

        public string Client
        {
            get { return _client; }
        }

        public string Language
        {
            get { return _language; }
        }

        /// <summary>The release of the server's kernel: here the SQLite library's version.</summary>
        public string KernelRelease
        {
            get { return Scalar("SELECT sqlite_version()"); }
        }

        /// <summary>The server's code page: the SAP number of the data file's text encoding.</summary>
        public string Codepage
        {
            get
            {
                switch (Scalar("PRAGMA encoding"))
                {
                    case "UTF-16le":
                        return "4103";
                    case "UTF-16be":
                        return "4102";
                    default:
                        return "4110";
                }
            }
        }

        /// <summary>Whether the data file keeps its text in a Unicode encoding.</summary>
        public bool IsUnicode
        {
            get { return Scalar("PRAGMA encoding").StartsWith("UTF", StringComparison.OrdinalIgnoreCase); }
        }

        /// <summary>The open data file that the table reads run on.</summary>
        internal SQLiteConnection SQLite
        {
            get
            {
                if (_sqlite == null)
                    throw new ERPException("The connection is not open.");
                return _sqlite;
            }
        }

        public void Open()
        {
            LIC.Check();

            string folder = Environment.GetEnvironmentVariable(DataFolderVariable);
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                throw new ERPException("Connect to SAP gateway failed: " + DataFolderVariable + " names no folder.");
            // A router string "/H/router/H/host" ends with the host the logon goes to.
            string host = _host;
            int hop = host.LastIndexOf("/H/", StringComparison.OrdinalIgnoreCase);
            if (hop >= 0)
                host = host.Substring(hop + 3).TrimEnd('/');
            string file = Path.Combine(folder, host + ".db");
            if (host.Length == 0 || !File.Exists(file))
                throw new ERPException("Connect to SAP gateway failed: partner '" + _host + "' not reached.");
            _sqlite = new SQLiteConnection("Data Source=" + file + ";Read Only=True");
            _sqlite.Open();
        }

        public void Dispose()
        {
            if (_sqlite != null)
            {
                _sqlite.Dispose();
                _sqlite = null;
            }
        }

        private string Scalar(string sql)
        {
            using (SQLiteCommand command = SQLite.CreateCommand())
            {
                command.CommandText = sql;
                return Convert.ToString(command.ExecuteScalar());
            }
        }
    }
}
