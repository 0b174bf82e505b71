using System;
using System.Collections.Generic;
using System.Globalization;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Facts about one export that a writer stores beside the data.
    /// </summary>
    public interface IMetadata
    {
        string PlugInName { get; }
        string PlugSpecificMessage { get; }
        DateTime ExportDateTime { get; }
        string AdminNr { get; }
        string AdminName { get; }
        int FinancialYearFrom { get; }
        int FinancialYearTill { get; }
        int FinancialPeriodFrom { get; }
        int FinancialPeriodTill { get; }
        int CheckNumber { get; }
        string ComputerName { get; }
        DateTime PeilDatumOpenAccounts { get; }
        string ConnectorVersie { get; }
        string DecimalSeparator { get; }
        string Dimension1 { get; }
        string Dimension2 { get; }
        string Dimension3 { get; }
        string Dimension4 { get; }
        string Dimension5 { get; }
        string Dimension6 { get; }
        string Dimension7 { get; }
        string Dimension8 { get; }
        string Dimension9 { get; }
        string Dimension10 { get; }
        bool IsAccountsPayableSelected { get; }
        bool IsAccountsReceivableSelected { get; }
        bool IsCreditorsSelected { get; }
        bool IsCreditorEntriesSelected { get; }
        bool IsDebtorsSelected { get; }
        bool IsDebtorEntriesSelected { get; }
        bool IsLedgerAccountsSelected { get; }
        bool IsJournalsSelected { get; }
        bool IsJournalEntriesSelected { get; }
        bool IsJournalEntryDimensionsSelected { get; }
        bool IsTaxCodesSelected { get; }
        bool IsUsersSelected { get; }
        bool IsUserGroupsSelected { get; }
        bool IsPeriodsSelected { get; }
    }

    /// <summary>
    /// Metadata taken from a selection when it is made: its company, connector, years, periods,
    /// check date, dimension names and entities.
    /// </summary>
    public class Metadata : IMetadata
    {
        private readonly string[] _dimensions = new string[10];
        private readonly EntitySelectionFlags _entities;

        public Metadata(ISelection selection)
        {
            ICompany company = selection.Company;
            IConnector connector = company == null ? null : company.Connection.Connector;
            PlugInName = connector == null ? string.Empty : connector.Description;
            ConnectorVersie = connector == null ? string.Empty : connector.Version;
            PlugSpecificMessage = company == null ? string.Empty : company.Connection.Version;
            AdminNr = company == null ? string.Empty : company.ID;
            AdminName = company == null ? string.Empty : company.Description;
            ExportDateTime = DateTime.Now;
            ComputerName = Environment.MachineName;
            DecimalSeparator = CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;

            ISelectionGeneral general = selection.General;
            FinancialYearFrom = general.FirstYear();
            FinancialYearTill = general.LastYear();
            FinancialPeriodFrom = general.YearPeriodFirst.Period;
            FinancialPeriodTill = general.YearPeriodLast.Period;
            PeilDatumOpenAccounts = general.DateAPAR;

            ISelectionDIM dim = general.DimensionDIM;
            ISelectionFLD[] chosen = { dim.Dimension1, dim.Dimension2, dim.Dimension3, dim.Dimension4, dim.Dimension5, dim.Dimension6, dim.Dimension7, dim.Dimension8, dim.Dimension9, dim.Dimension10 };
            IList<string> names = company == null ? null : company.DimensionNames;
            for (int i = 0; i < _dimensions.Length; i++)
            {
                // A dimension picked in the selection wins over the company's own name for it.
                _dimensions[i] = !string.IsNullOrEmpty(chosen[i].Description) ? chosen[i].Description
                    : names != null && i < names.Count ? names[i] : string.Empty;
            }

            _entities = selection.Entities;
        }

        public string PlugInName { get; private set; }
        public string PlugSpecificMessage { get; private set; }
        public DateTime ExportDateTime { get; private set; }
        public string AdminNr { get; private set; }
        public string AdminName { get; private set; }
        public int FinancialYearFrom { get; private set; }
        public int FinancialYearTill { get; private set; }
        public int FinancialPeriodFrom { get; private set; }
        public int FinancialPeriodTill { get; private set; }
        public int CheckNumber { get; private set; }
        public string ComputerName { get; private set; }
        public DateTime PeilDatumOpenAccounts { get; private set; }
        public string ConnectorVersie { get; private set; }
        public string DecimalSeparator { get; private set; }
        public string Dimension1 { get { return _dimensions[0]; } }
        public string Dimension2 { get { return _dimensions[1]; } }
        public string Dimension3 { get { return _dimensions[2]; } }
        public string Dimension4 { get { return _dimensions[3]; } }
        public string Dimension5 { get { return _dimensions[4]; } }
        public string Dimension6 { get { return _dimensions[5]; } }
        public string Dimension7 { get { return _dimensions[6]; } }
        public string Dimension8 { get { return _dimensions[7]; } }
        public string Dimension9 { get { return _dimensions[8]; } }
        public string Dimension10 { get { return _dimensions[9]; } }
        public bool IsAccountsPayableSelected { get { return Has(EntitySelectionFlags.AccountsPayable); } }
        public bool IsAccountsReceivableSelected { get { return Has(EntitySelectionFlags.AccountsReceivable); } }
        public bool IsCreditorsSelected { get { return Has(EntitySelectionFlags.Creditors); } }
        public bool IsCreditorEntriesSelected { get { return Has(EntitySelectionFlags.CreditorEntries); } }
        public bool IsDebtorsSelected { get { return Has(EntitySelectionFlags.Debtors); } }
        public bool IsDebtorEntriesSelected { get { return Has(EntitySelectionFlags.DebtorEntries); } }
        public bool IsLedgerAccountsSelected { get { return Has(EntitySelectionFlags.LedgerAccounts); } }
        public bool IsJournalsSelected { get { return Has(EntitySelectionFlags.Journals); } }
        public bool IsJournalEntriesSelected { get { return Has(EntitySelectionFlags.JournalEntries); } }
        public bool IsJournalEntryDimensionsSelected { get { return Has(EntitySelectionFlags.JournalEntryDimensions); } }
        public bool IsTaxCodesSelected { get { return Has(EntitySelectionFlags.TaxCodes); } }
        public bool IsUsersSelected { get { return Has(EntitySelectionFlags.UserNames); } }
        public bool IsUserGroupsSelected { get { return Has(EntitySelectionFlags.UserGroupNames); } }
        public bool IsPeriodsSelected { get { return Has(EntitySelectionFlags.Periods); } }

        private bool Has(EntitySelectionFlags flag)
        {
            return (_entities & flag) == flag;
        }
    }
}
