/*
 * Exports accounting data into a zip archive, opened with the given password, whose entries are
 * pipe-separated text tables, one per entity type, each starting with a header row. Create reads
 * the parameters and opens the archive. Then, for each entity type, the caller sends Create, any
 * number of Append calls and Close through the matching Write overload. All of these share a
 * single current entry writer, so one entity type must be closed before the next is created. Rows
 * can be split over numbered entries once a line limit is reached. Users and journal-entry
 * dimensions are only buffered by Write; they are written, and the archive is closed, when the
 * writer is disposed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using ICSharpCode.SharpZipLib.Zip;
using System.Data.Common;

namespace TALDAVIA.DC.CSV
{
    /// <summary>
    /// This class writes accounting entities as pipe-separated text files into a zip archive
    /// </summary>
    public class Writer : DataWriter
    {
        /// <summary>
        /// Folder the archive is created in; Create combines it with the full file name to form
        /// _zipStreamName.
        /// </summary>
        private string _pathName;
        /// <summary>
        /// File name without its extension, used as the prefix of every entry name. For example,
        /// "export.zip" gives entries such as "export_journals.txt".
        /// </summary>
        private string _fileName;
        /// <summary>
        /// Password handed to the archive stream's constructor in Create.
        /// </summary>
        private string _password;

        /// <summary>
        /// Full archive path built by Path.Combine from the path and file name parameters.
        /// </summary>
        private string _zipStreamName;
        /// <summary>
        /// Archive stream that stays open from Create until Dispose; every entry is opened as a
        /// sub-stream of it. Dispose sets it to null, so a second Dispose skips the writing and
        /// closing.
        /// </summary>
        private ZipOutputStream _zipStream;

        /// <summary>
        /// Name of the entry currently being written, as produced by the FileName properties at the
        /// moment the entry was opened.
        /// </summary>
        private string _csvStreamName;
        /// <summary>
        /// The only open entry writer, shared by every Write overload and by the buffered writers
        /// run in Dispose. It is null between a Close and the next Create. Each Create branch
        /// assigns it without closing what it held, so every entity's Close must come before the
        /// next entity's Create.
        /// </summary>
        private StreamWriter _csvStreamWriter;

        /// <summary>
        /// Dimension numbers 1 to 10 mapped to their configured names. A SortedDictionary
        /// enumerates its keys in ascending order, so the dimension entries come out in number
        /// order at dispose time.
        /// </summary>
        private SortedDictionary<int, string> _DimensionNames = new SortedDictionary<int, string>();
        /// <summary>
        /// Scratch list reused by WriteJournalEntry. It is cleared and refilled for every entry, so
        /// its ten initial empty strings are replaced before they are ever read.
        /// </summary>
        private List<string> dimension = new List<string> { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };
        public string TestDate2;
        public string TestDate1 = "0001-01-01";
        /// <summary>
        /// Running row counter used as _RecCount++ * _useCount for the first column of every data
        /// row. Because of the post-increment, the first row gets 0; with _useCount 3 the rows get
        /// 0, 3, 6 and so on. Changing entity type does not reset it; only WriteUsers and
        /// WriteJournalEntryDimensions set it back to zero.
        /// </summary>
        private int _RecCount;
        /// <summary>
        /// Dimension items collected by Write(JournalEntryDimension). It stays null until the first
        /// Append and is written out by WriteJournalEntryDimensions during Dispose.
        /// </summary>
        private List<JournalEntryDimension> _journal_entry_dimension;
        /// <summary>
        /// Users collected by Write(User). It stays null until the first Append and is written out
        /// by WriteUsers during Dispose.
        /// </summary>
        private List<User> _users;
        /// <summary>
        /// Multiplier for the row ID column, read from the "usecount" parameter. If that parameter
        /// is absent it stays 0, and every ID column is then written as 0.
        /// </summary>
        private int _useCount;

        /// <summary>
        /// Extension of the archive as a whole; the entries inside it use ".txt".
        /// </summary>
        public override string FileExtension
        {
            get { return ".zip"; }
        }

        /// <summary>
        /// Each FileName property builds its name from the inherited FileCount at the moment it is
        /// read. Reading it when a part is opened therefore gives that part its number. With
        /// LineCountLimit 0, the name carries no number.
        /// </summary>
        public string FileNameCreditors
        {
            get { return GetNumberedFileName(EntitySelectionFlags.Creditor, "_creditors", ".txt"); }
        }

        public string FileNameCreditorEntries
        {
            get { return GetNumberedFileName(EntitySelectionFlags.CreditorEntry, "_creditorentries", ".txt"); }
        }

        public string FileNameDebtors
        {
            get { return GetNumberedFileName(EntitySelectionFlags.Debtor, "_debitors", ".txt"); }
        }

        public string FileNameDebtorEntries
        {
            get { return GetNumberedFileName(EntitySelectionFlags.DebtorEntry, "_debitorentries", ".txt"); }
        }

        public string FileNameJournals
        {
            get { return GetNumberedFileName(EntitySelectionFlags.Journal, "_journals", ".txt"); }
        }

        public string FileNameJournalEntries
        {
            get { return GetNumberedFileName(EntitySelectionFlags.JournalEntry, "_journalentries", ".txt"); }
        }

        /// <summary>
        /// This name is rewritten by CreateJournalEntryDimensionsFile, which inserts the dimension
        /// number after "journalentrydimensions".
        /// </summary>
        public string FileNameJournalEntryDimensions
        {
            get { return GetNumberedFileName(EntitySelectionFlags.JournalEntryDimension, "_journalentrydimensions", ".txt"); }
        }

        public string FileNameAP
        {
            get { return GetNumberedFileName(EntitySelectionFlags.AccountPayable, "_ap", ".txt"); }
        }

        public string FileNameAR
        {
            get { return GetNumberedFileName(EntitySelectionFlags.AccountReceivable, "_ar", ".txt"); }
        }

        public string FileNameTaxcodes
        {
            get { return GetNumberedFileName(EntitySelectionFlags.TaxCode, "_taxcodes", ".txt"); }
        }

        public string FileNameLedgerAccounts
        {
            get { return GetNumberedFileName(EntitySelectionFlags.LedgerAccount, "_ledgeraccounts", ".txt"); }
        }

        public string FileNameUsers
        {
            get { return GetNumberedFileName(EntitySelectionFlags.User, "_users", ".txt"); }
        }

        public string FileNamePeriods
        {
            get { return GetNumberedFileName(EntitySelectionFlags.Period, "_periods", ".txt"); }
        }

        /// <summary>
        /// Maximum number of data rows per entry, set from "linecountlimit". Any value of 0 or
        /// below turns off both splitting and the "_NNN" part number in entry names.
        /// </summary>
        public long LineCountLimit { get; set; }

        /// <summary>
        /// The per-entity line counts below are raised once per Append. No Create branch resets
        /// them, so each one totals the rows of its type over all parts.
        /// </summary>
        public long LineCountAccountsPayable { get; set; }

        public long LineCountAccountsReceivable { get; set; }

        public long LineCountCreditors { get; set; }

        public long LineCountCreditorEntries { get; set; }

        public long LineCountDebitors { get; set; }

        public long LineCountDebitorEntries { get; set; }

        public long LineCountLedgerAccounts { get; set; }

        public long LineCountJournals { get; set; }

        public long LineCountJournalEntries { get; set; }

        public long LineCountJournalEntryDimensions { get; set; }

        public long LineCountTaxcodes { get; set; }

        public long LineCountPeriods { get; set; }

        public long LineCountUsers { get; set; }

        public long LineCountUserGroups { get; set; }

        /// <summary>
        /// Always empty for this writer.
        /// </summary>
        public override string Message
        {
            get { return string.Empty; }
        }

        public long LineCountAPR { get; set; }

        public long TrialBalanceAccountCount { get; set; }

        public decimal TrialBalanceClosingBalanceTotalAmount { get; set; }

        public decimal TrialBalanceOpeningBalanceTotalAmount { get; set; }

        /// <summary>
        /// Sum of debit plus credit over every journal entry appended through this instance. For
        /// example, one entry with debit 100 and credit 0 and another with debit 0 and credit 100
        /// add up to 200. The Create branch of Write(JournalEntry) does not reset it.
        /// </summary>
        public decimal JournalEntryTotalAmount { get; set; }

        /// <summary>
        /// Returns a Transaction constructed around this writer instance.
        /// </summary>
        public override DbTransaction BeginTransaction()
        {
            return new Transaction(this);
        }

        /// <summary>
        /// Reads the parameters and opens the archive; it must run before any Write, because every
        /// entry is a sub-stream of _zipStream. Names are matched case-sensitively by the switch,
        /// and unknown names are ignored. A repeated name overwrites the earlier value, except that
        /// an empty DimName leaves an earlier filled one in place.
        /// </summary>
        public override void Create(IList<IParameter> parameters)
        {
            var fileName = string.Empty;
            var pathName = string.Empty;
            var password = string.Empty;

            foreach (IParameter parameter in parameters)
            {
                switch (parameter.Name)
                {
                    case "filename":
                        fileName = parameter.ValueString;
                        break;
                    case "pathname":
                        pathName = parameter.ValueString;
                        break;
                    case "password":
                        password = parameter.ValueString;
                        break;
                    case "linecountlimit":
                        // Convert.ToInt64 accepts a number or a numeric string such as "1000"; a
                        // null value gives 0, which turns splitting off.
                        LineCountLimit = Convert.ToInt64(parameter.Value);
                        break;
                    case "usecount":
                        // The multiplier for every row ID written later; see _useCount.
                        _useCount = Convert.ToInt32(parameter.Value);
                        break;
                    case "DimName1":
                        // Empty dimension names are skipped, so a dimension file is written only
                        // for each number whose name was filled in: DimName1 and DimName3 alone
                        // give files 1 and 3. The names themselves are never written to the output.
                        if ((!String.IsNullOrEmpty(parameter.ValueString)))
                            _DimensionNames[1] = parameter.ValueString;
                        break;
                    case "DimName2":
                        if ((!String.IsNullOrEmpty(parameter.ValueString)))
                            _DimensionNames[2] = parameter.ValueString;
                        break;
                    case "DimName3":
                        if ((!String.IsNullOrEmpty(parameter.ValueString)))
                            _DimensionNames[3] = parameter.ValueString;
                        break;
                    case "DimName4":
                        if ((!String.IsNullOrEmpty(parameter.ValueString)))
                            _DimensionNames[4] = parameter.ValueString;
                        break;
                    case "DimName5":
                        if ((!String.IsNullOrEmpty(parameter.ValueString)))
                            _DimensionNames[5] = parameter.ValueString;
                        break;
                    case "DimName6":
                        if ((!String.IsNullOrEmpty(parameter.ValueString)))
                            _DimensionNames[6] = parameter.ValueString;
                        break;
                    case "DimName7":
                        if ((!String.IsNullOrEmpty(parameter.ValueString)))
                            _DimensionNames[7] = parameter.ValueString;
                        break;
                    case "DimName8":
                        if ((!String.IsNullOrEmpty(parameter.ValueString)))
                            _DimensionNames[8] = parameter.ValueString;
                        break;
                    case "DimName9":
                        if ((!String.IsNullOrEmpty(parameter.ValueString)))
                            _DimensionNames[9] = parameter.ValueString;
                        break;
                    case "DimName10":
                        if ((!String.IsNullOrEmpty(parameter.ValueString)))
                            _DimensionNames[10] = parameter.ValueString;
                        break;
                }
            }

            // Fields are assigned only after the loop, so parameters that were never given leave
            // the empty strings set above.
            _password = password;
            _pathName = pathName;
            // Only the entry-name prefix loses the extension. For example, fileName "export.zip"
            // with pathName "out" gives the archive path "out/export.zip" (with the platform's
            // separator) and the prefix "export".
            _fileName = Path.GetFileNameWithoutExtension(fileName);
            _zipStreamName = Path.Combine(_pathName, fileName);
            // The archive is opened with the full path and the password.
            _zipStream = new ZipOutputStream(_zipStreamName, _password, string.Empty);
        }

        /// <summary>
        /// Opening from a connection string is not supported; this writer is set up only through
        /// Create.
        /// </summary>
        public override void Open(string connectionString)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Writes journal entries. Create resets the part and line counters and opens part one with
        /// its header. Append writes a row, updates the totals and rolls over to a new part when
        /// the limit is reached. Close closes whichever part is open.
        /// </summary>
        public override void Write(JournalEntry journalEntry, DataWriter.State state)
        {
            switch (state)
            {
                // FileCount goes back to 1 so the first entry of this type is numbered "_001" when
                // a limit is set.
                case DataWriter.State.Create:
                    FileCount = 1;
                    LineCount = 0;
                    TrialBalanceAccountCount = 0;
                    CreateJournalEntriesFile();
                    break;

                case DataWriter.State.Append:
                    WriteJournalEntry(state, journalEntry);
                    // The amounts are added as given, with no check that an entry has only one
                    // side filled.
                    JournalEntryTotalAmount += journalEntry.DebitAmount + journalEntry.CreditAmount;
                    LineCountJournalEntries++;
                    LineCount++;
                    // LineCount counts this entity's rows across all parts, so the modulo test
                    // fires every LineCountLimit rows. With limit 1000, row 1000 closes part 001
                    // and opens part 002 with a fresh header, and row 2000 opens part 003. The
                    // LineCountLimit > 0 test runs first, so the modulo is never taken with zero.
                    if (LineCountLimit > 0 && LineCount % LineCountLimit == 0)
                    {
                        // The current part is closed before FileCount is raised, because the next
                        // part's name is built from the new FileCount. Closing the StreamWriter
                        // flushes its buffer and closes the sub-stream it wraps.
                        _csvStreamWriter.Close();

                        FileCount++;
                        CreateJournalEntriesFile();
                    }
                    break;

                case DataWriter.State.Close:
                    // The null check means a Close with no open part, or a second Close, does
                    // nothing.
                    if (_csvStreamWriter != null)
                    {
                        _csvStreamWriter.Close();
                        _csvStreamWriter = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes creditors, following the same Create, Append and Close cycle and rollover rule as
        /// the journal-entry overload.
        /// </summary>
        public override void Write(Creditor creditor, DataWriter.State state)
        {
            switch (state)
            {
                case DataWriter.State.Create:
                    FileCount = 1;
                    LineCount = 0;
                    LineCountAPR = 0;
                    CreateCreditorFile();
                    break;

                case DataWriter.State.Append:
                    // The header text "Creditor" turns the header's first and fourth columns into
                    // CreditorID and CreditorName.
                    WriteCreditorDebtor(state, creditor, "Creditor");
                    LineCountCreditors++;
                    LineCount++;
                    if (LineCountLimit > 0 && LineCount % LineCountLimit == 0)
                    {
                        _csvStreamWriter.Close();

                        FileCount++;
                        CreateCreditorFile();
                    }
                    break;

                case DataWriter.State.Close:
                    if (_csvStreamWriter != null)
                    {
                        _csvStreamWriter.Close();
                        _csvStreamWriter = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes debtors in the same cycle. The "Debtor" header text names the ID and name columns
        /// DebtorID and DebtorName.
        /// </summary>
        public override void Write(Debtor debtor, DataWriter.State state)
        {
            switch (state)
            {
                case DataWriter.State.Create:
                    FileCount = 1;
                    LineCount = 0;
                    LineCountAPR = 0;
                    CreateDebtorFile();
                    break;

                case DataWriter.State.Append:
                    WriteCreditorDebtor(state, debtor, "Debtor");
                    LineCountDebitors++;
                    LineCount++;
                    if (LineCountLimit > 0 && LineCount % LineCountLimit == 0)
                    {
                        _csvStreamWriter.Close();

                        FileCount++;
                        CreateDebtorFile();
                    }
                    break;

                case DataWriter.State.Close:
                    if (_csvStreamWriter != null)
                    {
                        _csvStreamWriter.Close();
                        _csvStreamWriter = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes accounts payable; the creditor ID fills the code column, and "Creditor" makes the
        /// header read CreditorCode.
        /// </summary>
        public override void Write(AccountPayable accountPayable, DataWriter.State state)
        {
            switch (state)
            {
                case DataWriter.State.Create:
                    FileCount = 1;
                    LineCount = 0;
                    LineCountAPR = 0;
                    CreateAPFile();
                    break;

                case DataWriter.State.Append:
                    WriteAccountsPayableReceivable(state, accountPayable, accountPayable.CreditorID, "Creditor");
                    LineCountAccountsPayable++;
                    LineCount++;
                    if (LineCountLimit > 0 && LineCount % LineCountLimit == 0)
                    {
                        _csvStreamWriter.Close();

                        FileCount++;
                        CreateAPFile();
                    }
                    break;

                case DataWriter.State.Close:
                    if (_csvStreamWriter != null)
                    {
                        _csvStreamWriter.Close();
                        _csvStreamWriter = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes accounts receivable; the debtor ID fills the code column, and "Debtor" makes the
        /// header read DebtorCode.
        /// </summary>
        public override void Write(AccountReceivable accountReceivable, DataWriter.State state)
        {
            switch (state)
            {
                case DataWriter.State.Create:
                    FileCount = 1;
                    LineCount = 0;
                    LineCountAPR = 0;
                    CreateARFile();
                    break;

                case DataWriter.State.Append:
                    WriteAccountsPayableReceivable(state, accountReceivable, accountReceivable.DebtorID, "Debtor");
                    LineCountAccountsReceivable++;
                    LineCount++;
                    if (LineCountLimit > 0 && LineCount % LineCountLimit == 0)
                    {
                        _csvStreamWriter.Close();

                        FileCount++;
                        CreateARFile();
                    }
                    break;

                case DataWriter.State.Close:
                    if (_csvStreamWriter != null)
                    {
                        _csvStreamWriter.Close();
                        _csvStreamWriter = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens an accounts-payable entry and writes its header row. The Create branch of
        /// WriteAccountsPayableReceivable does not read the account or ID, so an empty account and
        /// empty strings are enough.
        /// </summary>
        private void CreateAPFile()
        {
            _csvStreamName = FileNameAP;
            // The name comes from FileNameAP at this moment, so it carries the current FileCount;
            // each rollover therefore opens a differently named entry.
            _csvStreamWriter = new StreamWriter(_zipStream.CreateSubStream(_csvStreamName, false));
            WriteAccountsPayableReceivable(DataWriter.State.Create, AccountPayable.Empty, "", "");
        }

        /// <summary>
        /// Opens an accounts-receivable entry and writes its header row, in the same way as
        /// CreateAPFile.
        /// </summary>
        private void CreateARFile()
        {
            _csvStreamName = FileNameAR;
            _csvStreamWriter = new StreamWriter(_zipStream.CreateSubStream(_csvStreamName, false));
            WriteAccountsPayableReceivable(DataWriter.State.Create, AccountReceivable.Empty, "", "");
        }

        /// <summary>
        /// Opens a creditor entry and writes its header row with the "Creditor" column prefix
        /// missing, because the header text passed here is empty.
        /// </summary>
        private void CreateCreditorFile()
        {
            _csvStreamName = FileNameCreditors;
            _csvStreamWriter = new StreamWriter(_zipStream.CreateSubStream(_csvStreamName, false));
            WriteCreditorDebtor(DataWriter.State.Create, Creditor.Empty, "");
        }

        /// <summary>
        /// Opens a creditor-entries entry and writes its header row. The header text is empty here,
        /// so the first and third header columns read "EntryID" and "Code".
        /// </summary>
        private void CreateCreditorEntriesFile()
        {
            _csvStreamName = FileNameCreditorEntries;
            _csvStreamWriter = new StreamWriter(_zipStream.CreateSubStream(_csvStreamName, false));
            WriteCreditorDebtorEntry(DataWriter.State.Create, CreditorEntry.Empty, "", "");
        }

        /// <summary>
        /// Opens a debtor entry and writes its header row, with an empty column prefix as in
        /// CreateCreditorFile.
        /// </summary>
        private void CreateDebtorFile()
        {
            _csvStreamName = FileNameDebtors;
            _csvStreamWriter = new StreamWriter(_zipStream.CreateSubStream(_csvStreamName, false));
            WriteCreditorDebtor(DataWriter.State.Create, Debtor.Empty, "");
        }

        /// <summary>
        /// Opens a debtor-entries entry and writes its header row, with the same empty prefix as
        /// CreateCreditorEntriesFile.
        /// </summary>
        private void CreateDebtorEntriesFile()
        {
            _csvStreamName = FileNameDebtorEntries;
            _csvStreamWriter = new StreamWriter(_zipStream.CreateSubStream(_csvStreamName, false));
            WriteCreditorDebtorEntry(DataWriter.State.Create, DebtorEntry.Empty, "", "");
        }

        /// <summary>
        /// Opens a journal-entries entry and writes its 31-column header row.
        /// </summary>
        private void CreateJournalEntriesFile()
        {
            _csvStreamName = FileNameJournalEntries;
            _csvStreamWriter = new StreamWriter(_zipStream.CreateSubStream(_csvStreamName, false));
            WriteJournalEntry(DataWriter.State.Create, JournalEntry.Empty);
        }

        /// <summary>
        /// Opens one dimension entry and writes no header; WriteJournalEntryDimensions writes a
        /// header whose column names carry the dimension number. The number is inserted into the
        /// name. For example, "export_journalentrydimensions.txt" with ID "3" becomes
        /// "export_journalentrydimensions3.txt". With a line limit set, the "_NNN" suffix from the
        /// current FileCount stays after the number.
        /// </summary>
        private void CreateJournalEntryDimensionsFile(string _dimensionID)
        {
            _csvStreamName = FileNameJournalEntryDimensions;
            _csvStreamWriter =
            new StreamWriter(
                _zipStream.CreateSubStream(
                _csvStreamName.Replace("journalentrydimensions", string.Format("journalentrydimensions{0}", _dimensionID)), false)
                );
        }

        /// <summary>
        /// Opens a journals entry and writes its six-column header row.
        /// </summary>
        private void CreateJournalFile()
        {
            _csvStreamName = FileNameJournals;
            _csvStreamWriter = new StreamWriter(_zipStream.CreateSubStream(_csvStreamName, false));
            WriteJournal(DataWriter.State.Create, Journal.Empty);
        }

        /// <summary>
        /// Opens a tax-code entry and writes its seven-column header row.
        /// </summary>
        private void CreateTaxcodeFile()
        {
            _csvStreamName = FileNameTaxcodes;
            _csvStreamWriter = new StreamWriter(_zipStream.CreateSubStream(_csvStreamName, false));
            WriteTaxcodes(DataWriter.State.Create, TaxCode.Empty);
        }

        /// <summary>
        /// Opens a ledger-accounts entry and writes its five-column header row.
        /// </summary>
        private void CreateLedgerAccountsFile()
        {
            _csvStreamName = FileNameLedgerAccounts;
            _csvStreamWriter = new StreamWriter(_zipStream.CreateSubStream(_csvStreamName, false));
            WriteLedgerAccounts(DataWriter.State.Create, LedgerAccount.Empty);
        }

        /// <summary>
        /// Opens the users entry without a header; WriteUsers writes the header itself right after
        /// this call.
        /// </summary>
        private void CreateUsersFile()
        {
            _csvStreamName = FileNameUsers;
            _csvStreamWriter = new StreamWriter(_zipStream.CreateSubStream(_csvStreamName, false));
        }

        /// <summary>
        /// Opens a periods entry and writes its six-column header row.
        /// </summary>
        private void CreatePeriodsFile()
        {
            _csvStreamName = FileNamePeriods;
            _csvStreamWriter = new StreamWriter(_zipStream.CreateSubStream(_csvStreamName, false));
            WritePeriods(DataWriter.State.Create, Period.Empty);
        }

        /// <summary>
        /// Builds an entry name as prefix, suffix and extension; the entity argument does not
        /// affect the result. When a limit is set, FileCount is padded to three digits by D03. For
        /// example, part 2 of journal entries for prefix "export" is
        /// "export_journalentries_002.txt", and part 1000 gives "_1000". Without a limit, the name
        /// is "export_journalentries.txt".
        /// </summary>
        private string GetNumberedFileName(EntitySelectionFlags entity, string suffix, string extension)
        {
            if (LineCountLimit > 0)
            {
                suffix += string.Format("_{0:D03}", FileCount);
            }
            return _fileName + suffix + extension;
        }

        /// <summary>
        /// Builds a composite format string with one numbered placeholder per field. For 3 fields
        /// and "|", the loop gives "{0}|{1}|{2}|", and the Substring drops the trailing character
        /// to leave "{0}|{1}|{2}". Only one character is dropped, so the separator is expected to
        /// be a single character. With 0 fields, Substring(0, -1) throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private string csvTemplateString(int NumOfFields, string separator)
        {
            string TemplateString = string.Empty;
            for (int i = 1; i <= NumOfFields; i++)
            { TemplateString = TemplateString + "{" + (i - 1).ToString() + "}" + separator; }
            return TemplateString.Substring(0, TemplateString.Length - 1);
        }

        private void WriteAccountsPayableReceivable(DataWriter.State state, AccountPayableReceivable account, string ID, string header)
        {
            // The template is rebuilt on every call. Its 15 placeholders must match the 15 values
            // passed below; fewer values than placeholders would make the format call throw
            // FormatException.
            string Template = csvTemplateString(15, "|");
            switch (state)
            {
                // Writes only the header row; the account and ID are not read in this branch.
                case State.Create:
                    {
                        // The header text passed in decides the third column's name, CreditorCode
                        // or DebtorCode.
                        _csvStreamWriter.WriteLine(
                            Template,
                            "AccountsPayableID",                //00
                            "CompanyID",                        //01
                            string.Format("{0}Code", header),   //02
                            "InvoiceNumber",                    //03
                            "InvoiceDate",                      //04
                            "DueDate",                          //05
                            "InvoiceAmount",                    //06
                            "OpenAmount",                       //07
                            "AccountsPayableDescription",       //08
                            "CompanyUserCode",                  //09
                            "FinancialYearAndPeriod",           //10
                            "CurrencyCode",                     //11
                            "InvoiceAmountCurrency",            //12
                            "OpenAmountCurrency",               //13
                            "ImportBatchID"                     //14
                            );
                        break;
                    }
                // Data row: column 00 is the running row ID, while CompanyID and ImportBatchID are
                // fixed at 0. Dates use invariant yyyy-MM-dd, and amounts use invariant "F2", so
                // 12.5 becomes "12.50". The year and period are padded by D04 and D03, so year 12
                // and period 3 give "0012003".
                case DataWriter.State.Append:
                    {
                        _csvStreamWriter.WriteLine(Template,
                            _RecCount++ * _useCount,                                        //00
                            0,                                                              //01
                            ID,                             //02
                            account.InvoiceNumber,                                          //03
                            account.InvoiceDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture), //04
                            account.InvoiceDueDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),     //05
                            Convert.ToDecimal(account.InvoiceAmount).ToString("F2", CultureInfo.InvariantCulture),      //06
                            Convert.ToDecimal(account.InvoiceOpenAmount).ToString("F2", CultureInfo.InvariantCulture),   //07
                            account.Description,                                            //08
                            account.UserID,                                                 //09
                            string.Format("{0:D04}{1:D03}", account.FinancialYear, account.FinancialPeriod),  //10
                            account.CurrencyCode,                                           //11
                            Convert.ToDecimal(account.CurrencyInvoiceAmount).ToString("F2", CultureInfo.InvariantCulture),      //12
                            Convert.ToDecimal(account.CurrencyInvoiceOpenAmount).ToString("F2", CultureInfo.InvariantCulture), //13
                            0                                                               //14
                            );
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes creditor or debtor rows in 15 columns. The header text is used to prefix the ID
        /// and name header columns.
        /// </summary>
        private void WriteCreditorDebtor(DataWriter.State state, CreditorDebtor relation, string header)
        {
            string Template = csvTemplateString(15, "|");
            switch (state)
            {
                case State.Create:
                    {
                        _csvStreamWriter.WriteLine(
                            Template,
                            string.Format("{0}ID", header),     //00
                            "CompanyID",                        //01
                            "Code",                             //02
                            string.Format("{0}Name", header),   //03
                            "Address",                          //04
                            "ZipCode",                          //05
                            "City",                             //06
                            "Country",                          //07
                            "Telephone",                        //08
                            "Fax",       		                //09
                            "Email",       		                //10
                            "BankAccount1",       		  	    //11
                            "BankAccount2",       		  	    //12
                            "TermsOfPayment",       		    //13
                            "VATnumber"       		  	        //14
                            );
                        break;
                    }
                // The count checks fill the two bank-account columns from the first two accounts,
                // or with empty strings when there are fewer. A third or later account is not
                // written. StreetAddress is dereferenced for four columns, so it must not be null.
                case DataWriter.State.Append:
                    {
                        _csvStreamWriter.WriteLine(Template,
                                                   _RecCount++ * _useCount,                             //00
                                                   0,                                                   //01
                                                   relation.ID,                                         //02
                                                   relation.CompanyName,                                //03
                                                   relation.StreetAddress.Street,                       //04
                                                   relation.StreetAddress.PostalCode,                   //05
                                                   relation.StreetAddress.City,                         //06
                                                   relation.StreetAddress.Country,                      //07
                                                   relation.Telephone,                                  //08
                                                   relation.Fax,                                        //09
                                                   relation.Email,                                      //10
                                                   (relation.BankAccount.Count > 0) ? relation.BankAccount[0] : "",//11
                                                   (relation.BankAccount.Count > 1) ? relation.BankAccount[1] : "",//12
                                                   relation.TermsOfPayment,                             //13
                                                   relation.VATNumber);                                 //14
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes creditor-entry or debtor-entry rows in 18 columns. The code column (02) is the
        /// creditor or debtor ID passed by the caller, not a field read from the entry.
        /// </summary>
        private void WriteCreditorDebtorEntry(DataWriter.State state, CreditorDebtorEntry entry, string ID, string header)
        {
            string Template = csvTemplateString(18, "|");
            switch (state)
            {
                // The header text prefixes the entry-ID and code header columns, giving for
                // example CreditorEntryID and CreditorCode.
                case State.Create:
                    {
                        _csvStreamWriter.WriteLine(
                            Template,
                            string.Format("{0}EntryID", header),
                            "CompanyID",
                            string.Format("{0}Code", header),
                            "JournalCode",
                            "FinancialYearAndPeriod",
                            "InvoiceNumber",
                            "InvoiceDate",
                            "DueDate",
                            "EntryDate",
                            "CreditorEntryDescription",
                            "Reference",
                            "NettAmount",
                            "VatAmount",
                            "ReductionAmount",
                            "TotalAmount",
                            "CompanyUserCode",
                            "SysMutationTypeID",
                            "ImportBatchID"
                            );
                        break;
                    }
                // JournalID fills the JournalCode column. The period is padded as year D04
                // followed by period D03, and the three dates use invariant yyyy-MM-dd. The four
                // amounts use invariant "F2", entry.Type goes into SysMutationTypeID, and
                // ImportBatchID is fixed at 0.
                case DataWriter.State.Append:
                    {
                        _csvStreamWriter.WriteLine(Template,
                            _RecCount++ * _useCount,  //00
                            0,                           //01
                            ID,                          //02 creditor/debtor code
                            entry.JournalID,             //03
                            string.Format("{0:D04}{1:D03}", entry.FinancialYear, entry.FinancialPeriod),                             //04
                            entry.InvoiceNumber,                                                                                     //05
                            entry.InvoiceDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                            entry.DueDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                            entry.EntryDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                            entry.Description,                                                                                       //09
                            entry.Reference,                                                                                         //10
                            Convert.ToDecimal(entry.NettAmount).ToString("F2", CultureInfo.InvariantCulture),                        //11
                            Convert.ToDecimal(entry.VatAmount).ToString("F2", CultureInfo.InvariantCulture),                         //12
                            Convert.ToDecimal(entry.ReductionAmount).ToString("F2", CultureInfo.InvariantCulture),                   //13
                            Convert.ToDecimal(entry.TotalAmount).ToString("F2", CultureInfo.InvariantCulture),                       //14
                            entry.UserID,                                                                                            //15
                            entry.Type,                                                                                              //16
                            0                                                                                                        //17
                            );
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes journal rows in six columns; the journal's ID goes into the Code column and its
        /// Description into JournalName.
        /// </summary>
        private void WriteJournal(DataWriter.State state, Journal journal)
        {
            string Template = csvTemplateString(6, "|");
            switch (state)
            {
                case State.Create:
                    {
                        _csvStreamWriter.WriteLine(
                            Template,
                            "JournalID",
                            "CompanyID",
                            "Code",
                            "JournalName",
                            "SysJournalTypeID",
                            "LedgerAccountCode"
                            );
                        break;
                    }

                // Type and LedgerAccountID are written as they are, through their default string
                // form.
                case State.Append:
                    {
                        _csvStreamWriter.WriteLine(Template,
                           _RecCount++ * _useCount,                   //00
                           0,                           //01
                           journal.ID,                               //02
                           journal.Description,                        //03
                           journal.Type,                               //04
                           journal.LedgerAccountID);                   //05
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes journal-entry rows in 31 columns, the last ten of which carry up to ten dimension
        /// values.
        /// </summary>
        private void WriteJournalEntry(DataWriter.State state, JournalEntry journalEntry)
        {
            string Template = csvTemplateString(31, "|");
            switch (state)
            {
                case State.Create:
                    {
                        _csvStreamWriter.WriteLine(Template,
                            "JournalEntryID",
                            "JournalEntryTypeID",
                            "CompanyID",
                            "LedgerAccountCode",
                            "JournalCode",
                            "FinancialYearAndPeriod",
                            "JournalEntryNumber",
                            "EntryDate",
                            "EffectiveDate",
                            "JournalEntryDescription",
                            "DebitAmount",
                            "CreditAmount",
                            "VatAmount",
                            "VatCode",
                            "VatBasePercentage",
                            "DebtorCode",
                            "CreditorCode",
                            "CompanyUserCode",
                            "ImportBatchID",
                            "InvoiceNumber",
                            "DocumentDate",
                            "DimensionCode1",
                            "DimensionCode2",
                            "DimensionCode3",
                            "DimensionCode4",
                            "DimensionCode5",
                            "DimensionCode6",
                            "DimensionCode7",
                            "DimensionCode8",
                            "DimensionCode9",
                            "DimensionCode10"
                            );
                        break;
                    }
                // The dimension values are copied into the shared scratch list before the row is
                // written.
                case State.Append:
                    {
                        string journalEntryID = string.Empty;
                        // Clearing first stops one entry's dimension values from carrying over
                        // into the next. The list is filled in the order Dimensions enumerates, so
                        // DimensionCode1 gets the first item whatever that item's own Dimension
                        // number is.
                        dimension.Clear();
                        foreach (JournalEntryDimension dim in journalEntry.Dimensions)
                        {
                            dimension.Add(dim.Value);
                        }
                        journalEntryID = journalEntry.ID;
                        // Column 01 is a fixed -2, and CompanyID and ImportBatchID are fixed at 0.
                        // The ledger account and journal IDs fill the code columns. Past the first
                        // ten, dimension values are not written, and missing ones become empty
                        // strings.
                        _csvStreamWriter.WriteLine(Template,
                            _RecCount++ * _useCount,                                                                                     //00
                            -2,                                   //01
                            0,                                  //02
                            journalEntry.LedgerAccountID,        //03
                            journalEntry.JournalID,              //04
                            string.Format("{0:D04}{1:D03}", journalEntry.FinancialYear, journalEntry.FinancialPeriod),                      //05
                            journalEntryID,                                     //06
                            journalEntry.EntryDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),                                   //07
                            journalEntry.EffectiveDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),                               //08
                            journalEntry.Description,                                                                                       //09
                            Convert.ToDecimal(journalEntry.DebitAmount).ToString("F2", CultureInfo.InvariantCulture),                      //10
                            Convert.ToDecimal(journalEntry.CreditAmount).ToString("F2", CultureInfo.InvariantCulture),                     //11
                            Convert.ToDecimal(journalEntry.VATAmount).ToString("F2", CultureInfo.InvariantCulture),                        //12
                            journalEntry.VATCode,                                                                                           //13
                            journalEntry.VATPercentage,                                                                                     //14
                            journalEntry.DebtorID,                                                                                          //15
                            journalEntry.CreditorID,                                                                                        //16
                            journalEntry.UserID,                                                                                            //17
                            0,                                                                                                              //18
                            journalEntry.InvoiceNumber,                                                                                     //19
                            journalEntry.DocumentDate.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),                                 //20
                            (dimension.Count > 0) ? dimension[0] : string.Empty,                                                            //21
                            (dimension.Count > 1) ? dimension[1] : string.Empty,                                                            //22
                            (dimension.Count > 2) ? dimension[2] : string.Empty,                                                            //23
                            (dimension.Count > 3) ? dimension[3] : string.Empty,                                                            //24
                            (dimension.Count > 4) ? dimension[4] : string.Empty,                                                            //25
                            (dimension.Count > 5) ? dimension[5] : string.Empty,                                                            //26
                            (dimension.Count > 6) ? dimension[6] : string.Empty,                                                            //27
                            (dimension.Count > 7) ? dimension[7] : string.Empty,                                                            //28
                            (dimension.Count > 8) ? dimension[8] : string.Empty,                                                            //29
                            (dimension.Count > 9) ? dimension[9] : string.Empty);                                                           //30
                        // LineCountJournalEntries is raised by Write(JournalEntry) after this call.
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes the buffered dimensions at dispose time: one archive entry per configured
        /// dimension name, each holding the items whose Dimension number equals that name's number.
        /// Items of a number without a name are not written.
        /// </summary>
        private void WriteJournalEntryDimensions()
        {
            // If no dimension was ever appended, the list is still null and no dimension entry is
            // created, even when dimension names were configured.
            if (_journal_entry_dimension != null)
            {
                // Orders the buffered items by ID in place, using CompareTo on the ID. List.Sort
                // is not stable, so items with equal IDs may end up in any order relative to each
                // other.
                _journal_entry_dimension.Sort(delegate (JournalEntryDimension aP, JournalEntryDimension aQ)
                {
                    return aP.ID.CompareTo(aQ.ID);
                });

                // Four columns: row ID, CompanyID, code and name.
                string Template = csvTemplateString(4, "|");
                // One entry per configured dimension number, in ascending order because
                // _DimensionNames is a SortedDictionary.
                foreach (int i in _DimensionNames.Keys)
                {
                    // The number becomes part of the entry name, e.g. "journalentrydimensions2".
                    CreateJournalEntryDimensionsFile(i.ToString());
                    _csvStreamWriter.WriteLine(Template
                        , string.Format("Dimension{0}ID", i.ToString())
                        , "CompanyID"
                        , "Code"
                        , string.Format("Dimension{0}Name", i.ToString())
                        );
                    // The whole buffer is scanned once per configured number. Only items whose
                    // Dimension matches the current number are written, so 500 items and 3 names
                    // mean 1,500 comparisons.
                    foreach (JournalEntryDimension item in _journal_entry_dimension)
                    {
                        if (item.Dimension == i)
                        {
                            _csvStreamWriter.WriteLine(
                            Template,
                                _RecCount++ * _useCount,
                                0,
                                item.ID,
                                item.Description
                                );
                        }
                    }
                    // The reset follows each file, so the first dimension entry continues from
                    // whatever count earlier writing left, and each later one starts again at 0.
                    _RecCount = 0;
                    // Each dimension entry is closed before the loop opens the next one, because
                    // they all go through the single shared writer.
                    _csvStreamWriter.Close();
                    _csvStreamWriter = null;
                }
            }
        }

        /// <summary>
        /// Writes tax-code rows in seven columns. Percentage and the two ledger accounts are
        /// written through their default string form, with no explicit format or culture.
        /// </summary>
        private void WriteTaxcodes(DataWriter.State state, TaxCode taxCode)
        {
            string Template = csvTemplateString(7, "|");
            switch (state)
            {
                case State.Create:
                    {
                        _csvStreamWriter.WriteLine(Template,
                            "VATCodeID",
                            "CompanyID",
                            "Code",
                            "VATCodeName",
                            "Percentage",
                            "LedgerAccountPayableVAT",
                            "LedgerAccountReceivableVAT"
                            );
                        break;
                    }

                case State.Append:
                    {
                        _csvStreamWriter.WriteLine(Template,
                            _RecCount++ * _useCount,
                            0,
                            taxCode.ID,
                            taxCode.Description,
                            taxCode.Percentage,
                            taxCode.LedgerAccountPayable,
                            taxCode.LedgerAccountReceivable);
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes ledger-account rows in five columns; the account's Type fills
        /// SysLedgerAccountTypeID.
        /// </summary>
        private void WriteLedgerAccounts(DataWriter.State state, LedgerAccount ledgerAccount)
        {
            string Template = csvTemplateString(5, "|");
            switch (state)
            {
                case State.Create:
                    {
                        _csvStreamWriter.WriteLine(Template,
                            "LedgerAccountID",
                            "CompanyID",
                            "Code",
                            "LedgerAccountName",
                            "SysLedgerAccountTypeID"
                            );
                        break;
                    }

                case State.Append:
                    {
                        _csvStreamWriter.WriteLine(Template,
                            _RecCount++ * _useCount,
                            0,
                            ledgerAccount.ID,
                            ledgerAccount.Description,
                            ledgerAccount.Type);
                        break;
                    }
            }
        }

        /// <summary>
        /// Writes every buffered user into one entry. It is called only from Dispose, and does
        /// nothing when no user was appended. Users are not split by LineCountLimit, but the entry
        /// name still carries the "_NNN" suffix of the current FileCount when a limit is set.
        /// </summary>
        private void WriteUsers()
        {
            if (_users != null)
            {
                string Template = csvTemplateString(4, "|");
                CreateUsersFile();
                _csvStreamWriter.WriteLine(
                        Template,
                        "CompanyUserID",
                        "CompanyID",
                        "Code",
                        "CompanyUserName"
                        );
                // Resetting before the rows makes user IDs run 0, _useCount, 2 × _useCount and so
                // on, whatever rows came before.
                _RecCount = 0;
                foreach (var item in _users)
                {
                    _csvStreamWriter.WriteLine(Template,
                            _RecCount++ * _useCount,
                            0,
                            item.ID,
                            item.Name
                            );
                }
                // The writer is closed and cleared here so that WriteJournalEntryDimensions, which
                // runs next in Dispose, can open its own entries.
                _csvStreamWriter.Close();
                _csvStreamWriter = null;
            }
        }

        /// <summary>
        /// Writes period rows in six columns. The period code is the number FinancialYear * 1000 +
        /// FinancialPeriod: year 12 with period 3 gives 12003. For four-digit years, this matches
        /// the seven-digit year-and-period form used in the other tables. The begin and end values
        /// are written with no explicit format, unlike the yyyy-MM-dd dates elsewhere.
        /// </summary>
        private void WritePeriods(DataWriter.State state, Period period)
        {
            string Template = csvTemplateString(6, "|");
            switch (state)
            {
                case State.Create:
                    {
                        _csvStreamWriter.WriteLine(Template,
                            "FinancialPeriodID",
                            "CompanyID",
                            "FinancialYearAndPeriod",
                            "StartDate",
                            "EndDate",
                            "EndDate"
                            );
                        break;
                    }

                case State.Append:
                    {
                        _csvStreamWriter.WriteLine(
                            Template,
                            _RecCount++ * _useCount,
                            0,
                            period.FinancialYear * 1000 + period.FinancialPeriod,
                            period.DateBegin,
                            period.DateEnd,
                            period.DateEnd
                        );
                        break;
                    }
            }
        }

        /// <summary>
        /// Finishes the archive. The buffered users are written first, then the dimensions; both
        /// need the archive still open, so they must come before Flush and Close. The work runs
        /// only when disposing is true and the archive has not yet been closed. base.Dispose runs
        /// in every case.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && _zipStream != null)
            {
                WriteUsers();
                WriteJournalEntryDimensions();
                _zipStream.Flush();
                _zipStream.Close();
                // Clearing the field makes a repeated Dispose skip the block above.
                _zipStream = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Writes periods through the same Create, Append and Close cycle and rollover rule as the
        /// other entity types.
        /// </summary>
        public override void Write(Period period, DataWriter.State state)
        {
            switch (state)
            {
                case DataWriter.State.Create:
                    FileCount = 1;
                    LineCount = 0;
                    LineCountAPR = 0;
                    CreatePeriodsFile();
                    break;

                case DataWriter.State.Append:
                    WritePeriods(state, period);
                    LineCountPeriods++;
                    LineCount++;
                    if (LineCountLimit > 0 && LineCount % LineCountLimit == 0)
                    {
                        _csvStreamWriter.Close();

                        FileCount++;
                        CreatePeriodsFile();
                    }
                    break;

                case DataWriter.State.Close:
                    if (_csvStreamWriter != null)
                    {
                        _csvStreamWriter.Close();
                        _csvStreamWriter = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Accepts every state and writes nothing, so user groups create no entry in the archive.
        /// </summary>
        public override void Write(UserGroup userGroup, DataWriter.State state)
        {
            switch (state)
            {
                case State.Create:
                    break;

                case State.Append:
                    break;

                case State.Close:
                    break;
            }
        }

        /// <summary>
        /// Only buffers users; WriteUsers writes them during Dispose. No entry is opened here, so
        /// users may be appended while another entity's part is open.
        /// </summary>
        public override void Write(User user, DataWriter.State state)
        {
            switch (state)
            {
                // Only LineCountAPR is reset; the file and line counters of the entity currently
                // open are left alone.
                case State.Create:
                    LineCountAPR = 0;
                    break;
                case State.Append:
                    if (_users == null)
                        _users = new List<User>();
                    _users.Add(user);
                    // Counts the users buffered so far.
                    LineCountUsers += 1;
                    break;
                case State.Close:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Writes tax codes through the same Create, Append and Close cycle and rollover rule as
        /// the other entity types.
        /// </summary>
        public override void Write(TaxCode taxCode, DataWriter.State state)
        {
            switch (state)
            {
                case DataWriter.State.Create:
                    FileCount = 1;
                    LineCount = 0;
                    LineCountAPR = 0;
                    CreateTaxcodeFile();
                    break;

                case DataWriter.State.Append:
                    WriteTaxcodes(state, taxCode);
                    LineCountTaxcodes++;
                    LineCount++;
                    if (LineCountLimit > 0 && LineCount % LineCountLimit == 0)
                    {
                        _csvStreamWriter.Close();

                        FileCount++;
                        CreateTaxcodeFile();
                    }
                    break;

                case DataWriter.State.Close:
                    if (_csvStreamWriter != null)
                    {
                        _csvStreamWriter.Close();
                        _csvStreamWriter = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Only buffers dimension items; Create and Close do nothing. WriteJournalEntryDimensions
        /// writes the items, grouped by their Dimension number, during Dispose.
        /// </summary>
        public override void Write(JournalEntryDimension journalEntryDimension, DataWriter.State state)
        {
            switch (state)
            {
                case DataWriter.State.Create:
                    break;

                case DataWriter.State.Append:
                    if (_journal_entry_dimension == null)
                        _journal_entry_dimension = new List<JournalEntryDimension>();
                    _journal_entry_dimension.Add(journalEntryDimension);
                    // This count includes items whose number has no configured name, which are
                    // never written.
                    LineCountJournalEntryDimensions++;
                    break;

                case DataWriter.State.Close:
                    break;
            }
        }

        /// <summary>
        /// Writes journals through the same Create, Append and Close cycle and rollover rule as the
        /// other entity types.
        /// </summary>
        public override void Write(Journal journal, DataWriter.State state)
        {
            switch (state)
            {
                case DataWriter.State.Create:
                    FileCount = 1;
                    LineCount = 0;
                    LineCountAPR = 0;
                    CreateJournalFile();
                    break;

                case DataWriter.State.Append:
                    WriteJournal(state, journal);
                    LineCountJournals++;
                    LineCount++;
                    if (LineCountLimit > 0 && LineCount % LineCountLimit == 0)
                    {
                        _csvStreamWriter.Close();

                        FileCount++;
                        CreateJournalFile();
                    }
                    break;

                case DataWriter.State.Close:
                    if (_csvStreamWriter != null)
                    {
                        _csvStreamWriter.Close();
                        _csvStreamWriter = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes ledger accounts through the same Create, Append and Close cycle and rollover rule
        /// as the other entity types.
        /// </summary>
        public override void Write(LedgerAccount ledgerAccount, DataWriter.State state)
        {
            switch (state)
            {
                case DataWriter.State.Create:
                    FileCount = 1;
                    LineCount = 0;
                    LineCountAPR = 0;
                    CreateLedgerAccountsFile();
                    break;

                case DataWriter.State.Append:
                    WriteLedgerAccounts(state, ledgerAccount);
                    LineCountLedgerAccounts++;
                    LineCount++;
                    if (LineCountLimit > 0 && LineCount % LineCountLimit == 0)
                    {
                        _csvStreamWriter.Close();

                        FileCount++;
                        CreateLedgerAccountsFile();
                    }
                    break;

                case DataWriter.State.Close:
                    if (_csvStreamWriter != null)
                    {
                        _csvStreamWriter.Close();
                        _csvStreamWriter = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes debtor entries through the same cycle and rollover rule; the debtor ID fills the
        /// code column.
        /// </summary>
        public override void Write(DebtorEntry debtorEntry, DataWriter.State state)
        {
            switch (state)
            {
                case DataWriter.State.Create:
                    FileCount = 1;
                    LineCount = 0;
                    LineCountAPR = 0;
                    CreateDebtorEntriesFile();
                    break;

                case DataWriter.State.Append:
                    WriteCreditorDebtorEntry(state, debtorEntry, debtorEntry.DebtorID, "Debtor");
                    LineCountDebitorEntries++;
                    LineCount++;
                    if (LineCountLimit > 0 && LineCount % LineCountLimit == 0)
                    {
                        _csvStreamWriter.Close();

                        FileCount++;
                        CreateDebtorEntriesFile();
                    }
                    break;

                case DataWriter.State.Close:
                    if (_csvStreamWriter != null)
                    {
                        _csvStreamWriter.Close();
                        _csvStreamWriter = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Writes creditor entries through the same cycle and rollover rule; the creditor ID fills
        /// the code column.
        /// </summary>
        public override void Write(CreditorEntry creditorEntry, DataWriter.State state)
        {
            switch (state)
            {
                case DataWriter.State.Create:
                    FileCount = 1;
                    LineCount = 0;
                    LineCountAPR = 0;
                    CreateCreditorEntriesFile();
                    break;

                case DataWriter.State.Append:
                    WriteCreditorDebtorEntry(state, creditorEntry, creditorEntry.CreditorID, "Creditor");
                    LineCountCreditorEntries++;
                    LineCount++;
                    if (LineCountLimit > 0 && LineCount % LineCountLimit == 0)
                    {
                        _csvStreamWriter.Close();

                        FileCount++;
                        CreateCreditorEntriesFile();
                    }
                    break;

                case DataWriter.State.Close:
                    if (_csvStreamWriter != null)
                    {
                        _csvStreamWriter.Close();
                        _csvStreamWriter = null;
                    }
                    break;
            }
        }

        /// <summary>
        /// Copying a raw stream into the output is not supported by this writer.
        /// </summary>
        public override void WriteStream(Stream inputStream, string outputFileName)
        {
            throw new NotSupportedException();
        }
    }
}
