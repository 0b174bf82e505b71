using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Globalization;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Reads one MultiVers administration from its own database (the DBNAME of MVLMAIN's
    /// ADMINISTRATIES) over ODBC. Every Read method opens its own connection and is a lazy
    /// iterator: the connection opens on the first MoveNext and closes when the enumeration ends.
    /// </summary>
    public class MultiVersCompanyReader : ICompanyReader, IDisposable
    {
        /// <summary>
        /// The ODBC connection string of the administration's database.
        /// </summary>
        private readonly string _connectionString;

        public ISelection Selection { get; private set; }

        public MultiVersCompanyReader(ISelection selection, ImportProgressCallback progressCallBack)
        {
            // Throws InvalidCastException when the selection's company is of another connector.
            MultiVersCompany company = (MultiVersCompany)selection.Company;
            IConnection connection = company.Connection;
            _connectionString = MultiVersCompany.ConnectionStringDetail(connection.Parameters, connection.Connector.Package,
                company.DbName, connection.UserName, connection.Password);

            Selection = selection;
        }

        private OdbcConnection Open()
        {
            OdbcConnection connection = new OdbcConnection(_connectionString);
            connection.Open();
            return connection;
        }

        private static OdbcCommand Command(OdbcConnection connection, string text)
        {
            OdbcCommand command = connection.CreateCommand();
            command.CommandTimeout = 1200;
            command.CommandText = text;
            return command;
        }

        /// <summary>
        /// Adds the year and the first and last period of the selection for the markers
        /// "BOEKJAAR = ? AND PERIODE BETWEEN ? AND ?".
        /// </summary>
        private void AddPeriodRange(OdbcCommand command)
        {
            command.Parameters.Add("@year", OdbcType.Int).Value = Selection.General.FirstYear();
            command.Parameters.Add("@periodfirst", OdbcType.Int).Value = Selection.General.YearPeriodFirst.Period;
            command.Parameters.Add("@periodlast", OdbcType.Int).Value = Selection.General.YearPeriodLast.Period;
        }

        public IEnumerable<LedgerAccount> ReadLedgerAccounts()
        {
            using (OdbcConnection con = Open())
            using (OdbcCommand cmd = Command(con,
                @"SELECT CDGROOTBOEKREKENING AS ID, OMSCHRIJVING AS Description, SOORT AS Type
                  FROM GROOTBOEKREKENINGEN
                  ORDER BY CDGROOTBOEKREKENING"))
            using (OdbcDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    // "W" (winst en verlies) is profit and loss, "B" (balans) a balance account.
                    string type = GetString(rdr["Type"]);
                    yield return new LedgerAccount()
                    {
                        ID = GetString(rdr["ID"]),
                        Description = GetString(rdr["Description"]),
                        Type = type == "W" ? LedgerAccountType.ProfitAndLoss :
                               type == "B" ? LedgerAccountType.Balance : LedgerAccountType.Unknown
                    };
                }
            }
        }

        public IEnumerable<Journal> ReadJournals()
        {
            using (OdbcConnection con = Open())
            using (OdbcCommand cmd = Command(con,
                @"SELECT CDDAGBOEK AS ID, OMSCHRIJVING AS Description, SOORT AS Type, CDGROOTBOEKREKENING AS LedgerAccount
                  FROM DAGBOEKEN
                  ORDER BY CDDAGBOEK"))
            using (OdbcDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    yield return new Journal()
                    {
                        ID = GetString(rdr["ID"]),
                        Description = GetString(rdr["Description"]),
                        Type = GetJournalType(GetString(rdr["Type"])),
                        LedgerAccountID = GetString(rdr["LedgerAccount"])
                    };
                }
            }
        }

        public IEnumerable<TaxCode> ReadTaxCodes()
        {
            using (OdbcConnection con = Open())
            using (OdbcCommand cmd = Command(con,
                @"SELECT CDBTW AS ID, OMSCHRIJVING AS Description, PERCENTAGE AS Percentage,
                         CDGRBTEBETALEN AS AccountPayable, CDGRBTEVORDEREN AS AccountReceivable
                  FROM BTWCODES
                  ORDER BY CDBTW"))
            using (OdbcDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    yield return new TaxCode()
                    {
                        ID = GetString(rdr["ID"]),
                        Description = GetString(rdr["Description"]),
                        Percentage = Convert.ToDouble(GetDecimal(rdr["Percentage"])),
                        LedgerAccountPayable = GetString(rdr["AccountPayable"]),
                        LedgerAccountReceivable = GetString(rdr["AccountReceivable"])
                    };
                }
            }
        }

        public IEnumerable<Debtor> ReadDebtors()
        {
            return ReadRelations<Debtor>("KLANTEN", "CDKLANT");
        }

        public IEnumerable<Creditor> ReadCreditors()
        {
            return ReadRelations<Creditor>("LEVERANCIERS", "CDLEVERANCIER");
        }

        /// <summary>
        /// Customers (KLANTEN) and suppliers (LEVERANCIERS) have the same columns but their code.
        /// </summary>
        private IEnumerable<T> ReadRelations<T>(string table, string code) where T : CreditorDebtor, new()
        {
            using (OdbcConnection con = Open())
            using (OdbcCommand cmd = Command(con, string.Format(
                @"SELECT {1} AS ID, NAAM AS Name, ADRES AS Address, POSTCODE AS PostalCode, PLAATS AS City, LAND AS Country,
                         TELEFOON AS Telephone, FAX AS Fax, EMAIL AS Email, WEBSITE AS Website, BTWNUMMER AS VatNumber,
                         CDCONDITIE AS TermsOfPayment, BANKREKENING AS BankAccount
                  FROM {0}
                  ORDER BY {1}", table, code)))
            using (OdbcDataReader rdr = cmd.ExecuteReader())
            {
                while (rdr.Read())
                {
                    T relation = new T();
                    relation.ID = GetString(rdr["ID"]);
                    relation.CompanyName = GetString(rdr["Name"]);
                    relation.StreetAddress = new TALDAVIA.Address()
                    {
                        Street = GetString(rdr["Address"]),
                        PostalCode = GetString(rdr["PostalCode"]),
                        City = GetString(rdr["City"]),
                        Country = GetString(rdr["Country"])
                    };
                    relation.Telephone = GetString(rdr["Telephone"]);
                    relation.Fax = GetString(rdr["Fax"]);
                    relation.Email = GetString(rdr["Email"]);
                    relation.Website = GetString(rdr["Website"]);
                    relation.VATNumber = GetString(rdr["VatNumber"]);
                    relation.TermsOfPayment = GetString(rdr["TermsOfPayment"]);
                    string bankAccount = GetString(rdr["BankAccount"]);
                    if (bankAccount.Length > 0)
                    {
                        relation.BankAccount.Add(bankAccount);
                    }
                    yield return relation;
                }
            }
        }

        public IEnumerable<JournalEntry> ReadJournalEntries()
        {
            // One column per MultiVers dimension: Dimension1 is the cost centre
            // (G.CDKOSTENPLAATS), Dimension2 the dossier (G.CDDOSSIER).
            string dimensionColumns = string.Empty;
            for (int i = MultiVersCompany.DimensionMinValue + 1; i <= MultiVersCompany.DimensionMaxValue; i++)
            {
                dimensionColumns += ", " + MultiVersCompany.GetDimensionName(i) + " AS Dimension" + i;
            }
            IList<string> dimensionNames = Selection.Company.DimensionNames;

            using (OdbcConnection con = Open())
            using (OdbcCommand cmd = Command(con,
                @"SELECT G.BOEKSTUKNR AS ID, G.CDDAGBOEK AS JournalCode, G.CDGROOTBOEKREKENING AS LedgerAccount,
                         G.BOEKJAAR AS FinancialYear, G.PERIODE AS FinancialPeriod, G.DATUM AS EntryDate,
                         G.OMSCHRIJVING AS Description, G.FACTUURNR AS InvoiceNumber, G.BEDRAG AS Amount,
                         G.CDBTW AS VatCode, B.PERCENTAGE AS VatPercentage, G.BTWBEDRAG AS VatAmount,
                         G.CDKLANT AS DebtorCode, G.CDLEVERANCIER AS CreditorCode, G.CDGEBRUIKER AS UserCode" + dimensionColumns + @"
                  FROM GROOTBOEKMUTATIES G
                  LEFT OUTER JOIN BTWCODES B ON B.CDBTW = G.CDBTW
                  WHERE G.BOEKJAAR = ? AND G.PERIODE BETWEEN ? AND ?
                  ORDER BY G.BOEKSTUKNR, G.CDGROOTBOEKREKENING"))
            {
                AddPeriodRange(cmd);
                using (OdbcDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Amounts are signed: a debit is positive, a credit negative.
                        decimal amount = GetDecimal(rdr["Amount"]);
                        DateTime date = GetDate(rdr["EntryDate"]);
                        var journalEntry = new JournalEntry()
                        {
                            ID = GetString(rdr["ID"]),
                            JournalID = GetString(rdr["JournalCode"]),
                            LedgerAccountID = GetString(rdr["LedgerAccount"]),
                            FinancialYear = GetInteger(rdr["FinancialYear"]),
                            FinancialPeriod = GetInteger(rdr["FinancialPeriod"]),
                            EntryDate = date,
                            EffectiveDate = date,
                            DocumentDate = date,
                            Description = GetString(rdr["Description"]),
                            InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                            DebitAmount = amount > 0 ? amount : 0M,
                            CreditAmount = amount < 0 ? -amount : 0M,
                            VATCode = GetString(rdr["VatCode"]),
                            VATPercentage = Convert.IsDBNull(rdr["VatPercentage"]) ? string.Empty :
                                GetDecimal(rdr["VatPercentage"]).ToString("0.##", CultureInfo.InvariantCulture),
                            VATAmount = GetDecimal(rdr["VatAmount"]),
                            DebtorID = GetString(rdr["DebtorCode"]),
                            CreditorID = GetString(rdr["CreditorCode"]),
                            UserID = GetString(rdr["UserCode"])
                        };

                        for (int i = MultiVersCompany.DimensionMinValue + 1; i <= MultiVersCompany.DimensionMaxValue; i++)
                        {
                            journalEntry.Dimensions.Add(new JournalEntryDimension()
                            {
                                Dimension = i,
                                ID = ((MULTIVERS_Dimension)i).ToString(),
                                Description = dimensionNames[i - 1],
                                Value = GetString(rdr["Dimension" + i])
                            });
                        }

                        yield return journalEntry;
                    }
                }
            }
        }

        public IEnumerable<DebtorEntry> ReadDebtorEntries()
        {
            foreach (CreditorDebtorEntry entry in ReadRelationEntries("CDKLANT", "V", 1M))
            {
                yield return (DebtorEntry)entry;
            }
        }

        public IEnumerable<CreditorEntry> ReadCreditorEntries()
        {
            foreach (CreditorDebtorEntry entry in ReadRelationEntries("CDLEVERANCIER", "I", -1M))
            {
                yield return (CreditorEntry)entry;
            }
        }

        /// <summary>
        /// The entry lines of the selected periods booked to a customer (CDKLANT) or supplier
        /// (CDLEVERANCIER); their VAT is the VAT on the other lines of the same document. The sign turns the line's amount into the relation's view: positive is
        /// what the customer owes us (debit) or what we owe the supplier (credit). In the sales
        /// or purchase journal (invoiceJournal) a positive amount is an invoice and a negative one
        /// a credit note; in any other journal the line is a payment.
        /// </summary>
        private IEnumerable<CreditorDebtorEntry> ReadRelationEntries(string code, string invoiceJournal, decimal sign)
        {
            using (OdbcConnection con = Open())
            using (OdbcCommand cmd = Command(con, string.Format(
                @"SELECT G.{0} AS RelationCode, G.CDDAGBOEK AS JournalCode, D.SOORT AS JournalType,
                         G.BOEKJAAR AS FinancialYear, G.PERIODE AS FinancialPeriod, G.BOEKSTUKNR AS Reference,
                         G.FACTUURNR AS InvoiceNumber, G.DATUM AS EntryDate, G.VERVALDATUM AS DueDate,
                         G.OMSCHRIJVING AS Description, G.BEDRAG AS Amount, G.CDGEBRUIKER AS UserCode,
                         (SELECT SUM(V.BTWBEDRAG) FROM GROOTBOEKMUTATIES V
                          WHERE V.CDDAGBOEK = G.CDDAGBOEK AND V.BOEKSTUKNR = G.BOEKSTUKNR) AS DocumentVat
                  FROM GROOTBOEKMUTATIES G
                  INNER JOIN DAGBOEKEN D ON D.CDDAGBOEK = G.CDDAGBOEK
                  WHERE G.{0} <> '' AND G.BOEKJAAR = ? AND G.PERIODE BETWEEN ? AND ?
                  ORDER BY G.{0}, G.BOEKSTUKNR", code)))
            {
                AddPeriodRange(cmd);
                using (OdbcDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        decimal amount = GetDecimal(rdr["Amount"]) * sign;
                        // The VAT of the document is booked on its other lines, with the
                        // opposite sign of the relation's line.
                        decimal vatAmount = -GetDecimal(rdr["DocumentVat"]) * sign;
                        CreditorDebtorEntry entry;
                        if (sign > 0)
                        {
                            entry = new DebtorEntry() { DebtorID = GetString(rdr["RelationCode"]) };
                        }
                        else
                        {
                            entry = new CreditorEntry() { CreditorID = GetString(rdr["RelationCode"]) };
                        }
                        entry.JournalID = GetString(rdr["JournalCode"]);
                        entry.FinancialYear = GetInteger(rdr["FinancialYear"]);
                        entry.FinancialPeriod = GetInteger(rdr["FinancialPeriod"]);
                        entry.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
                        entry.InvoiceDate = GetDate(rdr["EntryDate"]);
                        entry.EntryDate = entry.InvoiceDate;
                        entry.DueDate = GetDate(rdr["DueDate"]);
                        entry.Description = GetString(rdr["Description"]);
                        entry.Reference = GetString(rdr["Reference"]);
                        entry.TotalAmount = amount;
                        entry.VatAmount = vatAmount;
                        entry.NettAmount = amount - vatAmount;
                        entry.UserID = GetString(rdr["UserCode"]);
                        if (GetString(rdr["JournalType"]) != invoiceJournal)
                        {
                            entry.Type = CreditorDebtorEntryType.Payment;
                        }
                        else
                        {
                            entry.Type = amount < 0 ? CreditorDebtorEntryType.CreditNote : CreditorDebtorEntryType.Invoice;
                        }
                        yield return entry;
                    }
                }
            }
        }

        public IEnumerable<AccountReceivable> ReadAccountsReceivable()
        {
            foreach (AccountPayableReceivable item in ReadOpenItems("CDKLANT", "V", 1M))
            {
                yield return (AccountReceivable)item;
            }
        }

        public IEnumerable<AccountPayable> ReadAccountsPayable()
        {
            foreach (AccountPayableReceivable item in ReadOpenItems("CDLEVERANCIER", "I", -1M))
            {
                yield return (AccountPayable)item;
            }
        }

        /// <summary>
        /// The invoices of the sales or purchase journal (invoiceJournal) dated up to the AP/AR
        /// reference date that are still open on that date: the open amount is the sum of every
        /// line of the same relation and invoice number up to that date. Amounts are in the
        /// relation's view, as in ReadRelationEntries.
        /// </summary>
        private IEnumerable<AccountPayableReceivable> ReadOpenItems(string code, string invoiceJournal, decimal sign)
        {
            using (OdbcConnection con = Open())
            using (OdbcCommand cmd = Command(con, string.Format(
                @"SELECT G.{0} AS RelationCode, G.FACTUURNR AS InvoiceNumber, G.OMSCHRIJVING AS Description,
                         G.DATUM AS InvoiceDate, G.VERVALDATUM AS DueDate, G.BOEKJAAR AS FinancialYear, G.PERIODE AS FinancialPeriod,
                         G.BEDRAG AS Amount, G.CDGEBRUIKER AS UserCode,
                         (SELECT SUM(V.BTWBEDRAG) FROM GROOTBOEKMUTATIES V
                          WHERE V.CDDAGBOEK = G.CDDAGBOEK AND V.BOEKSTUKNR = G.BOEKSTUKNR) AS DocumentVat,
                         (SELECT SUM(O.BEDRAG) FROM GROOTBOEKMUTATIES O
                          WHERE O.{0} = G.{0} AND O.FACTUURNR = G.FACTUURNR AND O.DATUM <= ?) AS OpenAmount
                  FROM GROOTBOEKMUTATIES G
                  INNER JOIN DAGBOEKEN D ON D.CDDAGBOEK = G.CDDAGBOEK
                  WHERE D.SOORT = ? AND G.{0} <> '' AND G.FACTUURNR <> '' AND G.DATUM <= ?
                  ORDER BY G.{0}, G.FACTUURNR", code)))
            {
                DateTime dateAPAR = Selection.General.DateAPAR.Date;
                cmd.Parameters.Add("@dateapar", OdbcType.Date).Value = dateAPAR;
                cmd.Parameters.Add("@journaltype", OdbcType.VarChar).Value = invoiceJournal;
                cmd.Parameters.Add("@invoicedate", OdbcType.Date).Value = dateAPAR;
                using (OdbcDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        decimal open = GetDecimal(rdr["OpenAmount"]) * sign;
                        if (open == 0M)
                        {
                            continue;
                        }
                        AccountPayableReceivable item;
                        if (sign > 0)
                        {
                            item = new AccountReceivable() { DebtorID = GetString(rdr["RelationCode"]) };
                        }
                        else
                        {
                            item = new AccountPayable() { CreditorID = GetString(rdr["RelationCode"]) };
                        }
                        item.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
                        item.Description = GetString(rdr["Description"]);
                        item.InvoiceDate = GetDate(rdr["InvoiceDate"]);
                        item.InvoiceDueDate = GetDate(rdr["DueDate"]);
                        item.FinancialYear = GetInteger(rdr["FinancialYear"]);
                        item.FinancialPeriod = GetInteger(rdr["FinancialPeriod"]);
                        item.InvoiceAmount = GetDecimal(rdr["Amount"]) * sign;
                        item.InvoiceOpenAmount = open;
                        item.InvoiceVatAmount = -GetDecimal(rdr["DocumentVat"]) * sign;
                        item.CurrencyCode = string.Empty;
                        item.UserID = GetString(rdr["UserCode"]);
                        yield return item;
                    }
                }
            }
        }

        /// <summary>
        /// MultiVers' journal kinds: B bank, K kas (cash), V verkoop (sales), I inkoop (purchase),
        /// M memoriaal.
        /// </summary>
        private static JournalType GetJournalType(string type)
        {
            switch (type)
            {
                case "B":
                    return JournalType.Bank;
                case "K":
                    return JournalType.Cash;
                case "V":
                    return JournalType.Sales;
                case "I":
                    return JournalType.Purchase;
                case "M":
                    return JournalType.Memorial;
                default:
                    return JournalType.Unknown;
            }
        }

        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions()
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

        private static string GetString(object value)
        {
            if (Convert.IsDBNull(value))
            {
                return string.Empty;
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture).Trim();
        }

        private static int GetInteger(object value)
        {
            if (Convert.IsDBNull(value))
            {
                return 0;
            }
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        private static decimal GetDecimal(object value)
        {
            if (Convert.IsDBNull(value))
            {
                return 0M;
            }
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A date column comes as a date; a computed one may come as text yyyy-MM-dd.
        /// </summary>
        private static DateTime GetDate(object value)
        {
            if (Convert.IsDBNull(value))
            {
                return DateTime.MinValue;
            }
            if (value is DateTime)
            {
                return (DateTime)value;
            }
            return DateTime.Parse(Convert.ToString(value, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        public void Dispose()
        {
        }
    }
}
