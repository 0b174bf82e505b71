using System;
using System.Data.Odbc;

namespace TALDAVIA.DC
{
    /// <summary>
    /// A database connection factory.
    /// </summary>
    public class DatabaseReader
    {
        /// <summary>
        /// Creates a new database connection object.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="connectionString">The ODBC connection string.</param>
        public static OdbcConnection ConnectionFactory(IConnector connector,  string connectionString)
        {

            if (connector == null)
            {
              
                // The exception names "type" rather than "connector".
                throw new ArgumentNullException("type");
            }

            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            // The connector is only checked for null; every connector gets the same DB2 ODBC
            // connection.
            return FIS2000DB2Loader.CreateConnection(connectionString);
        }
    }
}
