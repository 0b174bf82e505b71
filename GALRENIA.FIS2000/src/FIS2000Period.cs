/*
 * Plain data holder for one fiscal period: its date range, description, fiscal year and period
 * number, and a flag marking the start of a new fiscal year.
 */
using System;

namespace TALDAVIA.DC
{
    public class FIS2000Period 
    {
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
