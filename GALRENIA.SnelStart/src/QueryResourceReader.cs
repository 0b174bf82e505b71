/*
 * Loads the text of a query embedded in this assembly, picking the MSAccess or MSSQL folder from
 * the connector's type name; any other connector gets the MSSQL folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace TALDAVIA.DC
{
    public class QueryResourceReader
    {
        public static string GetQueryResource(IConnector connector, string fileName)
        {
            string DBType = "MSSQL";
            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.SnelStartConnectorMSSQL" :
                    DBType = "MSSQL";
                    break;
                case "TALDAVIA.DC.SnelStartConnectorMSAccess":
                    DBType = "MSAccess";
                    break;                        
            }

            // With an Access connector and fileName Accounts.sql the name is
            // GALRENIA.SnelStart.V9.Queries.MSAccess.Accounts.sql; a name that matches no embedded
            // resource gives a null stream and the ArgumentException below.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format("GALRENIA.SnelStart.V9.Queries.{0}.{1}", DBType, fileName)))
            {
                if (stream == null)
                    throw new ArgumentException();
                string result = string.Empty;
                using (StreamReader reader = new StreamReader(stream))
                {
                    result = reader.ReadToEnd();
                }
                return result;
            }
        }
    }
}
