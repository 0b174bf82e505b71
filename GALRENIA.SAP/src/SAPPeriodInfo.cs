/*
 * Plain data holder for a period layout: calendar-year and year-dependent flags, counts of normal
 * and special periods, and a description, all starting at false, zero or empty.
 */
namespace TALDAVIA.DC
{
    public class SAPPeriodInfo
    {
        public bool CalendarYear { get; set; }
        public bool YearDependent { get; set; }
        public int Periods { get; set; }
        public int SpecialPeriods { get; set; }
        public string Description { get; set; }

        public SAPPeriodInfo()
        {
            CalendarYear = false;
            YearDependent = false;
            Periods = 0;
            SpecialPeriods = 0;
            Description = string.Empty;
        }
    }
}
