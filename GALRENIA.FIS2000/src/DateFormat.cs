using System;
using System.Windows.Forms;

namespace TALDAVIA.DC
{
    public class DateFormat 
    {
        /// <summary>
        /// Converts the date to the database date format.
        /// </summary>
        /// <param name="connector">The connector.</param>
        /// <param name="date">The date.</param>
        /// <returns>The date as a Julian day number.</returns>
        public static string CorrectDateFormat(IConnector connector,DateTime date)
        {
            // The connector is ignored; every date is formatted as the Julian number from
            // FIS2000CompanyReader.
            return FIS2000CompanyReader.DateTimeToJulian(date).ToString();
        }
    }
}
