using System;
using System.Collections.Generic;

namespace TALDAVIA.DC
{
    /// <summary>
    /// An open invoice of a creditor or debtor at the selection's check date.
    /// </summary>
    public class AccountPayableReceivable
    {
        public string InvoiceNumber { get; set; }
        public string Description { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime InvoiceDueDate { get; set; }
        public int FinancialYear { get; set; }
        public int FinancialPeriod { get; set; }
        public decimal InvoiceAmount { get; set; }
        public decimal InvoiceOpenAmount { get; set; }
        public decimal InvoiceVatAmount { get; set; }
        public string CurrencyCode { get; set; }
        public decimal CurrencyInvoiceAmount { get; set; }
        public decimal CurrencyInvoiceOpenAmount { get; set; }
        public decimal CurrencyInvoiceVatAmount { get; set; }
        public string UserID { get; set; }
    }

    public class AccountPayable : AccountPayableReceivable
    {
        public static readonly AccountPayable Empty = new AccountPayable();

        public string CreditorID { get; set; }
    }

    public class AccountReceivable : AccountPayableReceivable
    {
        public static readonly AccountReceivable Empty = new AccountReceivable();

        public string DebtorID { get; set; }
    }

    public class CreditorDebtor
    {
        public string ID { get; set; }
        public string CompanyName { get; set; }
        public Address StreetAddress { get; set; }
        public Address PostalAddress { get; set; }
        public string Telephone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string Website { get; set; }
        public string VATNumber { get; set; }
        public DateTime VATVerificationDate { get; set; }
        public string TermsOfPayment { get; set; }
        public List<string> BankAccount { get; private set; }

        public CreditorDebtor()
        {
            StreetAddress = new Address();
            PostalAddress = new Address();
            BankAccount = new List<string>();
        }
    }

    public class Creditor : CreditorDebtor
    {
        public static readonly Creditor Empty = new Creditor();
    }

    public class Debtor : CreditorDebtor
    {
        public static readonly Debtor Empty = new Debtor();
    }

    /// <summary>
    /// One invoice or payment line of a creditor or debtor.
    /// </summary>
    public class CreditorDebtorEntry
    {
        public string JournalID { get; set; }
        public int FinancialYear { get; set; }
        public int FinancialPeriod { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime InvoiceDate { get; set; }
        public DateTime DueDate { get; set; }
        public DateTime EntryDate { get; set; }
        public string Description { get; set; }
        public string Reference { get; set; }
        public decimal NettAmount { get; set; }
        public decimal VatAmount { get; set; }
        public decimal ReductionAmount { get; set; }
        public decimal TotalAmount { get; set; }
        public string UserID { get; set; }
        public CreditorDebtorEntryType Type { get; set; }
    }

    public class CreditorEntry : CreditorDebtorEntry
    {
        public static readonly CreditorEntry Empty = new CreditorEntry();

        public string CreditorID { get; set; }
    }

    public class DebtorEntry : CreditorDebtorEntry
    {
        public static readonly DebtorEntry Empty = new DebtorEntry();

        public string DebtorID { get; set; }
    }

    public class LedgerAccount
    {
        public static readonly LedgerAccount Empty = new LedgerAccount();

        public string ID { get; set; }
        public string Description { get; set; }
        public LedgerAccountType Type { get; set; }
        public string LeadReference { get; set; }
        public string LeadCrossReference { get; set; }
    }

    public class Journal
    {
        public static readonly Journal Empty = new Journal();

        public string ID { get; set; }
        public string Description { get; set; }
        public JournalType Type { get; set; }
        public string LedgerAccountID { get; set; }
    }

    public class JournalEntry
    {
        public static readonly JournalEntry Empty = new JournalEntry();

        public string ID { get; set; }
        public string JournalID { get; set; }
        public string LedgerAccountID { get; set; } = string.Empty;
        public int FinancialYear { get; set; }
        public int FinancialPeriod { get; set; }
        public DateTime EntryDate { get; set; }
        public DateTime EffectiveDate { get; set; }
        public DateTime DocumentDate { get; set; }
        public string Description { get; set; }
        public string InvoiceNumber { get; set; }
        public decimal DebitAmount { get; set; }
        public decimal CreditAmount { get; set; }
        public string VATCode { get; set; }
        public string VATPercentage { get; set; }
        public decimal VATAmount { get; set; }
        public string CreditorID { get; set; }
        public string DebtorID { get; set; }
        public string UserID { get; set; }
        public List<JournalEntryDimension> Dimensions { get; private set; }

        public JournalEntry()
        {
            Dimensions = new List<JournalEntryDimension>();
        }
    }

    /// <summary>
    /// One value of an analysis dimension; Dimension is 1-based, so dimension 1 is the first of the
    /// company's DimensionNames.
    /// </summary>
    public class JournalEntryDimension
    {
        public static readonly JournalEntryDimension Empty = new JournalEntryDimension();

        public int Dimension { get; set; }
        public string ID { get; set; }
        public string Description { get; set; }
        public string Value { get; set; }
    }

    public class TaxCode
    {
        public static readonly TaxCode Empty = new TaxCode();

        public string ID { get; set; }
        public string Description { get; set; }
        public double Percentage { get; set; }
        public string LedgerAccountPayable { get; set; }
        public string LedgerAccountReceivable { get; set; }
    }

    public class User
    {
        public static readonly User Empty = new User();

        public string ID { get; set; }
        public string Name { get; set; }
        public IList<string> Groups { get; set; }

        public User()
        {
            Groups = new List<string>();
        }
    }

    public class UserGroup
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class UserRight
    {
    }
}
