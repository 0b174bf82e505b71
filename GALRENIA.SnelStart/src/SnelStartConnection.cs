/*
 * Supplies the connection string for the chosen back end and opens companies by ID. For SQL Server
 * it targets the master catalog, which the company list queries and which DatabaseReader swaps for
 * a company database; for Access it points Jet at one company .mdb file and the workgroup file.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using TALDAVIA.DC;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Creates a connection to the sql database.
    /// </summary>
	public class SnelStartConnection : Connection
	{        
        public override string ConnectionString
        {
            get
            {
                string connectionString = string.Empty;
                switch (Connector.GetType().ToString())
                {
                    case "TALDAVIA.DC.SnelStartConnectorMSSQL":
                        {
                            SqlConnectionStringBuilder scsb = new SqlConnectionStringBuilder
                            {
                                DataSource = HostName,
                                InitialCatalog = "master",
                                IntegratedSecurity = IntegratedSecurity,
                                UserID = UserName,
                                Password = Password
                            };
                            connectionString = scsb.ToString();
                            break;
                        }
                    case "TALDAVIA.DC.SnelStartConnectorMSAccess" :
                        {
                            IParameter p = Parameter.Find(Parameters, "company");
                            // With FileName D:\data\sys.mdw, HostName D:\data and company Shop,
                            // this gives Data Source=D:\data\Shop.mdb;Jet OLEDB:System
                            // Database=D:\data\sys.mdw;.
                            connectionString = string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={1}\\{2}.mdb;Jet OLEDB:System Database={0};", FileName, HostName, p.Value.ToString());
                            break;
                        }
                    default:
                        break;
                }

                // An unrecognised connector type yields an empty string.
                return connectionString;
            }
        }

        public override string Version
        {
            get { return string.Empty; }
        }

        public SnelStartConnection(IConnector connector) : base(connector) {}

        public override ICompany Open(string id)
        {
           return new SnelStartCompany(this, id);
        }
	}
}
