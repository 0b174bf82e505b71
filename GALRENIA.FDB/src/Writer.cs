/*
 * Exports accounting data into a new password-protected SQLite database file, then on disposal
 * packs that file into an output container together with an XML info part. Create reads the
 * parameters, builds the database path and runs an embedded create script. Each table-backed Write
 * overload then runs in three states: StartOfEntity builds an insert statement from the target
 * table's columns and opens a transaction, Entity binds one row and executes it, and EndOfEntity
 * commits. Users and journal entry dimensions are only buffered and are written from Dispose,
 * followed by one GeneralData row; user groups are only collected into a list. One shared command,
 * one transaction field and one running ID counter serve all these inserts, so one entity's
 * StartOfEntity must come after the previous entity's EndOfEntity.
 */
using System.Data.Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;

using System.Data.SQLite;

namespace TALDAVIA.DC.FDB
{
    /// <summary>
    /// One instance serves one export. Create must run before any Write, because it opens the
    /// connection that the shared command binds to, and Dispose produces the output container.
    /// </summary>
    public class Writer : DataWriter
    {

        public Writer()
           
        { }

        /// <summary>
        /// Returns an empty string for DateTime.MinValue, which is used as a "no date" value. Any
        /// other date is formatted with the invariant culture as day-month-year and a 12-hour clock
        /// with an AM/PM marker, so the text does not depend on the machine's culture.
        /// </summary>
        private static string FormatDateSS(DateTime aD)
        {
            return (aD != DateTime.MinValue) ? aD.ToString("dd-MM-yyyy hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture) : string.Empty;
        }

        /// <summary>
        /// Returns a Transaction object built around this writer. The SQLite transactions for the
        /// inserts are opened separately inside the Write methods and kept in the trans field.
        /// </summary>
        public override DbTransaction BeginTransaction()
        {
            return new Transaction(this);
        }

        /// <summary>
        /// Opening by connection string is refused with NotSupportedException; this writer is set
        /// up through Create instead.
        /// </summary>
        public override void Open(string connectionString)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reported extension of the output container. The SQLite database built alongside it gets
        /// the extension .fdb (see Create).
        /// </summary>
        public override string FileExtension
        {
            get { return ".CZR"; }
        }

        /// <summary>
        /// Set in Create and cleared in Dispose. Dispose builds the output only while this is
        /// non-null, so a second Dispose call skips that work.
        /// </summary>
        private Info _info;
        /// <summary>
        /// Metadata taken from Selection in Create. It feeds the Info object and, in Dispose, the
        /// single GeneralData row.
        /// </summary>
        private IMetadata _metaData;

        /// <summary>
        /// This writer reports no message; the text is empty in every case.
        /// </summary>
        public override string Message
        {
            get
            {
                return string.Empty;
            }
        }
        private static readonly System.Globalization.CultureInfo _format = System.Globalization.CultureInfo.GetCultureInfo("nl-NL");
        /// <summary>
        /// Initial password, replaced only by a non-empty "password" parameter. Dispose compares
        /// against this same literal to decide whether a manual password was used, so both places
        /// must keep the same text.
        /// </summary>
        private string password = "<default-password>";

        /// <summary>
        /// After Create this holds the full path of the temporary database: the chosen file name
        /// with extension .fdb, inside _path. Dispose copies this file into the output and then
        /// deletes it.
        /// </summary>
        private string _filename_database = "DBNEW.FDB";
        /// <summary>
        /// Backing field of commSqlite. CloseConnection disposes it and sets it to null, so the
        /// next access builds a new command.
        /// </summary>
        private System.Data.SQLite.SQLiteCommand _commSqlite;

        /// <summary>
        /// One command reused for every insert. It is created lazily and bound to connSQLite at
        /// first use, so the first access must come after CreateDataBase has set up the connection.
        /// CreateBulkInsertSql replaces its CommandText and its Parameters for each table.
        /// </summary>
        private System.Data.SQLite.SQLiteCommand commSqlite
        {
            get
            {
                if (_commSqlite == null)
                {
                    _commSqlite = new System.Data.SQLite.SQLiteCommand(connSQLite);
                }
                return _commSqlite;
            }
        }

        /// <summary>
        /// Opened in CreateDataBase and closed only in CloseConnection. It stays open for the whole
        /// export.
        /// </summary>
        private System.Data.SQLite.SQLiteConnection connSQLite;
        /// <summary>
        /// The one open insert transaction, if any. Each block of inserts opens it and commits it,
        /// then sets it to null. Several places test for null to see whether a batch is still
        /// pending.
        /// </summary>
        private System.Data.SQLite.SQLiteTransaction trans;
        /// <summary>
        /// Running value for each table's ID column, incremented once per inserted row. It is not
        /// reset between entity types, so IDs continue across tables. It is reset only in Dispose
        /// (before users are written) and after each dimension table.
        /// </summary>
        private int _RecCount = 0;

        /// <summary>
        /// Folder for the temporary database and the output container. It defaults to the system
        /// temp folder until a "pathname" parameter replaces it.
        /// </summary>
        private string _path = System.IO.Path.GetTempPath();
        /// <summary>
        /// Default encryption flag for sub-streams chosen by entity. The AdmInfo part is written
        /// with encryption explicitly off.
        /// </summary>
        private bool _encrypt = true;
        /// <summary>
        /// Output container file name. Its name without extension also names the temporary .fdb
        /// database.
        /// </summary>
        private string _file = "DBNEW.FDB";
        private string ClientName = string.Empty;
        private string ClientNumber = string.Empty;
        /// <summary>
        /// Sorted by dimension number, so WriteJournalEntryDimensions fills the Dimension tables in
        /// ascending number order.
        /// </summary>
        private SortedDictionary<int, string> _DimensionNames = new SortedDictionary<int, string>();
        /// <summary>
        /// Set from the "linecountlimit" parameter; nothing in this class reads it.
        /// </summary>
        public long LineCountLimit { get; set; }

        /// <summary>
        /// Per-entity row counters. A Write method resets its counter at StartOfEntity and adds one
        /// per row in Entity.
        /// </summary>
        public long LineCountAP { get; set; }
        public long LineCountAR { get; set; }
        public long LineCountC { get; set; }
        public long LineCountCE { get; set; }
        public long LineCountD { get; set; }
        public long LineCountDE { get; set; }
        public long LineCountLA { get; set; }
        public long LineCountJE { get; set; }
        public long LineCountJD { get; set; }
        public long LineCountT { get; set; }
        public long LineCountP { get; set; }
        public long LineCountU { get; set; }
        public long LineCountUG { get; set; }

        /// <summary>
        /// Applies the parameters, builds the Info object and the database path, then creates the
        /// database. Every Write call depends on the connection this opens.
        /// </summary>
        public override void Create(IList<IParameter> parameters)
        {
            // Names not listed below are ignored. When a name appears twice, the later value wins,
            // except for the password and DimName cases, which skip empty values.
            foreach (IParameter aParameter in parameters)
            {
                switch (aParameter.Name)
                {
                    case "filename":
                        _file = aParameter.ValueString;
                        break;
                    case "pathname":
                        string s = aParameter.ValueString;

                        // A missing target folder is created here, so the database and the output
                        // can be written into it.
                        if (!Directory.Exists(s))
                        { Directory.CreateDirectory(s); }

                        _path = s;
                        break;
                    case "password":
                        // An empty or null password leaves the initial password in place.
                        if (!string.IsNullOrEmpty(aParameter.ValueString))
                        { password = aParameter.ValueString; }
                        break;
                    case "linecountlimit":
                        // Convert.ToInt64 accepts numeric values and numeric strings, turns null
                        // into 0, and throws FormatException for text that is not a number.
                        LineCountLimit = System.Convert.ToInt64(aParameter.Value);
                        break;
                    case "clientname":
                        ClientName = aParameter.ValueString;
                        break;
                    case "clientnumber":
                        ClientNumber = aParameter.ValueString;
                        break;
                    // Dimension names are kept by their number and empty ones are skipped, so
                    // only the Dimension tables whose DimName number was given are filled.
                    case "DimName1":
                        if (!string.IsNullOrEmpty(aParameter.ValueString))
                        { _DimensionNames[1] = aParameter.ValueString; }
                        break;
                    case "DimName2":
                        if (!string.IsNullOrEmpty(aParameter.ValueString))
                        { _DimensionNames[2] = aParameter.ValueString; }
                        break;
                    case "DimName3":
                        if (!string.IsNullOrEmpty(aParameter.ValueString))
                        { _DimensionNames[3] = aParameter.ValueString; }
                        break;
                    case "DimName4":
                        if (!string.IsNullOrEmpty(aParameter.ValueString))
                        { _DimensionNames[4] = aParameter.ValueString; }
                        break;
                    case "DimName5":
                        if (!string.IsNullOrEmpty(aParameter.ValueString))
                        { _DimensionNames[5] = aParameter.ValueString; }
                        break;
                    case "DimName6":
                        if (!string.IsNullOrEmpty(aParameter.ValueString))
                        { _DimensionNames[6] = aParameter.ValueString; }
                        break;
                    case "DimName7":
                        if (!string.IsNullOrEmpty(aParameter.ValueString))
                        { _DimensionNames[7] = aParameter.ValueString; }
                        break;
                    case "DimName8":
                        if (!string.IsNullOrEmpty(aParameter.ValueString))
                        { _DimensionNames[8] = aParameter.ValueString; }
                        break;
                    case "DimName9":
                        if (!string.IsNullOrEmpty(aParameter.ValueString))
                        { _DimensionNames[9] = aParameter.ValueString; }
                        break;
                    case "DimName10":
                        if (!string.IsNullOrEmpty(aParameter.ValueString))
                        { _DimensionNames[10] = aParameter.ValueString; }
                        break;

                } // end of the switch
            } // end of foreach

            // Info starts from the selection metadata; the customer number and name come from the
            // parameters.
            _metaData = Selection.GetMetadata();
            _info = new Info(_metaData);
            _info.CustomerNumber = ClientNumber;
            _info.CustomerName = ClientName;

            // Only the name part of the file is kept. For example, a file parameter "export.CZR"
            // gives "export.fdb" inside _path.
            _filename_database = System.IO.Path.GetFileNameWithoutExtension(_file) + ".fdb";

            _filename_database = System.IO.Path.Combine(_path, _filename_database);

            // From this point the connection is open and the tables from the script exist.
            CreateDataBase(System.IO.Path.Combine(_path, _filename_database), password);
        }

        
        /// <summary>
        /// Reads the create script from the assembly resources. It then removes any old database at
        /// the target path, opens a new password-protected connection and runs the script once.
        /// </summary>
        private void CreateDataBase(string dbfilename, string password)
        {
            string createscript;

            // The resource name must match the embedded name exactly. A missing resource yields a
            // null stream, which becomes an ArgumentException.
            using (System.IO.Stream aStm = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("RENVAFEN.FDB.CreateScript.sql"))
            {
                if (aStm == null)
                { throw new System.ArgumentException(); }
                using (System.IO.StreamReader aStmRdr = new System.IO.StreamReader(aStm))
                {
                    createscript = aStmRdr.ReadToEnd();
                }
            }

            // Repeats until the old file is gone. The loop has no other way out, so a file that
            // stays locked blocks here until it is released.
            while (System.IO.File.Exists(dbfilename))
            {
                try
                {
                    System.IO.File.Delete(dbfilename);
                }
                catch
                {
                    // Each failed delete shows this message box and then tries again.
                    MessageBox.Show("De fdb database staat nog open");
                }
            }

            // The connection string is built by GetConnectionstring; see there for its fixed
            // options.
            connSQLite = new SQLiteConnection(GetConnectionstring(dbfilename));
            // The password is set before Open, so the database is opened and created with that
            // password.
            connSQLite.SetPassword(password);
            connSQLite.Open();


            using (SQLiteCommand command = connSQLite.CreateCommand())
            {
                command.CommandText = createscript;

                // The whole create script runs inside a single transaction that is committed right
                // after it executes.
                trans = connSQLite.BeginTransaction();
                SQLiteDataReader dr = command.ExecuteReader();
                trans.Commit();
                trans = null;
            }
        }

        /// <summary>
        /// Builds a fixed SQLite connection string: format version 3, no compression, UTF-8 text,
        /// and dates stored as ISO 8601 text. For example, "C:\t\a.fdb" gives "Data
        /// Source=C:\t\a.fdb;Version=3;New=False;Compress=False;UTF8Encoding=True;DateTimeFormat=ISO8601".
        /// </summary>
        private string GetConnectionstring(string dbname)
        {
            string aStrConnstring = string.Empty;

            aStrConnstring += string.Format("Data Source={0}", dbname);
            aStrConnstring += ";Version=3";
            aStrConnstring += ";New=False";
            aStrConnstring += ";Compress=False";
            aStrConnstring += ";UTF8Encoding=True";
            aStrConnstring += ";DateTimeFormat=ISO8601";

            return aStrConnstring;
        }

        /// <summary>
        /// Writes accounts payable rows to the AccountsPayable table. The caller must send
        /// StartOfEntity first, then Entity for each row, then EndOfEntity, because Entity uses the
        /// statement and transaction set up at the start.
        /// </summary>
        public override void Write(AccountPayable accountPayable, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:
                    LineCountAP = 0;

                    // This replaces the command text and recreates one parameter per table column.
                    // Every name set under Entity must therefore be a column of AccountsPayable.
                    commSqlite.CommandText = CreateBulkInsertSql("AccountsPayable");

                    trans = connSQLite.BeginTransaction();

                    break;

                case State.Entity:

                    // The row ID comes from the shared counter, so it follows the last ID given to
                    // any earlier table.
                    commSqlite.Parameters["AccountsPayableID"].Value = _RecCount++;
                    // CompanyID is fixed at 0 in every table this writer fills, just as
                    // ImportBatchID below is fixed at 0.
                    commSqlite.Parameters["CompanyID"].Value = 0;
                    commSqlite.Parameters["CreditorCode"].Value = accountPayable.CreditorID;
                    commSqlite.Parameters["InvoiceNumber"].Value = accountPayable.InvoiceNumber;
                    commSqlite.Parameters["InvoiceDate"].Value = accountPayable.InvoiceDate;
                    commSqlite.Parameters["DueDate"].Value = accountPayable.InvoiceDueDate;
                    commSqlite.Parameters["InvoiceAmount"].Value = accountPayable.InvoiceAmount;
                    commSqlite.Parameters["OpenAmount"].Value = accountPayable.InvoiceOpenAmount;
                    commSqlite.Parameters["AccountsPayableDescription"].Value = accountPayable.Description;
                    commSqlite.Parameters["CompanyUserCode"].Value = accountPayable.UserID;

                    // Year padded to four digits, followed by the period padded to three digits.
                    // For example, year 99 and period 5 give "0099005".
                    commSqlite.Parameters["FinancialYearAndPeriod"].Value = string.Format("{0:D04}{1:D03}", accountPayable.FinancialYear, accountPayable.FinancialPeriod);
                    commSqlite.Parameters["CurrencyCode"].Value = accountPayable.CurrencyCode;
                    commSqlite.Parameters["InvoiceAmountCurrency"].Value = accountPayable.CurrencyInvoiceAmount;
                    commSqlite.Parameters["OpenAmountCurrency"].Value = accountPayable.CurrencyInvoiceOpenAmount;

                    commSqlite.Parameters["ImportBatchID"].Value = 0;

                    // Executes with whatever each parameter currently holds. A parameter not set
                    // for this row would keep the previous row's value.
                    commSqlite.ExecuteNonQuery();

                    LineCountAP++;
                    break;
                case State.EndOfEntity:

                    // Commits the batch of inserts; setting trans to null marks that no batch is
                    // open.
                    trans.Commit();
                    trans = null;

                    break;
            }
        }

