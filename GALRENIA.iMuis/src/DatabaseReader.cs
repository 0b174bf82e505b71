/*
 * Creates, without opening, an ADO.NET connection for a company database or for the system
 * database. It picks SqlConnection or OleDbConnection by the connector's exact runtime type name
 * and rewrites a connection string such as iMuisConnection.ConnectionString produces. Any other
 * connector type, including a subclass of the two named ones, falls through the switch and throws
 * ArgumentOutOfRangeException.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.IO;

namespace TALDAVIA.DC
{
    public class DatabaseReader
    {
        public static IDbConnection ConnectionFactory(IConnector connector, string connectionString, string database)
        {
            if (connector == null)
            {
                throw new ArgumentNullException("type");
            }

            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.iMuisConnectorMSSQL":
                    // The catalog name master, which iMuisConnection puts in the string, is
                    // swapped for the requested database name.
                    return new SqlConnection(connectionString.Replace("master", database));
                case "TALDAVIA.DC.iMuisConnectorInterbase":
                    // The MWSYS file name in the location is replaced by the database file's base
                    // name: with database "ADM01.IB", the location ...\adm\MWSYS.IB becomes
                    // ...\adm\ADM01.IB.
                    return new OleDbConnection(connectionString.Replace("MWSYS", Path.GetFileNameWithoutExtension(database)));
            }

            throw new ArgumentOutOfRangeException("Db layer");
        }

        public static IDbConnection ConnectionFactorySystemDatabase(IConnector connector, string connectionString, string database)
        {
            if (connector == null)
            {
                throw new ArgumentNullException("type");
            }

            if (connectionString == null)
            {
                throw new ArgumentNullException("connectionString");
            }

            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.iMuisConnectorMSSQL":
                    return new SqlConnection(connectionString.Replace("master", database));
                case "TALDAVIA.DC.iMuisConnectorInterbase":
                    // Unlike ConnectionFactory, this keeps the string as it is, so the connection
                    // points at the MWSYS system file.
                    return new OleDbConnection(connectionString);
            }

            throw new ArgumentOutOfRangeException("Db layer");
        }
    }
}
