/*
 * A period value split into year, month, day, period and relative year, all zero when created,
 * together with a comparer that orders periods by year and then by period.
 */
using System.Collections.Generic;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    public class SAPPeriod : Period
    {
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }
        public int Period { get; set; }
        public int RelativeYear { get; set; }

        public SAPPeriod()
        {
            Year = 0;
            Month = 0;
            Day = 0;
            Period = 0;
            RelativeYear = 0;
        }
    }

    public class SAPPeriodComparer : IComparer<SAPPeriod>
    {
        /// <summary>
        /// Month, Day and RelativeYear are ignored, so periods that differ only there compare as
        /// equal. For Year 7 Period 12 against Year 8 Period 1 the year decides, and the result is
        /// -1.
        /// </summary>
        public int Compare(SAPPeriod x, SAPPeriod y)
        {
            var i = x.Year - y.Year;
            if (i == 0)
            {
                i = x.Period - y.Period;
            }
            return global::System.Math.Sign(i);
        }
    }
}
