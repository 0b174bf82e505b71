using System;
namespace TALDAVIA.DC
{
    /// <summary>
    /// Helper class to format a date depending on the database type
    /// </summary>
    public class DateFormat
    {
        /// <summary>
        /// SQL Server gets the date as a quoted literal, e.g. '20231231'.
        /// </summary>
        public static string CorrectDateFormat(IConnector connector, DateTime date)
        {
            // For any other connector the date is returned without apostrophes.
            string dActual = date.ToString("yyyyMMdd");

            switch (connector.GetType().ToString())
            {
                case "TALDAVIA.DC.iMuisConnectorMSSQL":
                    // add apostrophe's
                    dActual = "'" + date.ToString("yyyyMMdd") + "'";
                    break;
            }

            return dActual;
        }
    }
}