        /// <summary>
        /// Same three-state pattern as the accounts payable writer, writing to the
        /// AccountsReceivable table with a debtor code instead of a creditor code.
        /// </summary>
        public override void Write(AccountReceivable accountReceivable, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:
                    LineCountAR = 0;

                    commSqlite.CommandText = CreateBulkInsertSql("AccountsReceivable");

                    trans = connSQLite.BeginTransaction();

                    break;

                case State.Entity:

                    commSqlite.Parameters["AccountsReceivableID"].Value = _RecCount++;
                    commSqlite.Parameters["CompanyID"].Value = 0;
                    commSqlite.Parameters["DebtorCode"].Value = accountReceivable.DebtorID;
                    commSqlite.Parameters["InvoiceNumber"].Value = accountReceivable.InvoiceNumber;
                    commSqlite.Parameters["InvoiceDate"].Value = accountReceivable.InvoiceDate;
                    commSqlite.Parameters["DueDate"].Value = accountReceivable.InvoiceDueDate;
                    commSqlite.Parameters["InvoiceAmount"].Value = accountReceivable.InvoiceAmount;
                    commSqlite.Parameters["OpenAmount"].Value = accountReceivable.InvoiceOpenAmount;
                    commSqlite.Parameters["AccountsReceivableDescription"].Value = accountReceivable.Description;
                    commSqlite.Parameters["CompanyUserCode"].Value = accountReceivable.UserID;

                    commSqlite.Parameters["FinancialYearAndPeriod"].Value = string.Format("{0:D04}{1:D03}", accountReceivable.FinancialYear, accountReceivable.FinancialPeriod);
                    commSqlite.Parameters["CurrencyCode"].Value = accountReceivable.CurrencyCode;
                    commSqlite.Parameters["InvoiceAmountCurrency"].Value = accountReceivable.CurrencyInvoiceAmount;
                    commSqlite.Parameters["OpenAmountCurrency"].Value = accountReceivable.CurrencyInvoiceOpenAmount;

                    commSqlite.Parameters["ImportBatchID"].Value = 0;

                    commSqlite.ExecuteNonQuery();

                    LineCountAR++;
                    break;

                case State.EndOfEntity:

                    trans.Commit();
                    trans = null;

                    break;
            }
        }

