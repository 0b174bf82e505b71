using System;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Unknown is -1 so that 0 stays payables.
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
        Payment = 2
    }

    /// <summary>
    /// No member has value 0, so default(CreditorDebtorType) is none of the named values.
    /// </summary>
    public enum CreditorDebtorType
    {
        Unknown = -1,
        Creditor = 1,
        Debtor = 2
    }

    /// <summary>
    /// One bit per entity, so entities can be combined. No 0 member exists for "none".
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
        Periods = 0x00002000
    }
}
