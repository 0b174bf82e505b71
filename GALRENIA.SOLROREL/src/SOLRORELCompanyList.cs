/*
 * Fills the company picker when it is refreshed with a SOLROREL connection. It runs Companies.sql
 * for the chosen client and financial year and builds one company per row. For budgets that are
 * not KFM, it then looks up a special company code for each company with SpecialCompany.sql, using
 * the same open connection. The client, yearfirst and haushalttype parameters must already hold
 * values. Any database failure is rethrown as a ConnectorException, and because the picker is
 * cleared only after all queries succeed, a failure leaves the earlier entries in place.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace TALDAVIA.DC {
	public class SOLRORELCompanyList : ObjectList<SOLRORELCompanyProxy>, IParameter {
		void IParameter.Refresh(object arg) {
			if(arg is SOLRORELConnection) {
				SOLRORELConnection connection = arg as SOLRORELConnection;
				// Without a host name nothing is queried and the current entries stay as they are.
				if(string.IsNullOrEmpty(connection.HostName))
					return;

				List<SOLRORELCompany> solrorelSerie7CompanyList = new List<SOLRORELCompany>();
                string client = connection.GetParameter("client").ValueString;
                string clientIsKfm = connection.GetParameter("client.iskfm").ValueString;
                string financialYear = connection.GetParameter("yearfirst").ValueString;
				try {
				    string haushalttype = string.Empty;
                    haushalttype = connection.GetParameter("haushalttype").ValueString;                    

				    using(IDbConnection tx = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString)) {
						tx.Open();
						using(IDbCommand command = tx.CreateCommand()) {
							command.CommandTimeout = 1200;
							// The placeholders are {0} prefix, {1} client and {2}/{3} the first
							// and last day of the year; for example, yearfirst 2023 gives
							// "20230101" and "20231231".
							command.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "Companies.sql"), connection.TablePrefix, client, financialYear + "0101", financialYear + "1231");
                            using (IDataReader reader = command.ExecuteReader()) {
                                while (reader.Read()) {
                                    string id = Convert.ToString(reader["ID"]).Trim();
                                    string desc = Convert.ToString(reader["Name"]).Trim() + " [" + client + "]";
                                    string location = Convert.ToString(reader["Location"]).Trim();
                                    // A "KFM" parameter value sticks for every row. Otherwise each
                                    // row's KAM_NKF column overwrites the variable, so each later
                                    // step uses the value from the last row read.
                                    if (haushalttype != "KFM")
                                    {
                                        haushalttype = Convert.ToString(reader["KAM_NKF"]).Trim();
                                    }

                                    solrorelSerie7CompanyList.Add(new SOLRORELCompany(connection, id) { Description = desc, Location = location, KAM_NKF_KFM = haushalttype });
                                }
                            }
                        }
                        // An empty result still produces one placeholder entry with ID " ", so the
                        // picker is never empty.
                        if(solrorelSerie7CompanyList.Count < 1)
                            solrorelSerie7CompanyList.Add(new SOLRORELCompany(connection, " ") { Description = "No companies attached", Location = "", KAM_NKF_KFM = haushalttype });
                        for (int i = 0; i < solrorelSerie7CompanyList.Count; i++)
                        {
                            // The company's own ID is the fallback. It is replaced only when
                            // SpecialCompany.sql returns a row, and then only the first row is
                            // used.
                            solrorelSerie7CompanyList[i].SpecialCompany = solrorelSerie7CompanyList[i].ID;
                            // The value tested here is the one left after the reading loop, not a
                            // value for each company.
                            if (haushalttype != "KFM")
                            {
                                using (IDbCommand command2 = tx.CreateCommand())
                                {
                                    command2.CommandTimeout = 1200;
                                    command2.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "SpecialCompany.sql"), connection.TablePrefix, client, solrorelSerie7CompanyList[i].ID);
                                    using (IDataReader reader = command2.ExecuteReader())
                                    {
                                        if (reader.Read())
                                        {
                                            solrorelSerie7CompanyList[i].SpecialCompany = Convert.ToString(reader["SpecialCompany"]);
                                        }
                                    }
                                }
                            }
                        }

                        tx.Close();
                    }
                }
                catch(Exception ex) {
					throw new ConnectorException(ex.Message, ex);
				}

                // The entries are replaced only here, after every query has finished.
                _list.Clear();
                foreach(SOLRORELCompany company in solrorelSerie7CompanyList)
					_list.Add(new SOLRORELCompanyProxy(company));
			}
		}
	}
}
