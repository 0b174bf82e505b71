/*
 * Creates an unopened ADO.NET connection for a connector, choosing the provider by the connector's
 * exact runtime type name, so subclasses or other connector types reach the exception at the end.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace TALDAVIA.DC
{
    public class DatabaseReader
    {
        public static IDbConnection ConnectionFactory(IConnector connector, string connectionString, string database)
        {
            if (connector == null)
                throw new ArgumentNullException("type");
            if (connectionString == null)
                throw new ArgumentNullException("connectionString");
            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.SnelStartConnectorMSSQL":
                    // The caller's database replaces whatever catalog the string names, such as
                    // master from SnelStartConnection, and a null database gives an empty catalog;
                    // the Access branch ignores database.
                    return new SqlConnection(new SqlConnectionStringBuilder(connectionString) { InitialCatalog = database ?? string.Empty }.ToString());
                case "TALDAVIA.DC.SnelStartConnectorMSAccess":
                    return new OleDbConnection(connectionString);
                default:
                    throw new ArgumentOutOfRangeException("Db layer");
            }
        }
    }
}
