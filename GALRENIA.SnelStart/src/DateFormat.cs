/*
 * Turns a date into a literal that can be spliced into query text for the connector's database:
 * SQL Server gets a quoted yyyyMMdd string, Access a #-delimited date.
 */
using System;
using System.Data.SqlClient;
using System.Data.OleDb;

namespace TALDAVIA.DC
{
    public class DateFormat
    {
        public static string CorrectDateFormat(IConnector connector, DateTime date)
        {
            string SqlDateFormat = "yyyyMMdd";   
            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.SnelStartConnectorMSSQL":
                    SqlDateFormat = "'" + date.ToString("yyyyMMdd") + "'";
                    break;
                case "TALDAVIA.DC.SnelStartConnectorMSAccess":
                    // Outside quotes, # in a custom format string is copied literally, so 5 March
                    // of year Y becomes #Y-03-05#.
                    SqlDateFormat = date.ToString("#yyyy-MM-dd#");
                    break;
                default:
                    break;
            }

            return SqlDateFormat;
        }
    }
}
