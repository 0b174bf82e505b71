/*
 * Builds the ODBC connection string that opens AccountView data through the Visual FoxPro driver,
 * with shared (non-exclusive) access. Opening a company hands this connection and the requested id
 * to AccountviewCompany, and the version string is always empty.
 */
using System.Data.Odbc;
using System.IO;

namespace TALDAVIA.DC
{
	public class AccountviewConnection : Connection
	{
        // public properties
        public override string ConnectionString
		{
			get
			{
                // SourceDB is the folder that holds _fileName. The type switches from DBF to DBC
                // only when that folder name ends in ".dbc", in any letter case, because the name
                // is lower-cased before the check.
                OdbcConnectionStringBuilder conn = new OdbcConnectionStringBuilder()
                {
                    Driver = "Microsoft Visual FoxPro Driver",
                    ["SourceType"] = "DBF",
                    ["SourceDB"] = Path.GetDirectoryName(_fileName),
                    ["Exclusive"] = "No"
                };

                // is file a database
                if (Path.GetDirectoryName(_fileName).ToLower().EndsWith(".dbc"))
                    conn["SourceType"] = "DBC";

				return conn.ConnectionString;
			}
		}

		public override string Version
		{
			get
			{
				return string.Empty;
			}
		}

		// constructor
		public AccountviewConnection(IConnector connector) : base(connector) { }

		// methods
		public override ICompany Open(string id)
		{
			return new AccountviewCompany(this, id);
		}
	}
}
