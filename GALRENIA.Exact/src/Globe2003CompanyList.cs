/*
 * Fills the company list from the bedryf table of the connected database and wraps each company in
 * a proxy. Refresh does something only when it is given an IConnection that has a host name; any
 * other argument leaves the list unchanged. The rows are gathered into a local list first, and the
 * shared list is replaced only after the query has finished.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace TALDAVIA.DC
{
    public class Globe2003CompanyList : ObjectList<Globe2003CompanyProxy>, IParameter
    {
        void IParameter.Refresh(Object arg)
        {
            if (arg is IConnection)
            {
                IConnection connection = arg as IConnection;
                if (String.IsNullOrEmpty(connection.HostName))
                {
                    // Returning here keeps the previous list instead of clearing it.
                    return;
                }

                List<Globe2003Company> result = new List<Globe2003Company>();
                using (SqlConnection con = new SqlConnection(connection.ConnectionString))
                {
                    con.Open();
                    using (SqlCommand command = con.CreateCommand())
                    {
                        command.CommandTimeout = 1200;
                        command.CommandText = "SELECT bedrnr as Id, bedrnm as Name, woonpl as Location FROM bedryf";
                        SqlDataReader reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            Globe2003Company company = new Globe2003Company(connection, Convert.ToString(reader["Id"]));
                            // The constructor got the untrimmed id, so it is set again here
                            // without padding from the column.
                            company.ID = System.Convert.ToString(reader["Id"]).Trim();
                            company.Description = System.Convert.ToString(reader["Name"]).Trim();
                            company.Location = System.Convert.ToString(reader["Location"]).Trim();
                            result.Add(company);
                        }
                    }
                }

                // If the query throws, execution never reaches this point, so the old entries
                // stay.
                _list.Clear();
                foreach (Globe2003Company element in result) _list.Add(new Globe2003CompanyProxy(element));
            }
        }
    }
}
