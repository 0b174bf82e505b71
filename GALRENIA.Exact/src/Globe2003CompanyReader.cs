using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Reads one Exact Globe (or Compact) company database: grtbk ledger accounts, dagbk journals,
    /// btwtrs tax codes, cicmpy debtors and creditors, humres users, perdat periods and the gbkmut
    /// entries. Entries are read between datefirst and datelast by the date that extractiondatetype
    /// picks (0 "Date": datum, 1 "Reporting Date": ReportingDate); open items are the invoices on
    /// the debtor (debcrd 'D') and creditor (debcrd 'C') accounts whose balance at dateapar is not
    /// zero.
    /// </summary>
    public class Globe2003CompanyReader : ICompanyReader, IDisposable
    {
        private const int CommandTimeoutSeconds = 1200;
        private const string OpeningBalanceJournal = "TALDAVIA";

        private readonly string _connStr;
        private readonly Globe2003Company _company;
        private readonly string _dateColumn;
        private readonly bool _includeOpeningBalance;

        public ISelection Selection { get; private set; }

        public Globe2003CompanyReader(ISelection selection, ImportProgressCallback progressCallBack)
        {
            Selection = selection;
            _company = (Globe2003Company)selection.Company;
            _connStr = _company.Connection.ConnectionString;
            _dateColumn = Convert.ToInt32(Parameter.Find(selection.Parameters, "extractiondatetype").Value) == 1 ? "ReportingDate" : "datum";
            _includeOpeningBalance = Convert.ToBoolean(Parameter.Find(selection.Parameters, "includeOpeningBalance").Value);
            // Nothing else reads the period table, so it is read here once for the company.
            if (_company.Periods.Count == 0)
            {
                _company.ReadPeriodTable();
            }
        }

        public IEnumerable<AccountPayable> ReadAccountsPayable()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                con.Open();
                SqlCommand cmd = CreateCommand(con, string.Format(OpenItemsQuery, "crdnr", _dateColumn));
                cmd.Parameters.AddWithValue("@debcrd", "C");
                cmd.Parameters.AddWithValue("@dateAPAR", Selection.General.DateAPAR);
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        AccountPayable payable = new AccountPayable();
                        payable.CreditorID = GetString(rdr["RelationId"]).Trim();
                        // Creditor invoices are credited, so they are negated to come out positive.
                        FillOpenItem(payable, rdr, decimal.MinusOne);
                        yield return payable;
                    }
                }
            }
        }

        public IEnumerable<AccountReceivable> ReadAccountsReceivable()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                con.Open();
                SqlCommand cmd = CreateCommand(con, string.Format(OpenItemsQuery, "debnr", _dateColumn));
                cmd.Parameters.AddWithValue("@debcrd", "D");
                cmd.Parameters.AddWithValue("@dateAPAR", Selection.General.DateAPAR);
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        AccountReceivable receivable = new AccountReceivable();
                        receivable.DebtorID = GetString(rdr["RelationId"]).Trim();
                        FillOpenItem(receivable, rdr, decimal.One);
                        yield return receivable;
                    }
                }
            }
        }

        public IEnumerable<Creditor> ReadCreditors()
        {
            foreach (CreditorDebtor creditor in ReadRelations("crdnr", () => new Creditor()))
            {
                yield return (Creditor)creditor;
            }
        }

        public IEnumerable<Debtor> ReadDebtors()
        {
            foreach (CreditorDebtor debtor in ReadRelations("debnr", () => new Debtor()))
            {
                yield return (Debtor)debtor;
            }
        }

        public IEnumerable<CreditorEntry> ReadCreditorEntries()
        {
            foreach (CreditorDebtorEntry entry in ReadRelationEntries("crdnr", "C", () => new CreditorEntry()))
            {
                yield return (CreditorEntry)entry;
            }
        }

        public IEnumerable<DebtorEntry> ReadDebtorEntries()
        {
            foreach (CreditorDebtorEntry entry in ReadRelationEntries("debnr", "D", () => new DebtorEntry()))
            {
                yield return (DebtorEntry)entry;
            }
        }

        public IEnumerable<LedgerAccount> ReadLedgerAccounts()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                con.Open();
                SqlCommand cmd = CreateCommand(con, "SELECT reknr AS Id, oms25_0 AS Description, bal_vw AS Type FROM grtbk ORDER BY reknr");
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        yield return new LedgerAccount
                        {
                            ID = GetString(rdr["Id"]).Trim(),
                            Description = GetString(rdr["Description"]).Trim(),
                            // B is a balance sheet account, W (winst en verlies) profit and loss.
                            Type = GetString(rdr["Type"]).Trim() == "B" ? LedgerAccountType.BalanceSheet : LedgerAccountType.ProfitAndLoss
                        };
                    }
                }
            }
        }

        public IEnumerable<Journal> ReadJournals()
        {
            // The journal of the opening balance entries made below.
            if (_includeOpeningBalance)
            {
                yield return new Journal { ID = OpeningBalanceJournal, Type = JournalType.Memorial, Description = "Opening balance", LedgerAccountID = string.Empty };
            }

            using (SqlConnection con = new SqlConnection(_connStr))
            {
                con.Open();
                SqlCommand cmd = CreateCommand(con, "SELECT dagbknr AS Id, oms25_0 AS Description, type_dgbk AS Type, reknr AS LedgerAccountId FROM dagbk ORDER BY dagbknr");
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        yield return new Journal
                        {
                            ID = GetString(rdr["Id"]).Trim(),
                            Description = GetString(rdr["Description"]).Trim(),
                            Type = GetJournalType(GetString(rdr["Type"])),
                            LedgerAccountID = GetString(rdr["LedgerAccountId"]).Trim()
                        };
                    }
                }
            }
        }

        public IEnumerable<JournalEntry> ReadJournalEntries()
        {
            if (_includeOpeningBalance)
            {
                foreach (JournalEntry openingEntry in ReadJournalEntriesOpeningBalance())
                {
                    yield return openingEntry;
                }
            }

            bool importDimensions = (Selection.Entities & EntitySelectionFlags.JournalEntryDimensions) == EntitySelectionFlags.JournalEntryDimensions;
            string dimColumns = string.Empty;
            for (int dim = Globe2003Company.DimensionMinValue + 1; dim <= Globe2003Company.DimensionMaxValue; dim++)
            {
                dimColumns += string.Format(", {0} AS DIM{1}", Globe2003Company._DimensionFieldName[dim], dim);
            }

            using (SqlConnection con = new SqlConnection(_connStr))
            {
                con.Open();
                SqlCommand cmd = CreateCommand(con, string.Format(
                    @"SELECT m.bkstnr, m.dagbknr, m.reknr, m.datum, m.{0} AS EffectiveDate, m.oms25, m.faktuurnr, m.bedrag,
                             m.btw_code, m.btw_bdr_3, t.btwper, m.debnr, m.crdnr, m.sysmodifier{1}
                        FROM gbkmut m
                        LEFT JOIN btwtrs t ON t.btwtrans = m.btw_code
                       WHERE m.{0} >= @dateFirst AND m.{0} <= @dateLast
                       ORDER BY m.ID",
                    _dateColumn, importDimensions ? dimColumns : string.Empty));
                AddDateRange(cmd);
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        DateTime effectiveDate = GetDateTime(rdr["EffectiveDate"]);
                        decimal amount = GetDecimal(rdr["bedrag"]);
                        JournalEntry entry = new JournalEntry
                        {
                            ID = GetString(rdr["bkstnr"]).Trim(),
                            JournalID = GetString(rdr["dagbknr"]).Trim(),
                            LedgerAccountID = GetString(rdr["reknr"]).Trim(),
                            EntryDate = GetDateTime(rdr["datum"]),
                            EffectiveDate = effectiveDate,
                            DocumentDate = GetDateTime(rdr["datum"]),
                            Description = GetString(rdr["oms25"]).Trim(),
                            InvoiceNumber = GetString(rdr["faktuurnr"]).Trim(),
                            // Exact keeps one signed amount: debit positive, credit negative.
                            DebitAmount = amount > decimal.Zero ? amount : decimal.Zero,
                            CreditAmount = amount < decimal.Zero ? -amount : decimal.Zero,
                            VATCode = GetString(rdr["btw_code"]).Trim(),
                            VATAmount = GetDecimal(rdr["btw_bdr_3"]),
                            VATPercentage = GetString(rdr["btwper"]),
                            DebtorID = GetString(rdr["debnr"]).Trim(),
                            CreditorID = GetString(rdr["crdnr"]).Trim(),
                            UserID = GetString(rdr["sysmodifier"]).Trim()
                        };
                        SetFinancialPeriod(effectiveDate, (year, period) => { entry.FinancialYear = year; entry.FinancialPeriod = period; });

                        if (importDimensions)
                        {
                            for (int dim = Globe2003Company.DimensionMinValue + 1; dim <= Globe2003Company.DimensionMaxValue; dim++)
                            {
                                string value = GetString(rdr["DIM" + dim]).Trim();
                                entry.Dimensions.Add(new JournalEntryDimension
                                {
                                    Dimension = dim,
                                    ID = value,
                                    Description = _company.DimensionNames[dim - 1],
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
        /// The values each dimension field takes in the entries of the selected dates; cost
        /// centres (kstpl) carry their description.
        /// </summary>
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                con.Open();
                for (int dim = Globe2003Company.DimensionMinValue + 1; dim <= Globe2003Company.DimensionMaxValue; dim++)
                {
                    SqlCommand cmd = CreateCommand(con, string.Format(
                        @"SELECT c.Code, {2} AS Name
                            FROM (SELECT DISTINCT {0} AS Code FROM gbkmut WHERE {1} >= @dateFirst AND {1} <= @dateLast) c
                            {3}",
                        Globe2003Company._DimensionFieldName[dim],
                        _dateColumn,
                        dim == (int)EXACT_Dimension.Kostenplaats ? "k.oms25_0" : "NULL",
                        dim == (int)EXACT_Dimension.Kostenplaats ? "LEFT JOIN kstpl k ON k.kstplcode = c.Code" : string.Empty));
                    AddDateRange(cmd);
                    using (SqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            string code = GetString(rdr["Code"]).Trim();
                            string name = GetString(rdr["Name"]).Trim();
                            if (code.Length > 0)
                            {
                                yield return new JournalEntryDimension { Dimension = dim, ID = code, Description = name.Length > 0 ? name : code, Value = code };
                            }
                        }
                    }
                }
            }
        }

        public IEnumerable<TaxCode> ReadTaxCodes()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                con.Open();
                SqlCommand cmd = CreateCommand(con, "SELECT btwtrans, oms30_0, btwper, btwrek_betalen, btwrek_vorderen FROM btwtrs ORDER BY btwtrans");
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        yield return new TaxCode
                        {
                            ID = GetString(rdr["btwtrans"]).Trim(),
                            Description = GetString(rdr["oms30_0"]).Trim(),
                            Percentage = Convert.ToDouble(GetDecimal(rdr["btwper"])),
                            LedgerAccountPayable = GetString(rdr["btwrek_betalen"]).Trim(),
                            LedgerAccountReceivable = GetString(rdr["btwrek_vorderen"]).Trim()
                        };
                    }
                }
            }
        }

        /// <summary>
        /// Users are the humres resources; each belongs to the group of its cost centre.
        /// </summary>
        public IEnumerable<User> ReadUsers()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                con.Open();
                SqlCommand cmd = CreateCommand(con, "SELECT res_id, fullname, costcenter FROM humres ORDER BY res_id");
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        User user = new User { ID = GetString(rdr["res_id"]).Trim(), Name = GetString(rdr["fullname"]).Trim() };
                        if (GetString(rdr["costcenter"]).Trim().Length > 0)
                        {
                            user.Groups.Add(GetString(rdr["costcenter"]).Trim());
                        }
                        yield return user;
                    }
                }
            }
        }

        public IEnumerable<UserGroup> ReadUserGroups()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                con.Open();
                SqlCommand cmd = CreateCommand(con,
                    @"SELECT DISTINCT h.costcenter AS Id, k.oms25_0 AS Name
                        FROM humres h
                        LEFT JOIN kstpl k ON k.kstplcode = h.costcenter
                       WHERE h.costcenter IS NOT NULL");
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        yield return new UserGroup { ID = GetString(rdr["Id"]).Trim(), Name = GetString(rdr["Name"]).Trim() };
                    }
                }
            }
        }

        /// <summary>
        /// The perdat periods of the selected years, from the first to the last selected period.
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

        /// <summary>
        /// {0} the relation column (debnr, crdnr), {1} the date column that picks what is open at
        /// dateapar; @debcrd is the debcrd of the relation's collective accounts. An invoice is the sum of
        /// its sales and purchase journal lines, with their booking date, description and user (an item
        /// with no such line takes its earliest line's date); what is left of all its lines up to dateapar is open.
        /// </summary>
        private const string OpenItemsQuery =
            @"SELECT m.{0} AS RelationId, m.faktuurnr AS InvoiceNumber, COALESCE(MIN(CASE WHEN d.type_dgbk IN ('V', 'I') THEN m.datum END), MIN(m.datum)) AS InvoiceDate,
                     MAX(m.vervdatfak) AS InvoiceDueDate,
                     MIN(CASE WHEN d.type_dgbk IN ('V', 'I') THEN m.oms25 END) AS Descr, MAX(m.valcode) AS CurrencyCode,
                     MIN(CASE WHEN d.type_dgbk IN ('V', 'I') THEN m.sysmodifier END) AS UserID,
                     SUM(CASE WHEN d.type_dgbk IN ('V', 'I') THEN m.bedrag ELSE 0 END) AS InvoiceAmount,
                     SUM(m.bedrag) AS InvoiceOpenAmount,
                     SUM(CASE WHEN d.type_dgbk IN ('V', 'I') THEN m.bdr_val ELSE 0 END) AS CurrencyInvoiceAmount,
                     SUM(m.bdr_val) AS CurrencyInvoiceOpenAmount
                FROM gbkmut m
               INNER JOIN grtbk g ON g.reknr = m.reknr
               INNER JOIN dagbk d ON d.dagbknr = m.dagbknr
               WHERE g.debcrd = @debcrd AND LTRIM(RTRIM(m.faktuurnr)) <> '' AND m.{1} <= @dateAPAR
               GROUP BY m.{0}, m.faktuurnr
              HAVING ROUND(SUM(m.bedrag), 2) <> 0
               ORDER BY m.{0}, m.faktuurnr";

        private void FillOpenItem(AccountPayableReceivable item, SqlDataReader rdr, decimal sign)
        {
            item.InvoiceNumber = GetString(rdr["InvoiceNumber"]).Trim();
            item.Description = GetString(rdr["Descr"]).Trim();
            item.InvoiceDate = GetDateTime(rdr["InvoiceDate"]);
            item.InvoiceDueDate = GetDateTime(rdr["InvoiceDueDate"]);
            item.InvoiceAmount = GetDecimal(rdr["InvoiceAmount"]) * sign;
            item.InvoiceOpenAmount = GetDecimal(rdr["InvoiceOpenAmount"]) * sign;
            item.CurrencyCode = GetString(rdr["CurrencyCode"]).Trim();
            item.CurrencyInvoiceAmount = GetDecimal(rdr["CurrencyInvoiceAmount"]) * sign;
            item.CurrencyInvoiceOpenAmount = GetDecimal(rdr["CurrencyInvoiceOpenAmount"]) * sign;
            item.UserID = GetString(rdr["UserID"]).Trim();
            SetFinancialPeriod(item.InvoiceDate, (year, period) => { item.FinancialYear = year; item.FinancialPeriod = period; });
        }

        /// <summary>
        /// The cicmpy accounts that have a number in the given column (debnr or crdnr).
        /// </summary>
        private IEnumerable<CreditorDebtor> ReadRelations(string numberColumn, Func<CreditorDebtor> create)
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                con.Open();
                SqlCommand cmd = CreateCommand(con, string.Format(
                    @"SELECT {0} AS Id, cmp_name, cmp_fadd1, cmp_fpc, cmp_fcity, cmp_fctry, cmp_tel, cmp_fax, cmp_e_mail, cmp_web, VatNumber
                        FROM cicmpy
                       WHERE LTRIM(RTRIM({0})) <> ''
                       ORDER BY {0}",
                    numberColumn));
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        CreditorDebtor relation = create();
                        relation.ID = GetString(rdr["Id"]).Trim();
                        relation.CompanyName = GetString(rdr["cmp_name"]).Trim();
                        relation.StreetAddress.Street = GetString(rdr["cmp_fadd1"]).Trim();
                        relation.StreetAddress.PostalCode = GetString(rdr["cmp_fpc"]).Trim();
                        relation.StreetAddress.City = GetString(rdr["cmp_fcity"]).Trim();
                        relation.StreetAddress.Country = GetString(rdr["cmp_fctry"]).Trim();
                        relation.Telephone = GetString(rdr["cmp_tel"]).Trim();
                        relation.Fax = GetString(rdr["cmp_fax"]).Trim();
                        relation.Email = GetString(rdr["cmp_e_mail"]).Trim();
                        relation.Website = GetString(rdr["cmp_web"]).Trim();
                        relation.VATNumber = GetString(rdr["VatNumber"]).Trim();
                        yield return relation;
                    }
                }
            }
        }

        /// <summary>
        /// The entries of the selected dates on the collective accounts of debtors (debcrd 'D') or
        /// creditors ('C'); sales and purchase journals give invoices, cash and bank journals
        /// payments.
        /// </summary>
        private IEnumerable<CreditorDebtorEntry> ReadRelationEntries(string numberColumn, string debcrd, Func<CreditorDebtorEntry> create)
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                con.Open();
                SqlCommand cmd = CreateCommand(con, string.Format(
                    @"SELECT m.{0} AS RelationId, m.bkstnr, m.dagbknr, d.type_dgbk, m.datum, m.{1} AS EffectiveDate, m.vervdatfak,
                             m.oms25, m.faktuurnr, m.bedrag, m.btw_bdr_3, m.sysmodifier
                        FROM gbkmut m
                       INNER JOIN grtbk g ON g.reknr = m.reknr
                       INNER JOIN dagbk d ON d.dagbknr = m.dagbknr
                       WHERE g.debcrd = @debcrd AND m.{1} >= @dateFirst AND m.{1} <= @dateLast
                       ORDER BY m.ID",
                    numberColumn, _dateColumn));
                cmd.Parameters.AddWithValue("@debcrd", debcrd);
                AddDateRange(cmd);
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        CreditorDebtorEntry entry = create();
                        string relationId = GetString(rdr["RelationId"]).Trim();
                        if (entry is DebtorEntry)
                        {
                            ((DebtorEntry)entry).DebtorID = relationId;
                        }
                        else
                        {
                            ((CreditorEntry)entry).CreditorID = relationId;
                        }
                        entry.JournalID = GetString(rdr["dagbknr"]).Trim();
                        entry.Reference = GetString(rdr["bkstnr"]).Trim();
                        entry.InvoiceNumber = GetString(rdr["faktuurnr"]).Trim();
                        entry.InvoiceDate = GetDateTime(rdr["datum"]);
                        entry.EntryDate = GetDateTime(rdr["datum"]);
                        entry.DueDate = GetDateTime(rdr["vervdatfak"]);
                        entry.Description = GetString(rdr["oms25"]).Trim();
                        entry.TotalAmount = GetDecimal(rdr["bedrag"]);
                        entry.VatAmount = GetDecimal(rdr["btw_bdr_3"]);
                        entry.NettAmount = entry.TotalAmount - entry.VatAmount;
                        entry.UserID = GetString(rdr["sysmodifier"]).Trim();
                        switch (GetJournalType(GetString(rdr["type_dgbk"])))
                        {
                            case JournalType.Sales:
                            case JournalType.Purchase:
                                entry.Type = CreditorDebtorEntryType.Invoice;
                                break;
                            case JournalType.Bank:
                            case JournalType.Cash:
                                entry.Type = CreditorDebtorEntryType.Payment;
                                break;
                            default:
                                entry.Type = CreditorDebtorEntryType.Other;
                                break;
                        }
                        SetFinancialPeriod(GetDateTime(rdr["EffectiveDate"]), (year, period) => { entry.FinancialYear = year; entry.FinancialPeriod = period; });
                        yield return entry;
                    }
                }
            }
        }

        /// <summary>
        /// One entry per balance sheet account with what its lines before the first date add up
        /// to, in period 0 of the first selected year.
        /// </summary>
        private IEnumerable<JournalEntry> ReadJournalEntriesOpeningBalance()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                con.Open();
                SqlCommand cmd = CreateCommand(con, string.Format(
                    @"SELECT m.reknr AS LedgerAccountId, SUM(m.bedrag) AS TotalAmount
                        FROM gbkmut m
                       INNER JOIN grtbk g ON g.reknr = m.reknr
                       WHERE g.bal_vw = 'B' AND m.{0} < @dateFirst
                       GROUP BY m.reknr
                      HAVING ROUND(SUM(m.bedrag), 2) <> 0
                       ORDER BY m.reknr",
                    _dateColumn));
                cmd.Parameters.AddWithValue("@dateFirst", Selection.General.DateFirst);
                using (SqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        decimal totalAmount = decimal.Round(GetDecimal(rdr["TotalAmount"]), 2);
                        yield return new JournalEntry
                        {
                            LedgerAccountID = GetString(rdr["LedgerAccountId"]).Trim(),
                            JournalID = OpeningBalanceJournal,
                            EntryDate = Selection.General.DateOpeningBalance,
                            EffectiveDate = Selection.General.DateOpeningBalance,
                            DocumentDate = Selection.General.DateOpeningBalance,
                            Description = "Opening balance " + Selection.General.YearPeriodFirst.Year,
                            FinancialYear = Selection.General.YearPeriodFirst.Year,
                            FinancialPeriod = 0,
                            DebitAmount = totalAmount > decimal.Zero ? totalAmount : decimal.Zero,
                            CreditAmount = totalAmount < decimal.Zero ? -totalAmount : decimal.Zero
                        };
                    }
                }
            }
        }

        private SqlCommand CreateCommand(SqlConnection connection, string commandText)
        {
            SqlCommand command = connection.CreateCommand();
            command.CommandTimeout = CommandTimeoutSeconds;
            command.CommandText = commandText;
            return command;
        }

        private void AddDateRange(SqlCommand command)
        {
            command.Parameters.AddWithValue("@dateFirst", Selection.General.DateFirst);
            command.Parameters.AddWithValue("@dateLast", Selection.General.DateLast);
        }

        /// <summary>
        /// The perdat period holding the date; a date outside every period takes its calendar
        /// year and month.
        /// </summary>
        private void SetFinancialPeriod(DateTime date, Action<int, int> set)
        {
            Period period = _company.FindPeriod(date);
            if (ReferenceEquals(period, Period.Empty))
            {
                set(date.Year, date.Month);
            }
            else
            {
                set(period.FinancialYear, period.FinancialPeriod);
            }
        }

        /// <summary>
        /// dagbk.type_dgbk: K kas, B bank, G giro, V verkoop, I inkoop; anything else is memorial.
        /// </summary>
        private static JournalType GetJournalType(string type)
        {
            switch (type.Trim())
            {
                case "K":
                    return JournalType.Cash;
                case "B":
                case "G":
                    return JournalType.Bank;
                case "V":
                    return JournalType.Sales;
                case "I":
                    return JournalType.Purchase;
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

        private static string GetString(object value)
        {
            if (!Convert.IsDBNull(value))
            {
                return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }
            return string.Empty;
        }

        public void Dispose()
        {
            // Every read opens and closes its own connection, so nothing is held here.
        }
    }
}
