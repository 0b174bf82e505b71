/*
 * Reads one company's bookkeeping data from FoxPro tables through the vfpoledb OLE DB provider and
 * turns the rows into import entities: ledger accounts, journals, periods, debtors, creditors,
 * their entries and open items, and journal entries split by dimension. The constructor does all
 * the setup in a fixed order. ReadParameters works out the book-year code, the year index, the
 * language position, the opening journal code and the optional partner columns. Then it builds the
 * period table, the match-number dictionary and the dimension dictionary, which later reads look
 * up. Each public Read method is a lazy iterator that opens the connections on its first MoveNext
 * and closes them in a finally block when enumeration ends, is disposed early or throws.
 */
namespace GALRENIA.Winbooks {

    using System;
    using System.Collections.Generic;
    using System.Data.OleDb;
    using TALDAVIA;
    using TALDAVIA.DC;
    using Entities = TALDAVIA.DC.EntitySelectionFlags;

    /// <summary>
    /// Every table name is formed as the prefix in _actualFile plus a suffix such as "_ACT",
    /// "_ACF", "_CSF" or "_DBK_03". With datamap "D:\data" and company "C01", the connection's data
    /// source is "D:\data\C01\" and the prefix is "D:\data\C01\C01", so "_param" resolves to
    /// "D:\data\C01\C01_param".
    /// </summary>
    public class WinBooksCompanyReader : ICompanyReader, IDisposable {

        private readonly ImportProgressCallback _progressCallBack;
        /// <summary>
        /// Main connection used by every query. ReadParameters, GetPeriodTable and the two
        /// dictionary builders each open and close it during construction, and each Read method
        /// opens it again for its own enumeration.
        /// </summary>
        private OleDbConnection _connection;
        /// <summary>
        /// Second connection to the same folder. GetLedger runs on it, so a ledger lookup can
        /// execute while a data reader on _connection is still open in ReadJournals and
        /// ReadJournalEntries.
        /// </summary>
        private OleDbConnection _connection2;

        /// <summary>
        /// Keyed "matchno-doctype", for example "000123-1". Each value holds the document number,
        /// document date and due date chosen for that match group by CreateMatchInfoDictionary, and
        /// GetInvoiceInfo reads it to replace invoice numbers and dates on matched items.
        /// </summary>
        private readonly Dictionary<string, MatchInfo> _matchInfoDictonary = new Dictionary<string, MatchInfo>();
        /// <summary>
        /// Keyed "accountgl-docnumber-docorder-dbktype-dbkcode" with trimmed parts, matching the
        /// key ReadJournalEntries builds per row. Each value lists the dimension amounts read from
        /// the _ANT table, and GetDimEntries may append a remainder entry to a stored list.
        /// </summary>
        private readonly Dictionary<string, List<DimEntry>> _dimensionInfoDictonary = new Dictionary<string, List<DimEntry>>();

        /// <summary>
        /// Filled once in the constructor by GetPeriodTable. It stays empty when no book year
        /// matched the selected year.
        /// </summary>
        private readonly List<Period> _periodTable;
        /// <summary>
        /// The 1-based book-year number whose PERLIB1 value holds the selected first-period year.
        /// It stays 0 when none matches, and ReadJournals, ReadJournalEntries and the two entry
        /// readers then yield nothing. In SQL text it is also the bookyear filter and, as two
        /// digits, the journal table suffix ("_DBK_03" for 3).
        /// </summary>
        private int _yearCode;
        /// <summary>
        /// Indexed by book year minus one. It holds the first digit run of each BOOKYEARn.PERLIB1
        /// value, and slots whose row was not found stay 0. The open-item readers map a row's
        /// bookyear column through it, so bookyear "3" reads _years[2].
        /// </summary>
        private int[] _years;
        /// <summary>
        /// After ReadParameters this is 2 when the selected book year is the last of more than one,
        /// and 1 otherwise. ReadLedgerAccounts uses it as a column-name suffix, and ReadJournals
        /// and ReadJournalEntries need it to be 2 before they add opening-balance data.
        /// </summary>
        private int _yearIndex;
        /// <summary>
        /// 1-based position of the selected language's letter in the OrderLanguage parameter value,
        /// defaulting to 1. It chooses the PERLIB description row, the Name column in _ACF and the
        /// name2 fallback for dimensions.
        /// </summary>
        private int _languageCode;
        private string _companyid;
        /// <summary>
        /// Two-digit text such as "03". The queries compare it with the period column as a string,
        /// so the padding matters: "3" would sort after "12".
        /// </summary>
        private string _firstperiod;
        private string _lastperiod;
        /// <summary>
        /// The first candidate journal code that does not already exist in the selected year's
        /// journal table. It is the ID of the synthetic opening journal and of the reconstructed
        /// opening-balance entries.
        /// </summary>
        private string _openingJournal;
        private string _openingJournalDesc;

        /// <summary>
        /// Table-name prefix for every query. ReadParameters sets it to _companyid when it is still
        /// empty at that point.
        /// </summary>
        private string _actualFile;
        /// <summary>
        /// Currency code from the BOOKYEARn.CURRENCY rows. Because every such row overwrites it,
        /// the value of the last row in id order is kept. The open-item readers compare each row's
        /// currency code with it.
        /// </summary>
        private string _bookyearCurrency;
        /// <summary>
        /// This field and the two below it are SQL column expressions, not values. They start as
        /// the literal "''" so the debtor and creditor SELECT always returns an email, paycode and
        /// bnkaccnt column. ReadParameters switches each one to the real column ("a.email" and so
        /// on) only when a parameter zone declares that field.
        /// </summary>
        private string _debCredEmail;
        private string _debCredPayCode;
        private string _debCredBnkAccount;

        public ISelection Selection { get; private set; }

        public List<DimEntry> DimEntries { get; set; }

        /// <summary>
        /// Order matters here. ReadParameters must run first, because it sets _yearCode,
        /// _languageCode and _actualFile, which GetPeriodTable and both dictionary builders rely
        /// on. _firstperiod and _lastperiod must also be set before CreateDimensionEntryDictionary,
        /// which filters on them.
        /// </summary>
        public WinBooksCompanyReader(ISelection selection, ImportProgressCallback progressCallBack) {
            Selection = selection;
            _progressCallBack = progressCallBack;
            // The data source is the company's own folder under the "datamap" parameter; Company
            // is trimmed so padded codes still form a valid path.
            var connectString = GetConnectString(Parameter.Find(Selection.Parameters, "datamap").ValueString + "\\" + Selection.Company.ToString().Trim());
            // Folder path plus the company code again, because the table files inside the folder
            // are named with the company code as prefix.
            _companyid = Parameter.Find(Selection.Parameters, "datamap").ValueString + "\\" + Selection.Company.ToString().Trim() + "\\" + Selection.Company.ToString().Trim();
            _connection = new OleDbConnection(connectString);
            // Both connections share one connect string, so GetLedger on _connection2 sees the
            // same tables as the main queries.
            _connection2 = new OleDbConnection(connectString);

            ReadParameters();
            // The parameter is parsed as a 16-bit integer and reformatted with "D2", so "3"
            // becomes "03" and "12" stays "12". A non-numeric value makes Convert.ToInt16 throw
            // FormatException, which aborts construction.
            _firstperiod = System.Convert.ToInt16(Parameter.Find(Selection.Parameters, "periodfirst").ValueString).ToString("D2");
            _lastperiod = System.Convert.ToInt16(Parameter.Find(Selection.Parameters, "periodlast").ValueString).ToString("D2");

            // Needs _yearCode and _languageCode from ReadParameters. It returns an empty list when
            // _yearCode is 0.
            _periodTable = GetPeriodTable();

            // Must be built before any Read method that calls GetInvoiceInfo, because lookups only
            // succeed for keys added here.
            CreateMatchInfoDictionary();
            // Does nothing unless the JournalEntryDim flag is selected and the _ANT table file
            // exists. In that case GetDimEntries falls back to one undimensioned entry per row.
            CreateDimensionEntryDictionary();
        }

