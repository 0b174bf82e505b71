/*
 * Reads an imported ASCII 1.0 auditfile from a SQLite work database and turns its rows into
 * company objects for the ICompanyReader import. The constructor opens the work database, reads
 * the Header row and keeps the detected software type in _auditfileIdent. That type later steers
 * how AF1Corrections maps ledger account types, journal types and transaction lines. Each
 * non-empty Read method is an iterator that builds a SELECT with SelectStatementBuilder, runs it
 * on the shared _connection and yields one object per kept row, so nothing is queried until the
 * caller enumerates. Collections the auditfile doesn't supply come back as empty sequences, and
 * Dispose closes the connection and disposes the loaded AF1DB.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Data.Common;
using System.Data.SQLite;
using TALDAVIA;
using TALDAVIA.Base;
using TALDAVIA.Base.DynamicSQL;
using TALDAVIA.DC;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Holds one SQLite connection open from construction until Dispose, and every Read iterator
    /// that queries data uses that connection.
    /// </summary>
    public class AF1CompanyReader : ICompanyReader, IDisposable
    {
        /// <summary>
        /// Called with two numbers, a message, an object and a flag; the constructor passes zeros
        /// and null for status messages, with the flag false, and sets the flag to true only for
        /// the unknown-software warning.
        /// </summary>
        private ImportProgressCallback _progressCallBack;
        /// <summary>
        /// Loaded from the file behind Selection.Company.Connection and handed to
        /// AF1Corrections.LedgerMutationsCorrections for every transaction line; Dispose releases
        /// it.
        /// </summary>
        protected readonly AF1DB _db;
        /// <summary>
        /// Opened in the constructor on the temporary work database and set to null by Dispose, so
        /// the Read methods must be enumerated before disposal.
        /// </summary>
        private DbConnection _connection;
        private readonly Dictionary<string, User> _users = new Dictionary<string, User>();
        private readonly Dictionary<string, UserGroup> _user_groups = new Dictionary<string, UserGroup>();

        public ISelection Selection { get; private set; }
        /// <summary>
        /// Stays NotSet until the constructor reads the Header row; its value then selects the
        /// software-specific rules in AF1Corrections for ledger accounts, journals and transaction
        /// lines.
        /// </summary>
        protected AF1Corrections.enmSoftwareType _auditfileIdent = AF1Corrections.enmSoftwareType.NotSet;
        public string fileName = "";
        private string file = string.Empty;
        public bool deleteFile = false;

        #region Constructor

        public AF1CompanyReader(ISelection selection, ImportProgressCallback progressCallBack)
        {
            Selection = selection;
            _progressCallBack = progressCallBack;

            // Reported before any loading so the caller can show a status while the slower steps
            // below run.
            _progressCallBack(0, 0, "Reading and interpreting the ASCII 1.0 auditfile, this can take a while . . .", null, false);

            _db = AF1DB.Load(Selection.Company.Connection.FileName);

            // The path is fixed under the temp folder, and the Header query below runs at once, so
            // the file must already contain the imported tables when this reader is built.
            file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "import.tmp.db3");

            // Turning synchronous mode off only changes how SQLite flushes writes to disk; the
            // code in this class only runs SELECT statements on the connection.
            var connectionStringBuilder = new SQLiteConnectionStringBuilder() { DataSource = file, SyncMode = SynchronizationModes.Off };
            _connection = new SQLiteConnection(connectionStringBuilder.ConnectionString);
            _connection.Open();

            var builder = new SelectStatementBuilder();

            builder.Columns.Add(new Column("*"));
            builder.From.Add(new Table("Header"));

            using (DbCommand cmd = builder.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                // 1200 seconds, the same timeout every query in this class sets.
                cmd.CommandTimeout = 1200;

                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    // Only the first Header row is read; its softwareDesc and softwareVersion
                    // decide the software type used by all later mappings.
                    rdr.Read();
                    var softwareDesc = Convert.ToString(rdr["softwareDesc"].ToString().Trim());
                    _auditfileIdent = AF1Corrections.GetAuditfileIdentification(softwareDesc, Convert.ToString(rdr["softwareVersion"]), "        ");

                    _progressCallBack(0, 0, "Found auditfile with identification : " + Convert.ToString(rdr["softwareDesc"].ToString().Trim()), null, false);

                    // An unrecognised software type doesn't stop the import: it is reported with
                    // the flag set to true, and the later mappings then run with NotSet.
                    if (_auditfileIdent == AF1Corrections.enmSoftwareType.NotSet)
                    {
                        progressCallBack(0, 0, "The specified Auditfile of " + softwareDesc + " is unknown.\r\nPlease check carefully if results are correct.", null, true);
                    }
                }
            }
        }


        /// <summary>
        /// Trims the text, doubles each apostrophe and wraps the result in single quotes to form a
        /// SQL string literal; for example " it's " becomes 'it''s'.
        /// </summary>
        private static string SingleQuotes(string aS)
        {
            return "'" + aS.Trim().Replace("'", "''") + "'";
        }

        #endregion

        #region Get Types From Database

        /// <summary>
        /// DBNull counts as false; any other value goes through Convert.ToBoolean.
        /// </summary>
        private static bool GetBoolean(object aV)
        {
            return(!Convert.IsDBNull(aV) && Convert.ToBoolean(aV));
        }

        /// <summary>
        /// Convert.ToString of DBNull is empty, so the first test already maps DBNull, as well as
        /// blank or whitespace text, to DateTime.MinValue, the same value this class sets where no
        /// date is known.
        /// </summary>
        private static DateTime GetDateTime(object aV)
        {
            if (Convert.ToString(aV).Trim() == string.Empty)
                return DateTime.MinValue;
            if (!Convert.IsDBNull(aV))
                return Convert.ToDateTime(aV);

            return DateTime.MinValue;
        }

        /// <summary>
        /// Accepts both comma and dot as decimal mark by turning commas into dots and parsing with
        /// a dot separator, so "12,50" and "12.50" both give 12.50 whatever the current culture;
        /// empty text or DBNull gives 0.
        /// </summary>
        private static decimal GetDecimal(object aV)
        {
            if (Convert.ToString(aV) == string.Empty)
                return 0;
            NumberFormatInfo provider = new NumberFormatInfo();
            provider.NumberDecimalSeparator = ".";
            return Convert.ToDecimal(aV.ToString().Replace(",", "."), provider);
        }

        /// <summary>
        /// DBNull gives 0.0; any other value is converted with the current culture's number rules.
        /// </summary>
        private static double GetDouble(object aV)
        {
            if (!Convert.IsDBNull(aV))
                return Convert.ToDouble(aV);
            return 0.0;
        }

        /// <summary>
        /// Empty text, which includes DBNull, gives 0; otherwise Convert.ToInt32 applies, and it
        /// throws on text that isn't a whole number.
        /// </summary>
        private static Int32 GetInteger(object aV)
        {
            if (Convert.ToString(aV) == string.Empty)
                return 0;
            if (!Convert.IsDBNull(aV))
                return Convert.ToInt32(aV);
            return 0;
        }

        /// <summary>
        /// DBNull becomes an empty string, so callers can chain string methods such as ToUpper or
        /// Trim on the result.
        /// </summary>
        private static string GetString(object aV)
        {
            if (!Convert.IsDBNull(aV))
                return Convert.ToString(aV);
            return string.Empty;
        }


        #endregion


        #region ICompanyReader Members
        /// <summary>
        /// The auditfile import supplies no payables; this and the other yield break members return
        /// empty sequences rather than null, so callers can enumerate them safely.
        /// </summary>
        public IEnumerable<AccountPayable> ReadAccountsPayable()
        {
            yield break;
        }

        public IEnumerable<AccountReceivable> ReadAccountsReceivable()
        {
            yield break;
        }

        /// <summary>
        /// Scans every CustomerSupplier row and builds a full creditor before checking its type,
        /// then keeps only rows whose csTP is C or X in any letter case.
        /// </summary>
        public IEnumerable<Creditor> ReadCreditors()
        {

            var builder = new SelectStatementBuilder();

            builder.Columns.Add(new Column("*"));
            builder.From.Add(new Table("CustomerSupplier"));

            using (DbCommand cmd = builder.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {

                    while (rdr.Read())
                    {
                        var creditor = new Creditor();
                        creditor.ID = GetString(rdr["custSupID"]);
                        creditor.CompanyName = GetString(rdr["custSupName"]);

                        // Columns with an S prefix fill the street address and those with a P
                        // prefix fill the postal address.
                        creditor.StreetAddress = new TALDAVIA.Address();
                        creditor.StreetAddress.Street = GetString(rdr["SstreetName"]);
                        creditor.StreetAddress.City = GetString(rdr["Scity"]);
                        creditor.StreetAddress.Country = GetString(rdr["Scountry"]);
                        creditor.StreetAddress.Region = GetString(rdr["Sregion"]);
                        creditor.StreetAddress.Property = GetString(rdr["Sproperty"]);
                        creditor.StreetAddress.PostalCode = GetString(rdr["SpostalCode"]);
                        creditor.PostalAddress = new TALDAVIA.Address();
                        creditor.PostalAddress.Street = GetString(rdr["PstreetName"]);
                        creditor.PostalAddress.City = GetString(rdr["Pcity"]);
                        creditor.PostalAddress.Country = GetString(rdr["Pcountry"]);
                        creditor.PostalAddress.Region = GetString(rdr["Pregion"]);
                        creditor.PostalAddress.Property = GetString(rdr["Pproperty"]);
                        creditor.PostalAddress.PostalCode = GetString(rdr["PpostalCode"]);
                        
                        creditor.Telephone = GetString(rdr["telephone"]);
                        creditor.Fax = GetString(rdr["fax"]);
                        creditor.Email = GetString(rdr["eMail"]);
                        creditor.Website = GetString(rdr["website"]);
                        creditor.TermsOfPayment = string.Empty;
                        // The VAT number is filled from the commerceNr column; the file carries no
                        // verification date, so MinValue is set.
                        creditor.VATNumber = GetString(rdr["commerceNr"]);
                        creditor.VATVerificationDate = DateTime.MinValue;

                        // Both bank account columns are added even when they are empty.
                        creditor.BankAccount.Add(GetString(rdr["bankAccNr1"]));
                        creditor.BankAccount.Add(GetString(rdr["bankAccNr2"]));

                        // For csTP "x", ToUpper gives "X", so the row is kept here and is also
                        // yielded by ReadDebtors.
                        if (GetString(rdr["csTP"]).ToString().ToUpper() == "C" || GetString(rdr["csTP"]).ToString().ToUpper() == "X")
                        {
                            yield return creditor;
                        }
                    }
                }
            }
        }

        public IEnumerable<CreditorEntry> ReadCreditorEntries()
        {
            yield break;
        }

        /// <summary>
        /// Mirror of ReadCreditors over the same CustomerSupplier rows, keeping csTP D or X
        /// instead, so a row typed X comes out both as creditor and as debtor.
        /// </summary>
        public IEnumerable<Debtor> ReadDebtors()
        {
            var builder = new SelectStatementBuilder();

            builder.Columns.Add(new Column("*"));
            builder.From.Add(new Table("CustomerSupplier"));

            using (DbCommand cmd = builder.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var debtor = new Debtor();
                        debtor.ID = GetString(rdr["custSupID"]);
                        debtor.CompanyName = GetString(rdr["custSupName"]);

                        debtor.StreetAddress = new TALDAVIA.Address();
                        debtor.StreetAddress.Street = GetString(rdr["SstreetName"]);
                        debtor.StreetAddress.City = GetString(rdr["Scity"]);
                        debtor.StreetAddress.Country = GetString(rdr["Scountry"]);
                        debtor.StreetAddress.Region = GetString(rdr["Sregion"]);
                        debtor.StreetAddress.Property = GetString(rdr["Sproperty"]);
                        debtor.StreetAddress.PostalCode = GetString(rdr["SpostalCode"]);
                        debtor.PostalAddress = new TALDAVIA.Address();
                        debtor.PostalAddress.Street = GetString(rdr["PstreetName"]);
                        debtor.PostalAddress.City = GetString(rdr["Pcity"]);
                        debtor.PostalAddress.Country = GetString(rdr["Pcountry"]);
                        debtor.PostalAddress.Region = GetString(rdr["Pregion"]);
                        debtor.PostalAddress.Property = GetString(rdr["Pproperty"]);
                        debtor.PostalAddress.PostalCode = GetString(rdr["PpostalCode"]);

                        debtor.Telephone = GetString(rdr["telephone"]);
                        debtor.Fax = GetString(rdr["fax"]);
                        debtor.Email = GetString(rdr["eMail"]);
                        debtor.Website = GetString(rdr["website"]);
                        debtor.TermsOfPayment = string.Empty;
                        debtor.VATNumber = GetString(rdr["commerceNr"]);
                        debtor.VATVerificationDate = DateTime.MinValue;

                        debtor.BankAccount.Add(GetString(rdr["bankAccNr1"]));
                        debtor.BankAccount.Add(GetString(rdr["bankAccNr2"]));

                        if (GetString(rdr["csTP"]).ToString().ToUpper() == "D" || GetString(rdr["csTP"]).ToString().ToUpper() == "X")
                        {
                            yield return debtor;
                        }
                    }
                }
            }
        }

        public IEnumerable<DebtorEntry> ReadDebtorEntries()
        {
            yield break;
        }

        /// <summary>
        /// Each GeneralLedger row's accTp is lowercased and translated by AF1Corrections for the
        /// detected software type into a code such as "1", "2" or "delete".
        /// </summary>
        public IEnumerable<LedgerAccount> ReadLedgerAccounts()
        {
            var builder = new SelectStatementBuilder();

            builder.Columns.Add(new Column("*"));
            builder.From.Add(new Table("GeneralLedger"));

            using (DbCommand cmd = builder.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var ledgeraccount = new LedgerAccount();
                        ledgeraccount.ID = GetString(rdr["accID"]);
                        ledgeraccount.Description = GetString(rdr["accDesc"]);

                        string accountType = AF1Corrections.GetGeneralLedgerType(_auditfileIdent, GetString(rdr["accTp"]).ToLowerInvariant());
                        switch (accountType)
                        {
                            case ("1"):
                                ledgeraccount.Type = LedgerAccountType.Balance;
                                break;
                            case ("2"):
                                ledgeraccount.Type = LedgerAccountType.Result;
                                break;
                            // Any code other than "1" or "2" ends up as Balance, so unrecognised
                            // account types are imported as balance accounts.
                            default:
                                ledgeraccount.Type = (LedgerAccountType)(-1);
                                ledgeraccount.Type = LedgerAccountType.Balance;
                                break;
                        }
                        // Rows mapped to "delete" are dropped here even though their type was set
                        // above; every other row is yielded.
                        if (accountType != "delete")
                        {
                            yield return ledgeraccount;
                        }
                    }
                }
            }
        }

        public IEnumerable<TaxCode> ReadTaxCodes()
        {
            yield break;
        }

        public IEnumerable<Journal> ReadJournals()
        {
            var builder = new SelectStatementBuilder();
            // Only four columns are selected; desc is added as a computed column named desc and
            // read back by that same name below.
            builder.Columns.Add(new Column("jrnID"), new ComputedColumn("desc", "desc"), new Column("offsetAccID"), new Column("jrnTp"));
            builder.From.Add(new Table("Journal"));

            using (DbCommand cmd = builder.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        Journal journal = new Journal();
                        journal.ID = GetString(rdr["jrnID"]);
                        journal.Description = GetString(rdr["desc"]);
                        journal.LedgerAccountID = GetString(rdr["offsetAccID"]);
                        // The raw jrnTp text is mapped to a journal type by AF1Corrections
                        // according to the detected software type.
                        journal.Type = AF1Corrections.GetJournalType(_auditfileIdent, GetString(rdr["jrnTp"]));
                        yield return journal;
                    }
                }
            }
        }


        /// <summary>
        /// Reads the three dimension tables in turn, Dimension1 to Dimension3, and tags each code
        /// with dimension number 1, 2 or 3. One builder is reused across the passes, and each pass
        /// opens its reader only after the previous one is disposed.
        /// </summary>
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions()
        {
            var builder = new SelectStatementBuilder();
            { //Dimension1
                builder.Columns.Add(new ComputedColumn("Code", "Code"), new ComputedColumn("Dimension1name", "Name"));
                builder.From.Add("Dimension1");
                using (DbCommand cmd = builder.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
                {
                    cmd.CommandTimeout = 1200;
                    using (DbDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // The code is trimmed, so " A1 " is yielded as ID "A1"; the name
                            // column is kept as read.
                            yield return new JournalEntryDimension()
                            {
                                Dimension = 1,
                                ID = GetString(rdr["Code"].ToString().Trim()),
                                Description = GetString(rdr["Name"]),
                            };
                        }
                    }
                }
            }
            { //Dimension2
                // Resets the builder so this pass selects only from Dimension2 and not from the
                // tables added earlier.
                builder.Clear();
                builder.Columns.Add(new ComputedColumn("Code", "Code"), new ComputedColumn("Dimension2name", "Name"));
                builder.From.Add("Dimension2");
                using (DbCommand cmd = builder.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
                {
                    cmd.CommandTimeout = 1200;
                    using (DbDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            yield return new JournalEntryDimension()
                            {
                                Dimension = 2,
                                ID = GetString(rdr["Code"].ToString().Trim()),
                                Description = GetString(rdr["Name"]),
                            };
                        }
                    }
                }
            }
            { //Dimension3
                // Same reset as before, so this pass selects only from Dimension3.
                builder.Clear();
                builder.Columns.Add(new ComputedColumn("Code", "Code"), new ComputedColumn("Dimension3name", "Name"));
                builder.From.Add("Dimension3");
                using (DbCommand cmd = builder.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
                {
                    cmd.CommandTimeout = 1200;
                    using (DbDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            yield return new JournalEntryDimension()
                            {
                                Dimension = 3,
                                ID = GetString(rdr["Code"].ToString().Trim()),
                                Description = GetString(rdr["Name"]),
                            };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the fiscal year first, because AF1Corrections.LedgerMutationsCorrections needs it
        /// for every transaction line.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntries()
        {

            // First header to get bookyear
            int financialyear = 1980;
            DateTime batchdatecreated = DateTime.Now;

            var builder = new SelectStatementBuilder();

            builder.Columns.Add(new Column("*"));
            // SQLite matches table names without regard to case, so "header" reaches the same
            // table the constructor read as "Header".
            builder.From.Add(new Table("header"));

            using (DbCommand cmd = builder.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    // If the table holds several rows the last one wins; with no rows the year
                    // stays 1980, and an empty fiscalyear gives 0 through GetInteger.
                    while (rdr.Read())
                    {
                        financialyear = GetInteger(rdr["fiscalyear"]);
                    }
                }
            }

            builder = new SelectStatementBuilder();

            builder.Columns.Add(new Column("*"));
            builder.From.Add(new Table("TransactionLine"));

            int countmut = 0;
            JournalEntry journalentry = new JournalEntry();

            using (DbCommand cmd = builder.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // The reader is passed positioned on the current row, and AF1Corrections
                        // builds the entry from that row, the software type, the loaded AF1DB and
                        // the year.
                        journalentry = AF1Corrections.LedgerMutationsCorrections(_auditfileIdent, rdr, _db, financialyear);
                        // An entry returned with an empty LedgerAccountID is skipped, which lets
                        // the corrections step drop a transaction line.
                        if (journalentry.LedgerAccountID != string.Empty)
                        {
                            countmut++;
                            yield return journalentry;
                        }
                    }
                }
            }
        }

        public IEnumerable<User> ReadUsers()
        {
            yield break;
        }

        public IEnumerable<UserRight> ReadUserRights()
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

        #region IDisposable Members
        /// <summary>
        /// The finalizer passes false, so the connection and AF1DB are released only through an
        /// explicit Dispose.
        /// </summary>
        ~AF1CompanyReader()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nulling the connection makes a later Dispose skip it, and it leaves any Read method
        /// enumerated afterwards without a connection to build its commands from.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_connection != null)
                {
                    _connection.Close();
                    _connection.Dispose();
                    _connection = null;
                }
                if (_db != null)
                {
                    _db.Dispose();
                }
            }

        }
        #endregion


    }
}
