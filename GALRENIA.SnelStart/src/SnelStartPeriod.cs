/*
 * Settable data holder for one period: begin and end dates, a description, fiscal year and period
 * numbers, and a boolean flag; it has no behaviour.
 */
using System;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Holds information about the selected period.
    /// </summary>
    public class SnelStartPeriod
    {
        public DateTime DateBegin { get; set; }

        public DateTime DateEnd { get; set; }

        public string Description { get; set; }

        public bool NewFiscalYear { get; set; }

        public int FiscalYear { get; set; }

        public int FiscalPeriod { get; set; }
    }
}