        /// <summary>
        /// Writes creditor master data to the Creditor table, following the same StartOfEntity,
        /// Entity, EndOfEntity order.
        /// </summary>
        public override void Write(Creditor creditor, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:
                    LineCountC = 0;

                    commSqlite.CommandText = CreateBulkInsertSql("Creditor");

                    trans = connSQLite.BeginTransaction();

                    break;

                case State.Entity:

                    commSqlite.Parameters["CreditorID"].Value = _RecCount++;
                    commSqlite.Parameters["CompanyID"].Value = 0;
                    commSqlite.Parameters["Code"].Value = creditor.ID;
                    commSqlite.Parameters["CreditorName"].Value = creditor.CompanyName;
                    commSqlite.Parameters["Address"].Value = creditor.StreetAddress.Street;
                    commSqlite.Parameters["ZipCode"].Value = creditor.StreetAddress.PostalCode;
                    commSqlite.Parameters["City"].Value = creditor.StreetAddress.City;
                    commSqlite.Parameters["Country"].Value = creditor.StreetAddress.Country;
                    commSqlite.Parameters["Telephone"].Value = creditor.Telephone;
                    commSqlite.Parameters["Fax"].Value = creditor.Fax;
                    commSqlite.Parameters["Email"].Value = creditor.Email;

                    // Both bank account columns are first set to empty, so a creditor with fewer
                    // accounts does not inherit the previous row's values. Only the first two
                    // accounts are stored; any further ones are not written.
                    commSqlite.Parameters["BankAccount1"].Value = string.Empty;
                    if (creditor.BankAccount.Count > 0)
                    { commSqlite.Parameters["BankAccount1"].Value = creditor.BankAccount[0]; }
                    commSqlite.Parameters["BankAccount2"].Value = string.Empty;
                    if (creditor.BankAccount.Count > 1)
                    { commSqlite.Parameters["BankAccount2"].Value = creditor.BankAccount[1]; }

                    commSqlite.Parameters["TermsOfPayment"].Value = creditor.TermsOfPayment;
                    commSqlite.Parameters["VATnumber"].Value = creditor.VATNumber;

                    commSqlite.ExecuteNonQuery();

                    LineCountC++;
                    break;

                case State.EndOfEntity:

                    trans.Commit();
                    trans = null;

                    break;
            }
        }

        /// <summary>
        /// Writes creditor entries to the CreditorEntry table, with the period in the same
        /// year-and-period text form used elsewhere.
        /// </summary>
        public override void Write(CreditorEntry creditorEntry, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:
                    LineCountC = 0;

                    commSqlite.CommandText = CreateBulkInsertSql("CreditorEntry");

                    trans = connSQLite.BeginTransaction();

                    break;

                case State.Entity:

                    commSqlite.Parameters["CreditorEntryID"].Value = _RecCount++;
                    commSqlite.Parameters["CompanyID"].Value = 0;
                    commSqlite.Parameters["CreditorCode"].Value = creditorEntry.CreditorID;
                    commSqlite.Parameters["JournalCode"].Value = creditorEntry.JournalID;

                    commSqlite.Parameters["FinancialYearAndPeriod"].Value = string.Format("{0:D04}{1:D03}", creditorEntry.FinancialYear, creditorEntry.FinancialPeriod);
                    commSqlite.Parameters["InvoiceNumber"].Value = creditorEntry.InvoiceNumber;
                    commSqlite.Parameters["InvoiceDate"].Value = creditorEntry.InvoiceDate;
                    commSqlite.Parameters["DueDate"].Value = creditorEntry.DueDate;
                    commSqlite.Parameters["EntryDate"].Value = creditorEntry.EntryDate;
                    commSqlite.Parameters["CreditorEntryDescription"].Value = creditorEntry.Description;
                    commSqlite.Parameters["Reference"].Value = creditorEntry.Reference;
                    commSqlite.Parameters["NettAmount"].Value = creditorEntry.NettAmount;
                    commSqlite.Parameters["VatAmount"].Value = creditorEntry.VatAmount;
                    commSqlite.Parameters["ReductionAmount"].Value = creditorEntry.ReductionAmount;
                    commSqlite.Parameters["TotalAmount"].Value = creditorEntry.TotalAmount;

                    commSqlite.Parameters["CompanyUserCode"].Value = creditorEntry.UserID;

                    // The entry's Type value is stored as is in SysMutationTypeID.
                    commSqlite.Parameters["SysMutationTypeID"].Value = creditorEntry.Type;

                    commSqlite.Parameters["ImportBatchID"].Value = 0;

                    commSqlite.ExecuteNonQuery();

                    LineCountCE++;
                    break;

                case State.EndOfEntity:

                    trans.Commit();
                    trans = null;

                    break;
            }
        }

        /// <summary>
        /// Writes debtor master data to the Debtor table, with the same columns as the creditor
        /// writer but a different name column.
        /// </summary>
        public override void Write(Debtor debtor, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:
                    LineCountC = 0;

                    commSqlite.CommandText = CreateBulkInsertSql("Debtor");

                    trans = connSQLite.BeginTransaction();

                    break;

                case State.Entity:

                    commSqlite.Parameters["DebtorID"].Value = _RecCount++;
                    commSqlite.Parameters["CompanyID"].Value = 0;
                    commSqlite.Parameters["Code"].Value = debtor.ID;
                    commSqlite.Parameters["DebtorName"].Value = debtor.CompanyName;
                    commSqlite.Parameters["Address"].Value = debtor.StreetAddress.Street;
                    commSqlite.Parameters["ZipCode"].Value = debtor.StreetAddress.PostalCode;
                    commSqlite.Parameters["City"].Value = debtor.StreetAddress.City;
                    commSqlite.Parameters["Country"].Value = debtor.StreetAddress.Country;
                    commSqlite.Parameters["Telephone"].Value = debtor.Telephone;
                    commSqlite.Parameters["Fax"].Value = debtor.Fax;
                    commSqlite.Parameters["Email"].Value = debtor.Email;

                    // Reset for the same reason as for creditors: parameters keep their values
                    // between rows.
                    commSqlite.Parameters["BankAccount1"].Value = "";
                    if (debtor.BankAccount.Count > 0)
                    { commSqlite.Parameters["BankAccount1"].Value = debtor.BankAccount[0]; }
                    commSqlite.Parameters["BankAccount2"].Value = "";
                    if (debtor.BankAccount.Count > 1)
                    { commSqlite.Parameters["BankAccount2"].Value = debtor.BankAccount[1]; }

                    commSqlite.Parameters["TermsOfPayment"].Value = debtor.TermsOfPayment;
                    commSqlite.Parameters["VATnumber"].Value = debtor.VATNumber;

                    commSqlite.ExecuteNonQuery();

                    LineCountCE++;
                    break;

                case State.EndOfEntity:

                    trans.Commit();
                    trans = null;

                    break;
            }
        }

        /// <summary>
        /// Writes debtor entries to the DebtorEntry table, column for column like the creditor
        /// entries.
        /// </summary>
        public override void Write(DebtorEntry debtorEntry, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:
                    LineCountDE = 0;

                    commSqlite.CommandText = CreateBulkInsertSql("DebtorEntry");

                    trans = connSQLite.BeginTransaction();

                    break;

                case State.Entity:

                    commSqlite.Parameters["DebtorEntryID"].Value = _RecCount++;
                    commSqlite.Parameters["CompanyID"].Value = 0;
                    commSqlite.Parameters["DebtorCode"].Value = debtorEntry.DebtorID;
                    commSqlite.Parameters["JournalCode"].Value = debtorEntry.JournalID;

                    commSqlite.Parameters["FinancialYearAndPeriod"].Value = string.Format("{0:D04}{1:D03}", debtorEntry.FinancialYear, debtorEntry.FinancialPeriod);
                    commSqlite.Parameters["InvoiceNumber"].Value = debtorEntry.InvoiceNumber;
                    commSqlite.Parameters["InvoiceDate"].Value = debtorEntry.InvoiceDate;
                    commSqlite.Parameters["DueDate"].Value = debtorEntry.DueDate;
                    commSqlite.Parameters["EntryDate"].Value = debtorEntry.EntryDate;
                    commSqlite.Parameters["DebtorEntryDescription"].Value = debtorEntry.Description;
                    commSqlite.Parameters["Reference"].Value = debtorEntry.Reference;
                    commSqlite.Parameters["NettAmount"].Value = debtorEntry.NettAmount;
                    commSqlite.Parameters["VatAmount"].Value = debtorEntry.VatAmount;
                    commSqlite.Parameters["ReductionAmount"].Value = debtorEntry.ReductionAmount;
                    commSqlite.Parameters["TotalAmount"].Value = debtorEntry.TotalAmount;

                    commSqlite.Parameters["CompanyUserCode"].Value = debtorEntry.UserID;

                    commSqlite.Parameters["SysMutationTypeID"].Value = debtorEntry.Type;

                    commSqlite.Parameters["ImportBatchID"].Value = 0;

                    commSqlite.ExecuteNonQuery();

                    LineCountDE++;
                    break;

                case State.EndOfEntity:

                    trans.Commit();
                    trans = null;

                    break;
            }
        }

        /// <summary>
        /// Writes ledger accounts to the LedgerAccount table; the account's Type is stored as is in
        /// SysLedgerAccountTypeID.
        /// </summary>
        public override void Write(LedgerAccount ledgerAccount, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:
                    LineCountLA = 0;

                    commSqlite.CommandText = CreateBulkInsertSql("LedgerAccount");

                    trans = connSQLite.BeginTransaction();

                    break;

                case State.Entity:

                    commSqlite.Parameters["LedgerAccountID"].Value = _RecCount++;
                    commSqlite.Parameters["CompanyID"].Value = 0;
                    commSqlite.Parameters["Code"].Value = ledgerAccount.ID;
                    commSqlite.Parameters["LedgerAccountName"].Value = ledgerAccount.Description;
                    commSqlite.Parameters["SysLedgerAccountTypeID"].Value = ledgerAccount.Type;

                    commSqlite.Parameters["LeadReference"].Value = ledgerAccount.LeadReference;
                    commSqlite.Parameters["LeadCrossReference"].Value = ledgerAccount.LeadCrossReference;

                    commSqlite.ExecuteNonQuery();

                    LineCountLA++;
                    break;

                case State.EndOfEntity:

                    trans.Commit();
                    trans = null;

                    break;
            }
        }

        /// <summary>
        /// Writes journals to the Journal table, including the ledger account each journal is
        /// linked to.
        /// </summary>
        public override void Write(Journal journal, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:
                    LineCountJE = 0;

                    commSqlite.CommandText = CreateBulkInsertSql("Journal");

                    trans = connSQLite.BeginTransaction();

                    break;

                case State.Entity:

                    commSqlite.Parameters["JournalID"].Value = _RecCount++;
                    commSqlite.Parameters["CompanyID"].Value = 0;
                    commSqlite.Parameters["Code"].Value = journal.ID;
                    commSqlite.Parameters["JournalName"].Value = journal.Description;
                    commSqlite.Parameters["SysJournalTypeID"].Value = journal.Type;
                    commSqlite.Parameters["LedgerAccountCode"].Value = journal.LedgerAccountID;

                    commSqlite.ExecuteNonQuery();

                    LineCountJE++;
                    break;

                case State.EndOfEntity:

                    trans.Commit();
                    trans = null;

                    break;
            }
        }

        /// <summary>
        /// Writes journal entries to the JournalEntry table, including up to ten dimension codes
        /// per row.
        /// </summary>
        public override void Write(JournalEntry journalEntry, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:
                    LineCountJE = 0;

                    commSqlite.CommandText = CreateBulkInsertSql("JournalEntry");

                    trans = connSQLite.BeginTransaction();

                    break;

                case State.Entity:

                    commSqlite.Parameters["JournalEntryID"].Value = _RecCount++;
                    // Every journal entry row gets this same fixed type value.
                    commSqlite.Parameters["JournalEntryTypeID"].Value = -2;

                    commSqlite.Parameters["CompanyID"].Value = 0;
                    commSqlite.Parameters["LedgerAccountCode"].Value = journalEntry.LedgerAccountID;
                    commSqlite.Parameters["JournalCode"].Value = journalEntry.JournalID;

                    commSqlite.Parameters["FinancialYearAndPeriod"].Value = string.Format("{0:D04}{1:D03}", journalEntry.FinancialYear, journalEntry.FinancialPeriod);

                    commSqlite.Parameters["JournalEntryNumber"].Value = journalEntry.ID;

                    commSqlite.Parameters["EntryDate"].Value = journalEntry.EntryDate;
                    commSqlite.Parameters["EffectiveDate"].Value = journalEntry.EffectiveDate;

                    commSqlite.Parameters["JournalEntryDescription"].Value = journalEntry.Description;
                    commSqlite.Parameters["DebitAmount"].Value = journalEntry.DebitAmount;
                    commSqlite.Parameters["CreditAmount"].Value = journalEntry.CreditAmount;
                    commSqlite.Parameters["VatAmount"].Value = journalEntry.VATAmount;
                    commSqlite.Parameters["VatCode"].Value = journalEntry.VATCode;
                    commSqlite.Parameters["VatBasePercentage"].Value = journalEntry.VATPercentage;

                    commSqlite.Parameters["DebtorCode"].Value = journalEntry.DebtorID;
                    commSqlite.Parameters["CreditorCode"].Value = journalEntry.CreditorID;

                    commSqlite.Parameters["CompanyUserCode"].Value = journalEntry.UserID;

                    commSqlite.Parameters["ImportBatchID"].Value = 0;

                    commSqlite.Parameters["InvoiceNumber"].Value = journalEntry.InvoiceNumber;
                    commSqlite.Parameters["DocumentDate"].Value = journalEntry.DocumentDate;

                    // Dimension values fill DimensionCode1, DimensionCode2 and so on in the order
                    // of the entry's dimension list. The JournalEntry table needs a column for
                    // each position used. Positions the entry does not fill stay empty.
                    int c = 1;
                    // The parameter name is built from the position. For example, an entry with
                    // two dimensions sets DimensionCode1 and DimensionCode2.
                    foreach (JournalEntryDimension jed in journalEntry.Dimensions)
                    {
                        commSqlite.Parameters["DimensionCode" + c.ToString()].Value = jed.Value;
                        c++;
                    }
                    // The rest of the positions, up to 10, are set to null. Without this step they
                    // would keep the previous entry's dimension values. Parameters are looked up
                    // up to DimensionCode10, so the table's columns must include those names.
                    for (; c <= 10; c++)
                    {
                        commSqlite.Parameters["DimensionCode" + c.ToString()].Value = null;
                    }

                    commSqlite.ExecuteNonQuery();

                    LineCountJE++;
                    break;

                case State.EndOfEntity:

                    trans.Commit();
                    trans = null;

                    break;
            }
        }

        /// <summary>
        /// Journal entry dimensions are not written here. They are only collected and written
        /// during Dispose by WriteJournalEntryDimensions, so no statement or transaction is opened.
        /// </summary>
        public override void Write(JournalEntryDimension journalEntryDimension, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:
                    LineCountJD = 0;
                    break;

                case State.Entity:

                    // The list is created on the first row, so it stays null when no dimensions
                    // were sent.
                    if (_journal_entry_dimension == null)
                    {
                        _journal_entry_dimension = new List<JournalEntryDimension>();
                    }
                    _journal_entry_dimension.Add(journalEntryDimension);

                    LineCountJD++;
                    break;

                case State.EndOfEntity:
                    break;
            }
        }

        /// <summary>
        /// Writes tax codes to the VATCode table, including the payable and receivable ledger
        /// accounts of each code.
        /// </summary>
        public override void Write(TaxCode aTaxCode, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:
                    LineCountT = 0;

                    commSqlite.CommandText = CreateBulkInsertSql("VATCode");

                    trans = connSQLite.BeginTransaction();

                    break;

                case State.Entity:

                    commSqlite.Parameters["VATCodeID"].Value = _RecCount++;
                    commSqlite.Parameters["CompanyID"].Value = 0;
                    commSqlite.Parameters["Code"].Value = aTaxCode.ID;
                    commSqlite.Parameters["VATCodeName"].Value = aTaxCode.Description;
                    commSqlite.Parameters["Percentage"].Value = aTaxCode.Percentage;
                    commSqlite.Parameters["LedgerAccountPayableVAT"].Value = aTaxCode.LedgerAccountPayable;
                    commSqlite.Parameters["LedgerAccountReceivableVAT"].Value = aTaxCode.LedgerAccountReceivable;

                    commSqlite.ExecuteNonQuery();

                    LineCountT++;
                    break;

                case State.EndOfEntity:

                    trans.Commit();
                    trans = null;

                    break;
            }
        }

        /// <summary>
        /// User groups are only collected into a list here; nothing is inserted.
        /// </summary>
        public override void Write(UserGroup userGroup, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:
                    LineCountUG = 0;
                    break;

                case State.Entity:

                    // The list is created on the first group received.
                    if (_user_groups == null)
                    {
                        _user_groups = new List<UserGroup>();
                    }
                    _user_groups.Add(userGroup);

                    LineCountUG++;
                    break;

                case State.EndOfEntity:

                    break;
            }
        }

        /// <summary>
        /// Users are buffered here and written by WriteUsers during Dispose.
        /// </summary>
        public override void Write(User user, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:
                    LineCountU = 0;
                    break;

                case State.Entity:

                    if (_users == null)
                    {
                        _users = new List<User>();
                    }

                    _users.Add(user);

                    LineCountU++;
                    break;

                case State.EndOfEntity:
                    break;
            }
        }

        /// <summary>
        /// Writes financial periods to the FinancialPeriod table.
        /// </summary>
        public override void Write(Period aPeriod, State state)
        {
            switch (state)
            {

                case State.StartOfEntity:

                    LineCountP = 0;
                    commSqlite.CommandText = CreateBulkInsertSql("FinancialPeriod");

                    trans = connSQLite.BeginTransaction();

                    break;

                case State.Entity:

                    commSqlite.Parameters["FinancialPeriodID"].Value = _RecCount++;
                    commSqlite.Parameters["CompanyID"].Value = 0;
                    // Stored as a number rather than as text. For example, year 1234 and period 5
                    // give 1234005, the same digits as the padded text form when the year has four
                    // digits.
                    commSqlite.Parameters["FinancialYearAndPeriod"].Value = aPeriod.FinancialYear * 1000 + aPeriod.FinancialPeriod;
                    commSqlite.Parameters["StartDate"].Value = aPeriod.DateBegin;
                    commSqlite.Parameters["EndDate"].Value = aPeriod.DateEnd;
                    commSqlite.Parameters["EndDate"].Value = aPeriod.DateEnd;

                    commSqlite.ExecuteNonQuery();

                    LineCountP++;
                    break;

                case State.EndOfEntity:

                    trans.Commit();
                    trans = null;

                    break;
            }
        }

        /// <summary>
        /// Inserts the buffered users into CompanyUser, then one CompanyUserGroupUser row for each
        /// group a user belongs to. For example, user A with two groups and user B with none give
        /// two CompanyUser rows and two link rows. A transaction is opened and committed even when
        /// no users were buffered.
        /// </summary>
        internal void WriteUsers()
        {
            commSqlite.CommandText = CreateBulkInsertSql("CompanyUser");

            trans = connSQLite.BeginTransaction();

            // Counts group memberships during the first pass. The second table is set up only when
            // at least one membership exists.
            int aNrUserGroup = 0;

            if (_users != null)
            {
                foreach (var user in _users)
                {
                    if (user.Groups != null)
                    { aNrUserGroup += user.Groups.Count; }

                    commSqlite.Parameters["CompanyUserID"].Value = _RecCount++;
                    commSqlite.Parameters["CompanyID"].Value = 0;
                    commSqlite.Parameters["Code"].Value = user.ID;
                    commSqlite.Parameters["CompanyUserName"].Value = user.Name;

                    commSqlite.ExecuteNonQuery();
                }
            }

            // Commits the user rows before the command text is replaced for the second table.
            if (trans != null)
            {
                trans.Commit();
                trans = null;
            }

            // With zero memberships this block is skipped, so CompanyUserGroupUser is never
            // prepared.
            if (aNrUserGroup != 0)
            {
                commSqlite.CommandText = CreateBulkInsertSql("CompanyUserGroupUser");

                trans = connSQLite.BeginTransaction();

                if (_users != null)
                {

                    foreach (var user in _users)
                    {
                        if (user.Groups == null)
                        { continue; }

                        foreach (var group in user.Groups)
                        {
                            // One row per user and group pair; the group value is stored as the
                            // group code.
                            commSqlite.Parameters["CompanyUserGroupUserID"].Value = _RecCount++;
                            commSqlite.Parameters["CompanyID"].Value = 0;
                            commSqlite.Parameters["CompanyUserCode"].Value = user.ID;
                            commSqlite.Parameters["CompanyUserGroupCode"].Value = group;

                            commSqlite.ExecuteNonQuery();
                        }
                    }
                }
            }
            if (trans != null)
            {
                trans.Commit();
                trans = null;
            }
        }

        /// <summary>
        /// Writes the buffered dimension values into the tables DimensionN of each named dimension
        /// number N. Values of a number without a name are not written.
        /// </summary>
        internal void WriteJournalEntryDimensions()
        {
            // Marks the entity being written; it is set back to None on both ways out.
            _current_entity = Entity.JournalEntryDimension;
            if (_journal_entry_dimension == null)
            {
                _current_entity = Entity.None;
                return;
            }

            // Orders values by ID, so each Dimension table receives its rows in ascending ID
            // order.
            _journal_entry_dimension.Sort((JournalEntryDimension aP, JournalEntryDimension aQ) => { return aP.ID.CompareTo(aQ.ID); });

            // Only dimension numbers named through DimName parameters are visited, in ascending
            // order. Values whose number has no name are never written.
            foreach (int c in _DimensionNames.Keys)
            {
                bool aNew = true;

                foreach (JournalEntryDimension aDimension in _journal_entry_dimension)
                {
                    if (aDimension.Dimension == c)
                    {
                        // The insert statement and transaction are prepared only on the first
                        // match. A named number with no values therefore never opens a transaction
                        // for its table.
                        if (aNew)
                        {
                            commSqlite.CommandText = CreateBulkInsertSql("Dimension" + c);
                            trans = connSQLite.BeginTransaction();
                            aNew = false;
                        }

                        commSqlite.Parameters["Dimension" + c + "ID"].Value = _RecCount++;
                        commSqlite.Parameters["CompanyID"].Value = 0;
                        commSqlite.Parameters["Code"].Value = aDimension.ID;
                        commSqlite.Parameters["Dimension" + c + "Name"].Value = aDimension.Description;

                        commSqlite.ExecuteNonQuery();
                    }
                }
                // Commits this number's rows before the next number replaces the command text.
                if (trans != null)
                {
                    trans.Commit();
                    trans = null;
                }

                // Resets the counter after each number. The first table's IDs follow the user
                // rows; later tables start at 0. For example, after three users and two
                // memberships, the first named table gets IDs 5, 6 and so on, while the next
                // starts at 0.
                _RecCount = 0;

            } // end of the dimensions.
            _current_entity = Entity.None;
        }

        /// <summary>
        /// The output container. It is created in Dispose and closed there too.
        /// </summary>
        private OutputStream _output_stream;
        private System.IO.StreamWriter _stream_writer;

        /// <summary>
        /// Tracks which kind of data is being written. It is set around the dimension writing, the
        /// AdmInfo part and WriteStream.
        /// </summary>
        private Entity _current_entity = Entity.None;


        /// <summary>
        /// Buffers filled by the Write overloads that delay their output until Dispose; each stays
        /// null until its first item arrives.
        /// </summary>
        private List<JournalEntryDimension> _journal_entry_dimension;
        private List<UserGroup> _user_groups;
        private List<User> _users;

        /// <summary>
        /// Flushes and closes the current text writer, if any. When it writes into an output
        /// sub-stream, spaces are added first, as many as BytesWritten modulo 4. For example, 10
        /// bytes written give 2 spaces. The field is then set to null in every case.
        /// </summary>
        private void CloseSubStream()
        {
            if (_stream_writer != null)
            {
                _stream_writer.Flush();

                if (_stream_writer.BaseStream is OutputStream.SubStream)
                {
                    int PadCount = (int)((_stream_writer.BaseStream as OutputStream.SubStream).BytesWritten % 4);

                    for (int i = 0; i < PadCount; i++)
                    {
                        _stream_writer.Write(' ');
                    }
                }
                _stream_writer.Close();
            }
            _stream_writer = null;
        }

        /// <summary>
        /// Builds a positional INSERT statement for a table and, as a side effect, resets the
        /// shared command's parameters to one per column, named after that column. Because the
        /// placeholders are positional, parameters are bound in column order, while callers still
        /// set them by column name.
        /// </summary>
        private string CreateBulkInsertSql(string TableName)
        {
            string parameters = "";
            string insert_string = string.Format("INSERT INTO {0} (", TableName);

            // Removes the previous table's parameters; all values set for the earlier table are
            // gone after this.
            commSqlite.Parameters.Clear();

            using (SQLiteCommand comm = connSQLite.CreateCommand())
            {
                // A condition that is never true returns no rows but still exposes the table's
                // columns, which is all this needs.
                comm.CommandText = string.Format("SELECT * FROM {0} WHERE 1 = 0", TableName);
                SQLiteDataReader rdr = comm.ExecuteReader();

                for (int c = 0; c < rdr.FieldCount; c++)
                {
                    SQLiteParameter p = commSqlite.CreateParameter();
                    commSqlite.Parameters.Add(p);
                    p.ParameterName = rdr.GetName(c);

                    // The first column is written without a leading comma.
                    if (c == 0)
                    {
                        insert_string += rdr.GetName(c);

                        parameters += "?";
                    }
                    else
                    {
                        insert_string += string.Format(",{0}", rdr.GetName(c));

                        parameters += ",?";
                    }
                }
                // For example, a table T with columns A, B and C gives "INSERT INTO T (A,B,C)
                // VALUES (?,?,?)".
                insert_string += ")" + " VALUES (" + parameters + ")";
            }
            return insert_string;
        }

        /// <summary>
        /// Opens a sub-stream for an entity using the default encryption flag.
        /// </summary>
        private Stream CreateSubStream(Entity aEntity)
        {
            return CreateSubStream(aEntity, _encrypt);
        }

        private Stream CreateSubStream(Entity aEntity, bool aEncrypt)
        {
            // The file name inside the container comes from EntityFileName, based on the entity
            // and the encryption flag.
            return CreateSubStream(EntityFileName.Get(aEntity, aEncrypt), aEncrypt);
        }

        private Stream CreateSubStream(string aFileName, bool aEncrypt)
        {
            // All overloads end here and rely on _output_stream, which is created in Dispose.
            return _output_stream.CreateSubStream(aFileName, aEncrypt);
        }

        /// <summary>
        /// Copies a caller's stream into an unencrypted part of the output container under the
        /// given name. Any open text part is closed first.
        /// </summary>
        public override void WriteStream(Stream inputStream, string outputFileName)
        {
            CloseSubStream();

            _current_entity = Entity.None;

            byte[] byteBuffer = new byte[4096];

            using (Stream stream = CreateSubStream(outputFileName, false))
            {
                int ByteRead;

                // Reads in 4096-byte blocks until Read returns 0, writing only the bytes actually
                // read, so the last, shorter block is not padded.
                while ((ByteRead = inputStream.Read(byteBuffer, 0, byteBuffer.Length)) > 0)
                {
                    stream.Write(byteBuffer, 0, ByteRead);
                }
            }
        }

        /// <summary>
        /// force of output
        /// </summary>
        /// <param name="aDisposing"></param>
        protected override void Dispose(bool aDisposing)
        {
            // Output is produced only on an explicit dispose and only once, while _info is still
            // set. The order is: commit any pending batch, write users, write dimensions, open the
            // container, write the AdmInfo XML, insert GeneralData, close the database, copy it
            // into the container, then delete it.
            if (aDisposing)
            {
                if (_info != null)
                {
                    // A batch whose EndOfEntity never came is committed here, so its rows are
                    // kept.
                    if (trans != null)
                    {
                        trans.Commit();
                        trans = null;
                    }
                    // User IDs start from 0. The dimension tables and the GeneralData ID then
                    // continue from this count, as traced in WriteJournalEntryDimensions.
                    _RecCount = 0;
                    WriteUsers();

                    WriteJournalEntryDimensions();

                    // The container is placed at _path with the original file name and protected
                    // with the same password as the database.
                    _output_stream = new OutputStream(System.IO.Path.Combine(_path, _file), password);

                    var aSettings = new XmlWriterSettings { Indent = true };

                    _current_entity = Entity.AdmInfo;
                    // The info part is always written unencrypted, whatever _encrypt holds.
                    using (var aWriter = XmlWriter.Create(CreateSubStream(_current_entity, false), aSettings))
                    {
                        // Any password other than the initial one marks the export as using a
                        // manual password.
                        if (password != "<default-password>")
                        { _info.UseManualPassword = "Y"; }
                        // Records the database file name inside the container, for example
                        // "export.fdb".
                        _info.ZipFileName = System.IO.Path.GetFileNameWithoutExtension(_filename_database) + ".fdb";
                        _info.Save(aWriter);
                        aWriter.Close();
                    }
                    // write the metadata

                    commSqlite.CommandText = CreateBulkInsertSql("GeneralData");

                    // The ID is the counter's current value. It is 0 when a named dimension table
                    // was processed; otherwise it equals the user rows plus membership rows. For
                    // example, three users, two memberships and no dimensions give 5.
                    commSqlite.Parameters["PlugInId"].Value = _RecCount++;
                    commSqlite.Parameters["PlugInName"].Value = _metaData.PlugInName;
                    commSqlite.Parameters["PlugSpecificMessage"].Value = _metaData.PlugSpecificMessage;

                    commSqlite.Parameters["CustomerNr"].Value = ClientNumber;
                    commSqlite.Parameters["CustomerName"].Value = ClientName;

                    commSqlite.Parameters["ExportDateTime"].Value = _metaData.ExportDateTime;
                    commSqlite.Parameters["AdminNr"].Value = _metaData.AdminNr;
                    commSqlite.Parameters["AdminName"].Value = _metaData.AdminName;
                    commSqlite.Parameters["FinancialYearFrom"].Value = _metaData.FinancialYearFrom;
                    commSqlite.Parameters["FinancialYearTill"].Value = _metaData.FinancialYearTill;
                    commSqlite.Parameters["FinancialPeriodFrom"].Value = _metaData.FinancialPeriodFrom;
                    commSqlite.Parameters["FinancialPeriodTill"].Value = _metaData.FinancialPeriodTill;

                    commSqlite.Parameters["CheckNumber"].Value = _metaData.CheckNumber;
                    commSqlite.Parameters["ComputerName"].Value = _metaData.ComputerName;
                    commSqlite.Parameters["PeilDatumOpenAccounts"].Value = _metaData.PeilDatumOpenAccounts;
                    commSqlite.Parameters["ConnectorVersie"].Value = _metaData.ConnectorVersie;
                    commSqlite.Parameters["DecimalSeparator"].Value = _metaData.DecimalSeparator;

                    // Each DimensionN column is optional in GeneralData: it is filled only when
                    // the table has that column, found by parameter name.
                    if (commSqlite.Parameters.IndexOf("Dimension1") != -1)
                    {
                        commSqlite.Parameters["Dimension1"].Value = _metaData.Dimension1;
                    }
                    if (commSqlite.Parameters.IndexOf("Dimension2") != -1)
                    {
                        commSqlite.Parameters["Dimension2"].Value = _metaData.Dimension2;
                    }
                    if (commSqlite.Parameters.IndexOf("Dimension3") != -1)
                    {
                        commSqlite.Parameters["Dimension3"].Value = _metaData.Dimension3;
                    }
                    if (commSqlite.Parameters.IndexOf("Dimension4") != -1)
                    {
                        commSqlite.Parameters["Dimension4"].Value = _metaData.Dimension4;
                    }
                    if (commSqlite.Parameters.IndexOf("Dimension5") != -1)
                    {
                        commSqlite.Parameters["Dimension5"].Value = _metaData.Dimension5;
                    }
                    if (commSqlite.Parameters.IndexOf("Dimension6") != -1)
                    {
                        commSqlite.Parameters["Dimension6"].Value = _metaData.Dimension6;
                    }
                    if (commSqlite.Parameters.IndexOf("Dimension7") != -1)
                    {
                        commSqlite.Parameters["Dimension7"].Value = _metaData.Dimension7;
                    }
                    if (commSqlite.Parameters.IndexOf("Dimension8") != -1)
                    {
                        commSqlite.Parameters["Dimension8"].Value = _metaData.Dimension8;
                    }
                    if (commSqlite.Parameters.IndexOf("Dimension9") != -1)
                    {
                        commSqlite.Parameters["Dimension9"].Value = _metaData.Dimension9;
                    }
                    if (commSqlite.Parameters.IndexOf("Dimension10") != -1)
                    {
                        commSqlite.Parameters["Dimension10"].Value = _metaData.Dimension10;
                    }
                    var entities = Selection.Entities;

                    // Selection flags are copied from the metadata. These columns must exist,
                    // since they are set without checking.
                    commSqlite.Parameters["IsLedgerAccountsSelected"].Value = _metaData.IsLedgerAccountsSelected;
                    commSqlite.Parameters["IsAccountsPayableSelected"].Value = _metaData.IsAccountsPayableSelected;
                    commSqlite.Parameters["IsAccountsReceivableSelected"].Value = _metaData.IsAccountsReceivableSelected;
                    commSqlite.Parameters["IsCreditorEntriesSelected"].Value = _metaData.IsCreditorEntriesSelected;
                    commSqlite.Parameters["IsCreditorsSelected"].Value = _metaData.IsCreditorsSelected;
                    commSqlite.Parameters["IsDebtorEntriesSelected"].Value = _metaData.IsDebtorEntriesSelected;
                    commSqlite.Parameters["IsDebtorsSelected"].Value = _metaData.IsDebtorsSelected;
                    commSqlite.Parameters["IsJournalEntriesSelected"].Value = _metaData.IsJournalEntriesSelected;
                    commSqlite.Parameters["IsJournalEntryDimensionsSelected"].Value = _metaData.IsJournalEntryDimensionsSelected;
                    commSqlite.Parameters["IsJournalsSelected"].Value = _metaData.IsJournalsSelected;
                    commSqlite.Parameters["IsPeriodsSelected"].Value = _metaData.IsPeriodsSelected;
                    commSqlite.Parameters["IsTaxCodesSelected"].Value = _metaData.IsTaxCodesSelected;
                    commSqlite.Parameters["IsUserGroupsSelected"].Value = _metaData.IsUserGroupsSelected;
                    commSqlite.Parameters["IsUsersSelected"].Value = _metaData.IsUsersSelected;

                    // No transaction is open here, so this single row is saved on its own.
                    commSqlite.ExecuteNonQuery();

                    // transfer the database to the output stream

                    if (trans != null)
                    {
                        // Leaves no batch pending before the connection is closed.
                        trans.Commit();
                        trans = null;
                    }
                    // The database is closed before the file is copied and deleted below, so the
                    // connection no longer holds the file.
                    CloseConnection();

                    // The finished database file is handed to the base class together with its
                    // name inside the container.
                    base.WriteStream(_filename_database, System.IO.Path.GetFileNameWithoutExtension(_filename_database) + ".fdb");

                    _info = null;

                    // Removes the temporary database once it has been copied.
                    if (System.IO.File.Exists(_filename_database))
                    { System.IO.File.Delete(_filename_database); }
                }

                // Closing the container finishes the output file; this also runs when _info was
                // already null but a container exists.
                if (_output_stream != null)
                {
                    _output_stream.Close();
                }
            }

            // These fields are cleared even when aDisposing is false.
            _info = null;
            _output_stream = null;
            _stream_writer = null;

            base.Dispose(aDisposing);
        }
        /// <summary>
        /// Releases the transaction, the shared command and the connection, in that order, and sets
        /// each field to null, so the method can be called again without harm. Disposing a
        /// transaction that was not committed discards its rows.
        /// </summary>
        public void CloseConnection()
        {
            if (trans != null)
            {
                trans.Dispose();
                trans = null;
            }
            if (_commSqlite != null)
            {
                _commSqlite.Dispose();
                _commSqlite = null;
            }
            if (connSQLite != null)
            {
                connSQLite.Close();
                connSQLite.Dispose();
                connSQLite = null;
            }
        }
    }
}
