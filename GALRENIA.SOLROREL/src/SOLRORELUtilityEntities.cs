/*
 * Defines the business unit entity and its picker list. The list is refreshed from
 * LeadingLedger.sql for the company chosen in the connection's company parameter, and database
 * errors are rethrown as ConnectorException.
 */
using System;
using System.Data;

namespace TALDAVIA.DC
{
	public class SOLRORELBusinessUnit {
		public string ID { get; set; }
		public string Description { get; set; }

		public override string ToString() {
			return ID;		
		}
	}

    public class SOLRORELBusinessUnitList : ObjectList<SOLRORELBusinessUnit>, IParameter {
		void IParameter.Refresh(object arg) {
			if(arg is SOLRORELConnection) {
				SOLRORELConnection connection = arg as SOLRORELConnection;
				// The company is read before the host check. If the company parameter holds no
				// proxy, p is null and p.ID below throws inside the try, so the error surfaces as
				// a ConnectorException.
				SOLRORELCompanyProxy p = connection.GetParameter("company").Value as SOLRORELCompanyProxy;

				if(string.IsNullOrEmpty(connection.HostName))
					return;
                // The list is cleared before querying, so a failed refresh leaves it empty or only
                // partly filled.
                _list.Clear();
                try {
				    using(IDbConnection tx = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString)) {
						tx.Open();
						using(IDbCommand command = tx.CreateCommand()) {
							command.CommandTimeout = 1200;
							command.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "LeadingLedger.sql"), connection.TablePrefix, p.ID);
                            using (IDataReader reader = command.ExecuteReader()) {
                                while (reader.Read()) {
                                    string id = Convert.ToString(reader["ID"]).Trim();
                                    string desc = Convert.ToString(reader["Name"]).Trim();

                                    _list.Add(new SOLRORELBusinessUnit() { ID = id, Description = desc });
                                }
                            }
                        }
                        tx.Close();
                    }
				}
				catch(Exception ex) {
					throw new ConnectorException(ex.Message, ex);
				}
			}
		}

}
}
