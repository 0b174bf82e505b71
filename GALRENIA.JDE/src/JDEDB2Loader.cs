/*
 * Creates ODBC connections for DB2; DatabaseReader.ConnectionFactory passes the connection string.
 */
using System.Data.Common;
using System.Data.Odbc;

namespace TALDAVIA.DC
{
    internal class JDEDB2Loader
    {
        public static DbConnection CreateConnection(string connectionstring)
        {
            return new OdbcConnection(connectionstring);
        }
    }
}
