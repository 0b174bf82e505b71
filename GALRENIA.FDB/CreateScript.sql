-- Tables of the FDB database. The writer builds each INSERT from the column list of its table
-- (SELECT * ... WHERE 1 = 0) and sets the values by column name.

CREATE TABLE AccountsPayable (
    AccountsPayableID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    CreditorCode TEXT,
    InvoiceNumber TEXT,
    InvoiceDate DATETIME,
    DueDate DATETIME,
    InvoiceAmount NUMERIC,
    OpenAmount NUMERIC,
    AccountsPayableDescription TEXT,
    CompanyUserCode TEXT,
    FinancialYearAndPeriod TEXT,
    CurrencyCode TEXT,
    InvoiceAmountCurrency NUMERIC,
    OpenAmountCurrency NUMERIC,
    ImportBatchID INTEGER
);

CREATE TABLE AccountsReceivable (
    AccountsReceivableID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    DebtorCode TEXT,
    InvoiceNumber TEXT,
    InvoiceDate DATETIME,
    DueDate DATETIME,
    InvoiceAmount NUMERIC,
    OpenAmount NUMERIC,
    AccountsReceivableDescription TEXT,
    CompanyUserCode TEXT,
    FinancialYearAndPeriod TEXT,
    CurrencyCode TEXT,
    InvoiceAmountCurrency NUMERIC,
    OpenAmountCurrency NUMERIC,
    ImportBatchID INTEGER
);

CREATE TABLE Creditor (
    CreditorID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    CreditorName TEXT,
    Address TEXT,
    ZipCode TEXT,
    City TEXT,
    Country TEXT,
    Telephone TEXT,
    Fax TEXT,
    Email TEXT,
    BankAccount1 TEXT,
    BankAccount2 TEXT,
    TermsOfPayment TEXT,
    VATnumber TEXT
);

CREATE TABLE CreditorEntry (
    CreditorEntryID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    CreditorCode TEXT,
    JournalCode TEXT,
    FinancialYearAndPeriod TEXT,
    InvoiceNumber TEXT,
    InvoiceDate DATETIME,
    DueDate DATETIME,
    EntryDate DATETIME,
    CreditorEntryDescription TEXT,
    Reference TEXT,
    NettAmount NUMERIC,
    VatAmount NUMERIC,
    ReductionAmount NUMERIC,
    TotalAmount NUMERIC,
    CompanyUserCode TEXT,
    SysMutationTypeID INTEGER,
    ImportBatchID INTEGER
);

CREATE TABLE Debtor (
    DebtorID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    DebtorName TEXT,
    Address TEXT,
    ZipCode TEXT,
    City TEXT,
    Country TEXT,
    Telephone TEXT,
    Fax TEXT,
    Email TEXT,
    BankAccount1 TEXT,
    BankAccount2 TEXT,
    TermsOfPayment TEXT,
    VATnumber TEXT
);

CREATE TABLE DebtorEntry (
    DebtorEntryID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    DebtorCode TEXT,
    JournalCode TEXT,
    FinancialYearAndPeriod TEXT,
    InvoiceNumber TEXT,
    InvoiceDate DATETIME,
    DueDate DATETIME,
    EntryDate DATETIME,
    DebtorEntryDescription TEXT,
    Reference TEXT,
    NettAmount NUMERIC,
    VatAmount NUMERIC,
    ReductionAmount NUMERIC,
    TotalAmount NUMERIC,
    CompanyUserCode TEXT,
    SysMutationTypeID INTEGER,
    ImportBatchID INTEGER
);

CREATE TABLE LedgerAccount (
    LedgerAccountID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    LedgerAccountName TEXT,
    SysLedgerAccountTypeID INTEGER,
    LeadReference TEXT,
    LeadCrossReference TEXT
);

CREATE TABLE Journal (
    JournalID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    JournalName TEXT,
    SysJournalTypeID INTEGER,
    LedgerAccountCode TEXT
);

