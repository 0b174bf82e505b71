/*
 * Declares the enums shared by this namespace: AP/AR side, entry kind, creditor or debtor, and the
 * entity flags held in Selection.Entities. The flags enum gives each entity one bit and adds many
 * alias and combined names that map onto those bits.
 */
using System;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Unknown is -1 rather than 0, so default(AccountPayableReceivableType) is AccountPayable.
    /// </summary>
    public enum AccountPayableReceivableType
    {
        AccountPayable = 0,
        AccountReceivable = 1,
        Unknown = -1
    }

    public enum CreditorDebtorEntryType
    {
        Unknown = 0,
        Invoice = 1,
        Payment = 2,
        CreditNote = 3,
        Other = 4,
        BalanceEntry = 5,
        Closing = 6,

        /// <summary>
        /// These aliases share values with the members above, so a switch cannot list both an alias
        /// and its target. Enum.ToString of such a value may print either name.
        /// </summary>
        Normal = Invoice,
        Transaction = Invoice,
        Debit = Invoice,
        Credit = Payment,
        Receipt = Payment,
        ManualPayment = Payment,
        PartialPayment = Payment
    }

    /// <summary>
    /// No member has value 0, so default(CreditorDebtorType) is an unnamed value rather than
    /// Unknown.
    /// </summary>
    public enum CreditorDebtorType
    {
        Unknown = -1,
        Creditor = 1,
        Debtor = 2
    }

    /// <summary>
    /// Each base entity owns one bit from 0x1 to 0x2000, so the fourteen base flags combine freely
    /// and All is 0x3FFF.
    /// </summary>
    [Flags]
    public enum EntitySelectionFlags
    {
        AccountsPayable = 0x00000001,
        AccountsReceivable = 0x00000002,
        Creditors = 0x00000004,
        CreditorEntries = 0x00000008,
        Debtors = 0x00000010,
        DebtorEntries = 0x00000020,
        LedgerAccounts = 0x00000040,
        Journals = 0x00000080,
        JournalEntries = 0x00000100,
        JournalEntryDimensions = 0x00000200,
        TaxCodes = 0x00000400,
        UserNames = 0x00000800,
        UserGroupNames = 0x00001000,
        Periods = 0x00002000,

        // Names used by the plug-ins, each standing for the entities its data gives; a name for
        // data that no reader yields is 0, and the "all" names are the union of the 14 flags.
        All = 0x00003FFF,
        /// <summary>
        /// Case-variant duplicates such as ALL and All let case-sensitive Enum.Parse accept both
        /// spellings for the same value.
        /// </summary>
        ALL = All,
        AllEntities = All,
        ExtractAllEntities = All,
        AccountPayable = AccountsPayable,
        AccountReceivable = AccountsReceivable,
        Creditor = Creditors,
        CreditorEntry = CreditorEntries,
        Debtor = Debtors,
        DebtorEntry = DebtorEntries,
        LedgerAccount = LedgerAccounts,
        Journal = Journals,
        JournalEntry = JournalEntries,
        JournalEntryDimension = JournalEntryDimensions,
        JournalEntryDim = JournalEntryDimensions,
        TaxCode = TaxCodes,
        User = UserNames,
        Users = UserNames,
        UserGroups = UserGroupNames,
        Period = Periods,
        PERIOD = Periods,
        AccountingPeriod = Periods,
        FinancialPeriod = Periods,
        CompanyCalendar = Periods,
        Account = LedgerAccounts,
        Accounts = LedgerAccounts,
        AccountCharts = LedgerAccounts,
        GLAccount = LedgerAccounts,
        COAccounts = LedgerAccounts,
        ChartAccountsBalance = LedgerAccounts,
        CompanyLedger = LedgerAccounts,
        AAAJournals = Journals,
        GLJournals = Journals,
        JournalTypes = Journals,
        CompanyFiscalTypes = Journals,
        JournalRecord = JournalEntries,
        Transactions = JournalEntries,
        Entries = JournalEntries,
        Balance = JournalEntries,
        BalanceItem = JournalEntries,
        CompanyBalance = JournalEntries,
        ApplicationTransactions = JournalEntries,
        MemorialJournalEntries = JournalEntries,
        StartingJournalEntries = JournalEntries,
        ErroneousJournalEntries = JournalEntries,
        SalaryEntries = JournalEntries,
        Dimension = JournalEntryDimensions,
        Dimensions = JournalEntryDimensions,
        Dim1Save = JournalEntryDimensions,
        Dim2Save = JournalEntryDimensions,
        Dim3Save = JournalEntryDimensions,
        Dim4Save = JournalEntryDimensions,
        Dim5Save = JournalEntryDimensions,
        Dim6Save = JournalEntryDimensions,
        Dim7Save = JournalEntryDimensions,
        Dim8Save = JournalEntryDimensions,
        Project = JournalEntryDimensions,
        Projects = JournalEntryDimensions,
        ProjectGroup = JournalEntryDimensions,
        Department = JournalEntryDimensions,
        BranchOffice = JournalEntryDimensions,
        CompanyCostCenters = JournalEntryDimensions,
        CompanyProjects = JournalEntryDimensions,
        VatCode = TaxCodes,
        VatCodes = TaxCodes,
        VatLedgerAccounts = TaxCodes,
        AccountVatLink = TaxCodes,
        Customer = Debtors,
        Customers = Debtors,
        Supplier = Creditors,
        Suppliers = Creditors,
        /// <summary>
        /// A combined name sets several bits, so HasFlag(Relation) is true only when both Debtors
        /// and Creditors are set.
        /// </summary>
        Relation = Debtors | Creditors,
        Address = Debtors | Creditors,
        CustomerBalance = AccountsReceivable | DebtorEntries,
        CustomerLedgerAccounts = AccountsReceivable | DebtorEntries,
        SalesInvoices = AccountsReceivable | DebtorEntries,
        DocumentsSales = AccountsReceivable | DebtorEntries,
        SupplierBalance = AccountsPayable | CreditorEntries,
        SupplierLedgerAccounts = AccountsPayable | CreditorEntries,
        PurchaseInvoices = AccountsPayable | CreditorEntries,
        DocumentsPurchase = AccountsPayable | CreditorEntries,
        /// <summary>
        /// Equals 0x1 | 0x2 | 0x8 | 0x20 = 0x2B: both ledgers and both entry lists.
        /// </summary>
        Invoice = AccountsPayable | AccountsReceivable | CreditorEntries | DebtorEntries,
        Invoices = Invoice,
        Documents = Invoice,
        /// <summary>
        /// 0x8 | 0x20 = 0x28, the two entry lists without the ledgers.
        /// </summary>
        Payment = CreditorEntries | DebtorEntries,
        Matching = Payment,
        Modules = Invoice,
        /// <summary>
        /// Invoice 0x2B plus Creditors 0x4 and Debtors 0x10 gives 0x3F, the six lowest bits.
        /// </summary>
        APAR = Invoice | Creditors | Debtors,
        // Ledger, subledger and standing data of an auditfile.
        GL = LedgerAccounts | Journals | JournalEntries | JournalEntryDimensions | TaxCodes | Periods,
        /// <summary>
        /// Unlike GL (0x27C0), this name covers only accounts, journals and dimensions, 0x2C0,
        /// without entries, tax codes or periods.
        /// </summary>
        GeneralLedger = LedgerAccounts | Journals | JournalEntryDimensions,
        SL = APAR,
        ST = UserNames | UserGroupNames,
        General = LedgerAccounts | Journals | TaxCodes | Creditors | Debtors | UserNames | UserGroupNames,
        /// <summary>
        /// JournalEntries 0x100 plus Invoice 0x2B gives 0x12B.
        /// </summary>
        Transaction = JournalEntries | Invoice,
        Administration = Periods | TaxCodes | UserNames | UserGroupNames,
        MasterData = Creditors | Debtors | Journals | TaxCodes | Periods | JournalEntryDimensions,
        CompanyStatics = Creditors | CreditorEntries | Debtors | DebtorEntries | Journals | TaxCodes | UserNames | UserGroupNames,
        /// <summary>
        /// Zero-valued names set no bits: HasFlag(ST22) and (x &amp; ST22) == ST22 are true for
        /// every value, so only a test for equality with 0 detects them.
        /// </summary>
        ST22 = 0,
        MJA = 0,
        Budgets = 0,
        CompanyBudget = 0,
        Currencies = 0,
        Exchangerates = 0,
        ParityRate = 0,
        Conversion = 0,
        Items = 0,
        Item = 0,
        ItemTransactions = 0,
        InventoryBalance = 0,
        InventoryItem = 0,
        StockCount = 0,
        StockMutation = 0,
        Products = 0,
        Orders = 0,
        OrderLines = 0,
        InvoiceLines = 0,
        PurchaseOrder = 0,
        PaymentTerm = 0,
        PayTerm = 0,
        Parameters = 0,
        Units = 0,
        /// <summary>
        /// APAR 0x3F plus 0x40, 0x80, 0x100, 0x200 and 0x800 gives 0xBFF.
        /// </summary>
        DataCopy = APAR | LedgerAccounts | Journals | JournalEntries | JournalEntryDimensions | UserNames,
        /// <summary>
        /// 0x40 | 0x200 | 0x800 | 0x1000 gives 0x1A40.
        /// </summary>
        Custom = LedgerAccounts | JournalEntryDimensions | UserNames | UserGroupNames
    }
}
