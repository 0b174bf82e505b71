/*
 * Describes an SQL Server connection built from the base class's host, database and credential
 * values, and opens companies by id against it. The connection string is rebuilt on every read,
 * while the version is queried once and kept for later reads.
 */
using System;
using System.Data.SqlClient;

namespace TALDAVIA.DC
{
	public class Afas2008Connection : Connection
	{
		string _version;

		public override string ConnectionString
		{
			get
			{
				// Rebuilt on each read, so it always reflects the current HostName, Database and
				// credentials; the connect timeout is 60 seconds.
				SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder()
				{
					DataSource = HostName,
					InitialCatalog = Database,
					IntegratedSecurity = IntegratedSecurity,
					UserID = UserName,
					Password = Password,
					ConnectTimeout = 60
				};
				return sqlConnectionStringBuilder.ToString();
			}
		}
		public override string Version
		{
			get
			{
				// Queried lazily and cached; a failed query leaves _version null, so the next read
				// tries again.
				if (_version == null)
				{
					try
					{
						using (SqlConnection sqlConnection = new SqlConnection(ConnectionString))
						{
							sqlConnection.Open();
							using (SqlCommand sqlCommand = sqlConnection.CreateCommand())
							{
								sqlCommand.CommandTimeout = 1200;
								sqlCommand.CommandText = @"SELECT 
                                                        TOP 1 AfasKnReleaseVersion 
                                                    FROM 
                                                        AfasKnVersion 
                                                    ORDER BY 
                                                        AfasKnDate DESC";
								try
								{
									// Takes the release version from the AfasKnVersion row with
									// the latest AfasKnDate.
									_version = sqlCommand.ExecuteScalar().ToString();
								}
								catch (SqlException ex)
								{
									throw new ConnectorException(ex.Message, ex, null, null);
								}
							}
						}
					}
					catch (Exception ex)
					{
						// Any failure, including the ConnectorException above, reaches the caller
						// rewrapped as a plain Exception with the same message.
						throw new Exception(ex.Message, ex);
					}
				}
				return _version;
			}
		}
		public Afas2008Connection(IConnector connector)
			: base(connector)
		{
		}

		#region Method(s)

		public override ICompany Open(string id)
		{
			return new Afas2008Company(this, id);
		}
		#endregion
	}
}