CREATE TABLE JournalEntry (
    JournalEntryID INTEGER PRIMARY KEY,
    JournalEntryTypeID INTEGER,
    CompanyID INTEGER,
    LedgerAccountCode TEXT,
    JournalCode TEXT,
    FinancialYearAndPeriod TEXT,
    JournalEntryNumber TEXT,
    EntryDate DATETIME,
    EffectiveDate DATETIME,
    JournalEntryDescription TEXT,
    DebitAmount NUMERIC,
    CreditAmount NUMERIC,
    VatAmount NUMERIC,
    VatCode TEXT,
    VatBasePercentage NUMERIC,
    DebtorCode TEXT,
    CreditorCode TEXT,
    CompanyUserCode TEXT,
    ImportBatchID INTEGER,
    InvoiceNumber TEXT,
    DocumentDate DATETIME,
    DimensionCode1 TEXT,
    DimensionCode2 TEXT,
    DimensionCode3 TEXT,
    DimensionCode4 TEXT,
    DimensionCode5 TEXT,
    DimensionCode6 TEXT,
    DimensionCode7 TEXT,
    DimensionCode8 TEXT,
    DimensionCode9 TEXT,
    DimensionCode10 TEXT
);

CREATE TABLE VATCode (
    VATCodeID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    VATCodeName TEXT,
    Percentage NUMERIC,
    LedgerAccountPayableVAT TEXT,
    LedgerAccountReceivableVAT TEXT
);

CREATE TABLE FinancialPeriod (
    FinancialPeriodID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    FinancialYearAndPeriod INTEGER,
    StartDate DATETIME,
    EndDate DATETIME
);

CREATE TABLE CompanyUser (
    CompanyUserID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    CompanyUserName TEXT
);

CREATE TABLE CompanyUserGroupUser (
    CompanyUserGroupUserID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    CompanyUserCode TEXT,
    CompanyUserGroupCode TEXT
);

CREATE TABLE Dimension1 (
    Dimension1ID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    Dimension1Name TEXT
);

CREATE TABLE Dimension2 (
    Dimension2ID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    Dimension2Name TEXT
);

CREATE TABLE Dimension3 (
    Dimension3ID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    Dimension3Name TEXT
);

CREATE TABLE Dimension4 (
    Dimension4ID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    Dimension4Name TEXT
);

CREATE TABLE Dimension5 (
    Dimension5ID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    Dimension5Name TEXT
);

CREATE TABLE Dimension6 (
    Dimension6ID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    Dimension6Name TEXT
);

CREATE TABLE Dimension7 (
    Dimension7ID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    Dimension7Name TEXT
);

CREATE TABLE Dimension8 (
    Dimension8ID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    Dimension8Name TEXT
);

CREATE TABLE Dimension9 (
    Dimension9ID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    Dimension9Name TEXT
);

CREATE TABLE Dimension10 (
    Dimension10ID INTEGER PRIMARY KEY,
    CompanyID INTEGER,
    Code TEXT,
    Dimension10Name TEXT
);

CREATE TABLE GeneralData (
    PlugInId INTEGER PRIMARY KEY,
    PlugInName TEXT,
    PlugSpecificMessage TEXT,
    CustomerNr TEXT,
    CustomerName TEXT,
    ExportDateTime DATETIME,
    AdminNr TEXT,
    AdminName TEXT,
    FinancialYearFrom INTEGER,
    FinancialYearTill INTEGER,
    FinancialPeriodFrom INTEGER,
    FinancialPeriodTill INTEGER,
    CheckNumber INTEGER,
    ComputerName TEXT,
    PeilDatumOpenAccounts DATETIME,
    ConnectorVersie TEXT,
    DecimalSeparator TEXT,
    Dimension1 TEXT,
    Dimension2 TEXT,
    Dimension3 TEXT,
    Dimension4 TEXT,
    Dimension5 TEXT,
    Dimension6 TEXT,
    Dimension7 TEXT,
    Dimension8 TEXT,
    Dimension9 TEXT,
    Dimension10 TEXT,
    IsLedgerAccountsSelected BOOLEAN,
    IsAccountsPayableSelected BOOLEAN,
    IsAccountsReceivableSelected BOOLEAN,
    IsCreditorEntriesSelected BOOLEAN,
    IsCreditorsSelected BOOLEAN,
    IsDebtorEntriesSelected BOOLEAN,
    IsDebtorsSelected BOOLEAN,
    IsJournalEntriesSelected BOOLEAN,
    IsJournalEntryDimensionsSelected BOOLEAN,
    IsJournalsSelected BOOLEAN,
    IsPeriodsSelected BOOLEAN,
    IsTaxCodesSelected BOOLEAN,
    IsUserGroupsSelected BOOLEAN,
    IsUsersSelected BOOLEAN
);
