using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Reads one iMuis administration: the company database (MWnnnnnn) that the company's Location
    /// names, reached through DatabaseReader on SQL Server or Interbase, with the embedded queries
    /// of QueryResourceReader: grtbk ledger accounts, dagbk journals, gbkmut entries of the
    /// selected year and periods (period 0 holds the opening balance), the kstpl and kstdr
    /// dimensions, the debiteur and crediteur relations, their entries on the collective accounts
    /// (grtbk.debcrd D/C) and their invoices still open at the AP/AR reference date.
    /// </summary>
    public class iMuisCompanyReader : ICompanyReader, IDisposable
    {
        #region Constants
        private const int CommandTimeoutSeconds = 1200;

        /// <summary>
        /// The table of each dimension's values, indexed as iMuisCompany._DimensionFieldName.
        /// </summary>
        private static readonly string[] _DimensionTableName = { "<undefined>", "kstpl", "kstdr" };
        #endregion

        #region Private Fields
        private readonly iMuisCompany _company;
        private readonly IConnector _connector;
        private readonly string _connectionString;
        #endregion

        #region Public Properties
        public ISelection Selection { get; private set; }
        #endregion

        #region Constructor
        public iMuisCompanyReader(ISelection selection, ImportProgressCallback progressCallback)
        {
            Selection = selection;
            _company = (iMuisCompany)selection.Company;
            _connector = _company.Connection.Connector;
            _connectionString = _company.Connection.ConnectionString;
        }
        #endregion

        #region ICompanyReader
        public IEnumerable<AccountPayable> ReadAccountsPayable()
        {
            foreach (IDataRecord record in ReadOpenItems("crdnr", "C", "I"))
            {
                AccountPayable payable = new AccountPayable { CreditorID = GetString(record["RelationId"]) };
                // Creditor invoices are credited, so they are negated to come out positive.
                FillOpenItem(payable, record, decimal.MinusOne);
                yield return payable;
            }
        }

        public IEnumerable<AccountReceivable> ReadAccountsReceivable()
        {
            foreach (IDataRecord record in ReadOpenItems("debnr", "D", "V"))
            {
                AccountReceivable receivable = new AccountReceivable { DebtorID = GetString(record["RelationId"]) };
                FillOpenItem(receivable, record, decimal.One);
                yield return receivable;
            }
        }

        public IEnumerable<Creditor> ReadCreditors()
        {
            foreach (IDataRecord record in Query(string.Format(QueryResourceReader.GetQueryResource(_connector, "Relations.sql"), "crdnr", "crediteur")))
            {
                Creditor creditor = new Creditor();
                FillRelation(creditor, record);
                yield return creditor;
            }
        }

        public IEnumerable<CreditorEntry> ReadCreditorEntries()
        {
            foreach (IDataRecord record in ReadRelationEntries("crdnr", "C"))
            {
                CreditorEntry entry = new CreditorEntry { CreditorID = GetString(record["RelationId"]) };
                FillRelationEntry(entry, record);
                yield return entry;
            }
        }

        public IEnumerable<Debtor> ReadDebtors()
        {
            foreach (IDataRecord record in Query(string.Format(QueryResourceReader.GetQueryResource(_connector, "Relations.sql"), "debnr", "debiteur")))
            {
                Debtor debtor = new Debtor();
                FillRelation(debtor, record);
                yield return debtor;
            }
        }

        public IEnumerable<DebtorEntry> ReadDebtorEntries()
        {
            foreach (IDataRecord record in ReadRelationEntries("debnr", "D"))
            {
                DebtorEntry entry = new DebtorEntry { DebtorID = GetString(record["RelationId"]) };
                FillRelationEntry(entry, record);
                yield return entry;
            }
        }

        public IEnumerable<LedgerAccount> ReadLedgerAccounts()
        {
            foreach (IDataRecord record in Query(QueryResourceReader.GetQueryResource(_connector, "LedgerAccounts.sql")))
            {
                yield return new LedgerAccount
                {
                    ID = GetString(record["Id"]),
                    Description = GetString(record["Description"]),
                    // B is a balance sheet account, W (winst en verlies) profit and loss.
                    Type = GetString(record["Type"]) == "B" ? LedgerAccountType.BalanceSheet : LedgerAccountType.ProfitAndLoss
                };
            }
        }

        public IEnumerable<Journal> ReadJournals()
        {
            foreach (IDataRecord record in Query(QueryResourceReader.GetQueryResource(_connector, "Journals.sql")))
            {
                yield return new Journal
                {
                    ID = GetString(record["Id"]),
                    Description = GetString(record["Description"]),
                    Type = GetJournalType(GetString(record["Type"])),
                    LedgerAccountID = GetString(record["LedgerAccountId"])
                };
            }
        }

        /// <summary>
        /// The gbkmut lines of the selected periods; those of period 0, the opening balance, carry
        /// the opening balance date.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntries()
        {
            bool importDimensions = (Selection.Entities & EntitySelectionFlags.JournalEntryDimensions) == EntitySelectionFlags.JournalEntryDimensions;
            string dimensionColumns = string.Empty;
            if (importDimensions)
            {
                for (int dim = (int)iMuis_Dimension.MinimumValue + 1; dim <= (int)iMuis_Dimension.MaximumValue; dim++)
                {
                    dimensionColumns += string.Format(", m.{0} AS DIM{1}", iMuisCompany._DimensionFieldName[dim], dim);
                }
            }

            foreach (IDataRecord record in Query(string.Format(QueryResourceReader.GetQueryResource(_connector, "JournalEntries.sql"), dimensionColumns), PeriodRange()))
            {
                int financialPeriod = Convert.ToInt32(record["FinancialPeriod"]);
                DateTime entryDate = financialPeriod == 0 ? Selection.General.DateOpeningBalance : GetDateTime(record["EntryDate"]);
                decimal amount = GetDecimal(record["Amount"]);
                JournalEntry entry = new JournalEntry
                {
                    ID = GetString(record["Id"]),
                    JournalID = GetString(record["JournalId"]),
                    LedgerAccountID = GetString(record["LedgerAccountId"]),
                    FinancialYear = Convert.ToInt32(record["FinancialYear"]),
                    FinancialPeriod = financialPeriod,
                    EntryDate = entryDate,
                    EffectiveDate = entryDate,
                    DocumentDate = entryDate,
                    Description = GetString(record["Description"]),
                    InvoiceNumber = GetString(record["InvoiceNumber"]),
                    // One signed amount: debit positive, credit negative.
                    DebitAmount = amount > decimal.Zero ? amount : decimal.Zero,
                    CreditAmount = amount < decimal.Zero ? -amount : decimal.Zero,
                    VATCode = GetString(record["VatCode"]),
                    VATAmount = GetDecimal(record["VatAmount"]),
                    DebtorID = GetString(record["DebtorId"]),
                    CreditorID = GetString(record["CreditorId"]),
                    UserID = GetString(record["UserId"])
                };

                if (importDimensions)
                {
                    for (int dim = (int)iMuis_Dimension.MinimumValue + 1; dim <= (int)iMuis_Dimension.MaximumValue; dim++)
                    {
                        string value = GetString(record["DIM" + dim]);
                        entry.Dimensions.Add(new JournalEntryDimension { Dimension = dim, ID = value, Description = _company.DimensionNames[dim - 1], Value = value });
                    }
                }

                yield return entry;
            }
        }

        /// <summary>
        /// The cost centres (kstpl) and cost units (kstdr), numbered as the company's dimension names.
        /// </summary>
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions()
        {
            for (int dim = (int)iMuis_Dimension.MinimumValue + 1; dim <= (int)iMuis_Dimension.MaximumValue; dim++)
            {
                string text = string.Format(QueryResourceReader.GetQueryResource(_connector, "JournalEntryDimensions.sql"), iMuisCompany._DimensionFieldName[dim], _DimensionTableName[dim]);
                foreach (IDataRecord record in Query(text))
                {
                    string code = GetString(record["Code"]);
                    yield return new JournalEntryDimension { Dimension = dim, ID = code, Description = GetString(record["Description"]), Value = code };
                }
            }
        }

        /// <summary>
        /// Neither iMuis connector offers tax codes, users, user groups or periods: nothing is read.
        /// </summary>
        public IEnumerable<TaxCode> ReadTaxCodes()
        {
            yield break;
        }

        public IEnumerable<User> ReadUsers()
        {
            yield break;
        }

        public IEnumerable<UserGroup> ReadUserGroups()
        {
            yield break;
        }

        public IEnumerable<Period> ReadPeriods()
        {
            yield break;
        }
        #endregion

        #region Private Functions
        /// <summary>
        /// Runs a query on the company database, binding the name/value pairs given as parameters,
        /// and yields its rows; the connection is closed when the rows are read or left.
        /// </summary>
        private IEnumerable<IDataRecord> Query(string commandText, params object[] parameters)
        {
            using (IDbConnection connection = DatabaseReader.ConnectionFactory(_connector, _connectionString, _company.Location))
            {
                connection.Open();
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandTimeout = CommandTimeoutSeconds;
                    command.CommandText = commandText;
                    for (int i = 0; i + 1 < parameters.Length; i += 2)
                    {
                        IDbDataParameter parameter = command.CreateParameter();
                        parameter.ParameterName = (string)parameters[i];
                        parameter.Value = parameters[i + 1];
                        command.Parameters.Add(parameter);
                    }

                    using (IDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            yield return reader;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The selection as year * 1000 + period, from the first to the last period; the last
        /// period 999 (the connectors' initial value) takes every period of the year.
        /// </summary>
        private object[] PeriodRange(params object[] more)
        {
            List<object> parameters = new List<object>(more)
            {
                "@yearPeriodFirst", Selection.General.FirstYear() * 1000 + Selection.General.YearPeriodFirst.Period,
                "@yearPeriodLast", Selection.General.LastYear() * 1000 + Math.Min(Selection.General.YearPeriodLast.Period, 999)
            };
            return parameters.ToArray();
        }

        private IEnumerable<IDataRecord> ReadOpenItems(string relationColumn, string debcrd, string invoiceJournalType)
        {
            return Query(string.Format(QueryResourceReader.GetQueryResource(_connector, "OpenItems.sql"), relationColumn),
                         "@debcrd", debcrd, "@invoiceJournalType", invoiceJournalType, "@dateAPAR", Selection.General.DateAPAR);
        }

        private IEnumerable<IDataRecord> ReadRelationEntries(string relationColumn, string debcrd)
        {
            return Query(string.Format(QueryResourceReader.GetQueryResource(_connector, "RelationEntries.sql"), relationColumn), PeriodRange("@debcrd", debcrd));
        }

        private static void FillOpenItem(AccountPayableReceivable item, IDataRecord record, decimal sign)
        {
            int yearPeriod = Convert.ToInt32(record["YearPeriod"]);
            item.InvoiceNumber = GetString(record["InvoiceNumber"]);
            item.Description = GetString(record["Description"]);
            item.InvoiceDate = GetDateTime(record["InvoiceDate"]);
            item.InvoiceDueDate = GetDateTime(record["DueDate"]);
            item.FinancialYear = yearPeriod / 1000;
            item.FinancialPeriod = yearPeriod % 1000;
            item.InvoiceAmount = GetDecimal(record["InvoiceAmount"]) * sign;
            item.InvoiceOpenAmount = GetDecimal(record["OpenAmount"]) * sign;
            item.UserID = GetString(record["UserId"]);
            // The lines carry no currency: an item is in the administration's currency, the euro,
            // so its currency amounts are its amounts.
            item.CurrencyCode = "EUR";
            item.CurrencyInvoiceAmount = item.InvoiceAmount;
            item.CurrencyInvoiceOpenAmount = item.InvoiceOpenAmount;
        }

        private static void FillRelation(CreditorDebtor relation, IDataRecord record)
        {
            relation.ID = GetString(record["Id"]);
            relation.CompanyName = GetString(record["naam"]);
            relation.StreetAddress.Street = GetString(record["adres"]);
            relation.StreetAddress.PostalCode = GetString(record["postcode"]);
            relation.StreetAddress.City = GetString(record["plaats"]);
            relation.StreetAddress.Country = GetString(record["land"]);
            relation.Telephone = GetString(record["telefoon"]);
            relation.Fax = GetString(record["fax"]);
            relation.Email = GetString(record["email"]);
            relation.Website = GetString(record["website"]);
            relation.VATNumber = GetString(record["btwnummer"]);
            if (GetString(record["bankrekening"]).Length > 0)
            {
                relation.BankAccount.Add(GetString(record["bankrekening"]));
            }
        }

        /// <summary>
        /// Sales and purchase journals give invoices, cash, bank and giro journals payments.
        /// </summary>
        private static void FillRelationEntry(CreditorDebtorEntry entry, IDataRecord record)
        {
            entry.JournalID = GetString(record["JournalId"]);
            entry.FinancialYear = Convert.ToInt32(record["FinancialYear"]);
            entry.FinancialPeriod = Convert.ToInt32(record["FinancialPeriod"]);
            entry.Reference = GetString(record["Reference"]);
            entry.InvoiceNumber = GetString(record["InvoiceNumber"]);
            entry.InvoiceDate = GetDateTime(record["EntryDate"]);
            entry.EntryDate = GetDateTime(record["EntryDate"]);
            entry.DueDate = GetDateTime(record["DueDate"]);
            entry.Description = GetString(record["Description"]);
            entry.TotalAmount = GetDecimal(record["Amount"]);
            // The VAT of the entry's voucher (its lines' btw_bdr_3, with the entry's sign).
            entry.VatAmount = GetDecimal(record["VatAmount"]);
            entry.NettAmount = entry.TotalAmount - entry.VatAmount;
            entry.UserID = GetString(record["UserId"]);
            switch (GetJournalType(GetString(record["JournalType"])))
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
        }

        /// <summary>
        /// dagbk.type_dgbk: K kas, B bank, G giro, V verkoop, I inkoop; anything else is memorial.
        /// </summary>
        private static JournalType GetJournalType(string type)
        {
            switch (type)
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
            return Convert.IsDBNull(value) ? DateTime.MinValue : Convert.ToDateTime(value, CultureInfo.InvariantCulture);
        }

        private static decimal GetDecimal(object value)
        {
            return Convert.IsDBNull(value) ? decimal.Zero : Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text of a column, trimmed; NULL gives an empty string.
        /// </summary>
        private static string GetString(object value)
        {
            return Convert.IsDBNull(value) ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // Every read opens and closes its own connection, so nothing is held here.
        }
        #endregion
    }
}
