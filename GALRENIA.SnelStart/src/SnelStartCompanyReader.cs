using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Reads one SnelStart administration: tblGrootboek ledger accounts, tblDagboek journals,
    /// tblBtwTarief tax codes, tblKostenplaats cost centres, tblRelatie debtors and creditors,
    /// tblGebruiker users and tblGebruikersgroep groups, and the tblBoeking entry lines. The
    /// queries come per database type through QueryResourceReader, the connection through
    /// DatabaseReader and the date literals through DateFormat. The periods are the calendar
    /// months of the selected dates, as the connectors' Select counts them.
    /// </summary>
    public class SnelStartCompanyReader : ICompanyReader, IDisposable
    {
        private const int CommandTimeoutSeconds = 1200;
        private const string OpeningBalanceJournal = "BEGINBALANS";

        private readonly SnelStartCompany _company;
        private readonly IConnector _connector;

        public ISelection Selection { get; private set; }

        public SnelStartCompanyReader(ISelection selection, ImportProgressCallback progressCallBack)
        {
            Selection = selection;
            _company = (SnelStartCompany)selection.Company;
            _connector = _company.Connection.Connector;
        }

        public IEnumerable<AccountPayable> ReadAccountsPayable()
        {
            foreach (IDataRecord rdr in Read("AccountsPayable.sql", Date(Selection.General.DateAPAR)))
            {
                AccountPayable payable = new AccountPayable { CreditorID = GetString(rdr["Relatiecode"]) };
                FillOpenItem(payable, rdr);
                yield return payable;
            }
        }

        public IEnumerable<AccountReceivable> ReadAccountsReceivable()
        {
            foreach (IDataRecord rdr in Read("AccountsReceivable.sql", Date(Selection.General.DateAPAR)))
            {
                AccountReceivable receivable = new AccountReceivable { DebtorID = GetString(rdr["Relatiecode"]) };
                FillOpenItem(receivable, rdr);
                yield return receivable;
            }
        }

        public IEnumerable<Creditor> ReadCreditors()
        {
            foreach (IDataRecord rdr in Read("Creditors.sql"))
            {
                Creditor creditor = new Creditor();
                FillRelation(creditor, rdr);
                yield return creditor;
            }
        }

        public IEnumerable<Debtor> ReadDebtors()
        {
            foreach (IDataRecord rdr in Read("Debtors.sql"))
            {
                Debtor debtor = new Debtor();
                FillRelation(debtor, rdr);
                yield return debtor;
            }
        }

        public IEnumerable<CreditorEntry> ReadCreditorEntries()
        {
            foreach (IDataRecord rdr in Read("CreditorEntries.sql", Date(Selection.General.DateFirst), Date(Selection.General.DateLast)))
            {
                CreditorEntry entry = new CreditorEntry { CreditorID = GetString(rdr["Relatiecode"]) };
                FillRelationEntry(entry, rdr);
                yield return entry;
            }
        }

        public IEnumerable<DebtorEntry> ReadDebtorEntries()
        {
            foreach (IDataRecord rdr in Read("DebtorEntries.sql", Date(Selection.General.DateFirst), Date(Selection.General.DateLast)))
            {
                DebtorEntry entry = new DebtorEntry { DebtorID = GetString(rdr["Relatiecode"]) };
                FillRelationEntry(entry, rdr);
                yield return entry;
            }
        }

        public IEnumerable<LedgerAccount> ReadLedgerAccounts()
        {
            foreach (IDataRecord rdr in Read("LedgerAccounts.sql"))
            {
                yield return new LedgerAccount
                {
                    ID = GetString(rdr["Nummer"]),
                    Description = GetString(rdr["Omschrijving"]),
                    // fldRekeningsoort: 1 balans, 2 winst en verlies.
                    Type = GetInteger(rdr["Soort"]) == 1 ? LedgerAccountType.BalanceSheet : LedgerAccountType.ProfitAndLoss
                };
            }
        }

        public IEnumerable<Journal> ReadJournals()
        {
            // The journal of the opening balance entries made below.
            yield return new Journal { ID = OpeningBalanceJournal, Description = "Beginbalans", Type = JournalType.Memorial, LedgerAccountID = string.Empty };

            foreach (IDataRecord rdr in Read("Journals.sql"))
            {
                yield return new Journal
                {
                    ID = GetString(rdr["Code"]),
                    Description = GetString(rdr["Omschrijving"]),
                    Type = GetJournalType(GetInteger(rdr["Soort"])),
                    LedgerAccountID = GetString(rdr["Grootboek"])
                };
            }
        }

        /// <summary>
        /// The opening balance (dated dateopenbal, period 0) and then the entry lines of the
        /// selected dates, each with its cost centre as dimension 1.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntries()
        {
            foreach (JournalEntry openingEntry in ReadJournalEntriesOpeningBalance())
            {
                yield return openingEntry;
            }

            string dimColumns = string.Empty;
            for (int dim = SnelStartCompany.DimensionMinValue + 1; dim <= SnelStartCompany.DimensionMaxValue; dim++)
            {
                dimColumns += string.Format(", {0} AS DIM{1}", SnelStartCompany._DimensionFieldName[dim], dim);
            }

            foreach (IDataRecord rdr in Read("JournalEntries.sql", Date(Selection.General.DateFirst), Date(Selection.General.DateLast), dimColumns))
            {
                DateTime date = GetDateTime(rdr["Datum"]);
                string relation = GetString(rdr["Relatiecode"]);
                JournalEntry entry = new JournalEntry
                {
                    ID = GetString(rdr["Boekstuk"]),
                    JournalID = GetString(rdr["Dagboek"]),
                    LedgerAccountID = GetString(rdr["Grootboek"]),
                    FinancialYear = date.Year,
                    FinancialPeriod = date.Month,
                    EntryDate = GetDateTime(rdr["Invoerdatum"]),
                    EffectiveDate = date,
                    DocumentDate = date,
                    Description = GetString(rdr["Omschrijving"]),
                    InvoiceNumber = GetString(rdr["Factuurnummer"]),
                    DebitAmount = GetDecimal(rdr["Debet"]),
                    CreditAmount = GetDecimal(rdr["Credit"]),
                    VATCode = GetString(rdr["BtwCode"]),
                    VATPercentage = rdr["BtwPercentage"] is DBNull ? string.Empty : GetDecimal(rdr["BtwPercentage"]).ToString(CultureInfo.InvariantCulture),
                    VATAmount = GetDecimal(rdr["BtwBedrag"]),
                    DebtorID = GetBoolean(rdr["Klant"]) ? relation : string.Empty,
                    CreditorID = GetBoolean(rdr["Leverancier"]) ? relation : string.Empty,
                    UserID = GetString(rdr["Gebruiker"])
                };
                for (int dim = SnelStartCompany.DimensionMinValue + 1; dim <= SnelStartCompany.DimensionMaxValue; dim++)
                {
                    string value = GetString(rdr["DIM" + dim]);
                    entry.Dimensions.Add(new JournalEntryDimension { Dimension = dim, ID = value, Description = _company.DimensionNames[dim - 1], Value = value });
                }
                yield return entry;
            }
        }

        /// <summary>
        /// The cost centres, dimension 1 (SNELSTART_Dimension.Kostenplaats).
        /// </summary>
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions()
        {
            foreach (IDataRecord rdr in Read("JournalEntryDimensions.sql"))
            {
                string code = GetString(rdr["Nummer"]);
                yield return new JournalEntryDimension { Dimension = (int)SNELSTART_Dimension.Kostenplaats, ID = code, Description = GetString(rdr["Omschrijving"]), Value = code };
            }
        }

        public IEnumerable<TaxCode> ReadTaxCodes()
        {
            foreach (IDataRecord rdr in Read("TaxCodes.sql"))
            {
                yield return new TaxCode
                {
                    ID = GetString(rdr["Code"]),
                    Description = GetString(rdr["Omschrijving"]),
                    Percentage = Convert.ToDouble(GetDecimal(rdr["Percentage"])),
                    LedgerAccountPayable = GetString(rdr["Afdracht"]),
                    LedgerAccountReceivable = GetString(rdr["Voorbelasting"])
                };
            }
        }

        public IEnumerable<User> ReadUsers()
        {
            foreach (IDataRecord rdr in Read("Users.sql"))
            {
                User user = new User { ID = GetString(rdr["Gebruiker"]), Name = GetString(rdr["Naam"]) };
                if (GetString(rdr["Groep"]).Length > 0)
                {
                    user.Groups.Add(GetString(rdr["Groep"]));
                }
                yield return user;
            }
        }

        public IEnumerable<UserGroup> ReadUserGroups()
        {
            foreach (IDataRecord rdr in Read("UserGroups.sql"))
            {
                yield return new UserGroup { ID = GetString(rdr["Groep"]), Name = GetString(rdr["Naam"]) };
            }
        }

        /// <summary>
        /// One period per calendar month from the first through the last date.
        /// </summary>
        public IEnumerable<Period> ReadPeriods()
        {
            DateTime month = new DateTime(Selection.General.DateFirst.Year, Selection.General.DateFirst.Month, 1);
            while (month <= Selection.General.DateLast)
            {
                SnelStartPeriod period = new SnelStartPeriod
                {
                    DateBegin = month,
                    DateEnd = month.AddMonths(1).AddDays(-1),
                    Description = month.ToString("MMMM yyyy", CultureInfo.InvariantCulture),
                    NewFiscalYear = month.Month == 1,
                    FiscalYear = month.Year,
                    FiscalPeriod = month.Month
                };
                yield return new Period
                {
                    Type = PeriodType.Regular,
                    DateBegin = period.DateBegin,
                    DateEnd = period.DateEnd,
                    Description = period.Description,
                    FinancialYear = period.FiscalYear,
                    FinancialPeriod = period.FiscalPeriod
                };
                month = month.AddMonths(1);
            }
        }

        /// <summary>
        /// One entry per balance sheet account with what its lines before the first date add up
        /// to, in period 0 of the first selected year.
        /// </summary>
        private IEnumerable<JournalEntry> ReadJournalEntriesOpeningBalance()
        {
            foreach (IDataRecord rdr in Read("JournalEntriesOpeningBalance.sql", Date(Selection.General.DateFirst)))
            {
                decimal balance = GetDecimal(rdr["Saldo"]);
                yield return new JournalEntry
                {
                    ID = OpeningBalanceJournal,
                    JournalID = OpeningBalanceJournal,
                    LedgerAccountID = GetString(rdr["Grootboek"]),
                    FinancialYear = Selection.General.DateFirst.Year,
                    FinancialPeriod = 0,
                    EntryDate = Selection.General.DateOpeningBalance,
                    EffectiveDate = Selection.General.DateOpeningBalance,
                    DocumentDate = Selection.General.DateOpeningBalance,
                    Description = "Beginbalans " + Selection.General.DateFirst.Year,
                    DebitAmount = balance > decimal.Zero ? balance : decimal.Zero,
                    CreditAmount = balance < decimal.Zero ? -balance : decimal.Zero
                };
            }
        }

        /// <summary>
        /// The rows of the query file, its slots filled with the arguments, on a connection to
        /// the company's database.
        /// </summary>
        private IEnumerable<IDataRecord> Read(string fileName, params object[] args)
        {
            using (IDbConnection connection = DatabaseReader.ConnectionFactory(_connector, _company.Connection.ConnectionString, _company.ID))
            {
                connection.Open();
                using (IDbCommand command = connection.CreateCommand())
                {
                    command.CommandTimeout = CommandTimeoutSeconds;
                    command.CommandText = string.Format(QueryResourceReader.GetQueryResource(_connector, fileName), args);
                    using (IDataReader rdr = command.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            yield return rdr;
                        }
                    }
                }
            }
        }

        private string Date(DateTime date)
        {
            return DateFormat.CorrectDateFormat(_connector, date);
        }

        private void FillOpenItem(AccountPayableReceivable item, IDataRecord rdr)
        {
            item.InvoiceNumber = GetString(rdr["Factuurnummer"]);
            item.Description = GetString(rdr["Omschrijving"]);
            item.InvoiceDate = GetDateTime(rdr["Factuurdatum"]);
            item.InvoiceDueDate = GetDateTime(rdr["Vervaldatum"]);
            item.FinancialYear = item.InvoiceDate.Year;
            item.FinancialPeriod = item.InvoiceDate.Month;
            item.InvoiceAmount = GetDecimal(rdr["Factuurbedrag"]);
            item.InvoiceOpenAmount = GetDecimal(rdr["Openstaand"]);
            item.UserID = GetString(rdr["Gebruiker"]);
        }

        private static void FillRelation(CreditorDebtor relation, IDataRecord rdr)
        {
            relation.ID = GetString(rdr["Relatiecode"]);
            relation.CompanyName = GetString(rdr["Naam"]);
            relation.StreetAddress.Street = GetString(rdr["Adres"]);
            relation.StreetAddress.PostalCode = GetString(rdr["Postcode"]);
            relation.StreetAddress.City = GetString(rdr["Plaats"]);
            relation.StreetAddress.Country = GetString(rdr["Land"]);
            relation.PostalAddress.Street = GetString(rdr["Postadres"]);
            relation.PostalAddress.PostalCode = GetString(rdr["PostPostcode"]);
            relation.PostalAddress.City = GetString(rdr["PostPlaats"]);
            relation.PostalAddress.Country = GetString(rdr["PostLand"]);
            relation.Telephone = GetString(rdr["Telefoon"]);
            relation.Fax = GetString(rdr["Fax"]);
            relation.Email = GetString(rdr["Email"]);
            relation.Website = GetString(rdr["Website"]);
            relation.VATNumber = GetString(rdr["BtwNummer"]);
            relation.TermsOfPayment = GetString(rdr["Betalingstermijn"]);
            if (GetString(rdr["Iban"]).Length > 0)
            {
                relation.BankAccount.Add(GetString(rdr["Iban"]));
            }
        }

        /// <summary>
        /// A line on a collective account: sales and purchase journals give invoices (credit
        /// notes when booked against the invoice's side), cash and bank journals payments. The
        /// VAT of its document takes the sign of the line.
        /// </summary>
        private static void FillRelationEntry(CreditorDebtorEntry entry, IDataRecord rdr)
        {
            DateTime date = GetDateTime(rdr["Datum"]);
            entry.JournalID = GetString(rdr["Dagboek"]);
            entry.FinancialYear = date.Year;
            entry.FinancialPeriod = date.Month;
            entry.Reference = GetString(rdr["Boekstuk"]);
            entry.InvoiceNumber = GetString(rdr["Factuurnummer"]);
            entry.InvoiceDate = date;
            entry.DueDate = GetDateTime(rdr["Vervaldatum"]);
            entry.EntryDate = GetDateTime(rdr["Invoerdatum"]);
            entry.Description = GetString(rdr["Omschrijving"]);
            entry.TotalAmount = GetDecimal(rdr["Debet"]) - GetDecimal(rdr["Credit"]);
            entry.VatAmount = entry.TotalAmount < decimal.Zero ? -GetDecimal(rdr["BtwBedrag"]) : GetDecimal(rdr["BtwBedrag"]);
            entry.NettAmount = entry.TotalAmount - entry.VatAmount;
            entry.UserID = GetString(rdr["Gebruiker"]);
            switch (GetJournalType(GetInteger(rdr["DagboekSoort"])))
            {
                case JournalType.Sales:
                    entry.Type = entry.TotalAmount < decimal.Zero ? CreditorDebtorEntryType.CreditNote : CreditorDebtorEntryType.Invoice;
                    break;
                case JournalType.Purchase:
                    entry.Type = entry.TotalAmount > decimal.Zero ? CreditorDebtorEntryType.CreditNote : CreditorDebtorEntryType.Invoice;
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
        /// tblDagboek.fldSoort: 1 kas, 2 bank, 3 inkoop, 4 verkoop, 5 memoriaal.
        /// </summary>
        private static JournalType GetJournalType(int soort)
        {
            switch (soort)
            {
                case 1:
                    return JournalType.Cash;
                case 2:
                    return JournalType.Bank;
                case 3:
                    return JournalType.Purchase;
                case 4:
                    return JournalType.Sales;
                case 5:
                    return JournalType.Memorial;
                default:
                    return JournalType.Other;
            }
        }

        private static bool GetBoolean(object value)
        {
            return !Convert.IsDBNull(value) && Convert.ToBoolean(value);
        }

        private static int GetInteger(object value)
        {
            return Convert.IsDBNull(value) ? 0 : Convert.ToInt32(value);
        }

        private static DateTime GetDateTime(object value)
        {
            return Convert.IsDBNull(value) ? DateTime.MinValue : Convert.ToDateTime(value);
        }

        private static decimal GetDecimal(object value)
        {
            return Convert.IsDBNull(value) ? decimal.Zero : decimal.Round(Convert.ToDecimal(value), 2);
        }

        private static string GetString(object value)
        {
            return Convert.IsDBNull(value) ? string.Empty : Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
        }

        public void Dispose()
        {
            // Every read opens and closes its own connection, so nothing is held here.
        }
    }
}
