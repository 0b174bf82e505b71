/*
 * Builds an unopened SQL Server connection for a connector, choosing how to use the connection
 * string by the connector's runtime type name. A null connector, a null string or an unknown
 * connector type raises AxaptaException.
 */
using System.Data;
using GALRENIA.Axapta.Properties;

namespace TALDAVIA.DC
{
    public class DatabaseReader
    {

        public static IDbConnection ConnectionFactory(IConnector connector
            , string connectionString
            , string database)
        {
            if (connector == null)
                throw new AxaptaException(Resources.MSG_ERROR_CASTING_CONNECTION
                    , Resources.EXCEPTION_ID_COMPANY_READER
                    , "Connector is empty");

            if (connectionString == null)
                throw new AxaptaException(Resources.MSG_ERROR_CASTING_CONNECTION
                    , Resources.EXCEPTION_ID_COMPANY_READER
                            , "Connection string empty");

            // Matching on the full type name means subclasses or renamed classes fall to the
            // default branch and throw.
            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.AxaptaConnector":
                    {
                        // Every occurrence of "master" is replaced by the database name,
                        // case-sensitively, e.g. "Initial Catalog=master" becomes "Initial
                        // Catalog=AX"; the 2012 branch uses the string unchanged.
                        return new System.Data.SqlClient.SqlConnection(connectionString.Replace("master", database));
                    }
                case "TALDAVIA.DC.Axapta2012Connector":
                    {
                        return new System.Data.SqlClient.SqlConnection(connectionString);
                    }
                default:
                    {
                        throw new AxaptaException(Resources.MSG_ERROR_CASTING_CONNECTION
                            , Resources.EXCEPTION_ID_COMPANY_READER
                            , "Connector type determination failed");
                    }
            }
        }

    }

}
