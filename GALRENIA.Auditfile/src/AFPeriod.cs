/*
 * Plain holder for one period's begin and end dates, description, fiscal year, period number and
 * new-fiscal-year flag; it has no behavior.
 */
using System;

namespace TALDAVIA.DC
{
    public class AFPeriod
    {
        public AFPeriod()
        {
        }

        #region Properties

        public DateTime DateBegin { get; set; }
        public DateTime DateEnd { get; set; }
        public string Description { get; set; }
        public bool NewFiscalYear { get; set; }
        public int FiscalYear { get; set; }
        public int FiscalPeriod { get; set; }

        #endregion
    }
}
