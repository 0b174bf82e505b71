using System;

namespace TALDAVIA.DC
{
    /// <summary>
    /// The kind of value a parameter holds, and so the editor the wizard shows for it. The plug-ins
    /// were written against several versions of this list; an older name is an alias of the
    /// member it means.
    /// </summary>
    public enum ParameterType
    {
        Text = 0,
        Password,
        /// <summary>Value is an int index into Default, an IList of strings.</summary>
        Select,
        SelectIndex,
        Number,
        Boolean,
        Date,
        FileName,
        Directory,
        Country,
        Link,
        ViewColumn,
        /// <summary>A grid of rows taken from a list parameter; Value is the chosen row.</summary>
        DataSourceItem,
        DataSourceQuery,
        /// <summary>The entities to extract; the wizard has no editor for it.</summary>
        EntitySelection,

        String = Text,
        StringEditable = Text,
        Server = Text,
        ServerComboBox = Text,
        SqlServer = Text,
        ComputerName = Text,
        FilePath = Text,
        Database = Text,
        Databases = Text,
        DatabaseComboBox = Text,
        SqlDatabase = Text,
        SecureString = Password,
        StringList = Select,
        List = Select,
        DropDownList = Select,
        Option = Select,
        SetOfConstants = Select,
        StringSet = Select,
        CustomRadioGroup = Select,
        Dimension = SelectIndex,
        Int = Number,
        Int32 = Number,
        Integer = Number,
        NumberLong = Number,
        NumberRange = Number,
        RangedNumber = Number,
        Bool = Boolean,
        BooleanAsComboBox = Boolean,
        MasterCheckBox = Boolean,
        DateTime = Date,
        SimpleDate = Date,
        File = FileName,
        Folder = Directory,
        ObjectList = DataSourceItem,
        CompanyList = DataSourceItem,
        Companies = DataSourceItem,
        DependentObjectList = DataSourceItem,
        ClientList = DataSourceItem,
        JDE_Companies = DataSourceItem,
        JDE_LeadingLedger = DataSourceItem,
        SegmentList = DataSourceItem,
        SAPLeadingLedgerList = DataSourceItem,
        Data = DataSourceItem,
        Dynamic = DataSourceItem,
        FilteredMulti = DataSourceItem,
        MultiSelectDropDown = DataSourceItem,
        MultipleCheckList = DataSourceItem,
        UnspecifiedList = DataSourceItem,
        Bits = EntitySelection,
        EntityFlags = EntitySelection,
        Entities = EntitySelection,
        EntityComplexList = EntitySelection,
        Object = EntitySelection
    }

    /// <summary>
    /// Where a parameter is applied: Connection.SetParameter maps Connection parameters onto the
    /// connection, Selection.SetParameter routes Selection parameters to the selection. Older names
    /// are aliases of the one they mean.
    /// </summary>
    public enum ParameterScope
    {
        Unknown = 0,
        Connection = 1,
        Selection = 2,

        Connector = Connection,
        Database = Connection,
        File = Connection,
        Global = Connection,
        Instance = Connection,
        Session = Connection,
        System = Connection,
        DataSource = Selection,
        Company = Selection,
        ConnectionAndSelection = Selection,
        Entities = Selection,
        Entity = Selection,
        Job = Selection,
        Runtime = Selection,
        User = Selection
    }

    /// <summary>
    /// Hints a plug-in attaches to a parameter; the base does not read them.
    /// </summary>
    [Flags]
    public enum SelectionFlags
    {
        Empty = 0,
        AccountsPayable = 0x00001,
        AccountsReceivable = 0x00002,
        Balance = 0x00004,
        CodesTitles = 0x00008,
        EntryNeeded = 0x00010,
        Filter = 0x00020,
        IsTriState = 0x00040,
        IsVisible = 0x00080,
        Journal = 0x00100,
        Ledger = 0x00200,
        Opening = 0x00400,
        PeriodsDataEntry = 0x00800,
        Purchase = 0x01000,
        Sales = 0x02000,
        StartPeriod = 0x04000,
        ToDateNeeded = 0x08000,
        All = 0x0FFFF
    }

    public enum PeriodType
    {
        Unknown = 0,
        Regular = 1,
        OpeningBalance = 2,
        Closing = 3,
        Year = 4,
        DataEntry = 5,
        Date = 6,

        Financial = Regular,
        FiscaalJaar = Regular,
        Month = Regular,
        Monthly = Regular,
        NormalPeriod = Regular,
        OpeningsBalance = OpeningBalance,
        OpenClose = Closing
    }

    public enum JournalType
    {
        Unknown = 0,
        General = 1,
        Bank = 2,
        Cash = 3,
        Sales = 4,
        Purchase = 5,
        Memorial = 6,
        Other = 7,

        Normal = General,
        Central = General,
        GeneralJournalEntry = General,
        FinancialEntry = Bank,
        Sale = Sales,
        SalesEntry = Sales,
        Accountsreceivable = Sales,
        Debit = Sales,
        Purchases = Purchase,
        PurchaseEntry = Purchase,
        Accountspayable = Purchase,
        Credit = Purchase,
        Miscellaneous = Memorial,
        O = Other,
        DeleteTheJournalOfManuellJournalSomehow = Unknown
    }

    public enum LedgerAccountType
    {
        Unknown = 0,
        Balance = 1,
        ProfitAndLoss = 2,

        BalanceSheet = Balance,
        Ballance = Balance,
        Standard = Balance,
        IncomeStatement = ProfitAndLoss,
        Profit = ProfitAndLoss,
        ProfitAndLossAccount = ProfitAndLoss,
        ProfitLoss = ProfitAndLoss,
        ProfitOrLoss = ProfitAndLoss,
        Profit_and_Loss = ProfitAndLoss,
        Result = ProfitAndLoss,
        NoType = Unknown,
        DeleteTheSubledgerSomehow = Unknown
    }
}
