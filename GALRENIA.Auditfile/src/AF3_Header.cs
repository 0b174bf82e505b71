/*
 * Holds the header of an audit file: format version, fiscal year, date range, currency, creation
 * time and the producing package and its version.
 */
using System;

namespace TALDAVIA.DC
{
    public class AF3_Header
    {
        public Int32 AuditfileVersion { get; set; }
        public Int32 FiscalYear { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public String CurrencyCode { get; set; }
        public DateTime Created { get; set; }
        public String Package { get; set; }
        public String Version { get; set; }

        public AF3_Header()
        {
            // Defaults are version -1 and year 1900, with a range from DateTime.MinValue to
            // DateTime.MaxValue that excludes no date until set.
            AuditfileVersion = -1;
            FiscalYear = 1900;
            StartDate = DateTime.MinValue;
            EndDate = DateTime.MaxValue;
            CurrencyCode = "EUR";
            // Created takes the local time at construction; CurrencyCode defaults to "EUR".
            Created = DateTime.Now;
            Package = String.Empty;
            Version = String.Empty;
        }
    }
}
