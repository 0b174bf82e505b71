/*
 * Picks the ADO.NET connection class from the connector's runtime type name and returns a new,
 * unopened connection built from the supplied connection string. DB2 goes through KIRPDB2Loader,
 * Oracle and SQL Server are constructed directly here, and any other connector type is rejected.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;

namespace TALDAVIA.DC
{
    public class DatabaseReader
    {

        /// <summary>
        /// Gets a connection for the target database
        /// </summary>
        /// <param name="connector"></param>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException"></exception>
        /// <exception cref="System.ArgumentOutOfRangeException"></exception>
        public static IDbConnection ConnectionFactory(IConnector connector, string connectionString)
        {
            if (connector == null)
            {
                throw new ArgumentNullException("type");
            }

            // Only null is rejected here; an empty string passes on to the provider constructor.
            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            // The match is on the full namespace-qualified runtime type name, so a subclass of one
            // of these connectors matches no case and ends in the default branch.
            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.SOLRORELConnectorDB2":
                    // KIRPDB2Loader turns any failure in the DB2Connection constructor into a
                    // general Exception that reports the IBM client dependencies as unloadable.
                    IDbConnection _thedb2conn = KIRPDB2Loader.GetDB2Connection(connectionString);
                    return _thedb2conn;

                case "TALDAVIA.DC.SOLRORELConnectorOracle":
                    return new OracleConnection(connectionString);

                case "TALDAVIA.DC.SOLRORELConnectorMSSQL":
                    return new SqlConnection(connectionString);

                default:
                    throw new ArgumentOutOfRangeException("Db layer");
            }

        }



    }
}
