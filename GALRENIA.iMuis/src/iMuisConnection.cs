/*
 * Supplies the connection string for a company connection, built from the host, file name and
 * credentials held by the base Connection and shaped by the connector's type name. For the SQL
 * Server connector it targets the master catalog, which DatabaseReader later replaces with the
 * company database. For the Interbase connector it first reads imuis.ini through the drive's
 * administrative share to choose the database file extension, then builds an OLE DB string. Open
 * hands out iMuisCompany objects bound to this connection.
 */
using System;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;

namespace TALDAVIA.DC
{
    public class iMuisConnection : Connection
    {
        #region Constants
        public const string ConnectorMSSQL = "TALDAVIA.DC.iMuisConnectorMSSQL";

        public const string ConnectorInterbase = "TALDAVIA.DC.iMuisConnectorInterbase";
        #endregion

        #region Public Properties
        public override string ConnectionString
        {
            get
            {
                // A connector of any other type leaves this empty.
                string connectionString = string.Empty;

                switch (Connector.GetType().ToString())
                {
                    case ConnectorMSSQL:
                        connectionString = new SqlConnectionStringBuilder()
                        {
                            DataSource = HostName,
                            InitialCatalog = "master",
                            IntegratedSecurity = IntegratedSecurity,
                            UserID = UserName,
                            Password = Password,
                            MultipleActiveResultSets = true
                        }.ToString();
                        break;

                    case ConnectorInterbase:
                        // FileName must contain a colon, for example "D:\Data\iMuis", which makes
                        // the share path below \\host\D$\Data\iMuis; without a colon, i is -1 and
                        // Substring throws.
                        int i = FileName.IndexOf(":", StringComparison.Ordinal);

                        // This must run before the location is built, because it may change the
                        // static InterbaseExt that the location reads.
                        GetInfoFromIniFile(string.Format(@"\\{0}\{1}", HostName, FileName.Substring(0, i) + "$" + FileName.Substring(i + 1)));

                        OleDbConnectionStringBuilder ocsb = new OleDbConnectionStringBuilder() { Provider = "LCPI.IBProvider.3" };

                        ocsb.Add("location", string.Format(@"\\{0}\{1}\adm\MWSYS.{2}", HostName, FileName.TrimEnd(new char[] { '\\' }), iMuisConnectorInterbase.InterbaseExt));
                        ocsb.Add("user", UserName);
                        ocsb.Add("password", Password);
                        ocsb.Add("auto_commit", "true");
                        ocsb.Add("ctype_none", "ACP");
                        ocsb.Add("named_param_prefix", "@");
                        // The client library is looked up in system32 first; otherwise the
                        // SysWOW64 path is used without checking that it exists.
                        string gdsLib = @"C:\Windows\system32\gds32.dll";
						if (!File.Exists(gdsLib))
						{
                            gdsLib = @"C:\Windows\SysWOW64\gds32.dll";
						}
                        ocsb.Add("dbclient_library", gdsLib);

                        connectionString = ocsb.ToString();
                        break;
                }

                return connectionString;
            }
        }
        #endregion

        #region Private Functions
        private static void GetInfoFromIniFile(string path)
        {
            // Reads exe\imuis.ini under the given share path; if the file is missing, InterbaseExt
            // is left untouched.
            string fileName = Path.Combine(path, @"exe\imuis.ini");

            if (File.Exists(fileName))
            {
                var sr = File.OpenText(fileName);
                string s = sr.ReadLine();

                // parse file
                while (s != null)
                {
                    // Versions are compared as text, so the up to five characters after "VERSION=" are
                    // ordered character by character, not numerically.
                    if (s.ToUpper().StartsWith("VERSION=") && s.Substring(8, Math.Min(5, s.Length - 8)).Trim().CompareTo("2.1.4") > 0)
                    {
                        // Every matching VERSION line is checked, so any one above 2.1.4 switches
                        // the shared extension. For example, VERSION=2.1.10 takes "2.1.1", which
                        // sorts below "2.1.4" and changes nothing.
                        iMuisConnectorInterbase.InterbaseExt = "IB";
                    }

                    s = sr.ReadLine();
                }

                sr.Close();
            }
        }
        #endregion

        #region Overriding
        public override string Version
        {
            get { return string.Empty; }
        }
        #endregion

        #region Constructor
        public iMuisConnection(IConnector connector) : base(connector)
        {
        }
        #endregion

        #region Override Public functions
        public override ICompany Open(string id)
        {
            return new iMuisCompany(this, id);
        }
        #endregion
    }
}
