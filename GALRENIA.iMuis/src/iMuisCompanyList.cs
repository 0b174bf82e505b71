/*
 * Fills the company choice list of a connector with proxies for the iMuis administrations found on
 * a connection. Refresh acts only when it receives an IConnection whose HostName is set, and it
 * picks its queries from the connector's full type name. For SQL Server it lists the databases,
 * keeps those that the filter query returns, and replaces their ID and name with registration
 * data. For Interbase it turns each listed database into a file path. The collected companies then
 * replace the whole contents of _list.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Class iMuisCompanyList
    /// </summary>
    public class iMuisCompanyList : TALDAVIA.DC.ObjectList<iMuisCompanyProxy>, TALDAVIA.DC.IParameter
	{
		/// <summary>
		/// This is an explicit interface method, so it can be called only through an IParameter
		/// reference; an argument that is not an IConnection leaves the list unchanged.
		/// </summary>
		void IParameter.Refresh(object arg)
		{
            //Update Parameter
            if (arg is IConnection)
            {
                //Repair arg
                IConnection connection = arg as IConnection;

                //Dont do anything is the server is not specified. If the server connection collection is incorrect, then the user is not able to connect
                if (string.IsNullOrEmpty(connection.HostName))
                    return;

                //Temporary list
                var items = new List<iMuisCompany>();

                // A connector type that matches neither case adds no companies, but the list is
                // still cleared after the switch.
                switch (connection.Connector.GetType().ToString())
                {
                    case "TALDAVIA.DC.iMuisConnectorMSSQL":
                        using (var conn = new SqlConnection(connection.ConnectionString))
                        {
                            conn.Open();
                            using (var command = conn.CreateCommand())
                            {
                                command.CommandTimeout = 1200;
                                // The query text is a resource looked up for this connector, so
                                // each connector type can supply its own SQL.
                                command.CommandText = QueryResourceReader.GetQueryResource(connection.Connector, "~GetDatabases.sql");
                                var reader = command.ExecuteReader();

                                while (reader.Read())
                                {
                                    // The untrimmed Id goes to the constructor, and the next line
                                    // overwrites it with the trimmed value.
                                    var company = new iMuisCompany(connection, Convert.ToString(reader["Id"]));
                                    company.ID = Convert.ToString(reader["Id"]).Trim();
                                    company.Description = Convert.ToString(reader["Name"]).Trim();
                                    // On SQL Server, Location keeps the raw value, which the
                                    // registration step below parses as a number after removing
                                    // its MW prefix.
                                    company.Location = Convert.ToString(reader["Location"]).Trim();

                                    //Read only and valid databases
                                    using (var conn2 = new SqlConnection(connection.ConnectionString))
                                    {
                                        // A second connection is opened because conn is still busy
                                        // with the open outer reader.
                                        conn2.Open();
                                        using (var command2 = conn2.CreateCommand())
                                        {
                                            command2.CommandTimeout = 1200;
                                            // The database name fills the {0} placeholder of the
                                            // filter query, and a database is kept only if that
                                            // query returns rows.
                                            command2.CommandText = string.Format(QueryResourceReader.GetQueryResource(connection.Connector, "~Filter iMuis Databases.sql"), company.Description);

                                            try
                                            {
                                                // Any exception from the filter query or from the
                                                // steps inside it lands in the empty catch below, so
                                                // that database is silently left out of the list.
                                                var reader2 = command2.ExecuteReader();

                                                while (reader2.Read())
                                                {
                                                    using (var conn3 = new SqlConnection(connection.ConnectionString))
                                                    {
                                                        conn3.Open();
                                                        using (var command3 = conn3.CreateCommand())
                                                        {
                                                            command3.CommandTimeout = 1200;
                                                            // Example: a Location of MW000123 becomes 000123,
                                                            // then 123 and then "123"; text that is not a number
                                                            // after removing MW throws here and skips the
                                                            // database.
                                                            string mwValue = Convert.ToInt32(company.Location.Replace("MW", "")).ToString();
                                                            command3.CommandText = string.Format(QueryResourceReader.GetQueryResource(connection.Connector, "~GetRegistration.sql"), mwValue);

                                                            try
                                                            {
                                                                // When several registration rows come back, the last
                                                                // row's RegID and RegName win.
                                                                var reader3 = command3.ExecuteReader();
                                                                while (reader3.Read())
                                                                {
                                                                    //Over schrijven company id + description met de begin stukken
                                                                    company.ID = Convert.ToString(reader3["RegID"]).Trim();
                                                                    company.Description = Convert.ToString(reader3["RegName"]).Trim();
                                                                }
                                                            }
                                                            catch (Exception)
                                                            {
                                                                // A failing registration query still adds the
                                                                // company, with its database ID and name, and this
                                                                // message shows in place of its location.
                                                                company.Location = "No access to MWSYS.dbo.ADMXU table";
                                                            }
                                                        }

                                                        //Add to items
                                                        items.Add(company);
                                                    }
                                                }
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        break;
                    case "TALDAVIA.DC.iMuisConnectorInterbase":
                        // Interbase databases are read through OLE DB, and every listed row is
                        // added with no filter or registration step.
                        using (var conn = new OleDbConnection(connection.ConnectionString))
                        {
                            conn.Open();
                            using (var command = conn.CreateCommand())
                            {
                                command.CommandTimeout = 1200;
                                command.CommandText = QueryResourceReader.GetQueryResource(connection.Connector, "~GetDatabases.sql");
                                var reader = command.ExecuteReader();

                                while (reader.Read())
                                {
                                    var company = new iMuisCompany(connection, Convert.ToString(reader["Id"]));
                                    company.ID = Convert.ToString(reader["Id"]).Trim();
                                    company.Description = Convert.ToString(reader["Name"]).Trim();
                                    // Example: folder C:\Data and ID 42 give C:\Data\MW000042.GDB,
                                    // while an ID of six digits or more is not padded.
                                    company.Location = string.Format(@"{0}\MW{1}.{2}",
                                                                      Convert.ToString(reader["Location"]).Trim(),
                                                                      company.ID.PadLeft(6, '0'),
                                                                      iMuisConnectorInterbase.InterbaseExt);

                                    //Add to items
                                    items.Add(company);
                                }
                            }
                        }
                        break;
                }

                //Clear and refill
                _list.Clear();
                foreach (var item in items)
                {
                    // Each company is wrapped in a proxy, and the earlier proxies were removed by
                    // the Clear above.
                    _list.Add(new iMuisCompanyProxy(item));
                }
            }
		}
	}
}
