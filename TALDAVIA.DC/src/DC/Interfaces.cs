using System;
using System.Collections.Generic;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Implemented by types with a shared Empty instance.
    /// </summary>
    public interface IEmpty
    {
        bool IsEmpty { get; }
    }

    public delegate bool ImportProgressCallback(int progress, int count, string message, Exception exception = null, bool cancel = false);

    public delegate void ParameterUpdate(IParameter parameter);

    public interface IConnector : IDisposable, IEmpty
    {
        Guid ID { get; }
        string Author { get; }
        string Database { get; }
        string Description { get; }
        string Package { get; }
        string HelpName { get; set; }
        DateTime Released { get; }
        DateTime ExpiresOn { get; }
        IEnumerable<IParameter> Parameters { get; }
        string Version { get; set; }
        EntitySelectionFlags SupportedEntities { get; set; }
        bool PreRequirementsAreMet { get; }
        IConnection Connect(IEnumerable<IParameter> parameters);
        ISelection Select(IEnumerable<IParameter> parameters);
        bool Validate(IEnumerable<IParameter> parameters, string name, object value, ref string error);
        bool CheckPackageVersion();
        string GetBaseVersionDC();
        string GetMinimumRequiredVersionFDS();
        bool IsParameterGroupActive(string parameterGroup, IConnection connection, ICompany company, ISelection selection);
    }

    public interface IConnection : IDisposable, IEmpty
    {
        IConnector Connector { get; }
        string HostName { get; set; }
        int HostPort { get; set; }
        string Database { get; set; }
        string Prefix { get; set; }
        string FileName { get; set; }
        string UserName { get; set; }
        string Password { get; set; }
        bool IntegratedSecurity { get; set; }
        string ConnectionString { get; }
        IEnumerable<IParameter> Parameters { get; }
        string Version { get; }
        bool ImportCancelled { get; set; }
        IParameter GetParameter(string name);
        ICompany Open(string id);
        void SetParameter(IParameter parameter);
        void SetParameters(IEnumerable<IParameter> parameters);
    }

    public interface IParameter : IEmpty
    {
        string Name { get; set; }
        object Value { get; set; }
        object Default { get; set; }
        string Description { get; set; }
        string DisplayName { get; set; }
        string Group { get; set; }
        ParameterType Type { get; set; }
        ParameterScope Scope { get; set; }
        SelectionFlags Selection { get; set; }
        bool Optional { get; set; }
        string Tag { get; set; }
        bool IsEnabled { get; set; }
        bool IsVisible { get; set; }
        object SystemObject { get; set; }
        string ValueString { get; }
        ParameterUpdate OnUpdate { get; set; }
        IParameter Clone();
        int IndexOf(object arg);
        void Refresh(object arg);
    }

    public interface IParameterFileName
    {
        string FileName { get; set; }
        string Filter { get; set; }
        int FilterIndex { get; set; }
        string InitialDirectory { get; set; }
        bool ReadOnlyChecked { get; set; }
        bool RestoreDirectory { get; set; }
        bool ShowReadOnly { get; set; }
        string Title { get; set; }
        bool ValidateNames { get; set; }
    }

    public interface IParameterNumberDefault
    {
        int Default { get; set; }
        int Maximum { get; set; }
        int Minimum { get; set; }
    }

    public interface IDimension
    {
        string ID { get; set; }
        string TableName { get; set; }
        string Type { get; set; }
        string RecId { get; set; }
    }

    /// <summary>
    /// Reads the entities of one company; each sequence is read once, in the order Importer asks.
    /// </summary>
    public interface ICompanyReader : IDisposable
    {
        IEnumerable<AccountPayable> ReadAccountsPayable();
        IEnumerable<AccountReceivable> ReadAccountsReceivable();
        IEnumerable<Creditor> ReadCreditors();
        IEnumerable<CreditorEntry> ReadCreditorEntries();
        IEnumerable<Debtor> ReadDebtors();
        IEnumerable<DebtorEntry> ReadDebtorEntries();
        IEnumerable<LedgerAccount> ReadLedgerAccounts();
        IEnumerable<Journal> ReadJournals();
        IEnumerable<JournalEntry> ReadJournalEntries();
        IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions();
        IEnumerable<TaxCode> ReadTaxCodes();
        IEnumerable<User> ReadUsers();
        IEnumerable<UserGroup> ReadUserGroups();
        IEnumerable<Period> ReadPeriods();
    }

    public interface ISelection : IEmpty
    {
        ICompany Company { get; set; }
        EntitySelectionFlags Entities { get; set; }
        IEnumerable<IParameter> Parameters { get; }
        ISelectionGeneral General { get; }
        ISelectionGL GeneralLedger { get; }
        ISelectionAP AccountsPayable { get; }
        ISelectionAR AccountsReceivable { get; }
        ISelectionC Creditors { get; }
        ISelectionCE CreditorEntries { get; }
        ISelectionD Debtors { get; }
        ISelectionDE DebtorEntries { get; }
        ISelectionLA LedgerAccounts { get; }
        ISelectionJ Journals { get; }
        ISelectionJE JournalEntries { get; }
        ISelectionJD JournalEntryDimensions { get; }
        ISelectionTC TaxCodes { get; }
        ISelectionUN UserNames { get; }
        ISelectionUG UserGroupNames { get; }
        ISelectionP Periods { get; }
        void SetParameter(IParameter parameter);
        void SetParameters(IEnumerable<IParameter> parameters);
        IMetadata GetMetadata();
    }

    public interface ISelectionGeneral
    {
        void SetParameter(IParameter parameter);
        YearPeriod YearPeriodFirst { get; set; }
        YearPeriod YearPeriodLast { get; set; }
        bool UseDate { get; set; }
        DateTime DateFirst { get; set; }
        DateTime DateLast { get; set; }
        bool ImportOpeningBalance { get; set; }
        DateTime DateAPAR { get; set; }
        DateTime DateOpeningBalance { get; set; }
        ISelectionDIM DimensionDIM { get; }
        int FirstPeriodInYear(int aYear);
        int FirstYear();
        int LastPeriodInYear(int aYear);
        int LastYear();
    }

    public interface ISelectionGL
    {
        void SetParameter(IParameter parameter);
        ISelectionDTM First { get; }
        ISelectionDTM Last { get; }
        ISelectionUDF MasterUDF { get; }
        ISelectionUDF DetailUDF { get; }
    }

    public interface ISelectionAP
    {
        void SetParameter(IParameter parameter);
        DateTime DetailCheckDate { get; set; }
    }

    public interface ISelectionAR
    {
        void SetParameter(IParameter parameter);
        DateTime DetailCheckDate { get; set; }
    }

    public interface ISelectionC { void SetParameter(IParameter parameter); }
    public interface ISelectionCE { void SetParameter(IParameter parameter); }
    public interface ISelectionD { void SetParameter(IParameter parameter); }
    public interface ISelectionDE { void SetParameter(IParameter parameter); }
    public interface ISelectionLA { void SetParameter(IParameter parameter); }
    public interface ISelectionJ { void SetParameter(IParameter parameter); }
    public interface ISelectionJE { void SetParameter(IParameter parameter); }
    public interface ISelectionJD { void SetParameter(IParameter parameter); }
    public interface ISelectionTC { void SetParameter(IParameter parameter); }
    public interface ISelectionUN { void SetParameter(IParameter parameter); }
    public interface ISelectionUG { void SetParameter(IParameter parameter); }
    public interface ISelectionP { void SetParameter(IParameter parameter); }

    public interface ISelectionFLD
    {
        void SetParameter(IParameter parameter);
        int Index { get; set; }
        string Description { get; set; }
    }

    public interface ISelectionDTM
    {
        void SetParameter(IParameter parameter);
        DateTime Date { get; set; }
        int FinancialYear { get; set; }
        int FinancialPeriod { get; set; }
    }

    public interface ISelectionUDF
    {
        void SetParameter(IParameter parameter);
        ISelectionFLD Field1 { get; }
        ISelectionFLD Field2 { get; }
        ISelectionFLD Field3 { get; }
    }

    public interface ISelectionDIM
    {
        void SetParameter(IParameter parameter);
        ISelectionFLD Dimension1 { get; }
        ISelectionFLD Dimension2 { get; }
        ISelectionFLD Dimension3 { get; }
        ISelectionFLD Dimension4 { get; }
        ISelectionFLD Dimension5 { get; }
        ISelectionFLD Dimension6 { get; }
        ISelectionFLD Dimension7 { get; }
        ISelectionFLD Dimension8 { get; }
        ISelectionFLD Dimension9 { get; }
        ISelectionFLD Dimension10 { get; }
    }
}
