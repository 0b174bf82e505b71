using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;

namespace TALDAVIA.DC
{
  /// <summary>
  /// Reads one unit (administration) of an AFAS Profit database: the chart of accounts
  /// AfasFiLedgerAccount, the unit's journals AfasFiJournal, its entry lines AfasFiMutation (with
  /// their dimension allocation AfasFiDimEntry), the VAT codes AfasFiVat, the debtors
  /// AfasKnSalRelation and creditors AfasKnPurRelation, the axis values AfasFiDimension and the
  /// unit's period table. Entries are those of the selected years and periods; with period 0
  /// selected, the balance accounts' totals of the years before come first, dated dateopenbal.
  /// Open items are the invoices on the debtor (AfasFiCollective 1) and creditor (2) collective
  /// accounts whose lines up to dateapar do not add up to zero.
  /// </summary>
  public class Afas2008CompanyReader : ICompanyReader, IDisposable
  {
    private const int CommandTimeoutSeconds = 1200;
    private const string OpeningBalanceJournal = "TALDAVIA";

    private readonly Afas2008Company _company;
    private readonly string _connStr;
    private readonly ImportProgressCallback _progressCallback;

    public ISelection Selection { get; private set; }

    #region Constructor
    public Afas2008CompanyReader(ISelection selection, ImportProgressCallback progressCallback)
    {
      Selection = selection;
      _company = (Afas2008Company)selection.Company;
      _connStr = _company.Connection.ConnectionString;
      _progressCallback = progressCallback;
      // Nothing else reads the unit's period table, so it is read here once for the company.
      if (_company.Periods.Count == 0)
      {
        _company.ReadPeriodTable();
      }
    }
    #endregion

    #region Public methods
    public IEnumerable<AccountPayable> ReadAccountsPayable()
    {
      foreach (AccountPayableReceivable item in ReadOpenItems("AfasFiCreditorId", 2, () => new AccountPayable()))
      {
        yield return (AccountPayable)item;
      }
    }

    public IEnumerable<AccountReceivable> ReadAccountsReceivable()
    {
      foreach (AccountPayableReceivable item in ReadOpenItems("AfasFiDebtorId", 1, () => new AccountReceivable()))
      {
        yield return (AccountReceivable)item;
      }
    }

    public IEnumerable<Creditor> ReadCreditors()
    {
      foreach (CreditorDebtor creditor in ReadRelations("AfasKnPurRelation", "AfasKnCreditorId", () => new Creditor()))
      {
        yield return (Creditor)creditor;
      }
    }

    public IEnumerable<Debtor> ReadDebtors()
    {
      foreach (CreditorDebtor debtor in ReadRelations("AfasKnSalRelation", "AfasKnDebtorId", () => new Debtor()))
      {
        yield return (Debtor)debtor;
      }
    }

    /// <summary>
    /// AFAS keeps the debtor and creditor lines among the entries; they are not read apart.
    /// </summary>
    public IEnumerable<CreditorEntry> ReadCreditorEntries()
    {
      yield break;
    }

    public IEnumerable<DebtorEntry> ReadDebtorEntries()
    {
      yield break;
    }

    public IEnumerable<LedgerAccount> ReadLedgerAccounts()
    {
      using (SqlConnection con = new SqlConnection(_connStr))
      {
        con.Open();
        SqlCommand cmd = CreateCommand(con, "SELECT AfasFiAccountNo, AfasFiDescription, AfasFiBalance FROM AfasFiLedgerAccount ORDER BY AfasFiAccountNo");
        using (SqlDataReader rdr = cmd.ExecuteReader())
        {
          while (rdr.Read())
          {
            yield return new LedgerAccount
            {
              ID = GetString(rdr["AfasFiAccountNo"]).Trim(),
              Description = GetString(rdr["AfasFiDescription"]).Trim(),
              // AfasFiBalance 1 is a balance sheet account, 0 profit and loss.
              Type = GetInt(rdr["AfasFiBalance"]) == 1 ? LedgerAccountType.BalanceSheet : LedgerAccountType.ProfitAndLoss
            };
          }
        }
      }
    }

