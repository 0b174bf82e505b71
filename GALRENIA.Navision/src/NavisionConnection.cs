/*
 * Wraps an SQL Server database for the connector that created it. The connection string is built
 * from the host, database and credential values held by the base class. Reading Version opens a
 * fresh connection, runs an embedded version query and maps the numeric result to a release label.
 * The same read also sets InternalVersion, so that field only reflects the database after Version
 * has been read. Open hands this connection to a new company object for the given identifier.
 */
using System;
using System.Data.SqlClient;

namespace TALDAVIA.DC
{
	/// <summary>
	/// Microsoft Navision database actions
	/// </summary>
	public class NavisionConnection : Connection
	{

		#region Attributes

		/// <summary>
		/// Internal version
		/// </summary>
		public int InternalVersion = 4;

		#endregion


		#region Constructor

		/// <summary>
		/// Create new Navision connection
		/// </summary>
		public NavisionConnection(IConnector connector)
			: base(connector)
		{
		}

		#endregion

		#region Functions

		/// <summary>
		/// Create connection string with
		/// the database, username and password.
		/// </summary>
		/// <value>Connection string</value>
		public override string ConnectionString
		{
			get
			{
				// Without a host name no builder is used and an empty string is returned.
				if (string.IsNullOrEmpty(HostName))
					return string.Empty;
				else
					return (new SqlConnectionStringBuilder
					{
						DataSource = HostName,
						InitialCatalog = Database,
						IntegratedSecurity = IntegratedSecurity,
						UserID = UserName,
						Password = Password
					}).ConnectionString;
			}
		}

		/// <summary>
		/// Get database version
		/// </summary>
		/// <value>Database version</value>
		public override string Version
		{
			get
			{
				// A new connection is opened on every read of Version and disposed when the using
				// block ends.
				using (SqlConnection conn = new SqlConnection(ConnectionString))
				{
					NavisionDatabaseOperations.Open(conn);
					SqlCommand command = NavisionDatabaseOperations.CreateCommand(conn);
					// Timeout is in seconds, so the query may run for up to 20 minutes.
					command.CommandTimeout = 1200;
					command.CommandText = QueryResourceReader.GetQueryResource("~GetDatabaseVersion.sql");
					SqlDataReader reader = NavisionDatabaseOperations.ExecuteReader(command);

					int productVersion = 0;
					// Only the last row's value is kept; with no rows productVersion stays 0 and
					// the result is "unknown version (0)".
					while (reader.Read())
					{
						productVersion = Convert.ToInt32(reader["Version"]);
					}
					// Reset before mapping, so every label below "5.0", and the unknown case,
					// leaves InternalVersion at 4.
					InternalVersion = 4;
					// Each range is half-open, for example 95 falls in 80 to 119 and gives "5.0"
					// with InternalVersion 5, and any value of 70000 or more gives "2013".
					if (productVersion >= 1 && productVersion < 5)
						return "2.50";
					else if (productVersion >= 5 && productVersion < 6)
						return "2.60[ABC]";
					else if (productVersion >= 6 && productVersion < 7)
						return "2.60[DEF]";
					else if (productVersion >= 7 && productVersion < 12)
						return "3.00";
					else if (productVersion >= 12 && productVersion < 13)
						return "3.01[AB]";
					else if (productVersion >= 13 && productVersion < 14)
						return "3.10[A]";
					else if (productVersion >= 14 && productVersion < 15)
						return "3.60";
					else if (productVersion >= 15 && productVersion < 20)
						return "3.70";
					else if (productVersion >= 20 && productVersion < 80)
						return "4.00";
					else if (productVersion >= 80 && productVersion < 120)
					{
						InternalVersion = 5;
						return "5.0";
					}
					else if (productVersion >= 120 && productVersion < 70000)
					{
						InternalVersion = 2009;
						return "2009";
					}
					else if (productVersion >= 70000)
					{
						InternalVersion = 2013;
						return "2013";
					}

					else
						return "unknown version (" + productVersion + ")";
				}
			}
		}

		/// <summary>
		/// Open Navision company
		/// </summary>
		/// <param name="id">Identifier</param>
		/// <returns>Company object</returns>
		public override ICompany Open(string id)
		{
			// Passing this connection lets the company reach the connection's settings.
			return new NavisionCompany(this, id);
		}
		#endregion

	}
}
