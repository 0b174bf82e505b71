/*
 * Fills the company parameter list by running Companies.sql over a JDE connection and wrapping
 * each returned row as a JDECompany behind a JDECompanyProxy. Rows go into a local list first, and
 * the parameter list is replaced only after every row has been read, so a failure leaves the
 * previous entries in place. Oracle errors are rethrown raw through the inner stages so that the
 * outer handler can turn known ORA codes into readable messages.
 */
using System.Collections.Generic;


namespace TALDAVIA.DC
{

    using GALRENIA.JDE.Properties;

    /// <summary>
	/// This class is the parameter type of the company parameter. It enumerates all companies.
	/// </summary>
	public class JDECompanyList : ObjectList<JDECompanyProxy>, IParameter
	{
		void IParameter.Refresh(object arg)
		{
			// Any other argument type leaves the list unchanged.
			if (arg is JDEConnection)
			{
                JDEConnection conn = arg as JDEConnection;
                
                
                // Connector types are compared by full type name; only a DB2 connector may go on
                // without a host name.
                if(conn.Connector.GetType().ToString() !=  typeof(JDEConnectorDB2).ToString() && string.IsNullOrEmpty(conn.HostName))
                {
                    // Hostname is empty and database type is not DB2, nothing can be read
                        return;
                }

				// A null connection string fails here at once instead of surfacing later as a
				// connection error.
				if ( conn.ConnectionString == null) throw new JDEdwardsException(Resources.MSG_ERROR_CASTING_CONNECTION, Resources.EXCEPTION_ID_COMPANY_READER, conn.ToString());

				List<JDECompany> foundCompanies = new List<JDECompany>();

				try
				{
					using (System.Data.Common.DbConnection dbConn = DatabaseReader.ConnectionFactory(conn.Connector, conn.ConnectionString))
					{
						try
						{
							dbConn.Open();
						}
						catch (System.Data.OracleClient.OracleException) { throw; }
						catch (System.Exception ex)
						{
							throw new JDEdwardsException(Resources.MSG_SQL_CONNECT_ERROR, ex, conn.ConnectionString);
						}

						System.Data.Common.DbCommand dbCommand;
						try
						{
                            dbCommand = dbConn.CreateCommand();
                            dbCommand.CommandTimeout = 1200;
						    // Only placeholder {0} is used, and it is filled with the table
						    // prefix.
						    dbCommand.CommandText = string.Format(System.Globalization.CultureInfo.InvariantCulture, QueryResourceReader.GetQueryResource(conn.Connector, "Companies.sql"), conn.TablePrefix);
						}
						catch (JDEdwardsException) { throw; }
						catch (System.Data.OracleClient.OracleException) { throw; }
						catch (System.Exception ex)
						{
                            throw new JDEdwardsException(Resources.MSG_CREATE_COMMAND_ERROR, ex, conn.ConnectionString);
						}

						System.Data.Common.DbDataReader dbReader;
						try
						{
							dbReader = dbCommand.ExecuteReader();
						}
						catch (System.Data.OracleClient.OracleException) { throw; }
						catch (System.Exception ex)
						{
							throw new JDEdwardsException(Resources.MSG_EXECUTE_READER_ERROR, ex, dbCommand.CommandText);
						}

						while (dbReader.Read())
						{
							try
							{
								string id = System.Convert.ToString(dbReader["ID"]).Trim();
								string name = System.Convert.ToString(dbReader["Name"]).Trim();
								string location = System.Convert.ToString(dbReader["Location"]).Trim();

								foundCompanies.Add(new JDECompany(conn, id) { Description = name, Location = location });
							}
							catch (JDEdwardsException) { throw; }
							catch (System.Exception ex)
							{
								throw new JDEdwardsException(Resources.MSG_GET_FIELD_ERROR, ex, dbCommand.CommandText);
							}
						}

						dbReader.Dispose();
						dbCommand.Dispose();
					}
				}
				catch (System.Data.OracleClient.OracleException ex)
				{
                    // Codes below 10000 are padded to five digits, so 942 becomes "ORA-00942" and
                    // 1017 becomes "ORA-01017". Five-digit codes such as 12170 are appended as
                    // they are.
                    switch (ex.Code)
                    {
                        case 942:
                            throw new JDEdwardsException("Incorrect table prefix specified (ORA-" + ex.Code.ToString().PadLeft(5, '0') + ").", ex, null);
                        case 1017:
                            throw new JDEdwardsException("Invalid username or password; logon denied (ORA-" + ex.Code.ToString().PadLeft(5, '0') + ").", ex, null);
                        case 12170:
                            throw new JDEdwardsException("Connect time-out occurred (ORA-" + ex.Code + ").", ex, null);
                        case 12514:
                            throw new JDEdwardsException("The combination of service name and port number is incorrect (ORA-" + ex.Code + ").", ex, null);
                        case 12538:
                            throw new JDEdwardsException("Invalid protocol specified (ORA-" + ex.Code + ").", ex, null);
                        case 12541:
                            throw new JDEdwardsException("Incorrect port number specified (ORA-" + ex.Code + ").", ex, null);
                        case 12545:
                            throw new JDEdwardsException("Target server name or IP address does not exist (ORA-" + ex.Code + ").", ex, null);
                        // Codes not listed keep the driver's own message.
                        default:
						    throw new JDEdwardsException(ex.Message, ex, null);

                    }
				}
				catch (JDEdwardsException) { throw; }
				catch (System.Exception ex)
				{
					// IndexOf equal to 0 means the message begins with SQL0204. If that text
					// appears later in the message, the exception falls through to the generic
					// wrap below.
					if (ex.Message.IndexOf("SQL0204") == 0)
					{
                        throw new JDEdwardsException("The library file couldn't be found.", ex, null);
					}
					throw new JDEdwardsException(ex.Message, ex, null);
				}

				// Reached only when no exception was thrown, so this method never leaves the list
				// half-filled.
				_list.Clear();
				foreach (JDECompany c in foundCompanies)
				{
					// Each proxy wraps a company that holds the connection passed in to Refresh.
					_list.Add(new JDECompanyProxy(c));
				}
			}
		}
	}
}