    public IEnumerable<Journal> ReadJournals()
    {
      // The journal of the opening balance entries made below.
      if (Selection.General.ImportOpeningBalance)
      {
        yield return new Journal { ID = OpeningBalanceJournal, Type = JournalType.Memorial, Description = "Opening balance", LedgerAccountID = string.Empty };
      }

      using (SqlConnection con = new SqlConnection(_connStr))
      {
        con.Open();
        SqlCommand cmd = CreateCommand(con,
          @"SELECT AfasFiJournalId, AfasFiDescription, AfasFiJournalType, AfasFiAccountNo
              FROM AfasFiJournal
             WHERE AfasFiUnitId = @unitId
             ORDER BY AfasFiJournalId");
        cmd.Parameters.AddWithValue("@unitId", _company.ID);
        using (SqlDataReader rdr = cmd.ExecuteReader())
        {
          while (rdr.Read())
          {
            yield return new Journal
            {
              ID = GetString(rdr["AfasFiJournalId"]).Trim(),
              Description = GetString(rdr["AfasFiDescription"]).Trim(),
              Type = GetJournalType(GetInt(rdr["AfasFiJournalType"])),
              LedgerAccountID = GetString(rdr["AfasFiAccountNo"]).Trim()
            };
          }
        }
      }
    }

    public IEnumerable<JournalEntry> ReadJournalEntries()
    {
      if (Selection.General.ImportOpeningBalance)
      {
        foreach (JournalEntry openingEntry in ReadJournalEntriesOpeningBalance())
        {
          yield return openingEntry;
        }
      }

      bool importDimensions = (Selection.Entities & EntitySelectionFlags.JournalEntryDimensions) == EntitySelectionFlags.JournalEntryDimensions;
      string dimColumns = string.Empty;
      for (int dim = Afas2008Company.DimensionMinValue + 1; dim <= Afas2008Company.DimensionMaxValue; dim++)
      {
        dimColumns += string.Format(", {0} AS DIM{1}", Afas2008Company._DimensionFieldName[dim], dim);
      }

      using (SqlConnection con = new SqlConnection(_connStr))
      {
        con.Open();
        SqlCommand cmd = CreateCommand(con, string.Format(
          @"SELECT m.AfasFiEntryNo, m.AfasFiJournalId, m.AfasFiAccountNo, m.AfasFiYear, m.AfasFiPeriod, m.AfasFiEntryDate,
                   m.AfasFiDocDate, m.AfasFiDescription, m.AfasFiInvoiceId, m.AfasFiAmtDebit, m.AfasFiAmtCredit,
                   m.AfasFiVatCode, m.AfasFiVatAmount, t.AfasFiPercentage, m.AfasFiDebtorId, m.AfasFiCreditorId, m.AfasKnUserId{0}
              FROM AfasFiMutation m
              LEFT JOIN AfasFiVat t ON t.AfasFiVatCode = m.AfasFiVatCode
              LEFT JOIN AfasFiDimEntry dim ON dim.AfasFiUnitId = m.AfasFiUnitId AND dim.AfasFiEntryNo = m.AfasFiEntryNo AND dim.AfasFiSeqNo = m.AfasFiSeqNo
             WHERE m.AfasFiUnitId = @unitId AND m.AfasFiYear * 1000 + m.AfasFiPeriod BETWEEN @yearPeriodFirst AND @yearPeriodLast
             ORDER BY m.AfasFiYear, m.AfasFiPeriod, m.AfasFiEntryNo, m.AfasFiSeqNo",
          importDimensions ? dimColumns : string.Empty));
        cmd.Parameters.AddWithValue("@unitId", _company.ID);
        cmd.Parameters.AddWithValue("@yearPeriodFirst", Selection.General.FirstYear() * 1000 + Selection.General.FirstPeriodInYear(Selection.General.FirstYear()));
        cmd.Parameters.AddWithValue("@yearPeriodLast", Selection.General.LastYear() * 1000 + Selection.General.LastPeriodInYear(Selection.General.LastYear()));
        using (SqlDataReader rdr = cmd.ExecuteReader())
        {
          while (rdr.Read())
          {
            JournalEntry entry = new JournalEntry
            {
              ID = GetString(rdr["AfasFiEntryNo"]).Trim(),
              JournalID = GetString(rdr["AfasFiJournalId"]).Trim(),
              LedgerAccountID = GetString(rdr["AfasFiAccountNo"]).Trim(),
              FinancialYear = GetInt(rdr["AfasFiYear"]),
              FinancialPeriod = GetInt(rdr["AfasFiPeriod"]),
              EntryDate = GetDateTime(rdr["AfasFiEntryDate"]),
              EffectiveDate = GetDateTime(rdr["AfasFiEntryDate"]),
              DocumentDate = GetDateTime(rdr["AfasFiDocDate"]),
              Description = GetString(rdr["AfasFiDescription"]).Trim(),
              InvoiceNumber = GetString(rdr["AfasFiInvoiceId"]).Trim(),
              DebitAmount = GetDecimal(rdr["AfasFiAmtDebit"]),
              CreditAmount = GetDecimal(rdr["AfasFiAmtCredit"]),
              VATCode = GetString(rdr["AfasFiVatCode"]).Trim(),
              VATAmount = GetDecimal(rdr["AfasFiVatAmount"]),
              VATPercentage = GetString(rdr["AfasFiPercentage"]),
              DebtorID = GetString(rdr["AfasFiDebtorId"]).Trim(),
              CreditorID = GetString(rdr["AfasFiCreditorId"]).Trim(),
              UserID = GetString(rdr["AfasKnUserId"]).Trim()
            };

            if (importDimensions)
            {
              for (int dim = Afas2008Company.DimensionMinValue + 1; dim <= Afas2008Company.DimensionMaxValue; dim++)
              {
                string value = GetString(rdr["DIM" + dim]).Trim();
                entry.Dimensions.Add(new JournalEntryDimension
                {
                  Dimension = dim,
                  ID = value,
                  Description = DimensionName(dim),
                  Value = value
                });
              }
            }
            yield return entry;
          }
        }
      }
    }

    /// <summary>
    /// The values of the five axes, each under the number of its axis (AfasFiAxisNo).
    /// </summary>
    public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions()
    {
      using (SqlConnection con = new SqlConnection(_connStr))
      {
        con.Open();
        SqlCommand cmd = CreateCommand(con,
          @"SELECT AfasFiAxisNo, AfasFiDimCode, AfasFiDescription
              FROM AfasFiDimension
             WHERE AfasFiAxisNo BETWEEN @first AND @last
             ORDER BY AfasFiAxisNo, AfasFiDimCode");
        cmd.Parameters.AddWithValue("@first", Afas2008Company.DimensionMinValue + 1);
        cmd.Parameters.AddWithValue("@last", Afas2008Company.DimensionMaxValue);
        using (SqlDataReader rdr = cmd.ExecuteReader())
        {
          while (rdr.Read())
          {
            string code = GetString(rdr["AfasFiDimCode"]).Trim();
            string name = GetString(rdr["AfasFiDescription"]).Trim();
            yield return new JournalEntryDimension
            {
              Dimension = GetInt(rdr["AfasFiAxisNo"]),
              ID = code,
              Description = name.Length > 0 ? name : code,
              Value = code
            };
          }
        }
      }
    }

    public IEnumerable<TaxCode> ReadTaxCodes()
    {
      using (SqlConnection con = new SqlConnection(_connStr))
      {
        con.Open();
        SqlCommand cmd = CreateCommand(con, "SELECT AfasFiVatCode, AfasFiDescription, AfasFiPercentage, AfasFiAccountPayable, AfasFiAccountReceivable FROM AfasFiVat ORDER BY AfasFiVatCode");
        using (SqlDataReader rdr = cmd.ExecuteReader())
        {
          while (rdr.Read())
          {
            yield return new TaxCode
            {
              ID = GetString(rdr["AfasFiVatCode"]).Trim(),
              Description = GetString(rdr["AfasFiDescription"]).Trim(),
              Percentage = Convert.ToDouble(GetDecimal(rdr["AfasFiPercentage"])),
              LedgerAccountPayable = GetString(rdr["AfasFiAccountPayable"]).Trim(),
              LedgerAccountReceivable = GetString(rdr["AfasFiAccountReceivable"]).Trim()
            };
          }
        }
      }
    }

    /// <summary>
    /// No users are read from AFAS; the entries carry the user's id.
    /// </summary>
    public IEnumerable<User> ReadUsers()
    {
      yield break;
    }

    public IEnumerable<UserGroup> ReadUserGroups()
    {
      yield break;
    }

    /// <summary>
    /// The unit's periods of the selected years, from the first to the last selected period.
    /// </summary>
    public IEnumerable<Period> ReadPeriods()
    {
      foreach (Period source in _company.Periods)
      {
        if (source.FinancialYear >= Selection.General.FirstYear() &&
            source.FinancialYear <= Selection.General.LastYear() &&
            source.FinancialPeriod >= Selection.General.FirstPeriodInYear(source.FinancialYear) &&
            source.FinancialPeriod <= Selection.General.LastPeriodInYear(source.FinancialYear))
        {
          yield return new Period
          {
            Type = source.Type,
            DateBegin = source.DateBegin,
            DateEnd = source.DateEnd,
            FinancialYear = source.FinancialYear,
            FinancialPeriod = source.FinancialPeriod,
            Description = source.Description
          };
        }
      }
    }

    public void Dispose()
    {
      // Every read opens and closes its own connection, so nothing is held here.
    }
    #endregion

    #region Private methods
    /// <summary>
    /// {0} the relation column of the entry lines (AfasFiDebtorId, AfasFiCreditorId); @collective
    /// the kind of the relation's collective accounts. An invoice is what its lines in sales and
    /// purchase journals add up to, with their date, period, description and user (an item with no
    /// such line takes its earliest line's date and period); what all its lines up to dateapar leave is open.
    /// </summary>
    private const string OpenItemsQuery =
      @"SELECT m.{0} AS RelationId, m.AfasFiInvoiceId AS InvoiceNumber, COALESCE(MIN(CASE WHEN j.AfasFiJournalType IN (1, 2) THEN m.AfasFiEntryDate END), MIN(m.AfasFiEntryDate)) AS InvoiceDate,
               MAX(m.AfasFiDueDate) AS InvoiceDueDate,
               COALESCE(MIN(CASE WHEN j.AfasFiJournalType IN (1, 2) THEN m.AfasFiYear * 1000 + m.AfasFiPeriod END), MIN(m.AfasFiYear * 1000 + m.AfasFiPeriod)) AS YearPeriod,
               MIN(CASE WHEN j.AfasFiJournalType IN (1, 2) THEN m.AfasFiDescription END) AS Descr, MAX(m.AfasFiCurrencyId) AS CurrencyCode,
               MIN(CASE WHEN j.AfasFiJournalType IN (1, 2) THEN m.AfasKnUserId END) AS UserID,
               SUM(CASE WHEN j.AfasFiJournalType IN (1, 2) THEN m.AfasFiAmtDebit - m.AfasFiAmtCredit ELSE 0 END) AS InvoiceAmount,
               SUM(m.AfasFiAmtDebit - m.AfasFiAmtCredit) AS InvoiceOpenAmount
          FROM AfasFiMutation m
         INNER JOIN AfasFiLedgerAccount a ON a.AfasFiAccountNo = m.AfasFiAccountNo
         INNER JOIN AfasFiJournal j ON j.AfasFiUnitId = m.AfasFiUnitId AND j.AfasFiJournalId = m.AfasFiJournalId
         WHERE m.AfasFiUnitId = @unitId AND a.AfasFiCollective = @collective AND m.AfasFiInvoiceId <> '' AND m.AfasFiEntryDate <= @dateAPAR
         GROUP BY m.{0}, m.AfasFiInvoiceId
        HAVING ROUND(SUM(m.AfasFiAmtDebit - m.AfasFiAmtCredit), 2) <> 0
         ORDER BY m.{0}, m.AfasFiInvoiceId";

    private IEnumerable<AccountPayableReceivable> ReadOpenItems(string relationColumn, int collective, Func<AccountPayableReceivable> create)
    {
      using (SqlConnection con = new SqlConnection(_connStr))
      {
        con.Open();
        SqlCommand cmd = CreateCommand(con, string.Format(OpenItemsQuery, relationColumn));
        cmd.Parameters.AddWithValue("@unitId", _company.ID);
        cmd.Parameters.AddWithValue("@collective", collective);
        cmd.Parameters.AddWithValue("@dateAPAR", Selection.General.DateAPAR);
        // Creditor invoices are credited, so they are negated to come out positive.
        decimal sign = collective == 2 ? decimal.MinusOne : decimal.One;
        using (SqlDataReader rdr = cmd.ExecuteReader())
        {
          while (rdr.Read())
          {
            AccountPayableReceivable item = create();
            string relationId = GetString(rdr["RelationId"]).Trim();
            if (item is AccountPayable)
            {
              ((AccountPayable)item).CreditorID = relationId;
            }
            else
            {
              ((AccountReceivable)item).DebtorID = relationId;
            }
            item.InvoiceNumber = GetString(rdr["InvoiceNumber"]).Trim();
            item.Description = GetString(rdr["Descr"]).Trim();
            item.InvoiceDate = GetDateTime(rdr["InvoiceDate"]);
            item.InvoiceDueDate = GetDateTime(rdr["InvoiceDueDate"]);
            item.FinancialYear = GetInt(rdr["YearPeriod"]) / 1000;
            item.FinancialPeriod = GetInt(rdr["YearPeriod"]) % 1000;
            item.InvoiceAmount = decimal.Round(GetDecimal(rdr["InvoiceAmount"]), 2) * sign;
            item.InvoiceOpenAmount = decimal.Round(GetDecimal(rdr["InvoiceOpenAmount"]), 2) * sign;
            item.CurrencyCode = GetString(rdr["CurrencyCode"]).Trim();
            item.UserID = GetString(rdr["UserID"]).Trim();
            yield return item;
          }
        }
      }
    }

    /// <summary>
    /// The unit's debtors or creditors; {1} is the relation's number column.
    /// </summary>
    private IEnumerable<CreditorDebtor> ReadRelations(string table, string numberColumn, Func<CreditorDebtor> create)
    {
      using (SqlConnection con = new SqlConnection(_connStr))
      {
        con.Open();
        SqlCommand cmd = CreateCommand(con, string.Format(
          @"SELECT {1} AS Id, AfasKnName, AfasKnAddress, AfasKnZipCode, AfasKnCity, AfasKnCountryId, AfasKnPhone, AfasKnFax,
                   AfasKnEmail, AfasKnHomepage, AfasKnVatNo, AfasKnBankAccount, AfasKnPayTerm
              FROM {0}
             WHERE AfasKnUnitId = @unitId
             ORDER BY {1}",
          table, numberColumn));
        cmd.Parameters.AddWithValue("@unitId", _company.ID);
        using (SqlDataReader rdr = cmd.ExecuteReader())
        {
          while (rdr.Read())
          {
            CreditorDebtor relation = create();
            relation.ID = GetString(rdr["Id"]).Trim();
            relation.CompanyName = GetString(rdr["AfasKnName"]).Trim();
            relation.StreetAddress.Street = GetString(rdr["AfasKnAddress"]).Trim();
            relation.StreetAddress.PostalCode = GetString(rdr["AfasKnZipCode"]).Trim();
            relation.StreetAddress.City = GetString(rdr["AfasKnCity"]).Trim();
            relation.StreetAddress.Country = GetString(rdr["AfasKnCountryId"]).Trim();
            relation.Telephone = GetString(rdr["AfasKnPhone"]).Trim();
            relation.Fax = GetString(rdr["AfasKnFax"]).Trim();
            relation.Email = GetString(rdr["AfasKnEmail"]).Trim();
            relation.Website = GetString(rdr["AfasKnHomepage"]).Trim();
            relation.VATNumber = GetString(rdr["AfasKnVatNo"]).Trim();
            relation.TermsOfPayment = GetString(rdr["AfasKnPayTerm"]).Trim();
            string bankAccount = GetString(rdr["AfasKnBankAccount"]).Trim();
            if (bankAccount.Length > 0)
            {
              relation.BankAccount.Add(bankAccount);
            }
            yield return relation;
          }
        }
      }
    }

    /// <summary>
    /// One entry per balance sheet account with what the unit's lines of the years before the
    /// first selected year add up to, in period 0 of that year, dated dateopenbal.
    /// </summary>
    private IEnumerable<JournalEntry> ReadJournalEntriesOpeningBalance()
    {
      int year = Selection.General.FirstYear();
      int count = 0;
      using (SqlConnection con = new SqlConnection(_connStr))
      {
        con.Open();
        SqlCommand cmd = CreateCommand(con,
          @"SELECT m.AfasFiAccountNo, SUM(m.AfasFiAmtDebit - m.AfasFiAmtCredit) AS TotalAmount
              FROM AfasFiMutation m
             INNER JOIN AfasFiLedgerAccount a ON a.AfasFiAccountNo = m.AfasFiAccountNo
             WHERE m.AfasFiUnitId = @unitId AND a.AfasFiBalance = 1 AND m.AfasFiYear < @year
             GROUP BY m.AfasFiAccountNo
            HAVING ROUND(SUM(m.AfasFiAmtDebit - m.AfasFiAmtCredit), 2) <> 0
             ORDER BY m.AfasFiAccountNo");
        cmd.Parameters.AddWithValue("@unitId", _company.ID);
        cmd.Parameters.AddWithValue("@year", year);
        using (SqlDataReader rdr = cmd.ExecuteReader())
        {
          while (rdr.Read())
          {
            decimal totalAmount = decimal.Round(GetDecimal(rdr["TotalAmount"]), 2);
            count++;
            yield return new JournalEntry
            {
              LedgerAccountID = GetString(rdr["AfasFiAccountNo"]).Trim(),
              JournalID = OpeningBalanceJournal,
              EntryDate = Selection.General.DateOpeningBalance,
              EffectiveDate = Selection.General.DateOpeningBalance,
              DocumentDate = Selection.General.DateOpeningBalance,
              Description = "Opening balance " + year,
              FinancialYear = year,
              FinancialPeriod = 0,
              DebitAmount = totalAmount > decimal.Zero ? totalAmount : decimal.Zero,
              CreditAmount = totalAmount < decimal.Zero ? -totalAmount : decimal.Zero
            };
          }
        }
      }
      if (_progressCallback != null)
      {
        _progressCallback(0, 0, " > opening balance " + year + ": " + count + " accounts", null, false);
      }
    }

    private SqlCommand CreateCommand(SqlConnection connection, string commandText)
    {
      SqlCommand command = connection.CreateCommand();
      command.CommandTimeout = CommandTimeoutSeconds;
      command.CommandText = commandText;
      return command;
    }

    /// <summary>
    /// The axis code the company list read for the dimension, else its placeholder name.
    /// </summary>
    private string DimensionName(int dim)
    {
      if (dim <= _company.DimensionNames.Count)
      {
        return _company.DimensionNames[dim - 1];
      }
      return Afas2008Company._DimensionsNames[dim - 1];
    }

    /// <summary>
    /// AfasFiJournalType: 1 sales, 2 purchase, 3 cash, 4 bank; anything else is memorial.
    /// </summary>
    private static JournalType GetJournalType(int type)
    {
      switch (type)
      {
        case 1:
          return JournalType.Sales;
        case 2:
          return JournalType.Purchase;
        case 3:
          return JournalType.Cash;
        case 4:
          return JournalType.Bank;
        default:
          return JournalType.Memorial;
      }
    }

    private static DateTime GetDateTime(object value)
    {
      if (!Convert.IsDBNull(value))
      {
        return Convert.ToDateTime(value);
      }
      return DateTime.MinValue;
    }

    private static decimal GetDecimal(object value)
    {
      if (!Convert.IsDBNull(value))
      {
        return Convert.ToDecimal(value);
      }
      return decimal.Zero;
    }

    private static int GetInt(object value)
    {
      if (!Convert.IsDBNull(value))
      {
        return Convert.ToInt32(value);
      }
      return 0;
    }

    private static string GetString(object value)
    {
      if (!Convert.IsDBNull(value))
      {
        return Convert.ToString(value, CultureInfo.InvariantCulture);
      }
      return string.Empty;
    }
    #endregion
  }
}
