/*
 * Creates an unopened ODBC connection from a connection string; callers open it.
 */
using System.Data.Odbc;

namespace TALDAVIA.DC
{
    class FIS2000DB2Loader 
    {
        public static OdbcConnection CreateConnection(string connectionstring){
            return new OdbcConnection(connectionstring);
        }
    }
}
