/*
 * Loads the text of a query file embedded in this assembly, taking it from the MSSQL or Interbase
 * folder by connector type name; connectors of any other type fall back to MSSQL.
 */
using System;
using System.IO;
using System.Reflection;

namespace TALDAVIA.DC
{
    public class QueryResourceReader
    {
        public static string GetQueryResource(IConnector connector, string fileName)
        {
            string type = "MSSQL";
            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.iMuisConnectorMSSQL":
                    type = "MSSQL";
                    break;
                case "TALDAVIA.DC.iMuisConnectorInterbase":
                    type = "Interbase";
                    break;
            }

            // For fileName "x.sql" on the Interbase connector, the resource name is
            // GALRENIA.iMuis.Queries.Interbase.x.sql; a missing resource gives null and an
            // ArgumentException.
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format("GALRENIA.iMuis.Queries.{0}.{1}", type, fileName));
            if (s == null)
            {
                throw new ArgumentException();
            }

            string resource = string.Empty;
            using (StreamReader reader = new StreamReader(s))
            {
                resource = reader.ReadToEnd();
            }

            return resource;
        }
    }
}
