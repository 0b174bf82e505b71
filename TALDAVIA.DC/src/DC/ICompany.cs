/*
 * Declares what a company must offer for its accounting data to be imported: its connection,
 * identity, financial calendar, dimension metadata and period lookups. ICompanyProxy stands in for
 * a company and produces one on demand.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TALDAVIA.DC
{
    public interface ICompanyProxy
    {
        ICompany ToCompany();
    }

    public interface ICompany : IDisposable, IEmpty
    {
        IConnection Connection { get; }

        string ID { get; set; }

        string Description { get; set; }

        string Location { get; set; }

        int AuditfileVersion { get; set; }

        IList<Period> Periods { get; set; }

        int ActualFinancialYear { get; set; }

        int ActualFinancialPeriod { get; set; }

        int LowFinancialYear { get; set; }

        int HighFinancialYear { get; set; }

        /// <summary>
        /// When this is not DateTime.MinValue, Selection.SetParameter replaces incoming datefirst
        /// and yearfirst values with this date or its year.
        /// </summary>
        DateTime FinancialYearStartDate { get; set; }

        DateTime FinancialYearEndDate { get; set; }

        DateTime DateOpenBalance { get; set; }

        DateTime DateAPAR { get; set; }

        IList<string> DimensionNames { get; }

        IList<Dimension> DimensionsInfoList { get; }

        ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback);

        Period FindPeriod(DateTime dt);

        Period FindHighPeriod(int year, int? maxPeriod = null);

        Period FindLowPeriod(int year);

        Period GetPeriod(int year, int period);

        void ReadPeriodTable();
    }
}
