/*
 * Defines the client entity and the client picker. The picker is refreshed from Clients.sql using
 * only the table prefix. Selected Oracle error codes become readable messages, and other errors
 * that contain SQL0204 report a missing library. The period type is a plain data record.
 */
using System;
using System.Data;
using System.Data.OracleClient;

namespace TALDAVIA.DC
{
	public class SOLRORELClient {
		public string ID { get; set; }
		public string Description { get; set; }
        public string Type { get; set; }

		/// <summary>
		/// ToString returns only the ID, not the description.
		/// </summary>
		public override string ToString() {
			return ID;		
		}
	}
    public class SOLRORELClientList : ObjectList<SOLRORELClient>, IParameter {
		void IParameter.Refresh(object arg) {
			if(arg is SOLRORELConnection) {
				SOLRORELConnection connection = arg as SOLRORELConnection;
				if(string.IsNullOrEmpty(connection.HostName))
					return;

                    // The list is cleared before the query runs, so a failure leaves it empty or
                    // only partly filled.
                    _list.Clear();
				try {
                    using(IDbConnection idb = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString)) {
						idb.Open();
						using(IDbCommand command = idb.CreateCommand()) {
							command.CommandTimeout = 1200;
							// The empty string fills the {1} placeholder.
							command.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "Clients.sql"), connection.TablePrefix, "");
                            using (IDataReader reader = command.ExecuteReader()) {
                                while (reader.Read()) {
                                    string id = Convert.ToString(reader["ID"]).Trim();
                                    string desc = Convert.ToString(reader["Name"]).Trim();
                                    string type = Convert.ToString(reader["Type"]).Trim();

                                    _list.Add(new SOLRORELClient() { ID = id, Description = desc, Type = type});
                                }
                            }
                        }
                        idb.Close();
                    }
                }
                catch (OracleException ex) {
                    // PadLeft widens short codes to five digits: 942 becomes "00942", so the
                    // message reads ORA-00942. Codes that already have five digits are inserted
                    // unpadded.
                    switch(ex.Code) {
                        case 942:
                            throw new Exception(string.Format("Incorrect table prefix specified (ORA-{0}).", ex.Code.ToString().PadLeft(5, '0')), ex);
                        case 1017:
                            throw new Exception(string.Format("Invalid username or password; logon denied (ORA-{0}).", ex.Code.ToString().PadLeft(5, '0')), ex);
                        case 12170:
                            throw new Exception(string.Format("Connect time-out occurred (ORA-{0}).", ex.Code), ex);
                        case 12514:
                            throw new Exception(string.Format("The combination of service name and port number is incorrect (ORA-{0}).", ex.Code), ex);
                        case 12538:
                            throw new Exception(string.Format("Invalid protocol specified (ORA-{0}).", ex.Code), ex);
                        case 12541:
                            throw new Exception(string.Format("Incorrect port number specified (ORA-{0}).", ex.Code), ex);
                        case 12545:
                            throw new Exception(string.Format("Target server name or IP address does not exist (ORA-{0}).", ex.Code), ex);
                        default:
                            throw new Exception(ex.Message, ex);
                    }
                }
                catch(Exception ex) {
                    // Errors whose text contains SQL0204 get the library message; all other errors
                    // are rewrapped with their original message.
                    if(ex.Message.IndexOf("SQL0204") >= 0)
                        throw new Exception("The library file couldn't be found.", ex);

                    throw new Exception(ex.Message, ex);
				}
			}
		}
	}

	public class SOLRORELPeriod {
		public DateTime DateBegin { get; set; }
		public DateTime DateEnd { get; set; }
		public string Description { get; set; }
		public bool NewFiscalYear { get; set; }
		public int FiscalYear { get; set; }
		public int FiscalPeriod { get; set; }
	}
}
