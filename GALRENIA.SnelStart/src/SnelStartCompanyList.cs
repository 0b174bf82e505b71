/*
 * Fills the company choice list when it is handed a connection. For SQL Server, every database
 * outside the excluded list that answers a query on its dbo.tblRelatie table becomes a company;
 * for Access, every .mdb file in the given folder does. Refresh builds the full set first and only
 * then replaces _list, so an exception thrown while checking paths or opening the server leaves
 * the previous entries in place. Each entry is a SnelStartCompany wrapped in a
 * SnelStartCompanyProxy, with the database or file name as its ID.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using System.IO;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Parameter containing the names of the companies found on the server. 
    /// </summary>
    public class SnelStartCompanyList : ObjectList<SnelStartCompanyProxy>, IParameter
    {
        #region IParameter Members

        /// <summary>
        /// An argument that is not an IConnection, or a connection with an empty host name, returns
        /// without touching the list.
        /// </summary>
        void IParameter.Refresh(object arg)
        {
            // if the arg is not the connection; exit.
            if (!((arg is IConnection)))
            {
                return;
            }
            IConnection connection = arg as IConnection;
            if (string.IsNullOrEmpty(connection.HostName))
            {
                return;
            }

            string DBType = "MSSQL";
            // Any connector type other than the two named keeps DBType at MSSQL and is queried as
            // SQL Server.
            switch (connection.Connector.GetType().ToString())
            {
                case "TALDAVIA.DC.SnelStartConnectorMSAccess" :
                    {
                        DBType = "MSAccess";
                        // For Access, HostName is the folder holding the company .mdb files, and
                        // FileName is the workgroup (.mdw) system database named in
                        // SnelStartConnection's connection string.
                        if (!Directory.Exists(connection.HostName))
                        {
                            throw new Exception("The entered path 'companies' is incorrect.");
                        }
                        if (!File.Exists(connection.FileName))
                        {
                            throw new Exception("The entered path and/or name of the .mdw file is incorrect.");
                        }
                        break;
                    }
                case "TALDAVIA.DC.SnelStartConnectorMSSQL" :
                    {                      
                        DBType = "MSSQL";
                        break;
                    }
                default:
                    break;
            }           

            List<SnelStartCompany> allCompanies = new List<SnelStartCompany>();
            if (DBType == "MSSQL")
            {
                // ConnectionString targets master here, so sysdatabases lists every database on
                // the server; the adapter opens its own connection, while sqlconn serves the
                // per-database queries.
                using (SqlConnection sqlconn = new SqlConnection(connection.ConnectionString))
                {
                    sqlconn.Open();
                    string SQLDatabases = @"SELECT 
                                    name as DbName, 
                                    '' as AdminNr, 
                                    name 
                                FROM 
                                    sysdatabases 
                                WHERE 
                                    name NOT IN ('master','tempdb','model','msdb','pubs','northwind')";

                    using (DataSet sqlDatabases = new DataSet())
                    {
                        using (SqlDataAdapter adapter = new SqlDataAdapter(SQLDatabases, connection.ConnectionString))
                        {
                            adapter.Fill(sqlDatabases);
                        }

                        foreach (DataRow row in sqlDatabases.Tables[0].Rows)
                        {
                            using (SqlCommand command = sqlconn.CreateCommand())
                            {
                                command.CommandTimeout = 1200;
                                // A database whose dbo.tblRelatie query throws is skipped
                                // silently, so the list shows only databases that answer it.
                                try
                                {
                                    // Closing brackets are doubled so the name stays one bracketed
                                    // identifier: a database called a]b becomes [a]]b].
                                    command.CommandText = string.Format("SELECT * FROM [{0}].dbo.tblRelatie WHERE fldRelatieID = 1", row["DbName"].ToString().Replace("]", "]]"));
                                    SqlDataReader sqlReader = command.ExecuteReader();
                                    while (sqlReader.Read())
                                    {
                                        SnelStartCompany snelStartCompany = new SnelStartCompany(connection, Convert.ToString(sqlReader["fldRelatieID"]));
                                        // The database name is the ID, so each entry reads as
                                        // its own database.
                                        snelStartCompany.ID = row["DbName"].ToString();
                                        snelStartCompany.Description = Convert.ToString(sqlReader["fldNaam"]);
                                        snelStartCompany.Location = row["DbName"].ToString();
                                        allCompanies.Add(snelStartCompany);
                                    }
                                    sqlReader.Close();
                                }
                                catch
                                { /* when an error occured something else will create the error */                                 
                                }
                            }
                        }
                    }
                }
            }
            else if (DBType == "MSAccess")
            {
                int i = 0;
                if (connection.HostName.IndexOf(".mdb") > 0)
                {
                    // A path that contains .mdb after its first character is cut back to its
                    // folder; this writes HostName on the shared connection, so later connection
                    // strings use the folder too.
                    connection.HostName = Path.GetDirectoryName(connection.HostName);
                }
                foreach (string fileName in Directory.GetFiles(connection.HostName, "*.mdb"))
                {
                    i++;
                    // The running count goes to the constructor but is replaced on the next line;
                    // the file name without extension becomes the ID, so D:\data\Shop.mdb gives ID
                    // Shop.
                    SnelStartCompany snelStartCompany = new SnelStartCompany(connection, Convert.ToString(i));
                    snelStartCompany.ID = Path.GetFileNameWithoutExtension(fileName);
                    snelStartCompany.Description = "Administratie";
                    snelStartCompany.Location = connection.HostName;
                    allCompanies.Add(snelStartCompany);
                }
            }
            
            // Old entries are dropped even when the new set is empty, for example for a folder
            // with no .mdb files.
            _list.Clear();
            foreach (SnelStartCompany company in allCompanies)
            {
                _list.Add(new SnelStartCompanyProxy(company));
            }
        }

        #endregion
    }
}