        ///// This destuctor will run only if the Dispose method does not get called.
        ///// It gives your base class the opportunity to finalize.
        ///// Do not provide destructors in types derived from this class.
        ~WinBooksCompanyReader() {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        /// <summary>
        /// The connections are not held open between calls; each Read method opens and closes them
        /// itself, and Dispose(bool) releases nothing.
        /// </summary>
        public void Dispose() {
            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            // Do nothing, no 'unmanaged' resources
        }

        /// <summary>
        /// Reads the company's _param table on _connection and sets the year, language,
        /// opening-journal and partner-column fields. _connection is opened here and closed at the
        /// end, and TestOpeningJournal relies on it staying open in between.
        /// </summary>
        private void ReadParameters() {
            _connection.Open();
            _yearCode = 0;
            // Both values are provisional. The BOOKYEAR loop below reuses _yearIndex to hold each
            // parsed book-year number, and it is reset to 1 or 2 after the loop.
            _yearIndex = 2;

            int count;
            using (var command = _connection.CreateCommand()) {
                command.CommandTimeout = 1200;
                command.CommandText = "select value from " + _companyid + "_param where id = 'BOOKYEARCOUNT'";
                // BOOKYEARCOUNT sets the size of _years. A count of 0 leaves the array empty, so
                // any later _years index would be out of range.
                count = System.Convert.ToInt16(command.ExecuteScalar());
            }

            _years = new int[count];

            for (var i = 0; i < count; i++) {
                _years[i] = 0;
            }

            using (var command = _connection.CreateCommand()) {
                command.CommandTimeout = 1200;
                // Returns every BOOKYEAR… id sorted as text. Only ids containing CURRENCY or
                // PERLIB1 are processed; all others are read and ignored.
                command.CommandText = "select id, value from " + _companyid + "_param where id like 'BOOKYEAR%' order by 1";
                using (var reader = command.ExecuteReader()) {
                    if (reader != null) {
                        while (reader.Read()) {
                            if (System.Convert.ToString(reader["id"]).Contains("CURRENCY") || System.Convert.ToString(reader["id"]).Contains("PERLIB1")) {
                                // Takes the first digit run of the id, so "BOOKYEAR3.PERLIB1"
                                // gives 3 and not 31 or 1. TryParse leaves 0 when the id has no
                                // digits.
                                int.TryParse(System.Text.RegularExpressions.Regex.Match(System.Convert.ToString(reader["id"]), @"\d+").Value, out _yearIndex);
                                if (System.Convert.ToString(reader["id"]).Contains("CURRENCY")) {
                                    // Trailing padding is removed so the code compares equal to
                                    // the trimmed currency codes in the open-item readers.
                                    _bookyearCurrency = System.Convert.ToString(reader["value"]).TrimEnd();
                                } else {
                                    int yearValue;
                                    // Keeps the first digit run of the value, so a value whose
                                    // first digits are 2023 gives 2023. A value with no digits
                                    // gives 0.
                                    int.TryParse(System.Text.RegularExpressions.Regex.Match(System.Convert.ToString(reader["value"]), @"\d+").Value, out yearValue);
                                    // Book year n is stored at slot n-1; "BOOKYEAR3.PERLIB1" fills
                                    // _years[2]. A book-year number above BOOKYEARCOUNT would fall
                                    // outside the array.
                                    _years[_yearIndex - 1] = yearValue;
                                    // When this book year holds the selected first-period year,
                                    // its number becomes _yearCode. If several match, the last one
                                    // in id order wins.
                                    if (System.Convert.ToInt32(yearValue) == Selection.General.YearPeriodFirst.Year) {
                                        int.TryParse(System.Text.RegularExpressions.Regex.Match(System.Convert.ToString(reader["id"]), @"\d+").Value, out _yearCode);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Example: with three book years and _yearCode 3, the index becomes 2. With _yearCode
            // 2, or with a single book year, it becomes 1. _yearCode 0 also gives 1.
            if (count == _yearCode && count > 1) {
                _yearIndex = 2;
            } else {
                _yearIndex = 1;
            }
            if (string.IsNullOrEmpty(_actualFile)) {
                _actualFile = _companyid;
            }

            _languageCode = 1;
            using (var command = _connection.CreateCommand()) {
                command.CommandTimeout = 1200;
                // The value is a string of language letters. The 1-based position of the letter
                // matching the first character of the "language" parameter becomes _languageCode.
                // With value "FN" and language "NL", the result is 2; with no match it stays 1;
                // with a repeated letter, the last position wins.
                command.CommandText = "select id, value from " + _actualFile + "_param where id like 'OrderLanguage'";
                using (var reader = command.ExecuteReader()) {
                    if (reader != null) {
                        while (reader.Read()) {
                            var languageCodesAvailable = System.Convert.ToString(reader["value"]).TrimEnd();
                            var index = 0;
                            foreach (var c in languageCodesAvailable) {
                                index += 1;
                                if (c.ToString(System.Globalization.CultureInfo.InvariantCulture) == Parameter.Find(Selection.Parameters, "language").ValueString.Substring(0, 1)) {
                                    _languageCode = index;
                                }
                            }
                        }
                    }
                }
            }

            // Tries the candidate codes in order and keeps the first one TestOpeningJournal
            // reports as unused in the year's journal table. If every candidate is taken, the last
            // call returns empty and _openingJournal stays empty.
            foreach (var journal in new[] { "TALDAVIA", "TALDAVIA-1", "TALDAVIA-3", "TALDAVIA-3" }) {
                _openingJournal = TestOpeningJournal(journal);
                if (!string.IsNullOrEmpty(_openingJournal)) {
                    break;
                }
            }

            // Dutch description when the language parameter starts with "N", French for any other
            // value; the text is used as the description of the synthetic opening journal.
            if (Parameter.Find(Selection.Parameters, "language").ValueString.Substring(0, 1) == "N") {
                _openingJournalDesc = "Openingsbalans";
            } else {
                _openingJournalDesc = "Solde d'ouverture";
            }

            // The empty SQL literal keeps the creditor and debtor queries valid when a field is
            // not configured; each such row then reads an empty string for that column.
            _debCredPayCode = _debCredBnkAccount = _debCredEmail = "''";
            using (var command = _connection.CreateCommand()) {
                command.CommandTimeout = 1200;
                // Each matching row whose value starts with "name=" declares a field; the text
                // after "name=" up to the first comma is the field name. A value of "name=email,…"
                // switches the email expression to the real column, and names are compared
                // case-insensitively.
                command.CommandText = "select id, value from " + _actualFile + "_param where id like 'SigCsParamZone%.Params' order by 1";
                using (var reader = command.ExecuteReader()) {
                    if (reader != null) {
                        while (reader.Read()) {
                            var result = System.Convert.ToString(reader["value"]);
                            if (result.Substring(0, 5).ToLowerInvariant() == "name=") {
                                if (TestFieldName(result.Substring(5)).ToLowerInvariant() == "email") {
                                    _debCredEmail = "a.email";
                                }
                                if (TestFieldName(result.Substring(5)).ToLowerInvariant() == "bnkaccnt") {
                                    _debCredBnkAccount = "a.bnkaccnt";
                                }
                                if (TestFieldName(result.Substring(5)).ToLowerInvariant() == "paycode") {
                                    _debCredPayCode = "a.paycode";
                                }
                            }
                        }
                    }
                }
            }
            _connection.Close();
        }

        /// <summary>
        /// Returns the text before the first comma, or the whole string when there is no comma.
        /// </summary>
        private string TestFieldName(string result) {
            return result.Split(',')[0];
        }

        /// <summary>
        /// Returns the candidate code when it is absent from the selected year's journal table (for
        /// example "_DBK_03" for year code 3), and empty when some dbkid equals it after trimming.
        /// With _yearCode 0 no query runs and the candidate is returned unchanged. It runs on
        /// _connection, which ReadParameters keeps open during the call.
        /// </summary>
        private string TestOpeningJournal(string journal) {
            var openingJournal = journal;
            if (_yearCode > 0) {
                using (var command = _connection.CreateCommand()) {
                    command.CommandTimeout = 1200;
                    command.CommandText = "SELECT dbkid FROM " + _actualFile + "_DBK_" + string.Format("{0:00}", _yearCode);
                    using (var reader = command.ExecuteReader()) {
                        if (reader != null) {
                            while (reader.Read()) {
                                if (System.Convert.ToString(reader["dbkid"]).TrimEnd() == journal) {
                                    openingJournal = string.Empty;
                                }
                            }
                        }
                    }
                }
            }
            return openingJournal;
        }

        /// <summary>
        /// Builds the selected year's periods from two parameter rows: BOOKYEARn.PERDATE holds
        /// 8-character dates laid end to end, and BOOKYEARn.PERLIBk holds 8-character descriptions
        /// in the same slots, with k the language code. If a row appears more than once, its last
        /// value is kept.
        /// </summary>
        private List<Period> GetPeriodTable() {
            var periodList = new List<Period>();
            if (_yearCode == 0) {
                return periodList;
            }

            _connection.Open();
            var dateString = string.Empty;
            var descrString = string.Empty;
            var numPeriods = 0;

            using (var command = _connection.CreateCommand()) {
                command.CommandTimeout = 1200;
                command.CommandText = "select id, value from " + _actualFile + "_param where id = 'BOOKYEAR" + _yearCode + ".PERDATE'";
                using (var reader = command.ExecuteReader()) {
                    if (reader != null) {
                        while (reader.Read()) {
                            dateString = System.Convert.ToString(reader["value"]).Trim();
                        }
                    }
                }
            }

            using (var command = _connection.CreateCommand()) {
                command.CommandTimeout = 1200;
                command.CommandText = "select id, value from " + _actualFile + "_param where id = 'BOOKYEAR" + _yearCode + ".PERLIB" + _languageCode + "'";
                using (var reader = command.ExecuteReader()) {
                    if (reader != null) {
                        while (reader.Read()) {
                            descrString = System.Convert.ToString(reader["value"]).Trim();
                        }
                    }
                }
            }

            // The period count follows from the date string's length; 112 characters give 14
            // periods, and a missing row gives 0 periods and an empty table.
            numPeriods = dateString.Length / 8;
            for (var i = 0; i < numPeriods; i++) {
                var date1String = dateString.Substring(8 * (i), 8);
                // Each slot is read as day, month and year; the slot "01042023" gives day 01,
                // month 04 and year 2023.
                DateTime date1 = new DateTime(System.Convert.ToInt16(date1String.Substring(4, 4)), System.Convert.ToInt16(date1String.Substring(2, 2)), System.Convert.ToInt16(date1String.Substring(0, 2)));
                var date2 = date1;
                // End dates come from the next slot. The first and the last period end on their
                // own start date. Each middle period ends the day before the next start, except
                // the second-to-last, which ends on the last slot's date. With 14 slots, i=0 ends
                // on its start, i=1 to 11 end one day before slot i+1, i=12 ends on slot 13's date
                // and i=13 ends on its own start.
                if (i + 1 < numPeriods && i > 0) {
                    date1String = dateString.Substring(8 * (i + 1), 8);
                    date2 = new DateTime(System.Convert.ToInt16(date1String.Substring(4, 4)), System.Convert.ToInt16(date1String.Substring(2, 2)), System.Convert.ToInt16(date1String.Substring(0, 2)));
                    if (i + 2 < numPeriods) {
                        date2 = date2.AddDays(-1);
                    }
                }

                // Every period gets the selected year as FinancialYear. The description is the
                // 8-character slot at the same position as the date.
                Period period = new Period() {
                    Type = PeriodType.OpenClose,
                    FinancialYear = Selection.General.YearPeriodFirst.Year,
                    Description = descrString.Substring((8 * (i)), 8),
                    DateBegin = date1,
                    DateEnd = date2,
                };
                // The last slot is numbered 99 and the others by position, starting at 0; 14 slots
                // give periods 0 to 12 and 99.
                if (i + 1 == numPeriods) {
                    period.FinancialPeriod = 99;
                } else {
                    period.FinancialPeriod = i;
                }
                periodList.Add(period);
            }
            _connection.Close();
            return periodList;
        }

        private string GetConnectString(string subdirectory) {
            // Visual FoxPro OLE DB provider; the trailing backslash makes the folder the data
            // source, and "general" collation governs how the text comparisons in the queries
            // behave.
            return "Provider=vfpoledb;Data Source=" + subdirectory + @"\;Collating Sequence=general;";
        }

        /// <summary>
        /// For every match number, chooses the document number and dates that represent its match
        /// group. It reads distinct _ACT rows with a GL account, a partner account and a match
        /// number, doctype up to '2' and book year up to _yearCode, ordered by doctype, matchno and
        /// document date. Consecutive rows with the same matchno form one group, and each group is
        /// stored under "matchno-doctype" with the doctype of its first row.
        /// </summary>
        private void CreateMatchInfoDictionary() {
            _connection.Open();
            using (var command = _connection.CreateCommand()) {
                string firstmatchno = string.Empty;

                string firstdoctype = string.Empty;
                // i counts the group's invoice-journal rows (dbktype 0, 1, 2, 3 or 6), and j
                // counts all of the group's rows.
                int i = 0;
                int j = 0;
                command.CommandTimeout = 1200;
                command.CommandText = string.Format("SELECT datedoc, docnumber,  duedate, doctype, matchno, dbktype FROM " +
                    " {0}_ACT WHERE accountgl != '' AND accountrp != '' AND matchno != '' and doctype <= '2' and bookyear <= '{1}' group by 1,2,3,4,5,6 order by 4,5, 1 ", _actualFile, _yearCode);
                // Placeholder replaced on the first row read; it is only stored when at least one
                // row arrives.
                var matchInfo = new MatchInfo(DateTime.MinValue, DateTime.MinValue, string.Empty);

                using (var reader = command.ExecuteReader()) {
                    if (reader != null) {
                        while (reader.Read()) {
                            if (firstmatchno == string.Empty) {
                                firstmatchno = System.Convert.ToString(reader["matchno"]);
                                firstdoctype = System.Convert.ToString(reader["doctype"]);
                                matchInfo = new MatchInfo(DateTime.MinValue, DateTime.MinValue, firstmatchno);
                            }
                            // A new matchno closes the previous group. A group with more than two
                            // rows and more than one invoice row is labelled by its match number
                            // instead of an invoice number: j=3 and i=2 store the matchno as
                            // DocNum, while j=2 and i=2 keep the first invoice's number.
                            // Dictionary.Add throws if the same key is produced twice.
                            if (firstmatchno != System.Convert.ToString(reader["matchno"])) {
                                if (j > 2 && i > 1) {
                                    matchInfo.DocNum = firstmatchno;
                                }
                                _matchInfoDictonary.Add(firstmatchno + "-" + firstdoctype, matchInfo);
                                matchInfo = new MatchInfo(DateTime.MinValue, DateTime.MinValue, string.Empty);
                                i = j = 0;
                                firstmatchno = System.Convert.ToString(reader["matchno"]);
                                firstdoctype = System.Convert.ToString(reader["doctype"]);
                            }
                            var amounttype = System.Convert.ToString(reader["dbktype"]);
                            // The first invoice-journal row in the group supplies the number and
                            // dates, because the earliest document date sorts first within a
                            // group.
                            if (amounttype == "0" || amounttype == "1" || amounttype == "2" || amounttype == "3" || amounttype == "6") {
                                if (i == 0) {
                                    matchInfo.DocNum = System.Convert.ToString(reader["docnumber"]);
                                    matchInfo.DocDate = System.Convert.ToDateTime(reader["datedoc"]);
                                    matchInfo.DueDate = System.Convert.ToDateTime(reader["duedate"]);
                                }
                                i += 1;
                            }

                            // Fallback for groups whose first row is not from an invoice journal.
                            // Its data is used until an invoice row arrives, and that row, with i
                            // still 0, overwrites it.
                            if (matchInfo.DocDate == DateTime.MinValue) {
                                matchInfo.DocNum = System.Convert.ToString(reader["docnumber"]);
                                matchInfo.DocDate = System.Convert.ToDateTime(reader["datedoc"]);
                                matchInfo.DueDate = System.Convert.ToDateTime(reader["duedate"]);
                            }
                            j += 1;
                        }
                    }
                }
                // Stores the last group, which no following row closes; j is 0 only when the query
                // returned nothing.
                if (j > 0) {
                    if (j > 2 && i > 1) {
                        matchInfo.DocNum = firstmatchno;
                    }
                    _matchInfoDictonary.Add(firstmatchno + "-" + firstdoctype, matchInfo);
                }
            }

            _connection.Close();
        }

        /// <summary>
        /// Loads analytic amounts from _ANT: rows with a non-empty zonana1 in the selected book
        /// year and period range, excluding period '00'. Because rows are ordered by the key
        /// columns, rows with the same key arrive together and each run becomes one list.
        /// </summary>
        private void CreateDimensionEntryDictionary() {
            if ((Selection.Entities & Entities.JournalEntryDim) != Entities.JournalEntryDim || !TableExists("_ANT")) {
                return;
            }

            _connection.Open();

            using (var command = _connection.CreateCommand()) {
                string firstaccount = string.Empty;
                string firstdocnum = string.Empty;
                string firstdocorder = string.Empty;
                string firstdbktype = string.Empty;
                string firstdbkcode = string.Empty;
                List<DimEntry> dimItems = new List<DimEntry>();

                command.CommandTimeout = 1200;
                command.CommandText = string.Format("SELECT  accountgl, docnumber, docorder, dbktype, dbkcode, amounteur, amountgl, zonana1 " +
                    "FROM {0}_ANT WHERE zonana1 != '' AND bookyear = '{1}' AND (period >= '{2}' AND period <= '{3}' and period != '00') " +
                    "order by 1, 2, 3,4, 5, 6 ", _actualFile, _yearCode, _firstperiod, _lastperiod);

                using (var reader = command.ExecuteReader()) {
                    if (reader != null) {
                        while (reader.Read()) {
                            if (firstaccount == string.Empty) {
                                firstaccount = System.Convert.ToString(reader["accountgl"]).TrimEnd();
                                firstdocnum = System.Convert.ToString(reader["docnumber"]).TrimEnd();
                                firstdocorder = System.Convert.ToString(reader["docorder"]).TrimEnd();
                                firstdbktype = System.Convert.ToString(reader["dbktype"]).TrimEnd();
                                firstdbkcode = System.Convert.ToString(reader["dbkcode"]).TrimEnd();
                            }
                            if (firstaccount != System.Convert.ToString(reader["accountgl"]).TrimEnd() ||
                                 firstdocnum != System.Convert.ToString(reader["docnumber"]).TrimEnd() ||
                                 firstdocorder != System.Convert.ToString(reader["docorder"]).TrimEnd() ||
                                 firstdbktype != System.Convert.ToString(reader["dbktype"]).TrimEnd() ||
                                 firstdbkcode != System.Convert.ToString(reader["dbkcode"]).TrimEnd()) {
                                // The key changed, so the finished list is stored and a new one is
                                // started for the row now being read.
                                _dimensionInfoDictonary.Add(firstaccount + "-" + firstdocnum + "-" + firstdocorder + "-" + firstdbktype + "-" + firstdbkcode, dimItems);
                                dimItems = new List<DimEntry>();
                                firstaccount = System.Convert.ToString(reader["accountgl"]).TrimEnd();
                                firstdocnum = System.Convert.ToString(reader["docnumber"]).TrimEnd();
                                firstdocorder = System.Convert.ToString(reader["docorder"]).TrimEnd();
                                firstdbktype = System.Convert.ToString(reader["dbktype"]).TrimEnd();
                                firstdbkcode = System.Convert.ToString(reader["dbkcode"]).TrimEnd();
                            }
                            // One entry per analytic row, carrying the EUR amount and its zonana1
                            // code. GetDimEntries later balances these entries against the journal
                            // row's own amount.
                            var dimEntry = new DimEntry {
                                DimAmount = System.Convert.ToDecimal(reader["amounteur"]),
                                DimNumber = System.Convert.ToString(reader["zonana1"])
                            };
                            dimItems.Add(dimEntry);

                        }
                    }
                }
                // Stores the final run; an empty firstaccount means the query returned no rows.
                if (!string.IsNullOrEmpty(firstaccount)) {
                    _dimensionInfoDictonary.Add(firstaccount + "-" + firstdocnum + "-" + firstdocorder + "-" + firstdbktype + "-" + firstdbkcode, dimItems);
                }
            }

            _connection.Close();
        }

        /// <summary>
        /// Yields open purchase-side items (doctype '2') dated up to DateAPAR in two passes. The
        /// first pass yields each unmatched row on its own. The second pass sums matched rows per
        /// match number and yields one item per group that is still open, with details taken from
        /// one of its rows. EUR amounts are negated, so an outstanding creditor balance of -500
        /// becomes 500.
        /// </summary>
        public IEnumerable<AccountPayable> ReadAccountsPayable() {
            using (var cmd = _connection.CreateCommand()) {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                try {
                _connection2.Open();
                // {1} is a date literal from GetDateString, and {3} is the two-digit year code for
                // the journal table. Period-'00' rows are kept only when their journal has dbktype
                // 5 and dbktype2 other than 9.
                cmd.CommandText = String.Format("SELECT a.matchno, a.accountgl, a.accountrp, a.period, a.docnumber, a.comment, a.docorder, a.doctype, a.dbkcode, a.dbktype, a.date, a.datedoc, a.duedate, a.amounteur, a.vatcode, a.vatbase, a.vattax, a.currcode, a.curramount, a.currate, a.bookyear " +
                    "FROM {0}_ACT AS a " +
                    "INNER JOIN {0}_DBK_{3} AS b " +
                    "ON a.dbkcode = b.dbkid " +
                    "where a.doctype = '2'and a.datedoc <= {1} and a.bookyear <= '{2}' and a.matchno = '' " +
                    "and (a.period != '00' or (a.period = '00' and b.dbktype = '5' and b.dbktype2 != '9')) " +
                    "order by 1", _actualFile, this.GetDateString(Selection.General.DateAPAR), _yearCode, string.Format("{0:00}", _yearCode));
                using (var rdr = cmd.ExecuteReader()) {
                    if (rdr != null) {
                        while (rdr.Read()) {
                            // The array slots are invoice EUR, open EUR, invoice currency and open
                            // currency. An unmatched row is entirely open, so both open slots take
                            // the row's amounts.
                            decimal[] amounts = new decimal[4];
                            amounts[1] = amounts[0] = System.Convert.ToDecimal(rdr["amounteur"]);
                            amounts[3] = amounts[2] = System.Convert.ToDecimal(rdr["curramount"]);
                            var factuurtype = System.Convert.ToString(rdr["dbktype"]);
                            // Only purchase journals (dbktype 0 or 1) count as invoices. For any
                            // other row the invoice slots are zeroed: a -100 row from a financial
                            // journal yields InvoiceAmount 0 and InvoiceOpenAmount 100.
                            if (factuurtype != "0" && factuurtype != "1") {
                                amounts[2] = amounts[0] = 0;
                            }
                            // Rows whose EUR amount is zero are skipped, because they leave
                            // nothing open.
                            if (amounts[1] != 0) {
                                var accountPayable = new AccountPayable() {
                                    CreditorID = System.Convert.ToString(rdr["accountrp"].ToString().Trim()),
                                    Description = System.Convert.ToString(rdr["comment"]).TrimEnd(),
                                    InvoiceDate = System.Convert.ToDateTime(rdr["datedoc"]),
                                    FinancialYear = _years[(System.Convert.ToInt16(rdr["bookyear"]) - 1)],
                                    FinancialPeriod = System.Convert.ToInt16(rdr["period"]),
                                    InvoiceAmount = amounts[0] * -1,
                                    InvoiceOpenAmount = amounts[1] * -1,
                                    InvoiceNumber = System.Convert.ToString(rdr["docnumber"]).TrimEnd(),
                                    CurrencyCode = System.Convert.ToString(rdr["currcode"]).TrimEnd(),
                                    CurrencyInvoiceAmount = amounts[2] * -1,
                                    CurrencyInvoiceOpenAmount = amounts[3] * -1,
                                };
                                // With no currency code, or the book-year currency, the currency
                                // amounts copy the negated EUR amounts and the code is set to the
                                // book-year currency.
                                if (string.IsNullOrEmpty(accountPayable.CurrencyCode) || accountPayable.CurrencyCode == _bookyearCurrency) {
                                    accountPayable.CurrencyCode = _bookyearCurrency;
                                    accountPayable.CurrencyInvoiceAmount = accountPayable.InvoiceAmount;
                                    accountPayable.CurrencyInvoiceOpenAmount = accountPayable.InvoiceOpenAmount;
                                }
                                // A due date earlier than the invoice date is ignored, and
                                // InvoiceDueDate then keeps its default.
                                if (System.Convert.ToDateTime(rdr["duedate"]) >= accountPayable.InvoiceDate) {
                                    accountPayable.InvoiceDueDate = System.Convert.ToDateTime(rdr["duedate"]); ;
                                }

                                accountPayable.InvoiceVatAmount = System.Convert.ToDecimal(rdr["vattax"]);
                                // For a foreign currency, VAT is converted with the row's rate and
                                // rounded to 2 decimals using Math.Round's default banker's
                                // rounding; vattax 21 at rate 1.1 gives 23.10. The open currency
                                // amount is recomputed from EUR only when the item is partly open.
                                if (!string.IsNullOrEmpty(accountPayable.CurrencyCode) && accountPayable.CurrencyCode != _bookyearCurrency) {
                                    accountPayable.CurrencyInvoiceVatAmount = Math.Round((accountPayable.InvoiceVatAmount * System.Convert.ToDecimal(rdr["currate"])), 2);
                                    if (accountPayable.InvoiceAmount != accountPayable.InvoiceOpenAmount) {
                                        accountPayable.CurrencyInvoiceOpenAmount = Math.Round((accountPayable.InvoiceOpenAmount * System.Convert.ToDecimal(rdr["currate"])), 2);
                                    }
                                }

                                yield return accountPayable;
                            }
                        }
                    }
                }

                // Matched rows sorted by matchno, so each match group arrives as one run; dbktype
                // is the secondary sort.
                cmd.CommandText = String.Format("SELECT matchno, dbktype, amounteur, curramount FROM {0}_ACT where doctype = '2' and datedoc <= {1} and bookyear <= '{2}' and matchno != '' order by 1,2", _actualFile, this.GetDateString(Selection.General.DateAPAR), _yearCode);
                var docs = new List<MatchedDocument>();
                string firstmatch = string.Empty;
                MatchedDocument factAmount = new MatchedDocument();
                using (var rdr = cmd.ExecuteReader()) {
                    if (rdr != null) {
                        while (rdr.Read()) {

                            if (firstmatch == string.Empty) {
                                firstmatch = System.Convert.ToString(rdr["matchno"]);
                            }

                            // A new matchno closes the previous group, and the group is kept only
                            // when its summed open EUR amount is non-zero. A fully settled group,
                            // such as -500 and +500, is dropped.
                            if (firstmatch != System.Convert.ToString(rdr["matchno"])) {
                                if (factAmount.OpenAmountEur != 0) {
                                    factAmount.Matchno = firstmatch;
                                    docs.Add(factAmount);
                                }
                                factAmount = new MatchedDocument();
                                firstmatch = System.Convert.ToString(rdr["matchno"]);
                            }
                            var factuurtype = System.Convert.ToString(rdr["dbktype"]);
                            // Only purchase-journal rows add to the invoice totals, while every
                            // row adds to the open totals. An invoice of -500 and a payment of
                            // +300 give invoice -500 and open -200, which become 500 and 200 when
                            // yielded.
                            if (factuurtype == "0" || factuurtype == "1") {
                                factAmount.FactAmountEur = factAmount.FactAmountEur + System.Convert.ToDecimal(rdr["amounteur"]);
                                factAmount.FactCurrAmount = factAmount.FactCurrAmount + System.Convert.ToDecimal(rdr["curramount"]);
                            }
                            factAmount.OpenAmountEur = factAmount.OpenAmountEur + System.Convert.ToDecimal(rdr["amounteur"]);
                            factAmount.OpenCurrAmount = factAmount.OpenCurrAmount + System.Convert.ToDecimal(rdr["curramount"]);
                        }
                    }
                }
                // Closes the last group, which no later row ends.
                if (firstmatch != string.Empty && factAmount.OpenAmountEur != 0) {
                    factAmount.Matchno = firstmatch;
                    docs.Add(factAmount);
                }

                // For each open group, one row is fetched with TOP 1 and the same ordering to
                // supply partner, description, dates and VAT. The match number goes in as the
                // positional "?" parameter instead of being spliced into the SQL text.
                foreach (MatchedDocument doc in docs) {
                    using (var cmd2 = _connection.CreateCommand()) {
                        cmd2.CommandTimeout = 1200;
                        cmd2.CommandText = String.Format("SELECT top 1 matchno, dbktype, accountgl, accountrp, period, docnumber, comment, docorder, doctype, dbkcode, date, datedoc, duedate, amounteur, vatcode, vatbase, vattax, currcode, curramount, currate, bookyear " +
                            "FROM {0}_ACT where doctype = '2' and datedoc <= {1} and bookyear <= '{2}' and matchno = ? order by 1, 2", _actualFile, this.GetDateString(Selection.General.DateAPAR), _yearCode);
                        cmd2.Parameters.AddWithValue("matchno", doc.Matchno);
                        using (var rdr = cmd2.ExecuteReader()) {
                            if (rdr != null) {
                                while (rdr.Read()) {

                                    if (doc.OpenAmountEur != 0) {
                                        var accountPayable = new AccountPayable() {
                                            CreditorID = System.Convert.ToString(rdr["accountrp"].ToString().Trim()),
                                            Description = System.Convert.ToString(rdr["comment"]).TrimEnd(),
                                            InvoiceDate = System.Convert.ToDateTime(rdr["datedoc"]),
                                            FinancialYear = _years[(System.Convert.ToInt16(rdr["bookyear"]) - 1)],
                                            FinancialPeriod = System.Convert.ToInt16(rdr["period"]),
                                            InvoiceAmount = doc.FactAmountEur * -1,
                                            InvoiceOpenAmount = doc.OpenAmountEur * -1,
                                            InvoiceNumber = System.Convert.ToString(rdr["docnumber"]).TrimEnd(),
                                            CurrencyCode = System.Convert.ToString(rdr["currcode"]).TrimEnd(),
                                            CurrencyInvoiceAmount = doc.FactCurrAmount * -1,
                                            CurrencyInvoiceOpenAmount = doc.OpenCurrAmount * -1,
                                        };
                                        if (string.IsNullOrEmpty(accountPayable.CurrencyCode) || accountPayable.CurrencyCode == _bookyearCurrency) {
                                            accountPayable.CurrencyCode = _bookyearCurrency;
                                            accountPayable.CurrencyInvoiceAmount = accountPayable.InvoiceAmount;
                                            accountPayable.CurrencyInvoiceOpenAmount = accountPayable.InvoiceOpenAmount;

                                        }
                                        if (System.Convert.ToDateTime(rdr["duedate"]) >= accountPayable.InvoiceDate) {
                                            accountPayable.InvoiceDueDate = System.Convert.ToDateTime(rdr["duedate"]); ;
                                        }

                                        // Replaces the number and date with the representative
                                        // document chosen in CreateMatchInfoDictionary under key
                                        // "matchno-2". The due date is replaced only when it falls
                                        // after that document date.
                                        if (!string.IsNullOrEmpty(System.Convert.ToString(rdr["matchno"]).TrimEnd())) {
                                            var invoiceInfo = GetInvoiceInfo(accountPayable.CreditorID, accountPayable.InvoiceNumber, System.Convert.ToString(rdr["matchno"]).TrimEnd(), "2");

                                            accountPayable.InvoiceNumber = invoiceInfo.DocNumber;
                                            accountPayable.InvoiceDate = invoiceInfo.DocDate;
                                            if (invoiceInfo.DueDate > invoiceInfo.DocDate) {
                                                accountPayable.InvoiceDueDate = invoiceInfo.DueDate;
                                            }
                                        }
                                        accountPayable.InvoiceVatAmount = System.Convert.ToDecimal(rdr["vattax"]);
                                        if (!string.IsNullOrEmpty(accountPayable.CurrencyCode) && accountPayable.CurrencyCode != _bookyearCurrency) {
                                            accountPayable.CurrencyInvoiceVatAmount = Math.Round((accountPayable.InvoiceVatAmount * System.Convert.ToDecimal(rdr["currate"])), 2);
                                            if (accountPayable.InvoiceAmount != accountPayable.InvoiceOpenAmount) {
                                                accountPayable.CurrencyInvoiceOpenAmount = Math.Round((accountPayable.InvoiceOpenAmount * System.Convert.ToDecimal(rdr["currate"])), 2);
                                            }

                                        }

                                        yield return accountPayable;
                                    }
                                }
                            }
                        }
                    }
                }
                } finally {
                    _connection.Close();
                    _connection2.Close();
                }
            }
        }

        /// <summary>
        /// Builds a bracketed date literal for the SQL text: 5 March 2024 gives "{d'2024-03-05'}".
        /// Month and day are zero-padded, and the year is written as it is.
        /// </summary>
        private string GetDateString(DateTime aDate) {
            return "{d'" +
                     aDate.Year + "-" +
                     aDate.Month.ToString().PadLeft(2, '0') + "-" +
                     aDate.Day.ToString().PadLeft(2, '0') +
                   "'}";
        }
        /// <summary>
        /// Looks up "matchno-type" in the match dictionary. When found, the stored number and dates
        /// are returned; otherwise the given docnumber is returned with DateTime.MinValue dates.
        /// The id argument does not take part in the lookup.
        /// </summary>
        private InvoiceInfo GetInvoiceInfo(string id, string docnumber, string matchno, string type) {
            var invoiceInfo = new InvoiceInfo {
                DocNumber = docnumber,
                DocDate = DateTime.MinValue,
                DueDate = DateTime.MinValue
            };

            if (_matchInfoDictonary.ContainsKey(matchno + "-" + type)) {
                invoiceInfo.DocNumber = _matchInfoDictonary[matchno + "-" + type].DocNum;
                invoiceInfo.DocDate = _matchInfoDictonary[matchno + "-" + type].DocDate;
                invoiceInfo.DueDate = _matchInfoDictonary[matchno + "-" + type].DueDate;
            }

            return invoiceInfo;
        }

        /// <summary>
        /// Mirror of ReadAccountsPayable for the sales side: doctype '1', with dbktype 2, 3 and 6
        /// as invoice journals. Amounts are yielded with their stored sign, because debtor balances
        /// are positive. The same two passes apply: unmatched rows one by one, then open match
        /// groups summed per match number.
        /// </summary>
        public IEnumerable<AccountReceivable> ReadAccountsReceivable() {
            using (var cmd = _connection.CreateCommand()) {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                try {
                _connection2.Open();
                cmd.CommandText = String.Format("SELECT a.matchno, a.accountgl, a.accountrp, a.period, a.docnumber, a.comment, a.docorder, a.doctype, a.dbkcode, a.dbktype, a.date, a.datedoc, a.duedate, \r\n                    a.amounteur, a.vatcode, a.vatbase, a.vattax, a.currcode, a.curramount, a.currate, a.bookyear \r\n                    FROM {0}_ACT as a \r\n                    inner join {0}_DBK_{3} as b \r\n                    on a.dbkcode = b.dbkid\r\n                    where a.doctype = '1'and a.datedoc <= {1} and a.bookyear <= '{2}' and a.matchno = ''\r\n                    and (a.period != '00' or (a.period = '00' and b.dbktype = '5' and b.dbktype2 != '9'))\r\n                    order by 1", _actualFile, this.GetDateString(Selection.General.DateAPAR), _yearCode, String.Format("{0:00}", _yearCode));
                using (var rdr = cmd.ExecuteReader()) {
                    if (rdr != null) {
                        while (rdr.Read()) {
                            decimal[] amounts = new decimal[4];
                            amounts[1] = amounts[0] = System.Convert.ToDecimal(rdr["amounteur"]);
                            amounts[3] = amounts[2] = System.Convert.ToDecimal(rdr["curramount"]);
                            var factuurtype = System.Convert.ToString(rdr["dbktype"]);
                            // Any row not from a sales journal is not an invoice, so its invoice
                            // amounts become 0 while its open amounts remain; a +100 row from
                            // another journal gives invoice 0 and open 100.
                            if (factuurtype != "2" && factuurtype != "3" && factuurtype != "6") {
                                amounts[2] = amounts[0] = 0;
                            }
                            if (amounts[1] != 0) {
                                var accountReceivable = new AccountReceivable() {
                                    DebtorID = System.Convert.ToString(rdr["accountrp"].ToString().Trim()),
                                    Description = System.Convert.ToString(rdr["comment"]).TrimEnd(),
                                    InvoiceDate = System.Convert.ToDateTime(rdr["datedoc"]),
                                    FinancialYear = _years[(System.Convert.ToInt16(rdr["bookyear"]) - 1)],
                                    FinancialPeriod = System.Convert.ToInt16(rdr["period"]),
                                    InvoiceAmount = amounts[0],
                                    InvoiceOpenAmount = amounts[1],
                                    InvoiceNumber = System.Convert.ToString(rdr["docnumber"]).TrimEnd(),
                                    CurrencyCode = System.Convert.ToString(rdr["currcode"]).TrimEnd(),
                                    CurrencyInvoiceAmount = amounts[2],
                                    CurrencyInvoiceOpenAmount = amounts[3],
                                };
                                if (string.IsNullOrEmpty(accountReceivable.CurrencyCode) || accountReceivable.CurrencyCode == _bookyearCurrency) {
                                    accountReceivable.CurrencyCode = _bookyearCurrency;
                                    accountReceivable.CurrencyInvoiceAmount = accountReceivable.InvoiceAmount;
                                    accountReceivable.CurrencyInvoiceOpenAmount = accountReceivable.InvoiceOpenAmount;

                                }
                                if (System.Convert.ToDateTime(rdr["duedate"]) >= accountReceivable.InvoiceDate) {
                                    accountReceivable.InvoiceDueDate = System.Convert.ToDateTime(rdr["duedate"]); ;
                                }

                                accountReceivable.InvoiceVatAmount = System.Convert.ToDecimal(rdr["vattax"]);
                                // Same foreign-currency rule as for payables: VAT times the row's
                                // rate is rounded to 2 decimals, and the open currency amount is
                                // recomputed only when the item is partly open.
                                if (!string.IsNullOrEmpty(accountReceivable.CurrencyCode) && accountReceivable.CurrencyCode != _bookyearCurrency) {
                                    accountReceivable.CurrencyInvoiceVatAmount = Math.Round((accountReceivable.InvoiceVatAmount * System.Convert.ToDecimal(rdr["currate"])), 2);
                                    if (accountReceivable.InvoiceAmount != accountReceivable.InvoiceOpenAmount) {
                                        accountReceivable.CurrencyInvoiceOpenAmount = Math.Round((accountReceivable.InvoiceOpenAmount * System.Convert.ToDecimal(rdr["currate"])), 2);
                                    }

                                }

                                yield return accountReceivable;
                            }
                        }
                    }
                }

                // Matched sales rows sorted by matchno so each group arrives in one run.
                cmd.CommandText = String.Format("SELECT matchno, dbktype, amounteur, curramount FROM {0}_ACT where doctype = '1' and datedoc <= {1} and bookyear <= '{2}' and matchno != '' order by 1,2", _actualFile, this.GetDateString(Selection.General.DateAPAR), _yearCode);
                var docs = new List<MatchedDocument>();
                string firstmatch = string.Empty;
                MatchedDocument factAmount = new MatchedDocument();
                using (var rdr = cmd.ExecuteReader()) {
                    if (rdr != null) {
                        while (rdr.Read()) {

                            if (firstmatch == string.Empty) {
                                firstmatch = System.Convert.ToString(rdr["matchno"]);
                            }

                            if (firstmatch != System.Convert.ToString(rdr["matchno"])) {
                                if (factAmount.OpenAmountEur != 0) {
                                    factAmount.Matchno = firstmatch;
                                    docs.Add(factAmount);
                                }
                                factAmount = new MatchedDocument();
                                firstmatch = System.Convert.ToString(rdr["matchno"]);
                            }
                            var factuurtype = System.Convert.ToString(rdr["dbktype"]);
                            // An invoice of 1000 and a receipt of -400 give invoice 1000 and open
                            // 600; a group summing to 0 open is dropped when the next matchno
                            // starts.
                            if (factuurtype == "2" || factuurtype == "3" || factuurtype == "6") {
                                factAmount.FactAmountEur = factAmount.FactAmountEur + System.Convert.ToDecimal(rdr["amounteur"]);
                                factAmount.FactCurrAmount = factAmount.FactCurrAmount + System.Convert.ToDecimal(rdr["curramount"]);
                            }
                            factAmount.OpenAmountEur = factAmount.OpenAmountEur + System.Convert.ToDecimal(rdr["amounteur"]);
                            factAmount.OpenCurrAmount = factAmount.OpenCurrAmount + System.Convert.ToDecimal(rdr["curramount"]);
                        }
                    }
                }
                if (firstmatch != string.Empty && factAmount.OpenAmountEur != 0) {
                    factAmount.Matchno = firstmatch;
                    docs.Add(factAmount);
                }

                foreach (MatchedDocument doc in docs) {
                    using (var cmd2 = _connection.CreateCommand()) {
                        cmd2.CommandTimeout = 1200;
                        // TOP 1 picks the first row of the group by matchno and dbktype to supply
                        // the debtor, dates and VAT; the group sums override its amounts.
                        cmd2.CommandText = String.Format("SELECT top 1 matchno, dbktype, accountgl, accountrp, period, docnumber, comment, docorder, doctype, dbkcode, date, datedoc, duedate, \r\n                    amounteur, vatcode, vatbase, vattax, currcode, curramount, currate, bookyear FROM {0}_ACT where doctype = '1'\r\n                    and datedoc <= {1} and bookyear <= '{2}' and matchno = ?\r\n                    order by 1, 2", _actualFile, this.GetDateString(Selection.General.DateAPAR), _yearCode);
                        cmd2.Parameters.AddWithValue("matchno", doc.Matchno);
                        using (var rdr = cmd2.ExecuteReader()) {
                            if (rdr != null) {
                                while (rdr.Read()) {

                                    if (doc.OpenAmountEur != 0) {
                                        var accountReceivable = new AccountReceivable() {
                                            DebtorID = System.Convert.ToString(rdr["accountrp"].ToString().Trim()),
                                            Description = System.Convert.ToString(rdr["comment"]).TrimEnd(),
                                            InvoiceDate = System.Convert.ToDateTime(rdr["datedoc"]),
                                            FinancialYear = _years[(System.Convert.ToInt16(rdr["bookyear"]) - 1)],
                                            FinancialPeriod = System.Convert.ToInt16(rdr["period"]),
                                            InvoiceAmount = doc.FactAmountEur,
                                            InvoiceOpenAmount = doc.OpenAmountEur,
                                            InvoiceNumber = System.Convert.ToString(rdr["docnumber"]).TrimEnd(),
                                            CurrencyCode = System.Convert.ToString(rdr["currcode"]).TrimEnd(),
                                            CurrencyInvoiceAmount = doc.FactCurrAmount,
                                            CurrencyInvoiceOpenAmount = doc.OpenCurrAmount,
                                        };
                                        if (string.IsNullOrEmpty(accountReceivable.CurrencyCode) || accountReceivable.CurrencyCode == _bookyearCurrency) {
                                            accountReceivable.CurrencyCode = _bookyearCurrency;
                                            accountReceivable.CurrencyInvoiceAmount = accountReceivable.InvoiceAmount;
                                            accountReceivable.CurrencyInvoiceOpenAmount = accountReceivable.InvoiceOpenAmount;

                                        }
                                        if (System.Convert.ToDateTime(rdr["duedate"]) >= accountReceivable.InvoiceDate) {
                                            accountReceivable.InvoiceDueDate = System.Convert.ToDateTime(rdr["duedate"]); ;
                                        }

                                        // Uses key "matchno-1" in the match dictionary to replace
                                        // the invoice number and date with the group's
                                        // representative document.
                                        if (!string.IsNullOrEmpty(System.Convert.ToString(rdr["matchno"]).TrimEnd())) {
                                            var invoiceInfo = GetInvoiceInfo(accountReceivable.DebtorID, accountReceivable.InvoiceNumber, System.Convert.ToString(rdr["matchno"]).TrimEnd(), "1");

                                            accountReceivable.InvoiceNumber = invoiceInfo.DocNumber;
                                            accountReceivable.InvoiceDate = invoiceInfo.DocDate;
                                            if (invoiceInfo.DueDate > invoiceInfo.DocDate) {
                                                accountReceivable.InvoiceDueDate = invoiceInfo.DueDate;
                                            }
                                        }
                                        accountReceivable.InvoiceVatAmount = System.Convert.ToDecimal(rdr["vattax"]);
                                        if (!string.IsNullOrEmpty(accountReceivable.CurrencyCode) && accountReceivable.CurrencyCode != _bookyearCurrency) {
                                            accountReceivable.CurrencyInvoiceVatAmount = Math.Round((accountReceivable.InvoiceVatAmount * System.Convert.ToDecimal(rdr["currate"])), 2);
                                            if (accountReceivable.InvoiceAmount != accountReceivable.InvoiceOpenAmount) {
                                                accountReceivable.CurrencyInvoiceOpenAmount = Math.Round((accountReceivable.InvoiceOpenAmount * System.Convert.ToDecimal(rdr["currate"])), 2);
                                            }

                                        }

                                        yield return accountReceivable;
                                    }
                                }
                            }
                        }
                    }
                }
                } finally {
                    _connection.Close();
                    _connection2.Close();
                }
            }
        }


        /// <summary>
        /// Yields creditor ledger entries (doctype '2') for the selected book year and period
        /// range, excluding period '00'. Each entry is classified by journal type and given its net
        /// and VAT split. Nothing is yielded when no book year matched the selected year.
        /// </summary>
        public IEnumerable<CreditorEntry> ReadCreditorEntries() {
            if (_yearCode == 0) {
                yield break;
            }

            using (var cmd = _connection.CreateCommand()) {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                try {
                _connection2.Open();
                cmd.CommandText = String.Format("SELECT accountgl, accountrp, period, docnumber, matchno, comment, docorder, doctype, dbkcode, dbktype, date, datedoc, duedate, " +
                    "amounteur, vatcode, vatbase, vattax FROM {0}_ACT where doctype = '2' and bookyear = '{1}' AND (period >= '{2}' AND period <= '{3}' and period != '00')" +
                    "order by period, dbkcode, docnumber, docorder", _actualFile, _yearCode, _firstperiod, _lastperiod);
                using (var rdr = cmd.ExecuteReader()) {
                    if (rdr != null) {
                        while (rdr.Read()) {
                            var creditorEntry = new CreditorEntry {
                                CreditorID = System.Convert.ToString(rdr["accountrp"].ToString().Trim()),
                                JournalID = System.Convert.ToString(rdr["dbkcode"].ToString().Trim()),
                                Description = System.Convert.ToString(rdr["comment"]).TrimEnd(),
                                EntryDate = System.Convert.ToDateTime(rdr["date"]),
                                InvoiceDate = System.Convert.ToDateTime(rdr["datedoc"]),
                                FinancialYear = Selection.General.YearPeriodFirst.Year,
                                FinancialPeriod = System.Convert.ToInt16(rdr["period"]),
                                Reference = System.Convert.ToString(rdr["docnumber"]).TrimEnd(),
                                TotalAmount = System.Convert.ToDecimal(rdr["amounteur"]),
                            };
                            // Purchase journals (0, 1) give invoices, with the net amount taken as
                            // the negated VAT base. Journal type 4 gives closings. Any other row
                            // is a closing when it carries a match number and a balance entry when
                            // it does not.
                            switch (System.Convert.ToString(rdr["dbktype"]).TrimEnd()) {
                                case "0":
                                case "1":
                                    creditorEntry.Type = CreditorDebtorEntryType.Invoice;
                                    creditorEntry.NettAmount = System.Convert.ToDecimal(rdr["vatbase"]) * -1;
                                    break;
                                case "4":
                                    creditorEntry.Type = CreditorDebtorEntryType.Closing;
                                    creditorEntry.NettAmount = creditorEntry.TotalAmount;
                                    break;
                                default:
                                    creditorEntry.NettAmount = creditorEntry.TotalAmount;
                                    if (!string.IsNullOrEmpty(System.Convert.ToString(rdr["matchno"]).TrimEnd())) {
                                        creditorEntry.Type = CreditorDebtorEntryType.Closing;
                                    } else {
                                        creditorEntry.Type = CreditorDebtorEntryType.BalanceEntry;
                                    }
                                    break;
                            }

                            // Matched rows take their invoice number from the match dictionary
                            // under "matchno-2", so payments carry the number of the invoice they
                            // settle; unmatched rows keep their own docnumber.
                            if (!string.IsNullOrEmpty(System.Convert.ToString(rdr["matchno"]).TrimEnd())) {
                                var invoiceInfo = GetInvoiceInfo(creditorEntry.CreditorID, System.Convert.ToString(rdr["docnumber"]).TrimEnd(), System.Convert.ToString(rdr["matchno"]).TrimEnd(), "2");
                                creditorEntry.InvoiceNumber = invoiceInfo.DocNumber;
                            } else {
                                creditorEntry.InvoiceNumber = System.Convert.ToString(rdr["docnumber"]).TrimEnd();
                            }
                            if (System.Convert.ToDateTime(rdr["duedate"]) >= creditorEntry.InvoiceDate) {
                                creditorEntry.DueDate = System.Convert.ToDateTime(rdr["duedate"]); ;
                            }

                            // VAT is the difference between the total and the net amount, computed
                            // only when the two differ and the net amount is non-zero. A total of
                            // -121 with vatbase 100 gives net -100 and VAT -21; for closings and
                            // balance entries the net equals the total, so no VAT is set.
                            if (creditorEntry.TotalAmount != creditorEntry.NettAmount && creditorEntry.NettAmount != 0) {
                                creditorEntry.VatAmount = creditorEntry.TotalAmount - creditorEntry.NettAmount;
                            }

                            yield return creditorEntry;
                        }
                    }
                }
                } finally {
                    _connection.Close();
                    _connection2.Close();
                }
            }
        }

        /// <summary>
        /// Yields suppliers from the _CSF table (type '2', non-empty number) with their country
        /// name joined from _country. Nothing is yielded when the _CSF file does not exist. Only
        /// _connection is used here.
        /// </summary>
        public IEnumerable<Creditor> ReadCreditors() {
            if (!TableExists("_CSF")) {
                yield break;
            }
                
            using (var cmd = _connection.CreateCommand()) {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                try {
                // {1}, {2} and {3} are the column expressions chosen in ReadParameters: either a
                // real column such as a.email or the empty literal '', aliased so the reads below
                // work in both cases.
                cmd.CommandText = string.Format("Select a.number, a.name1, a.adress1, a.city, a.zipcode, a.adress2, a.telnumber, a.faxnumber, {1} as email, a.vatnumber, \r\n                  {2} as paycode, a.country, {3} as bnkaccnt, b.name \r\n                  From {0}_csf a LEFT JOIN {0}_country b on a.country = b.countryid where a.type = '2' and a.number != ''", _actualFile, _debCredEmail, _debCredPayCode, _debCredBnkAccount);
                using (var rdr = cmd.ExecuteReader()) {
                    if (rdr != null) {
                        while (rdr.Read()) {
                            var address = string.Empty;
                            // Falls back to the second address line when the first is blank after
                            // trimming.
                            if (string.IsNullOrEmpty(System.Convert.ToString(rdr["adress1"]).TrimEnd())) {
                                address = System.Convert.ToString(rdr["adress2"]).TrimEnd();
                            } else {
                                address = System.Convert.ToString(rdr["adress1"]).TrimEnd();
                            }

                            var creditor = new Creditor {
                                ID = System.Convert.ToString(rdr["number"].ToString().Trim()),
                                BankAccount  = {
                                    System.Convert.ToString(rdr["bnkaccnt"]).TrimEnd(),
                                },
                                CompanyName = System.Convert.ToString(rdr["name1"]).TrimEnd(),
                                StreetAddress = new Address {
                                    Street = address,
                                    PostalCode = System.Convert.ToString(rdr["zipcode"]).TrimEnd(),
                                    City = System.Convert.ToString(rdr["city"]).TrimEnd(),
                                    Country = System.Convert.ToString(rdr["name"]).TrimEnd(),
                                },
                                Email = System.Convert.ToString(rdr["email"]).TrimEnd(),
                                Telephone = System.Convert.ToString(rdr["telnumber"]).TrimEnd(),
                                Fax = System.Convert.ToString(rdr["faxnumber"]).TrimEnd(),
                                VATNumber = System.Convert.ToString(rdr["vatnumber"]).TrimEnd(),
                                TermsOfPayment = ExtractNumbers(System.Convert.ToString(rdr["paycode"]).TrimEnd()),
                            };
                            yield return creditor;
                        }
                    }
                }
                } finally {
                    _connection.Close();
                }
            }
        }

        /// <summary>
        /// Sales-side counterpart of ReadCreditorEntries: doctype '1' rows of the selected book
        /// year and period range, excluding period '00'. Amounts keep their stored sign, and
        /// nothing is yielded when _yearCode is 0.
        /// </summary>
        public IEnumerable<DebtorEntry> ReadDebtorEntries() {
            if (_yearCode == 0) {
                yield break;
            }
                

            using (var cmd = _connection.CreateCommand()) {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                try {
                _connection2.Open();
                cmd.CommandText = String.Format("SELECT accountgl, accountrp, period, docnumber, matchno, comment, docorder, doctype, dbkcode, dbktype, date, datedoc, duedate, " +
                    "amounteur, vatcode, vatbase, vattax FROM {0}_ACT where doctype = '1' and bookyear = '{1}' AND (period >= '{2}' AND period <= '{3}' and period != '00')" +
                    "order by period, dbkcode, docnumber, docorder", _actualFile, _yearCode, _firstperiod, _lastperiod);
                using (var rdr = cmd.ExecuteReader()) {
                    if (rdr != null) {
                        while (rdr.Read()) {
                            var debtorEntry = new DebtorEntry {
                                DebtorID = System.Convert.ToString(rdr["accountrp"].ToString().Trim()),
                                JournalID = System.Convert.ToString(rdr["dbkcode"].ToString().Trim()),
                                Description = System.Convert.ToString(rdr["comment"]).TrimEnd(),
                                EntryDate = System.Convert.ToDateTime(rdr["date"]),
                                InvoiceDate = System.Convert.ToDateTime(rdr["datedoc"]),
                                FinancialYear = Selection.General.YearPeriodFirst.Year,
                                FinancialPeriod = System.Convert.ToInt16(rdr["period"]),
                                Reference = System.Convert.ToString(rdr["docnumber"]).TrimEnd(),
                                TotalAmount = System.Convert.ToDecimal(rdr["amounteur"]),
                            };

                            // Sales journals (2, 3, 6) give invoices with the VAT base as the net
                            // amount. Journal type 4 gives closings, and other rows are closings
                            // when matched and balance entries otherwise.
                            switch (System.Convert.ToString(rdr["dbktype"]).TrimEnd()) {
                                case "2":
                                case "3":
                                case "6":
                                    debtorEntry.Type = CreditorDebtorEntryType.Invoice;
                                    debtorEntry.NettAmount = System.Convert.ToDecimal(rdr["vatbase"]);
                                    break;
                                case "4":
                                    debtorEntry.Type = CreditorDebtorEntryType.Closing;
                                    debtorEntry.NettAmount = debtorEntry.TotalAmount;
                                    break;
                                default:
                                    debtorEntry.NettAmount = debtorEntry.TotalAmount;
                                    if (!string.IsNullOrEmpty(System.Convert.ToString(rdr["matchno"]).TrimEnd())) {
                                        debtorEntry.Type = CreditorDebtorEntryType.Closing;
                                    } else {
                                        debtorEntry.Type = CreditorDebtorEntryType.BalanceEntry;
                                    }
                                    break;
                            }

                            // Matched rows use key "matchno-1" to pick up the representative
                            // invoice number.
                            if (!string.IsNullOrEmpty(System.Convert.ToString(rdr["matchno"]).TrimEnd())) {
                                var invoiceInfo = GetInvoiceInfo(debtorEntry.DebtorID, System.Convert.ToString(rdr["docnumber"]).TrimEnd(), System.Convert.ToString(rdr["matchno"]).TrimEnd(), "1");
                                debtorEntry.InvoiceNumber = invoiceInfo.DocNumber;
                            } else {
                                debtorEntry.InvoiceNumber = System.Convert.ToString(rdr["docnumber"]).TrimEnd();
                            }
                            if (System.Convert.ToDateTime(rdr["duedate"]) >= debtorEntry.InvoiceDate) {
                                debtorEntry.DueDate = System.Convert.ToDateTime(rdr["duedate"]); ;
                            }

                            // A total of 121 with vatbase 100 gives VAT 21; no VAT is set when the
                            // net amount is 0 or equals the total.
                            if (debtorEntry.TotalAmount != debtorEntry.NettAmount && debtorEntry.NettAmount != 0) {
                                debtorEntry.VatAmount = debtorEntry.TotalAmount - debtorEntry.NettAmount;
                            }

                            yield return debtorEntry;
                        }
                    }
                }
                } finally {
                    _connection.Close();
                    _connection2.Close();
                }
            }
        }

        /// <summary>
        /// Yields customers from _CSF (type '1', non-empty number), built exactly as ReadCreditors
        /// builds suppliers, with the same optional email, pay-code and bank-account columns.
        /// </summary>
        public IEnumerable<Debtor> ReadDebtors() {
            if (!TableExists("_CSF")) {
                yield break;
            }

            using (var cmd = _connection.CreateCommand()) {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                try {
                cmd.CommandText = string.Format("Select a.number, a.name1, a.adress1, a.city, a.zipcode, a.adress2, a.telnumber, a.faxnumber, {1} as email, a.vatnumber, \r\n                  {2} as paycode, a.country, {3} as bnkaccnt, b.name \r\n                  From {0}_csf a LEFT JOIN {0}_country b on a.country = b.countryid where a.type = '1' and a.number != ''", _actualFile, _debCredEmail, _debCredPayCode, _debCredBnkAccount);
                using (var rdr = cmd.ExecuteReader()) {
                    if (rdr != null) {
                        while (rdr.Read()) {
                            var address = string.Empty;
                            if (string.IsNullOrEmpty(System.Convert.ToString(rdr["adress1"]).TrimEnd())) {
                                address = System.Convert.ToString(rdr["adress2"]).TrimEnd();
                            } else {
                                address = System.Convert.ToString(rdr["adress1"]).TrimEnd();
                            }

                            var debtor = new Debtor {
                                ID = System.Convert.ToString(rdr["number"].ToString().Trim()),
                                BankAccount = {
                                    System.Convert.ToString(rdr["bnkaccnt"]).TrimEnd(),
                                },
                                CompanyName = System.Convert.ToString(rdr["name1"]).TrimEnd(),
                                StreetAddress = new Address {
                                    Street = address,
                                    PostalCode = System.Convert.ToString(rdr["zipcode"]).TrimEnd(),
                                    City = System.Convert.ToString(rdr["city"]).TrimEnd(),
                                    Country = System.Convert.ToString(rdr["name"]).TrimEnd(),
                                },
                                Email = System.Convert.ToString(rdr["email"]).TrimEnd(),
                                Telephone = System.Convert.ToString(rdr["telnumber"]).TrimEnd(),
                                Fax = System.Convert.ToString(rdr["faxnumber"]).TrimEnd(),
                                VATNumber = System.Convert.ToString(rdr["vatnumber"]).TrimEnd(),
                                TermsOfPayment = ExtractNumbers(System.Convert.ToString(rdr["paycode"]).TrimEnd()),
                            };
                            yield return debtor;
                        }
                    }
                }
                } finally {
                    _connection.Close();
                }
            }
        }

        /// <summary>
        /// Regex.Split on every non-digit character leaves only digit runs and empty strings, and
        /// joining them with no separator keeps just the digits: "net 30/60" gives "3060".
        /// </summary>
        private static string ExtractNumbers(string expr) {
            return string.Join(null, System.Text.RegularExpressions.Regex.Split(expr, "[^\\d]"));
        }

        /// <summary>
        /// Yields one journal entry per dimension share of every _ACT row with a GL account in the
        /// selected book year and period range. This range can include period '00', unlike the
        /// entry readers. When the first period is 0 and the selected year is the last of several
        /// book years, reconstructed opening balances from _ACF follow. Nothing is yielded when
        /// _yearCode is 0.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntries() {
            if (_yearCode == 0) {
                yield break;
            }

            using (var cmd = _connection.CreateCommand()) {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                try {
                _connection2.Open();
                cmd.CommandText = String.Format("SELECT accountgl, accountrp, period, docnumber, docorder, doctype, dbkcode, dbktype, date, datedoc, duedate, \r\n                        comment, amounteur, vatcode, vattax, matchno FROM {0}_ACT WHERE bookyear = '{1}' \r\n                        AND accountgl != '' AND (period >= '{2}' AND period <= '{3}') order by period, dbkcode, docnumber, docorder", _actualFile, _yearCode, _firstperiod, _lastperiod);
                using (var rdr = cmd.ExecuteReader()) {
                    if (rdr != null) {
                        while (rdr.Read()) {
                            // The key must match the one CreateDimensionEntryDictionary builds
                            // from trimmed columns. An unmatched key yields a single undimensioned
                            // share holding the whole amount.
                            var dimEntries = GetDimEntries(System.Convert.ToString(rdr["accountgl"]).TrimEnd() +
                                "-" + System.Convert.ToString(rdr["docnumber"]).TrimEnd() +
                                "-" + System.Convert.ToString(rdr["docorder"]).TrimEnd() +
                                "-" + System.Convert.ToString(rdr["dbktype"]).TrimEnd() +
                                "-" + System.Convert.ToString(rdr["dbkcode"]).TrimEnd(), System.Convert.ToDecimal(rdr["amounteur"]));

                            foreach (var dimItem in dimEntries) {
                                var docNumber = System.Convert.ToString(rdr["docnumber"]).TrimEnd();
                                var dimAmount = dimItem.DimAmount;

                                var journalEntry = new JournalEntry() {
                                        ID = docNumber,
                                        JournalID = System.Convert.ToString(rdr["dbkcode"]).TrimEnd(),
                                        LedgerAccountID = System.Convert.ToString(rdr["accountgl"]).TrimEnd(),
                                        Description = System.Convert.ToString(rdr["comment"]).TrimEnd(),
                                        EntryDate = System.Convert.ToDateTime(rdr["date"]),
                                        EffectiveDate = System.Convert.ToDateTime(rdr["datedoc"]),
                                        DocumentDate = System.Convert.ToDateTime(rdr["datedoc"]),
                                        FinancialYear = Selection.General.YearPeriodFirst.Year,
                                        FinancialPeriod = System.Convert.ToInt16(rdr["period"])
                                    };

                                // Negative amounts become credits with a positive value and all
                                // others become debits, so a share of -250 gives credit 250 and
                                // debit 0.
                                if (dimAmount < decimal.Zero) {
                                    journalEntry.DebitAmount = decimal.Zero;
                                    journalEntry.CreditAmount = dimAmount * -1;
                                } else {
                                    journalEntry.CreditAmount = decimal.Zero;
                                    journalEntry.DebitAmount = dimAmount;
                                }

                                if (!string.IsNullOrEmpty(System.Convert.ToString(rdr["accountrp"]).TrimEnd())) {
                                    // The journal type gives a first guess of the partner role:
                                    // purchase journals make the partner a creditor and sales
                                    // journals make it a debtor. The doctype check below then sets
                                    // the role for debtor and creditor documents.
                                    switch (System.Convert.ToString(rdr["dbktype"])) {
                                        case "0":
                                        case "1":
                                            journalEntry.CreditorID = System.Convert.ToString(rdr["accountrp"]).TrimEnd();
                                            break;
                                        case "2":
                                        case "3":
                                        case "6":
                                            journalEntry.DebtorID = System.Convert.ToString(rdr["accountrp"]).TrimEnd();
                                            break;
                                    }


                                    journalEntry.InvoiceNumber = System.Convert.ToString(rdr["docnumber"]).TrimEnd();
                                    // Debtor documents (doctype '1') set the debtor ID, and when
                                    // matched take the invoice number from "matchno-1"; creditor
                                    // documents ('2') do the same with "matchno-2".
                                    if (System.Convert.ToString(rdr["doctype"]).TrimEnd() == "1") {

                                        journalEntry.DebtorID = System.Convert.ToString(rdr["accountrp"]).TrimEnd();
                                        if (!string.IsNullOrEmpty(System.Convert.ToString(rdr["matchno"]).TrimEnd())) {
                                            var invoiceInfo = GetInvoiceInfo(journalEntry.DebtorID, journalEntry.InvoiceNumber, System.Convert.ToString(rdr["matchno"]).TrimEnd(), "1");
                                            journalEntry.InvoiceNumber = invoiceInfo.DocNumber;
                                        }
                                    } else if (System.Convert.ToString(rdr["doctype"]).TrimEnd() == "2") {

                                        journalEntry.CreditorID = System.Convert.ToString(rdr["accountrp"]).TrimEnd();
                                        if (!string.IsNullOrEmpty(System.Convert.ToString(rdr["matchno"]).TrimEnd())) {
                                            var invoiceInfo = GetInvoiceInfo(journalEntry.CreditorID, journalEntry.InvoiceNumber, System.Convert.ToString(rdr["matchno"]).TrimEnd(), "2");
                                            journalEntry.InvoiceNumber = invoiceInfo.DocNumber;
                                        }
                                    }
                                    // Entries in the REOPEN journal carry no invoice number even
                                    // when the row has a partner.
                                    if (journalEntry.JournalID == "REOPEN") {
                                        journalEntry.InvoiceNumber = string.Empty;
                                    }
                                }

                                // The dimension is attached only when dimensions were requested; a
                                // remainder share has an empty dimension code.
                                if ((Selection.Entities & Entities.JournalEntryDim) == Entities.JournalEntryDim) {
                                    journalEntry.Dimensions.Add(new JournalEntryDimension() {
                                        Dimension = 1,
                                        Description = "Global Dimension 1 Code",
                                        Value = dimItem.DimNumber,
                                        ID = dimItem.DimNumber
                                    });
                                }

                                yield return journalEntry;
                            }
                        }
                    }
                }
                // Opening balances are reconstructed only when the range starts at period 0 and
                // the selected year is the last of several book years.
                if (System.Convert.ToInt16(_firstperiod) == 0 && _yearIndex == 2) {

                    using (var cmd2 = _connection.CreateCommand()) {
                        cmd2.CommandTimeout = 1200;
                        // The first part returns balance-sheet accounts (number starting below
                        // '6'). Because AND binds tighter than OR, a row qualifies when totdeb1 is
                        // non-zero, or when totcre1 is non-zero and the balance is non-zero. The
                        // second part adds one row with the summed totals of all accounts starting
                        // above '5', posted to the account whose centralid is "REP67". GetLedger
                        // runs on _connection2 while this command is prepared.
                        cmd2.CommandText = string.Format("SELECT number, totdeb1, totcre1 FROM {0}_ACF WHERE  (totdeb1 <> 0 or totcre1 <> 0 and (totdeb1 - totcre1) <> 0) and left(number, 1) < '6'\r\n                            union all\r\n                            select  '{1}',  sum(totdeb1), sum(totcre1) from {0}_ACF where left(number, 1) > '5'", _actualFile, GetLedger("REP67"));
                        using (var openingReader = cmd2.ExecuteReader()) {
                            if (openingReader != null) {
                                while (openingReader.Read()) {
                                    // Balance = debit total minus credit total, so 800 debit and
                                    // 1000 credit give -200, yielded below as a credit of 200.
                                    decimal balAmount = System.Convert.ToDecimal(openingReader["totdeb1"]) - System.Convert.ToDecimal(openingReader["totcre1"]);
                                    // Every reconstructed line uses the opening journal code, ID
                                    // "0", period 0 and the first period's start date, so
                                    // _periodTable must contain at least one period.
                                    var JournalEntry = new JournalEntry() {
                                            ID = "0",
                                            JournalID = _openingJournal,
                                            LedgerAccountID = System.Convert.ToString(openingReader["number"]).TrimEnd(),
                                            Description = "Reconstructed",
                                            EntryDate = _periodTable[0].DateBegin,
                                            EffectiveDate = _periodTable[0].DateBegin,
                                            DocumentDate = _periodTable[0].DateBegin,
                                            FinancialYear = Selection.General.YearPeriodFirst.Year,
                                            FinancialPeriod = 0,
                                        }
                                    ;
                                    if (balAmount < decimal.Zero) {
                                        JournalEntry.DebitAmount = decimal.Zero;
                                        JournalEntry.CreditAmount = balAmount * -1;
                                    } else {
                                        JournalEntry.CreditAmount = decimal.Zero;
                                        JournalEntry.DebitAmount = balAmount;
                                    }

                                    // An empty dimension is attached so these lines have the same
                                    // shape as the dimensioned entries above.
                                    if ((Selection.Entities & Entities.JournalEntryDim) == Entities.JournalEntryDim) {
                                        JournalEntry.Dimensions.Add(new JournalEntryDimension() {
                                            Dimension = 1,
                                            Description = "Global Dimension 1 Code",
                                            Value = string.Empty,
                                            ID = string.Empty
                                        });
                                    }
                                        
                                    yield return JournalEntry;
                                }
                            }
                        }
                    }    
                }
                } finally {
                    _connection.Close();
                    _connection2.Close();
                }
            }
        }

        /// <summary>
        /// Splits a row amount over its stored dimension shares. Whatever the shares do not cover
        /// is appended as an undimensioned entry. A row of 100 with shares 60 and 30 returns 60, 30
        /// and 10, and a row with no stored key returns one entry of 100. The stored list is
        /// returned and extended in place, so the appended remainder stays in the dictionary.
        /// </summary>
        private List<DimEntry> GetDimEntries(string dimkey, decimal amount) {
            if (_dimensionInfoDictonary.ContainsKey(dimkey)) {
                var dimEntries = _dimensionInfoDictonary[dimkey];
                foreach (var dimResult in dimEntries) {
                    amount -= dimResult.DimAmount;
                }
                if (amount != 0) {
                    var dimEntry = new DimEntry {
                        DimNumber = string.Empty,
                        DimAmount = amount
                    };
                    dimEntries.Add(dimEntry);
                }
                return dimEntries;
            }
            List<DimEntry> dims = new List<DimEntry>();
            DimEntry dim = new DimEntry {
                DimNumber = string.Empty,
                DimAmount = amount
            };
            dims.Add(dim);
            return dims;
        }

        /// <summary>
        /// Checks for the table's .dbf file on disk instead of asking the provider: "_CSF" looks
        /// for "D:\data\C01\C01_CSF.dbf" in the example folder.
        /// </summary>
        private bool TableExists(string tableName) {
            return System.IO.File.Exists(_actualFile + tableName + ".dbf");
        }

        /// <summary>
        /// Yields the type-1 dimension values from _ANF; nothing is yielded when that file does not
        /// exist.
        /// </summary>
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions() {
            if (!TableExists("_ANF")) {
                yield break;
            }

            using (var cmd = _connection.CreateCommand()) {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                try {
                cmd.CommandText = "Select type, number, name1, name2 From " + _actualFile + "_ANF where type = '1'";
                using (var rdr = cmd.ExecuteReader()) {
                    if (rdr != null) {
                        while (rdr.Read()) {
                            var JournalEntryDimension = new JournalEntryDimension() {
                                Dimension = System.Convert.ToInt32(rdr["type"]),
                                ID = System.Convert.ToString(rdr["number"].ToString().Trim()),
                                Description = System.Convert.ToString(rdr["name1"].ToString().Trim()),
                            };
                            // With language position 2 the second name is used when it is not
                            // blank; otherwise name1 stays.
                            if (_languageCode == 2 && !string.IsNullOrEmpty(System.Convert.ToString(rdr["name2"].ToString().Trim()))) {
                                JournalEntryDimension.Description = System.Convert.ToString(rdr["name2"].ToString().Trim());
                            }
                            yield return JournalEntryDimension;
                        }
                    }
                }
                } finally {
                    _connection.Close();
                }
            }
        }

        /// <summary>
        /// Yields the selected year's journals from _DBK_nn with a type mapped from dbktype.
        /// Afterwards it may add the synthetic opening journal that the reconstructed opening
        /// balances in ReadJournalEntries are posted to. Nothing is yielded when _yearCode is 0.
        /// </summary>
        public IEnumerable<Journal> ReadJournals() {
            if (_yearCode == 0) {
                yield break;
            }

            using (var cmd = _connection.CreateCommand()) {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                try {
                _connection2.Open();
                // Two-digit suffix of the year code, so year code 3 reads "_DBK_03"; journals with
                // an empty id are excluded.
                cmd.CommandText = "SELECT dbkid, dbkdesc, dbktype FROM " + _actualFile + "_DBK_" + string.Format("{0:00}", _yearCode) + "  where dbkid <> ''";
                using (var rdr = cmd.ExecuteReader()) {
                    if (rdr != null) {
                        while (rdr.Read()) {
                            var journal = new Journal {
                                Description = System.Convert.ToString(rdr["dbkdesc"]),
                                ID = System.Convert.ToString(rdr["dbkid"]).TrimEnd()
                            };

                            // The switch uses the untrimmed dbktype value. 0 and 1 map to
                            // purchase, 2, 3 and 6 to sales, 4 to central, 5 and 7 to general, and
                            // anything else to unknown.
                            switch (System.Convert.ToString(rdr["dbktype"])) {
                                case "0":
                                case "1":
                                    journal.Type = JournalType.Purchase;
                                    break;
                                case "2":
                                case "3":
                                case "6":
                                    journal.Type = JournalType.Sales;
                                    break;
                                case "4":
                                    journal.Type = JournalType.Central;
                                    // A central journal's ledger account is the _ACF account whose
                                    // centralid is "F" followed by the journal ID. The lookup runs
                                    // on _connection2, because _connection still has this reader
                                    // open.
                                    journal.LedgerAccountID = GetLedger("F" + journal.ID);
                                    break;
                                case "5":
                                    journal.Type = JournalType.General;
                                    break;
                                case "7":
                                    journal.Type = JournalType.General;
                                    break;
                                default:
                                    journal.Type = JournalType.Unknown;
                                    break;

                            }
                            yield return journal;
                        }
                    }
                }
                } finally {
                    _connection.Close();
                    _connection2.Close();
                }
                    
                // This runs after the finally block has closed both connections, which is possible
                // because it needs no query. It uses the same condition as the opening-balance
                // block in ReadJournalEntries, so the journal exists whenever those lines are
                // produced.
                if (System.Convert.ToInt16(_firstperiod) == 0 && _yearIndex == 2) {
                    yield return new Journal {
                        Description = _openingJournalDesc,
                        ID = _openingJournal,
                        Type = JournalType.General
                    };
                }
            }
        }

        /// <summary>
        /// Returns the trimmed number of the _ACF account with the given centralid; the last
        /// matching row wins, and the result is empty when none match. The caller must already have
        /// opened _connection2.
        /// </summary>
        private string GetLedger(string centralidCode) {
            var cmd = _connection2.CreateCommand();
            cmd.CommandTimeout = 1200;
            string ledger = string.Empty;
            cmd.CommandText = "SELECT number FROM " + _actualFile + "_ACF WHERE centralid = ?";
            // The code goes in as a positional "?" parameter, so the parameter name only labels
            // it.
            cmd.Parameters.AddWithValue("centralid", centralidCode);
            using (var rdr = cmd.ExecuteReader()) {
                if (rdr != null) {
                    while (rdr.Read()) {
                        ledger = System.Convert.ToString(rdr["number"]);
                    }
                }
            }
            return ledger.TrimEnd();
        }

        /// <summary>
        /// Yields type-3 accounts from _ACF that are flagged as present in the book year given by
        /// _yearIndex.
        /// </summary>
        public IEnumerable<LedgerAccount> ReadLedgerAccounts() {
            using (var cmd = _connection.CreateCommand()) {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                try {
                // Column names are composed from the language position and the year index:
                // language 2 with year index 1 reads "Name21" and filters on "isinby1".
                cmd.CommandText = "SELECT Number, Name" + _languageCode + _yearIndex + " as Description FROM " + _actualFile + "_ACF WHERE type = '3' and isinby" + _yearIndex + " = 1";
                using (var rdr = cmd.ExecuteReader()) {
                    if (rdr != null) {
                        while (rdr.Read()) {
                            var ledgerAccount = new LedgerAccount {
                                ID = System.Convert.ToString(rdr["Number"]).TrimEnd(),
                                Description = System.Convert.ToString(rdr["Description"]).TrimEnd(),
                            };
                            // Accounts whose number starts with 0 to 5 are balance-sheet accounts
                            // and 6 upward are profit-and-loss, the same split the opening-balance
                            // query uses.
                            if (System.Convert.ToInt16(ledgerAccount.ID.Substring(0, 1)) < 6) {
                                ledgerAccount.Type = LedgerAccountType.BalanceSheet;
                            } else {
                                ledgerAccount.Type = LedgerAccountType.ProfitAndLossAccount;
                            }
                            yield return ledgerAccount;
                        }
                    }
                }
                } finally {
                    _connection.Close();
                }
            }
        }

        /// <summary>
        /// Yields copies of the period table built in the constructor. GetPeriodTable gives every
        /// entry the selected year, so each one passes the filter while that year is unchanged; the
        /// table is empty when no book year matched.
        /// </summary>
        public IEnumerable<Period> ReadPeriods() {
            foreach (var pt in _periodTable) {
                if (pt.FinancialYear == Selection.General.YearPeriodFirst.Year) {
                    Period period = new Period {
                        Type = PeriodType.OpenClose,
                        FinancialPeriod = pt.FinancialPeriod,
                        FinancialYear = pt.FinancialYear,
                        Description = pt.Description,
                        DateBegin = pt.DateBegin,
                        DateEnd = pt.DateEnd
                    };
                    yield return period;
                }
            }
        }

        /// <summary>
        /// No tax codes are read; the iterator ends immediately.
        /// </summary>
        public IEnumerable<TaxCode> ReadTaxCodes() {
            yield break;
        }

        /// <summary>
        /// No user groups are read; the iterator ends immediately.
        /// </summary>
        public IEnumerable<UserGroup> ReadUserGroups() {
            yield break;
        }

        /// <summary>
        /// No users are read; the iterator ends immediately.
        /// </summary>
        public IEnumerable<User> ReadUsers() {
            yield break;
        }
    }

}
