/*
 * Loads the company list for a connection by running an embedded query, then replaces the list's
 * proxies with the results. Refresh reads the financial year and the library from the connection
 * and formats them into the query text. It wraps each returned row as a company proxy. Database
 * failures are turned into connector exceptions or user-facing messages.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;

namespace TALDAVIA.DC
{
    public class FIS2000CompanyList : ObjectList<FIS2000CompanyProxy>, IParameter
    {
        #region IParameter implementation

        /// <summary>
        /// Any argument other than this connection type is ignored, and the list stays as it was.
        /// </summary>
        void IParameter.Refresh(object arg)
        {
            if (arg is FIS2000Connection)
            {
                FIS2000Connection connection = arg as FIS2000Connection;
                List<FIS2000Company> companies = new List<FIS2000Company>();

                // The query year is the offset from 2000: yearfirst 2023 gives "23" and 2005 gives
                // "5". A non-numeric value throws FormatException here, before the try block.
                string yearid = (int.Parse(connection.GetParameter("yearfirst").ValueString) - 2000).ToString();

                // The library name is formatted straight into the SQL text, so it must be empty or
                // use only letters, digits and the characters _ # $ @ and the dot.
                if (!string.IsNullOrEmpty(connection.TablePrefix) && !System.Text.RegularExpressions.Regex.IsMatch(connection.TablePrefix, @"^[A-Za-z0-9_#$@.]*$"))
                {
                    throw new ArgumentException("The library name contains invalid characters.");
                }

                try
                {
                   
                   
                        using (OdbcConnection oConnection = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
                        {
                           
                            oConnection.Open();
                            using (OdbcCommand cmd = oConnection.CreateCommand())
                            {
                                // Allows the query up to 1200 seconds.
                                cmd.CommandTimeout = 1200;
                                // {0} in the resource receives the library name and {1} the year
                                // offset.
                                cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "Companies.sql"), connection.TablePrefix,yearid);
                                using (OdbcDataReader r = cmd.ExecuteReader())
                                {

                                    

                                    while (r.Read())
                                    {
                                        string bbnr = System.Convert.ToString(r["ID"]).Trim();
                                        // Strips a decimal suffix from numeric ids, so "12.0"
                                        // becomes "12".
                                        bbnr = bbnr.Replace(".0", "");
                                        string bbnm = System.Convert.ToString(r["Name"]).Trim();
                                        string location = System.Convert.ToString(r["Location"]).Trim();

                                        FIS2000Company company = new FIS2000Company(connection, bbnr);
                                        company.Description = bbnm;
                                        company.Location = location;
                                        companies.Add(company);
                                        



                                    }
                                }
                            }
                            oConnection.Close();



                        }
                }

                catch(System.Data.SqlClient.SqlException sex)
                {
                    throw new ConnectorException(sex.Message, sex);
                }
                catch (System.Data.Odbc.OdbcException oex)
                {
                    throw new ConnectorException(oex.Message, oex);
                }

                catch (Exception ex)
                {
                    // IndexOf equal to 0 means the message starts with that code, which is
                    // reported as a missing library; every other failure gets the generic
                    // parameter message.
                    if (ex.Message.IndexOf("SQL0204") == 0)
                    { throw new Exception("The library file couldn't be found.", ex); }
                    throw new Exception("The database connection couldn't be established\ndue to one or more incorrect connection parameters.\n\nPlease correct the parameters and try again.", ex);
                    


                }



                // Old entries are cleared only after the query succeeds, so a failed refresh
                // leaves the previous list intact.
                this._list.Clear();

                foreach (FIS2000Company company in companies)
                {
                    this._list.Add(new FIS2000CompanyProxy(company));
                }
            }
        }

        #endregion
    }
}
