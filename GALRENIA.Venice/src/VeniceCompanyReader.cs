using System;
using System.Collections.Generic;
using TALDAVIA;
using TALDAVIA.DC;
using Pervasive.Data.SqlClient;
using System.IO;
using EntityType = TALDAVIA.DC.EntitySelectionFlags;

namespace GALRENIA.Venice
{
    /// <summary>
    /// Every year-specific table name is built from Selection.General.YearPeriodFirst.Year, so ENT,
    /// APR, ASL, TCK, TRN and ACN always refer to that one year's tables.
    /// </summary>
    public class VeniceCompanyReader : ICompanyReader, IDisposable
    {
        private ImportProgressCallback _progressCallBack;
        /// <summary>
        /// Streams the main rows in every database Read method; the constructor's preload steps
        /// also use it, opening and closing it around each query.
        /// </summary>
        private PsqlConnection _connection;
        /// <summary>
        /// Opened with the same connection string as _connection and used by IsInvoice and
        /// InvoiceBook, so their lookups can run while a reader on _connection is still open.
        /// </summary>
        private PsqlConnection _connection2;
        /// <summary>
        /// Filled once by GetPeriodTable and read by both GetPeriodNumber overloads and by
        /// ReadPeriods.
        /// </summary>
        private readonly List<Period> _periodTable;
        /// <summary>
        /// Table names from the database dictionary, compared after trimming by TableExists; if
        /// listing fails it stays empty or partial, and any name not in it counts as an absent
        /// table.
        /// </summary>
        private List<string> _tables;
        /// <summary>
        /// When true, GetPeriodTable adds a period 0 and documents found in _balance are assigned
        /// period 0.
        /// </summary>
        private bool _includeOpeningBalance;
        /// <summary>
        /// Supplier prefix right-padded with zeros to twelve digits, e.g. "4400" gives
        /// 440000000000; a ledger account minus this value is the supplier number, so 440000000123
        /// maps to creditor 123.
        /// </summary>
        private long _baseNumberSup;
        /// <summary>
        /// Customer counterpart of _baseNumberSup, e.g. prefix "4000" gives 400000000000.
        /// </summary>
        private long _baseNumberCst;
        /// <summary>
        /// Account prefixes read from AccGen.par; customer and supplier fall back to 4000 and 4400
        /// when the file is read but lacks those keys.
        /// </summary>
        private string _customerPrefix = string.Empty;
        private string _supplierPrefix = string.Empty;
        /// <summary>
        /// The deposit, bank, postal cheque and funds prefixes are combined with an FBK sub-prefix
        /// in GetPrefixedLedgerAccountId to form the ledger accounts of financial journals.
        /// </summary>
        private string _depositPrefix = string.Empty;
        private string _bankPrefix = string.Empty;
        private string _postalChequePrefix = string.Empty;
        private string _fundsPrefix = string.Empty;
        /// <summary>
        /// Suffix appended to the description column names Descr and Name when querying AAC, ACC
        /// and BOO.
        /// </summary>
        private string _language = string.Empty;
        /// <summary>
        /// Currency code from Gen.par, EUR when the file is read but has no DosCCode line; entries
        /// read from ENT get this code because the ENT query has no currency column.
        /// </summary>
        private string _currency = string.Empty;
        /// <summary>
        /// Company folder: an optional \\server\ share prefix, then the file cabinet parameter,
        /// then the trimmed company code; the parameter files, ClYear.ini and the connection string
        /// all derive from it.
        /// </summary>
        private string _filelocation = string.Empty;
        /// <summary>
        /// First day of the financial year, from YearBegin in ClYear.ini or 1 January; it starts
        /// the first regular period and is both begin and end of the opening period.
        /// </summary>
        private DateTime _dateOpeningsBalance;
        /// <summary>
        /// Set by GetYearPayments to 31 December of the year; a DateAPAR after it leaves
        /// _yearPayments empty.
        /// </summary>
        private DateTime _lastYearDate;
        /// <summary>
        /// Dimension split of the ENT row currently being read in ReadJournalEntries; replaced for
        /// every row.
        /// </summary>
        private List<DimEntry> _dimEntries;
        /// <summary>
        /// Book and document number of every TRN row of the year, consulted by
        /// GetPeriodNumber(date, book, docnum).
        /// </summary>
        private List<BalanceInfo> _balance;
        /// <summary>
        /// Per account and ticked document, the totals of tick entries booked after DateAPAR;
        /// searched by OutOfRangePayments.
        /// </summary>
        private List<YearPayments> _yearPayments;
        /// <summary>
        /// All ACN rows of the year when dimensions are selected; searched by GetDimEntries.
        /// </summary>
        private List<YearDimEntries> _yearDimEntries;
        /// <summary>
        /// Invoice numbers of ticked ENT entries, keyed by SysNum and account; searched by
        /// GetInvoiceNumber.
        /// </summary>
        private List<InvoiceNumbers> _invoiceNumbers;
        /// <summary>
        /// Per entry SysNum, the TCK tick totals up to DateAPAR; searched by OpenPaymentsAmount.
        /// </summary>
        private List<OpenPayments> _openPayments;

        public ISelection Selection { get; private set; }

        /// <summary>
        /// The setup steps depend on each other: _includeOpeningBalance must be set before
        /// GetPeriodTable, ReadParameters must run before anything uses the prefixes or base
        /// numbers, and CheckTablesAndYear must run before the preload methods, which test table
        /// existence. The preload steps catch their own exceptions and leave their list empty or
        /// partial. The connection test and the base number conversion in ReadParameters are
        /// outside any catch, so they can make the constructor throw.
        /// </summary>
        public VeniceCompanyReader(ISelection selection, ImportProgressCallback progressCallBack)
        {
            Selection = selection;
            _progressCallBack = progressCallBack;
            string location = string.Empty;
            // Any server other than localhost is reached through a UNC path. For example, server
            // "srv", file cabinet "Data" and company "ACME" give \\srv\Data\ACME; for localhost
            // the file cabinet path is used as it is.
            if (Parameter.Find(Selection.Parameters, "server").ValueString != "localhost")
            {
                location = "\\\\" + Parameter.Find(Selection.Parameters, "server").ValueString + "\\";
            }

            var venicedbinfo = new VeniceDBInfo();
            _filelocation = location + Parameter.Find(Selection.Parameters, "filecabinet").ValueString + "\\" + Selection.Company.ToString().Trim();
            var connectionString = venicedbinfo.GetConnectString(_filelocation, Parameter.Find(Selection.Parameters, "server").ValueString);
            _connection = new PsqlConnection(connectionString);
            _connection2 = new PsqlConnection(connectionString);
            // Opening and at once closing tests the connection string, so an unreachable database
            // fails here rather than during the first read.
            _connection.Open();
            _connection.Close();
            // Set before GetPeriodTable runs, because that method decides from this flag whether
            // to add the opening period.
            _includeOpeningBalance = Convert.ToBoolean(Parameter.Find(Selection.Parameters, "includeOpeningBalance").Value);
            _language = Parameter.Find(Selection.Parameters, "language").ValueString;
            ReadParameters();
            _periodTable = GetPeriodTable();
            CheckTablesAndYear();
            GetBalanceInfo();
            GetYearPayments();
            GetAllOpenPayments();
            GetYearDimEntries();
            GetAllInvoiceNumbers();
        }

        ~VeniceCompanyReader() {
            Dispose(false);
        }

        /// <summary>
        /// Neither dispose path closes _connection or _connection2; they are opened and closed by
        /// the constructor's preload steps and by each Read method.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) {
            if (disposing) {
            }
        }

        /// <summary>
        /// Builds the period list for the selected year. Start and end default to 1 January and 31
        /// December and are replaced by YearBegin and YearEnd from
        /// &lt;company&gt;\&lt;year&gt;\ClYear.ini. A missing file, a read error or an unparsable
        /// date is swallowed and keeps whatever was set so far. The first regular period starts on
        /// the year start and later ones start on the first of a month. Each ends on the last day
        /// of its month, except the last, which ends on the year end.
        /// </summary>
        private List<Period> GetPeriodTable()
        {
            _dateOpeningsBalance = new DateTime(Selection.General.YearPeriodFirst.Year, 1, 1);
            DateTime dateEnd = new DateTime(Selection.General.YearPeriodFirst.Year, 12, 31);
            string file = _filelocation + "\\" + Selection.General.YearPeriodFirst.Year + "\\ClYear.ini";
            
            try
            {
                using (StreamReader sr = new StreamReader(file))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.StartsWith("YearBegin=") && line.Length > 10)
                        {
                            // The text after "YearBegin=" is parsed by Convert.ToDateTime using
                            // the current culture's date rules.
                            _dateOpeningsBalance = Convert.ToDateTime(line.Substring(10, line.Length - 10));
                        }

                        if (line.StartsWith("YearEnd=") && line.Length > 8)
                        {
                            dateEnd = Convert.ToDateTime(line.Substring(8, line.Length - 8));
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            // Counting periods: 1 January to 31 December gives 0 years, 11 months and 30 days, so
            // 11 + 1 = 12 periods; 1 July 2023 to 30 June 2024 gives 0 years, 11 months and 29
            // days, also 12.
            var diff = DateTimeSpan.CompareDates(_dateOpeningsBalance, dateEnd);

            int periods = (diff.Months + 1) + (diff.Years * 12);

            List<Period> periodTable = new List<Period>();
            // Descriptions are Dutch month names, chosen by the month in which each period starts.
            string[] sMonth = { "Januari", "Februari", "Maart", "April", "Mei", "Juni", "Juli", "Augustus", "September", "Oktober", "November", "December" };
            DateTime currentDate = _dateOpeningsBalance;

            // The opening period has FinancialPeriod 0 and begins and ends on the year start. Both
            // GetPeriodNumber overloads skip period 0 when matching dates, so only the _balance
            // lookup assigns it.
            if (_includeOpeningBalance)
            {
                Period periodEntry = new Period
                {
                    Type = PeriodType.OpeningsBalance,
                    FinancialPeriod = 0,
                    FinancialYear = Selection.General.YearPeriodFirst.Year,
                    Description = "Open",
                    DateBegin = _dateOpeningsBalance,
                    DateEnd = _dateOpeningsBalance
                };
                periodTable.Add(periodEntry);
            }
            for (int periodCounter = 1; periodCounter <= periods; periodCounter++)
            {
                DateTime periodEnd;
                Period periodEntry;
                // Last day of the current month: the first of the month, plus one month, minus one
                // day; e.g. 15 February 2024 gives 1 March minus one day, 29 February.
                var tempVar = new DateTime(currentDate.Year, currentDate.Month, 1);
                tempVar = tempVar.AddMonths(1);
                periodEnd = tempVar.AddDays(-1);
                // The last period always ends on the year end. With YearBegin 15 March 2024 and
                // YearEnd 14 March 2025 the span is 0 years and 11 months, giving 12 periods. The
                // first runs from 15 to 31 March, and the twelfth starts 1 February 2025 and runs
                // to 14 March.
                if (periodCounter == periods)
                {
                    periodEnd = dateEnd;
                }
                periodEntry = new Period
                {
                    Type = PeriodType.Regular,
                    FinancialPeriod = periodCounter,
                    FinancialYear = Selection.General.YearPeriodFirst.Year,
                    Description = sMonth[currentDate.Month - 1],
                    DateBegin = currentDate,
                    DateEnd = periodEnd
                };
                periodTable.Add(periodEntry);
                // The next period starts on the first of the following month, so only the first
                // period can begin mid-month.
                tempVar = new DateTime(currentDate.Year, currentDate.Month, 1);
                currentDate = tempVar.AddMonths(1);
            }
            return periodTable;
        }
        
        /// <summary>
        /// Maps a booking date to its regular period number. Documents of an accounting year before
        /// the selected one get 0, as do dates outside every regular period. ReadCreditorEntries
        /// and ReadDebtorEntries use a result of 0 to drop an invoice.
        /// </summary>
        private int GetPeriodNumber(DateTime date, int year)
        {
            if (year < Selection.General.YearPeriodFirst.Year)
            {
                return 0;
            }
            foreach(var period in _periodTable)
            {
                if (date >= period.DateBegin && date <= period.DateEnd && period.FinancialPeriod != 0)
                {
                    return period.FinancialPeriod;
                }
            }
            return 0;
        }

        /// <summary>
        /// Variant for documents that may belong to the opening balance. When the opening balance
        /// is included, a document whose book and number appear in the TRN rows of _balance gets
        /// period 0 whatever its date; otherwise the date decides as in the other overload. The
        /// _balance scan is linear and runs on every call.
        /// </summary>
        private int GetPeriodNumber(DateTime date, string book, string docnum)
        {
            if(_includeOpeningBalance)
            {
                foreach(var balance in _balance)
                {
                    if (balance.Book == book && balance.DocNum == docnum)
                    {
                        return 0;
                    }
                }
            }
            foreach (var period in _periodTable)
            {
                if (date >= period.DateBegin && date <= period.DateEnd && period.FinancialPeriod != 0)
                {
                    return period.FinancialPeriod;
                }
            }
            return 0;
        }

        /// <summary>
        /// Calendar difference between two dates in whole years, months and days plus the leftover
        /// time of day; GetPeriodTable uses only Years and Months.
        /// </summary>
        public struct DateTimeSpan
        {
            private readonly int _years;
            private readonly int _months;
            private readonly int _days;
            private readonly int _hours;
            private readonly int _minutes;
            private readonly int _seconds;
            private readonly int _milliseconds;

            public DateTimeSpan(int years, int months, int days, int hours, int minutes, int seconds, int milliseconds)
            {
                _years = years;
                _months = months;
                _days = days;
                _hours = hours;
                _minutes = minutes;
                _seconds = seconds;
                _milliseconds = milliseconds;
            }
            public int Years
            {
                get { return _years; }
            }
            public int Months
            {
                get { return _months; }
            }
            public int Days
            {
                get { return _days; }
            }
            public int Hours
            {
                get { return _hours; }
            }
            public int Minutes
            {
                get { return _minutes; }
            }
            public int Seconds
            {
                get { return _seconds; }
            }
            public int Milliseconds
            {
                get { return _milliseconds; }
            }

            enum Phase { Years, Months, Days, Done }

            /// <summary>
            /// The dates are swapped if needed so that date1 is the earlier. Years are counted
            /// while adding one more year to the start stays within date2, then months from that
            /// point, then days, each phase stepping one unit at a time. Example: 1 January 2024 to
            /// 31 December 2024 stops years at 0 because 1 January 2025 is past. Months stop at 11
            /// with current 1 December, and days stop at 30, giving 0, 11, 30.
            /// </summary>
            public static DateTimeSpan CompareDates(DateTime date1, DateTime date2)
            {
                if (date2 < date1)
                {
                    var sub = date1;
                    date1 = date2;
                    date2 = sub;
                }

                DateTime current = date1;
                int years = 0;
                int months = 0;
                int days = 0;

                Phase phase = Phase.Years;
                DateTimeSpan span = new DateTimeSpan();

                while (phase != Phase.Done)
                {
                    switch (phase)
                    {
                        case Phase.Years:
                            // current moves only when a phase ends, so every test within a phase
                            // measures from the same starting point.
                            if (current.AddYears(years + 1) > date2)
                            {
                                phase = Phase.Months;
                                current = current.AddYears(years);
                            }
                            else
                            {
                                years++;
                            }
                            break;
                        case Phase.Months:
                            if (current.AddMonths(months + 1) > date2)
                            {
                                phase = Phase.Days;
                                current = current.AddMonths(months);
                            }
                            else
                            {
                                months++;
                            }
                            break;
                        case Phase.Days:
                            if (current.AddDays(days + 1) > date2)
                            {
                                current = current.AddDays(days);
                                // The leftover of less than one day becomes the hours to
                                // milliseconds; timespan.Days is 0 here because the day loop has
                                // consumed every whole day.
                                var timespan = date2 - current;
                                span = new DateTimeSpan(years, months, days, timespan.Hours, timespan.Minutes, timespan.Seconds, timespan.Milliseconds);
                                phase = Phase.Done;
                            }
                            else
                            {
                                days++;
                            }
                            break;
                    }
                }

                return span;
            }
        }



        /// <summary>
        /// Builds an ODBC date escape literal for SQL text with a zero-padded month and day, e.g. 5
        /// March 2024 gives {d'2024-03-05'}.
        /// </summary>
        private static string GetDateString(DateTime aDate)
        {
            return "{d'" + aDate.Year + "-" + aDate.Month.ToString().PadLeft(2, '0') + "-" + aDate.Day.ToString().PadLeft(2, '0') + "'}";
        }

        /// <summary>
        /// Reads key=value lines from AccGen.par and Gen.par in the company folder. Keys are
        /// matched by line prefix; in AccGen.par a later line with the same key overrides an
        /// earlier one, while in Gen.par the first DosCCode line wins.
        /// </summary>
        private void ReadParameters()
        {
            var file = _filelocation + "\\AccGen.par";
            try
            {
                using (StreamReader sr = new StreamReader(file))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.StartsWith("Customer=") && line.Length > 9)
                        {
                            _customerPrefix = line.Substring(9, line.Length - 9);
                        }

                        if (line.StartsWith("Supplier=") && line.Length > 9)
                        {
                            _supplierPrefix = line.Substring(9, line.Length - 9);
                        }

                        if (line.StartsWith("Deposit=") && line.Length > 8)
                        {
                            _depositPrefix = line.Substring(8, line.Length - 8);
                        }

                        if (line.StartsWith("Bank=") && line.Length > 5)
                        {
                            _bankPrefix = line.Substring(5, line.Length - 5);
                        }

                        if (line.StartsWith("PostalCheque=") && line.Length > 13)
                        {
                            _postalChequePrefix = line.Substring(13, line.Length - 13);
                        }

                        if (line.StartsWith("Funds=") && line.Length > 6)
                        {
                            _fundsPrefix = line.Substring(6, line.Length - 6);
                        }
                    }
                    // These defaults apply only when the file was opened; if opening fails, the
                    // catch skips them and both prefixes stay empty.
                    if (String.IsNullOrEmpty(_customerPrefix))
                    {
                        _customerPrefix = 4000.ToString();
                    }
                    if (String.IsNullOrEmpty(_supplierPrefix))
                    {
                        _supplierPrefix = 4400.ToString();
                    }
                }
            }
            catch (Exception)
            {

            }

            // Pads the prefix to twelve digits and parses it, e.g. "4400" + "00000000" gives
            // 440000000000, and an empty prefix gives 0. This is outside any catch: a prefix over
            // twelve characters makes Substring throw, and a non-digit prefix makes
            // Convert.ToInt64 throw.
            _baseNumberSup = Convert.ToInt64(_supplierPrefix + "000000000000".Substring(0, 12 - _supplierPrefix.Length));
            _baseNumberCst = Convert.ToInt64(_customerPrefix + "000000000000".Substring(0, 12 - _customerPrefix.Length));
            file = _filelocation + "\\Gen.par";
            try
            {
                using (StreamReader sr = new StreamReader(file))
                {
                    string line;
                    while ((line = sr.ReadLine()) != null)
                    {
                        if (line.StartsWith("DosCCode=") && line.Length > 9)
                        {
                            _currency = line.Substring(9, line.Length - 9);
                            // Stops at the first DosCCode line, so a later one is ignored.
                            break;
                        }

                    }
                    // EUR applies only when Gen.par was opened; otherwise _currency keeps its
                    // empty initial value.
                    if (String.IsNullOrEmpty(_currency))
                    {
                        _currency = "EUR";
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Fills _tables with every table name from the dictionary table X$File, which TableExists
        /// then searches.
        /// </summary>
        private void CheckTablesAndYear()
        {
            _tables = new List<string>();
            try
            {
                PsqlCommand cmd = _connection.CreateCommand();
                cmd.CommandTimeout = 1200;
                _connection.Open();
                cmd.CommandText = "Select XF$Name As TbName FROM X$File";
                PsqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    _tables.Add(Convert.ToString(rdr["TbName"]));
                }
                _connection.Close();
            }
            catch (Exception)
            {

            }
        }
        
        /// <summary>
        /// Loads the book, transaction type and document number of every row in TRN&lt;year&gt;;
        /// the list stays empty when that table is absent or the query fails.
        /// </summary>
        private void GetBalanceInfo()
        {
            _balance = new List<BalanceInfo>();
            if(!TableExists("TRN" + Selection.General.YearPeriodFirst.Year))
            {
                return;
            }
            try
            {
                PsqlCommand cmd = _connection.CreateCommand();
                cmd.CommandTimeout = 1200;
                _connection.Open();
                cmd.CommandText = $"Select SndBook, TrnType, SndDocnum FROM TRN{Selection.General.YearPeriodFirst.Year}";
                PsqlDataReader rdr = cmd.ExecuteReader();

                while (rdr.Read())
                {
                    var balance = new BalanceInfo
                    {
                        DocNum = Convert.ToString(rdr["SndDocnum"]),
                        TrnType = Convert.ToInt32(rdr["TrnType"]),
                        Book = Convert.ToString(rdr["SndBook"])
                    };
                    _balance.Add(balance);
                }
                _connection.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Collects, per customer or supplier account and per ticked document number, the totals of
        /// tick entries booked after DateAPAR. OutOfRangePayments adds these totals back to an
        /// invoice's open amount, so the invoice shows what was still open on DateAPAR. Nothing is
        /// collected when ENT&lt;year&gt; is missing or DateAPAR lies after 31 December of the
        /// year.
        /// </summary>
        private void GetYearPayments()
        {
            _lastYearDate = new DateTime(Selection.General.YearPeriodFirst.Year, 12, 31);
            _yearPayments = new List<YearPayments>();
            if (!TableExists("ENT" + Selection.General.YearPeriodFirst.Year))
            {
                return;
            }
            if (Selection.General.DateAPAR > _lastYearDate)
            {
               return;
            }
            try
            {
                PsqlCommand cmd = _connection.CreateCommand();
                _connection.Open();
                cmd.CommandTimeout = 1200;
                // Each ENT row a that ticks another entry (TickSysNum > 0) is joined to the ticked
                // entry b on the same account, giving b's document number as bdcn. The halves
                // differ only in the LIKE placeholder: the first '?' takes the customer prefix and
                // the second the supplier prefix, in the order the parameters are added. Ordering
                // by account (3), bdcn (6) and docnum (4) puts each account and ticked-document
                // pair in consecutive rows, which the grouping loop needs.
                cmd.CommandText = $@"select a.AmountDosC, a.AmountDocC, a.Account, a.docnum, a.docnumorg, b.docnum as bdcn, b.docnumorg as bdcnorg from ENT{Selection.General.YearPeriodFirst.Year} a
                      left join ENT{Selection.General.YearPeriodFirst.Year} b on a.TickSysNum = b.SysNum and a.Account = b.Account 
                      where a.ticksysnum > 0 and a.Account like ?   and a.BookDate > {GetDateString(Selection.General.DateAPAR)}
                    union all
                    select a.AmountDosC, a.AmountDocC, a.Account, a.docnum, a.docnumorg, b.docnum as bdcn, b.docnumorg as bdcnorg from ENT{Selection.General.YearPeriodFirst.Year} a
                    left join ENT{Selection.General.YearPeriodFirst.Year} b on a.TickSysNum = b.SysNum and a.Account = b.Account 
                                           where a.ticksysnum > 0 and a.Account like ?   and a.BookDate > { GetDateString(Selection.General.DateAPAR)}
                    order by 3,6,4";
                cmd.Parameters.Add(new PsqlParameter("customerPrefix", _customerPrefix + "%"));
                cmd.Parameters.Add(new PsqlParameter("supplierPrefix", _supplierPrefix + "%"));
                decimal amountDosC = 0;
                decimal amountDocC = 0;
                string docnum = string.Empty;
                string CstSupNum = string.Empty;
                PsqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    // Amounts are summed per consecutive run of rows sharing account and ticked
                    // document number. A run's totals are stored when a row with a different key
                    // arrives, and the running totals then restart from zero; the last run is
                    // stored after the loop.
                    if (CstSupNum == string.Empty)
                    {
                        CstSupNum = Convert.ToString(rdr["Account"]);
                        docnum = Convert.ToString(rdr["bdcn"]);
                    }
                    // For example, rows with account, ticked document and amount (A, 5, 10), (A,
                    // 5, -3), (A, 6, 7) store A/5 with 7 when the third row arrives, and A/6 with
                    // 7 after the loop.
                    if (CstSupNum != Convert.ToString(rdr["Account"]) || docnum != Convert.ToString(rdr["bdcn"]))
                    {
                        var pyear = new YearPayments
                        {
                            AmountDocC = amountDocC,
                            AmountDosC = amountDosC,
                            DocNum = docnum,
                            CstSupNum = CstSupNum
                        };
                        _yearPayments.Add(pyear);
                        amountDocC = 0;
                        amountDosC = 0;
                        CstSupNum = Convert.ToString(rdr["Account"]);
                        docnum = Convert.ToString(rdr["bdcn"]);
                    }
                    amountDocC += Convert.ToDecimal(rdr["AmountDocC"]);
                    amountDosC += Convert.ToDecimal(rdr["AmountDosC"]);
                }
                if (CstSupNum != string.Empty)
                {
                    _yearPayments.Add(new YearPayments { AmountDocC = amountDocC, AmountDosC = amountDosC, DocNum = docnum, CstSupNum = CstSupNum });
                }
                _connection.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sums TCK&lt;year&gt; tick amounts per EntrySysNum, up to and including DateAPAR, and
        /// stores the AmountDetC sum as AmountDocC. OpenPaymentsAmount uses these totals to work
        /// out how much of an ENT entry was still open on that date.
        /// </summary>
        private void GetAllOpenPayments()
        {
            _openPayments = new List<OpenPayments>();
            if (!TableExists("TCK" + Selection.General.YearPeriodFirst.Year))
            {
                return;
            }
            try
            {
                PsqlCommand cmd = _connection.CreateCommand();
                _connection.Open();
                cmd.CommandText = $@"select sum(AmountDosC) as AmountDosC, sum(AmountDetC) as AmountDetC, EntrySysNum from TCK{Selection.General.YearPeriodFirst.Year}
                      where TickDate <= {GetDateString(Selection.General.DateAPAR)} group by EntrySysNum order by EntrySysNum";
                PsqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var amount = new OpenPayments
                    {
                        AmountDosC = Convert.ToDecimal(rdr["AmountDosC"]),
                        AmountDocC = Convert.ToDecimal(rdr["AmountDetC"]),
                        EntSysNum = Convert.ToInt32(rdr["EntrySysNum"])
                    };
                    _openPayments.Add(amount);
                }
                _connection.Close();
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Loads every ACN&lt;year&gt; row (entry SysNum, amount, analytic account), ordered by
        /// entry, only when journal entry dimensions are selected and the table exists. Otherwise
        /// the empty list makes GetDimEntries return one undimensioned line per entry.
        /// </summary>
        private void GetYearDimEntries()
        {
            _yearDimEntries = new List<YearDimEntries>();
            if (!Selection.Entities.HasFlag(EntityType.JournalEntryDimension) || !TableExists("ACN" + Selection.General.YearPeriodFirst.Year))
            {
                return;
            }
            try
            {
                PsqlCommand cmd = _connection.CreateCommand();
                _connection.Open();
                cmd.CommandTimeout = 1200;
                cmd.CommandText = $"select EntSysNum, AmountDosC, AnaAccount from ACN{Selection.General.YearPeriodFirst.Year} order by EntSysnum";
                PsqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    var dimension = new YearDimEntries
                    {
                        AmountDosC = Convert.ToDecimal(rdr["AmountDosC"]),
                        EntSysNum = Convert.ToInt32(rdr["EntSysNum"]),
                        AnaAccount = Convert.ToString(rdr["AnaAccount"]),
                    };
                    _yearDimEntries.Add(dimension);
                }
                _connection.Close();
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Builds the SysNum-to-invoice-number list for entries that other entries tick. First it
        /// gathers the distinct TickSysNum values of ENT rows with an empty origin book into
        /// comma-separated chunks. Then it fetches the ticked entries chunk by chunk with an IN
        /// list. Each step swallows its own failure, so a missing ENT&lt;year&gt; table leaves the
        /// list empty.
        /// </summary>
        private void GetAllInvoiceNumbers()
        {
            _invoiceNumbers = new List<InvoiceNumbers>();
            var sysnum = string.Empty;
            var invoicesysnums = new List<string>();
            try
            {
                PsqlCommand cmd = _connection.CreateCommand();
                _connection.Open();
                cmd.CommandTimeout = 1200;
                cmd.CommandText = $"select distinct(TickSysNum)  as TickSysNum from ENT{Selection.General.YearPeriodFirst.Year} Where TickSysNum > 0 AND BookOrg = '' order by 1";
                PsqlDataReader rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    // Each value passes through Convert.ToInt32, so a chunk holds only digits and
                    // commas. A chunk closes once it is longer than 30000 characters, which bounds
                    // each IN list, and its trailing comma is cut off before it is stored.
                    sysnum = sysnum + Convert.ToInt32(rdr["TickSysNum"]) + ",";
                    if(sysnum.Length > 30000)
                    {
                        invoicesysnums.Add(sysnum.Substring(0, sysnum.Length - 1));
                        sysnum = string.Empty;
                    }

                }
                // Stores the last, partly filled chunk.
                if (!string.IsNullOrEmpty(sysnum))
                {
                    invoicesysnums.Add(sysnum.Substring(0, sysnum.Length - 1));
                }
                _connection.Close();
            }

            catch (Exception)
            {

            }
            foreach(var invoicesysnum in invoicesysnums)
            {
                try
                {
                    PsqlCommand cmd = _connection.CreateCommand();
                    // A failed earlier chunk can leave the connection open, so it is opened only
                    // when not already open.
                    if (_connection.State != System.Data.ConnectionState.Open)
                    {
                        _connection.Open();
                    }
                    cmd.CommandTimeout = 1200;

                    cmd.CommandText = $"SELECT SysNum, Account, DocNum, DocNumOrg, AccYearOrg FROM ENT{Selection.General.YearPeriodFirst.Year} where SysNum in (" + invoicesysnum + ") order by Account, Sysnum";

                    PsqlDataReader rdr = cmd.ExecuteReader();

                    while (rdr.Read())
                    {
                        var invoicenumber = new InvoiceNumbers()
                        {
                            Account = Convert.ToString(rdr["Account"]),
                            Sysnum = Convert.ToInt32(rdr["SysNum"])
                        };
                        // Invoice number = year * 1000000 + document number, taken from the
                        // original document when DocNumOrg is set; e.g. AccYearOrg 2023 and
                        // DocNumOrg 412 give "2023000412". Otherwise the selected year and DocNum
                        // are used, the same formula that builds invoice numbers from APR and ASL
                        // rows.
                        if (Convert.ToUInt64(rdr["DocNumOrg"]) != 0)
                        {
                            invoicenumber.DocNum = Convert.ToString(Convert.ToInt32(rdr["AccYearOrg"]) * 1000000 + Convert.ToInt32(rdr["DocNumOrg"]));
                        }
                        else
                        {
                            invoicenumber.DocNum = Convert.ToString((Selection.General.YearPeriodFirst.Year) * 1000000 + Convert.ToInt32(rdr["DocNum"]));
                        }
                        _invoiceNumbers.Add(invoicenumber);
                    }
                    _connection.Close();
                }
                catch (Exception)
                {

                }

            }
            // Closes the connection if an exception in the last chunk left it open.
            if (_connection.State == System.Data.ConnectionState.Open)
            {
                _connection.Close();
            }
        }

        /// <summary>
        /// Linear, case-sensitive comparison against the trimmed stored names.
        /// </summary>
        private bool TableExists(string tableName)
        {
            foreach (string table in _tables)
            {
                if (table.Trim() == tableName)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Yields open supplier items as of DateAPAR, with amounts negated. Pass one reads purchase
        /// documents from APR&lt;year&gt;. Pass two reads ENT entries on supplier accounts that
        /// tick no other entry and are not in an invoice book. Both connections open when
        /// enumeration begins and close after the second pass, so the closing calls run only if the
        /// caller enumerates to the end.
        /// </summary>
        public IEnumerable<AccountPayable> ReadAccountsPayable()
        {
            if (!TableExists("APR" + Selection.General.YearPeriodFirst.Year))
            {
                yield break;
            }


            _connection.Open();
            _connection2.Open();


            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                cmd.CommandText = $@"select Book, {Selection.General.YearPeriodFirst.Year} as FinYear, AccYear, DocDate, DocNum, SupNum, Remark, Currency,
                                  (BaseNormalDocC + BaseCoPartRealDocC + BaseCoPartOtherDocC + BaseIcGoodsDocC + BaseIcAssmDistDocC + BaseImportDisplDocC + BaseImportOtherDocC + BaseIcServicesDocC 
                                    + BaseReserve2DocC + BaseNonDeductVatDocC + BaseForeignVatDocC + BaseNotSubmitDocC) As BaseAmount,
                                  (VatDedInvNormDocC + VatDedInvResDocC + VatDueInvCoPartDocC + VatDueInvIcDocC + VatDueInvDispDocC + VatDueInvResDocC + VatDueCreNormDocC + VatDueCreResDocC 
                                    + VatDedCreNormDocC + VatDedCreResDocC) As VatAmount, 
                                  TotalDocC, Rate, TotalDosC, OpenDocC, OpenDosC, BaseFinDiscountDocC, ExpDate, BookDate, CreUsr from APR{Selection.General.YearPeriodFirst.Year} where BookDate <= {GetDateString(Selection.General.DateAPAR)}
                                  ";
                using(PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    
                    while (rdr.Read())
                    {
                            // Adds back the payments booked after DateAPAR that ticked this
                            // document, found by ledger account (_baseNumberSup + SupNum) and
                            // document number; e.g. SupNum 123 with base 440000000000 looks for
                            // account 440000000123.
                            var outofRangePayment = OutOfRangePayments(_baseNumberSup, Convert.ToInt32(rdr["SupNum"].ToString().Trim()), Convert.ToString(rdr["DocNum"]));
                        // A document with no open amount left, even after adding those later
                        // payments back, is skipped.
                        if(Convert.ToDecimal(rdr["OpenDosC"]) + outofRangePayment.AmountDosC != 0)
                        { 
                            var ap = new AccountPayable
                            {
                                CreditorID = Convert.ToString(rdr["SupNum"].ToString().Trim()),
                                Description = Convert.ToString(rdr["Remark"]),
                                InvoiceNumber = Convert.ToString(Convert.ToInt32(rdr["AccYear"]) * 1000000 + Convert.ToInt32(rdr["DocNum"])),
                                InvoiceDueDate = Convert.ToDateTime(rdr["ExpDate"]),
                                InvoiceDate = Convert.ToDateTime(rdr["DocDate"]),
                                FinancialYear = Convert.ToInt16(rdr["FinYear"]),
                                InvoiceAmount = Convert.ToDecimal(rdr["TotalDosC"]) * -1,
                                InvoiceOpenAmount = (Convert.ToDecimal(rdr["OpenDosC"]) + outofRangePayment.AmountDosC) * -1,
                                CurrencyCode = Convert.ToString(rdr["Currency"]),
                                CurrencyInvoiceAmount = Convert.ToDecimal(rdr["TotalDocC"]) * -1,
                                CurrencyInvoiceOpenAmount = (Convert.ToDecimal(rdr["OpenDocC"]) + outofRangePayment.AmountDocC) * -1,
                                CurrencyInvoiceVatAmount = Convert.ToDecimal(rdr["VatAmount"]) * -1,
                                UserID = Convert.ToString(rdr["CreUsr"])
                            };

                            // With rate 1 the VAT sum is taken as it is. Otherwise VAT is
                            // TotalDosC minus (BaseAmount + BaseFinDiscountDocC) * Rate: e.g.
                            // total 133.10, base 100, discount 0 and rate 1.1 give 133.10 - 110 =
                            // 23.10, stored as -23.10.
                            if (Convert.ToDecimal(rdr["Rate"]) == 1)
                            {
                                ap.InvoiceVatAmount = Convert.ToDecimal(rdr["VatAmount"]) * -1;
                            }
                            else
                            {
                                decimal totalAmount = Convert.ToDecimal(rdr["TotalDosC"]);
                                decimal nettAmount = Convert.ToDecimal(rdr["BaseAmount"]) * Convert.ToDecimal(rdr["Rate"]) + Convert.ToDecimal(rdr["BaseFinDiscountDocC"]) * Convert.ToDecimal(rdr["Rate"]); 
                                ap.InvoiceVatAmount = (totalAmount - nettAmount ) * -1;
                            }
                            // The period comes from the booking date; documents of an earlier
                            // accounting year get period 0.
                            ap.FinancialPeriod = GetPeriodNumber(Convert.ToDateTime(rdr["BookDate"]), Convert.ToInt32(rdr["AccYear"]));
                            yield return ap;
                        }
                    }
                }
            }

            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                // Picks ENT entries on supplier accounts in books with BookType above 2, booked up
                // to DateAPAR, that tick no other entry.
                cmd.CommandText = $@"SELECT SysNum, TickSysNum, DocNum, DocNumOrg, AmountDocC, AmountDosC, OpenDetC, OpenDosC, Book, BookDate, DocDate, Account, Remark, DocNumOrg, BookOrg, BookType, CreUsr, TickStatus FROM ENT{Selection.General.YearPeriodFirst.Year}
                      WHERE Account LIKE ? AND BookType > 2 AND BookDate <= {GetDateString(Selection.General.DateAPAR)} and TickSysNum = 0
                     ";
                cmd.Parameters.Add(new PsqlParameter("supplierPrefix", _supplierPrefix + "%"));

                using(PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Entries whose book, or origin book, BOO lists with a booktype other than
                        // 4 are left out.
                        if (IsInvoice(Convert.ToString(rdr["Book"]), Convert.ToString(rdr["BookOrg"]), Convert.ToString(rdr["TickSysNum"])))
                        {
                            continue;
                        }
                        decimal amountDos = Convert.ToDecimal(rdr["AmountDosC"]);
                        decimal amountDoc = Convert.ToDecimal(rdr["AmountDocC"]);
                        // OpenPaymentsAmount returns the TCK totals negated, so subtracting them
                        // adds the ticked amount: an entry of -500 with ticks summing to 200
                        // leaves -500 - (-200) = -300 open.
                        var openPayment = OpenPaymentsAmount(Convert.ToInt32(rdr["SysNum"].ToString().Trim()));
                        decimal openDos = amountDos - openPayment.AmountDosC;
                        decimal openDoc = amountDoc - openPayment.AmountDocC;
                        // Fully ticked entries are skipped.
                        if (openDos == 0)
                        {
                            continue;
                        }
                        long ledgerAccountId = Convert.ToInt64(rdr["Account"]);
                        // Accounts below the supplier base are skipped; for the rest CreditorID is
                        // the account minus the base.
                        if (ledgerAccountId < _baseNumberSup)
                        {
                            continue;
                        }

                        AccountPayable ap = new AccountPayable
                        {
                            CreditorID = Convert.ToString(ledgerAccountId - _baseNumberSup),
                            Description = Convert.ToString(rdr["Remark"]),
                            InvoiceNumber = Convert.ToString(rdr["DocNum"]),
                            InvoiceDueDate = Convert.ToDateTime(rdr["DocDate"]),
                            InvoiceDate = Convert.ToDateTime(rdr["DocDate"]),
                            FinancialYear = Selection.General.YearPeriodFirst.Year,
                            CurrencyCode = _currency,
                            UserID = Convert.ToString(rdr["CreUsr"]),
                            InvoiceAmount = amountDos * -1,
                            CurrencyInvoiceAmount = amountDoc * -1
                        };
                        // An entry with TickStatus 0 and no tick totals is open for its full
                        // amount; otherwise the amount net of ticks is used.
                        if (Convert.ToInt32(rdr["TickStatus"]) == 0 && openPayment.AmountDosC == 0)
                        {
                            ap.InvoiceOpenAmount = Convert.ToDecimal(rdr["AmountDosC"]) * -1;
                            ap.CurrencyInvoiceOpenAmount = Convert.ToDecimal(rdr["AmountDocC"]) * -1;
                        }
                        else
                        {
                            ap.InvoiceOpenAmount = openDos * -1;
                            ap.CurrencyInvoiceOpenAmount = openDoc * -1;
                        }
                        // The period comes from the booking date, unless the document appears
                        // among the opening balance rows.
                        ap.FinancialPeriod = GetPeriodNumber(Convert.ToDateTime(rdr["BookDate"]), Convert.ToString(rdr["Book"]), Convert.ToString(rdr["DocNum"]));
                        yield return ap;
                    }
                }
            }
            _connection.Close();
            _connection2.Close();
        }

        /// <summary>
        /// Searches _yearPayments for the ledger account (baseNum + relation number) and document
        /// number and returns the first match negated. It returns zero amounts when nothing
        /// matches.
        /// </summary>
        private Payments OutOfRangePayments(long baseNum, int supcst, string docnum)
        {
            Payments payments = new Payments();
            if(_yearPayments.Count == 0)
            {
                return payments;
            }
            foreach(var payment in _yearPayments)
            {
                if (payment.CstSupNum == (baseNum + supcst).ToString() && payment.DocNum == docnum)
                {
                    payments.AmountDosC = payment.AmountDosC * -1;
                    payments.AmountDocC = payment.AmountDocC * -1;
                    return payments;
                }
            }
            return payments;
        }
        
        /// <summary>
        /// Returns the negated TCK totals of the entry with this SysNum, or zeros when it has none.
        /// </summary>
        private Payments OpenPaymentsAmount(int sysnum)
        {
            Payments payments = new Payments();
            if(_openPayments.Count > 0)
            {
                foreach(var entry in _openPayments)
                {
                    if(entry.EntSysNum == sysnum)
                    {
                        payments.AmountDosC = entry.AmountDosC * -1;
                        payments.AmountDocC = entry.AmountDocC * -1;
                        break;
                    }
                }
            }
            return payments;
        }

        /// <summary>
        /// True when the entry's book or origin book is an invoice book according to InvoiceBook.
        /// When the entry ticks another one, it is also true if that entry, booked up to DateAPAR,
        /// is in such a book. The queries run on _connection2 because the caller is still reading
        /// from _connection.
        /// </summary>
        private bool IsInvoice(string book, string bookorg, string ticksysnum)
        {
            using(PsqlCommand cmd = _connection2.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                if (InvoiceBook(book, bookorg))
                {
                    return true;
                }
                if (ticksysnum != "0")
                {
                    cmd.CommandText = $"select book, bookorg from ENT{Selection.General.YearPeriodFirst.Year} where sysnum = ? and BookDate <= {GetDateString(Selection.General.DateAPAR)}";
                    cmd.Parameters.Add(new PsqlParameter("sysnum", ticksysnum));
                    using (PsqlDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            if (InvoiceBook(Convert.ToString(rdr["Book"]), Convert.ToString(rdr["BookOrg"])))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// A non-empty origin book replaces the book. The method returns true as soon as BOO has
        /// any row for that book with a booktype other than '4', and runs one query per call
        /// without caching.
        /// </summary>
        private bool InvoiceBook(string book, string bookorg)
        {
            if (!String.IsNullOrEmpty(bookorg))
            {
                book = bookorg;
            }

            using(PsqlCommand cmd = _connection2.CreateCommand())
            {

                cmd.CommandTimeout = 1200;
                cmd.CommandText = "select * from BOO where book = ? and booktype != '4' ";
                cmd.Parameters.Add(new PsqlParameter("book", book));
                using(PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while(rdr.Read())
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Receivable counterpart of ReadAccountsPayable. It makes the same two passes over
        /// ASL&lt;year&gt; and the customer entries in ENT&lt;year&gt;, using CstNum, the customer
        /// prefix and _baseNumberCst, and keeps amounts with their stored sign.
        /// </summary>
        public IEnumerable<AccountReceivable> ReadAccountsReceivable()
        {
            if (!TableExists("ASL" + Selection.General.YearPeriodFirst.Year))
            {
                yield break;
            }
            _connection.Open();
            _connection2.Open();
            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                cmd.CommandText = $@"select Book, {Selection.General.YearPeriodFirst.Year} as FinYear, AccYear, DocDate, DocNum, CstNum, Remark, Currency,
                                  (BaseVat1DocC + BaseVat2DocC + BaseVat3DocC + BaseVat4DocC + BaseVat5DocC + BaseVat6DocC + BaseCoPartDocC + BaseIcGoodsDocC + BaseIcAssmDistDocC
                                    + BaseExportDocC + BaseIcServicesDocC + BaseReserve2DocC + BaseForeignVatDocC + BaseNotSubmitDocC) As BaseAmount,
                                  (VatDueNormDocC + VatDueResDocC + VatDedNormDocC + VatDedResDocC) As VatAmount,
                                  TotalDocC, Rate, TotalDosC, OpenDocC, OpenDosC, BaseFinDiscountDocC, ExpDate, BookDate, CreUsr from ASL{Selection.General.YearPeriodFirst.Year} where BookDate <= {GetDateString(Selection.General.DateAPAR)} 
                                 ";
                using (PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // e.g. CstNum 57 with base 400000000000 looks for later payments on
                        // account 400000000057.
                        var outofRangePayment = OutOfRangePayments(_baseNumberCst, Convert.ToInt32(rdr["CstNum"].ToString().Trim()), Convert.ToString(rdr["DocNum"]));
                        if (Convert.ToDecimal(rdr["OpenDosC"]) + outofRangePayment.AmountDosC != 0)
                        {
                            var ar = new AccountReceivable
                            {
                                DebtorID = Convert.ToString(rdr["CstNum"].ToString().Trim()),
                                Description = Convert.ToString(rdr["Remark"]),
                                InvoiceNumber = Convert.ToString(Convert.ToInt32(rdr["AccYear"]) * 1000000 + Convert.ToInt32(rdr["DocNum"])),
                                InvoiceDueDate = Convert.ToDateTime(rdr["ExpDate"]),
                                InvoiceDate = Convert.ToDateTime(rdr["DocDate"]),
                                FinancialYear = Convert.ToInt16(rdr["FinYear"]),
                                InvoiceAmount = Convert.ToDecimal(rdr["TotalDosC"]),
                                InvoiceOpenAmount = Convert.ToDecimal(rdr["OpenDosC"]) + outofRangePayment.AmountDosC,
                                CurrencyCode = Convert.ToString(rdr["Currency"]),
                                CurrencyInvoiceAmount = Convert.ToDecimal(rdr["TotalDocC"]),
                                CurrencyInvoiceOpenAmount = Convert.ToDecimal(rdr["OpenDocC"]) + outofRangePayment.AmountDocC,
                                CurrencyInvoiceVatAmount = Convert.ToDecimal(rdr["VatAmount"]),
                                UserID = Convert.ToString(rdr["CreUsr"])
                            };

                            // Same VAT rule as for payables, without negation: with a rate other
                            // than 1, VAT is TotalDosC minus (BaseAmount + BaseFinDiscountDocC) *
                            // Rate.
                            if (Convert.ToDecimal(rdr["Rate"]) == 1)
                            {
                                ar.InvoiceVatAmount = Convert.ToDecimal(rdr["VatAmount"]);
                            }
                            else
                            {
                                decimal totalAmount = Convert.ToDecimal(rdr["TotalDosC"]);
                                decimal nettAmount = Convert.ToDecimal(rdr["BaseAmount"]) * Convert.ToDecimal(rdr["Rate"]) + Convert.ToDecimal(rdr["BaseFinDiscountDocC"]) * Convert.ToDecimal(rdr["Rate"]);
                                ar.InvoiceVatAmount = totalAmount - nettAmount;
                            }
                            ar.FinancialPeriod = GetPeriodNumber(Convert.ToDateTime(rdr["BookDate"]), Convert.ToInt32(rdr["AccYear"]));
                            yield return ar;
                        }
                    }
                }
            }

            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                // Same filter as the second payables pass, applied to customer accounts.
                cmd.CommandText = $@"SELECT SysNum, TickSysNum, DocNum, DocNumOrg, AmountDocC, AmountDosC, OpenDetC, OpenDosC, Book, BookDate, DocDate, Account, Remark, DocNumOrg, BookOrg, BookType, CreUsr, TickStatus FROM ENT{Selection.General.YearPeriodFirst.Year}
                                  WHERE Account LIKE ? AND BookType > 2 AND BookDate <= {GetDateString(Selection.General.DateAPAR)} and TickSysNum = 0
                                 ";
                cmd.Parameters.Add(new PsqlParameter("customerPrefix", _customerPrefix + "%"));
                using (PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        if (IsInvoice(Convert.ToString(rdr["Book"]), Convert.ToString(rdr["BookOrg"]), Convert.ToString(rdr["TickSysNum"])))
                        {
                            continue;
                        }
                        decimal amountDos = Convert.ToDecimal(rdr["AmountDosC"]);
                        decimal amountDoc = Convert.ToDecimal(rdr["AmountDocC"]);
                        var openPayment = OpenPaymentsAmount(Convert.ToInt32(rdr["SysNum"].ToString().Trim()));
                        decimal openDos = amountDos - openPayment.AmountDosC;
                        decimal openDoc = amountDoc - openPayment.AmountDocC;
                        if (openDos == 0)
                        {
                            continue;
                        }
                        long ledgerAccountId = Convert.ToInt64(rdr["Account"]);
                        // Accounts below the customer base are skipped; for the rest DebtorID is
                        // the account minus the base.
                        if (ledgerAccountId < _baseNumberCst)
                        {
                            continue;
                        }

                        AccountReceivable ar = new AccountReceivable
                        {
                            DebtorID = Convert.ToString(ledgerAccountId - _baseNumberCst),
                            Description = Convert.ToString(rdr["Remark"]),
                            InvoiceNumber = Convert.ToString(rdr["DocNum"]),
                            InvoiceDueDate = Convert.ToDateTime(rdr["DocDate"]),
                            InvoiceDate = Convert.ToDateTime(rdr["DocDate"]),
                            FinancialYear = Selection.General.YearPeriodFirst.Year,
                            CurrencyCode = _currency,
                            UserID = Convert.ToString(rdr["CreUsr"]),
                            InvoiceAmount = amountDos,
                            CurrencyInvoiceAmount = amountDoc,
                        };
                        // An entry with TickStatus 0 and no tick totals is open for its full
                        // amount; otherwise the amount net of ticks is used.
                        if (Convert.ToInt32(rdr["TickStatus"]) == 0 && openPayment.AmountDosC == 0)
                        {
                            ar.InvoiceOpenAmount = Convert.ToDecimal(rdr["AmountDosC"]);
                            ar.CurrencyInvoiceOpenAmount = Convert.ToDecimal(rdr["AmountDocC"]);
                        }
                        else
                        {
                            ar.InvoiceOpenAmount = openDos;
                            ar.CurrencyInvoiceOpenAmount = openDoc;
                        }
                        ar.FinancialPeriod = GetPeriodNumber(Convert.ToDateTime(rdr["BookDate"]), Convert.ToString(rdr["Book"]), Convert.ToString(rdr["DocNum"])); 
                        yield return ar;
                    }
                }
            }
            _connection.Close();
            _connection2.Close();
        }

        /// <summary>
        /// Yields supplier ledger entries for the selected accounting year. First come invoices
        /// from APR&lt;year&gt; whose booking date falls in a regular period. Then come tick
        /// entries on supplier accounts from ENT&lt;year&gt;, as partial payments linked to the
        /// invoice they tick.
        /// </summary>
        public IEnumerable<CreditorEntry> ReadCreditorEntries()
        {
            if (!TableExists("APR" + Selection.General.YearPeriodFirst.Year))
            {
                yield break;
            }

            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                _connection2.Open();
                cmd.CommandText = $@"select Book, {Selection.General.YearPeriodFirst.Year} as FinYear, AccYear, BookDate, DocDate, DocNum, SupNum, Remark, 
                                  (BaseNormalDocC + BaseCoPartRealDocC + BaseCoPartOtherDocC + BaseIcGoodsDocC + BaseIcAssmDistDocC + BaseImportDisplDocC + BaseImportOtherDocC + BaseIcServicesDocC 
                                    + BaseReserve2DocC + BaseNonDeductVatDocC + BaseForeignVatDocC + BaseNotSubmitDocC) As BaseAmount,
                                  (VatDedInvNormDocC + VatDedInvResDocC + VatDueInvCoPartDocC + VatDueInvIcDocC + VatDueInvDispDocC + VatDueInvResDocC + VatDueCreNormDocC + VatDueCreResDocC 
                                    + VatDedCreNormDocC + VatDedCreResDocC) As VatAmount, 
                                  TotalDocC, Rate, TotalDosC, BaseFinDiscountDocC, ExpDate, CreUsr from APR{Selection.General.YearPeriodFirst.Year} WHERE AccYear = {Selection.General.YearPeriodFirst.Year}";
                using (PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while(rdr.Read())
                    {
                        // Invoices whose booking date matches no regular period (result 0) are
                        // skipped.
                        if(GetPeriodNumber(Convert.ToDateTime(rdr["BookDate"]), Convert.ToInt32(rdr["AccYear"])) > 0)
                        { 
                           var ce = new CreditorEntry
                           {
                                CreditorID = Convert.ToString(rdr["SupNum"].ToString().Trim()),
                                JournalID = Convert.ToString(rdr["Book"].ToString().Trim()) + "-1",
                                Description = Convert.ToString(rdr["Remark"]),
                                InvoiceNumber = Convert.ToString(Convert.ToInt32(rdr["AccYear"]) * 1000000 + Convert.ToInt32(rdr["DocNum"])),
                                EntryDate = Convert.ToDateTime(rdr["BookDate"]),
                                DueDate = Convert.ToDateTime(rdr["ExpDate"]),
                                InvoiceDate = Convert.ToDateTime(rdr["DocDate"]),
                                FinancialYear = Convert.ToInt16(rdr["FinYear"]),
                                Type = CreditorDebtorEntryType.Invoice,
                                UserID = Convert.ToString(rdr["CreUsr"])
                            };

                            // With rate 1 the document-currency fields are used. Otherwise the
                            // total comes from TotalDosC, the base and discount are converted with
                            // Rate, and VAT is the remainder. E.g. base 40, discount 5, rate 2 and
                            // TotalDosC 110 give nett 90 (discount included), reduction 10 and VAT
                            // 20.
                            if (Convert.ToDecimal(rdr["Rate"]) == 1)
                            {
                                ce.TotalAmount = Convert.ToDecimal(rdr["TotalDocC"]);
                                ce.NettAmount = Convert.ToDecimal(rdr["BaseAmount"]) + Convert.ToDecimal(rdr["BaseFinDiscountDocC"]);
                                ce.ReductionAmount = Convert.ToDecimal(rdr["BaseFinDiscountDocC"]);
                                ce.VatAmount = Convert.ToDecimal(rdr["VatAmount"]);
                            }
                            else
                            {
                                ce.TotalAmount = Convert.ToDecimal(rdr["TotalDosC"]);
                                ce.NettAmount = Convert.ToDecimal(rdr["BaseAmount"]) * Convert.ToDecimal(rdr["Rate"]) + Convert.ToDecimal(rdr["BaseFinDiscountDocC"]) * Convert.ToDecimal(rdr["Rate"]);
                                ce.ReductionAmount = Convert.ToDecimal(rdr["BaseFinDiscountDocC"]) * Convert.ToDecimal(rdr["Rate"]);
                                ce.VatAmount = ce.TotalAmount - ce.NettAmount; 
                            }
                            ce.FinancialPeriod = GetPeriodNumber(ce.EntryDate, Convert.ToInt32(rdr["AccYear"]));
                            yield return ce;
                        }                        
                    }
                }
            }

            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                string smallGreat;
                // Limits the scan to the supplier account range. When customer accounts start
                // above the supplier base they are cut off at _baseNumberCst; otherwise everything
                // from _baseNumberSup up is read and the prefix test below filters it.
                if (_baseNumberCst > _baseNumberSup)
                {
                    smallGreat = $" WHERE Account >= {_baseNumberSup} AND Account < {_baseNumberCst}";
                }
                else
                {
                    smallGreat = $" WHERE Account >= {_baseNumberSup}";
                }


                // TickSysNum > 0 with an empty BookOrg selects entries that tick another entry and
                // have no origin book; the selected year is returned under the alias AccYear.
                cmd.CommandText = $@"select Book, {Selection.General.YearPeriodFirst.Year} as AccYear, BookDate, DocDate, DocNum, Account, Remark,
                                  AmountDocC, AmountDosC, CreUsr, DocNumOrg, BookOrg, BookType, TickSysNum
                                  from ENT{Selection.General.YearPeriodFirst.Year}{smallGreat} AND TickSysNum > 0 AND BookOrg = ''";


                using (PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        long ledgerAccountId = Convert.ToInt64(rdr["Account"]);
                        // The prefix test drops accounts in the range that start with a different
                        // prefix.
                        if (Convert.ToString(rdr["Account"]).StartsWith(_supplierPrefix) && ledgerAccountId >= _baseNumberSup)
                        {
                            string creditorId = Convert.ToString(ledgerAccountId - _baseNumberSup);
                            // The invoice number comes from the ticked entry through
                            // _invoiceNumbers and is empty when that entry was not cached.
                            string invoiceNumber = GetInvoiceNumber(Convert.ToInt64(rdr["TickSysNum"]), Convert.ToString(rdr["Account"]));
                            var ce = new CreditorEntry
                            {
                                CreditorID = creditorId,
                                JournalID = Convert.ToString(rdr["Book"].ToString().Trim()) + "-" + Convert.ToString(rdr["BookType"]),
                                Description = Convert.ToString(rdr["Remark"]),
                                InvoiceNumber = invoiceNumber,
                                EntryDate = Convert.ToDateTime(rdr["BookDate"]),
                                DueDate = Convert.ToDateTime(rdr["BookDate"]),
                                InvoiceDate = Convert.ToDateTime(rdr["DocDate"]),
                                FinancialYear = Convert.ToInt16(rdr["AccYear"]),
                                Type = CreditorDebtorEntryType.PartialPayment,
                                UserID = Convert.ToString(rdr["CreUsr"]),
                                TotalAmount = Convert.ToDecimal(rdr["AmountDosC"]),
                                NettAmount = Convert.ToDecimal(rdr["AmountDosC"]),
                                ReductionAmount = 0,
                                VatAmount = 0
                            };
                            ce.FinancialPeriod = GetPeriodNumber(Convert.ToDateTime(rdr["BookDate"]), Convert.ToString(rdr["Book"]), Convert.ToString(rdr["DocNum"]));
                            yield return ce;
                        }
                    }
                }
            }
            _connection.Close();
            _connection2.Close();
        }

        /// <summary>
        /// Yields suppliers from SUP, reading only records with SubNumber 0.
        /// </summary>
        public IEnumerable<Creditor> ReadCreditors()
        {
            if (!TableExists("SUP"))
            {
                yield break;
            }
            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                cmd.CommandText = $@"Select  Number, Name, Street, City, PostalCode, Tel1, Tel2, Tel3, Tel4, TelType1, TelType2, TelType3, TelType4, Email, VatNum, 
                                            CreDate, WWW, CountryName, BankAccount1, BankAccount2, ExpTerm From SUP where SubNumber = 0";
                using (PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var c = new Creditor
                        {
                            ID = Convert.ToString(rdr["Number"].ToString().Trim()),
                            BankAccount = {Convert.ToString(rdr["BankAccount1"]),Convert.ToString(rdr["BankAccount2"])},
                            CompanyName = Convert.ToString(rdr["Name"]),
                            StreetAddress = new Address { Street = Convert.ToString(rdr["Street"]), PostalCode = Convert.ToString(rdr["PostalCode"]), City = Convert.ToString(rdr["City"]), Country = Convert.ToString(rdr["CountryName"]) },
                            Email = Convert.ToString(rdr["Email"]),
                            Website = Convert.ToString(rdr["WWW"]),
                            VATVerificationDate = Convert.ToDateTime(rdr["CreDate"]),
                            VATNumber = Convert.ToString(rdr["VatNum"]),
                            TermsOfPayment = Convert.ToString(rdr["ExpTerm"])
                        };

                        // Scans the four phone slots in order: the first number of type 9 or 10
                        // becomes Telephone and the first of type 0 or 1 becomes Fax, and slots of
                        // other types or with empty numbers are ignored.
                        for (int i = 1; i < 5; i++)
                        {
                            if (!string.IsNullOrEmpty(Convert.ToString(rdr[$"Tel{i}"])))
                            {
                                if ((Convert.ToInt16(rdr[$"TelType{i}"]) == 9 || Convert.ToInt16(rdr[$"TelType{i}"]) == 10) && string.IsNullOrEmpty(c.Telephone))
                                {
                                    c.Telephone = Convert.ToString(rdr[$"Tel{i}"]);
                                }
                                if ((Convert.ToInt16(rdr[$"TelType{i}"]) == 0 || Convert.ToInt16(rdr[$"TelType{i}"]) == 1) && string.IsNullOrEmpty(c.Fax))
                                {
                                    c.Fax = Convert.ToString(rdr[$"Tel{i}"]);
                                }
                            }
                        }
                        yield return c;
                    }
                }
                _connection.Close();
            }
        }

        /// <summary>
        /// Customer counterpart of ReadCreditorEntries: sales invoices from ASL&lt;year&gt; of the
        /// selected accounting year, then tick entries on customer accounts from ENT&lt;year&gt; as
        /// partial payments.
        /// </summary>
        public IEnumerable<DebtorEntry> ReadDebtorEntries()
        {
            if (!TableExists("ASL" + Selection.General.YearPeriodFirst.Year))
            {
                yield break;
            }            
            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                _connection2.Open();
                cmd.CommandText = $@"select Book, {Selection.General.YearPeriodFirst.Year} as FinYear, AccYear, BookDate, DocDate, DocNum, CstNum, Remark,
                                  (BaseVat1DocC + BaseVat2DocC + BaseVat3DocC + BaseVat4DocC + BaseVat5DocC + BaseVat6DocC + BaseCoPartDocC + BaseIcGoodsDocC + BaseIcAssmDistDocC
                                    + BaseExportDocC + BaseIcServicesDocC + BaseReserve2DocC + BaseForeignVatDocC + BaseNotSubmitDocC) As BaseAmount,
                                  (VatDueNormDocC + VatDueResDocC + VatDedNormDocC + VatDedResDocC) As VatAmount,
                                    TotalDocC, Rate, TotalDosC, BaseFinDiscountDocC, ExpDate, CreUsr from ASL{Selection.General.YearPeriodFirst.Year} WHERE AccYear = {Selection.General.YearPeriodFirst.Year}";
                using (PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        if(GetPeriodNumber(Convert.ToDateTime(rdr["BookDate"]), Convert.ToInt32(rdr["AccYear"])) > 0)
                        { 
                           var de = new DebtorEntry
                           {
                               DebtorID = Convert.ToString(rdr["CstNum"].ToString().Trim()),
                               JournalID = Convert.ToString(rdr["Book"].ToString().Trim()) + "-2",
                               Description = Convert.ToString(rdr["Remark"]),
                               InvoiceNumber = Convert.ToString(Convert.ToInt32(rdr["AccYear"]) * 1000000 + Convert.ToInt32(rdr["DocNum"])),
                               EntryDate = Convert.ToDateTime(rdr["BookDate"]),
                               DueDate = Convert.ToDateTime(rdr["ExpDate"]),
                               InvoiceDate = Convert.ToDateTime(rdr["DocDate"]),
                               FinancialYear = Convert.ToInt16(rdr["FinYear"]),
                               Type = CreditorDebtorEntryType.Invoice,
                               UserID = Convert.ToString(rdr["CreUsr"])
                            };
                            // With rate 1 the document-currency fields are used; otherwise the
                            // total comes from TotalDosC, the base and discount are converted with
                            // Rate, and VAT is the remainder.
                            if (Convert.ToDecimal(rdr["Rate"]) == 1)
                            {
                                de.TotalAmount = Convert.ToDecimal(rdr["TotalDocC"]);
                                de.NettAmount = Convert.ToDecimal(rdr["BaseAmount"]) + Convert.ToDecimal(rdr["BaseFinDiscountDocC"]);
                                de.ReductionAmount = Convert.ToDecimal(rdr["BaseFinDiscountDocC"]);
                                de.VatAmount = Convert.ToDecimal(rdr["VatAmount"]);
                            }
                            else
                            {
                                de.TotalAmount = Convert.ToDecimal(rdr["TotalDosC"]);
                                de.NettAmount = Convert.ToDecimal(rdr["BaseAmount"]) * Convert.ToDecimal(rdr["Rate"]) + Convert.ToDecimal(rdr["BaseFinDiscountDocC"]) * Convert.ToDecimal(rdr["Rate"]);
                                de.ReductionAmount = Convert.ToDecimal(rdr["BaseFinDiscountDocC"]) * Convert.ToDecimal(rdr["Rate"]);
                                de.VatAmount = de.TotalAmount - de.NettAmount; 
                            }
                            de.FinancialPeriod = GetPeriodNumber(de.EntryDate, Convert.ToInt32(rdr["AccYear"]));
                            yield return de;
                        }                        
                    }
                }
            }
            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                string smallGreat;
                // Mirrors the supplier range: when supplier accounts start above the customer base
                // they are cut off at _baseNumberSup; otherwise everything from _baseNumberCst up
                // is read and filtered by prefix.
                if (_baseNumberSup > _baseNumberCst)
                {
                    smallGreat = $" WHERE Account >= {_baseNumberCst} AND Account < {_baseNumberSup}";
                }
                else
                {
                    smallGreat = $" WHERE Account >= {_baseNumberCst}";
                }


                cmd.CommandText = $@"select Book, {Selection.General.YearPeriodFirst.Year} as AccYear, BookDate, DocDate, DocNum, Account, Remark,
                                  AmountDocC, AmountDosC, CreUsr, DocNumOrg, BookType, TickSysNum
                                  from ENT{Selection.General.YearPeriodFirst.Year}{smallGreat} AND TickSysNum > 0 AND BookOrg = ''";


                using (PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        long ledgerAccountId = Convert.ToInt64(rdr["Account"]);
                        if (Convert.ToString(rdr["Account"]).StartsWith(_customerPrefix) && ledgerAccountId >= _baseNumberCst)
                        {
                            string debtorId = Convert.ToString(ledgerAccountId - _baseNumberCst);
                            // The invoice number comes from the ticked entry through
                            // _invoiceNumbers and is empty when that entry was not cached.
                            string invoiceNumber = GetInvoiceNumber(Convert.ToInt64(rdr["TickSysNum"]), Convert.ToString(rdr["Account"]));
                            var de = new DebtorEntry
                            {
                                DebtorID = debtorId,
                                JournalID = Convert.ToString(rdr["Book"].ToString().Trim()) + "-" + Convert.ToString(rdr["BookType"]),
                                Description = Convert.ToString(rdr["Remark"]),
                                InvoiceNumber = invoiceNumber,
                                EntryDate = Convert.ToDateTime(rdr["BookDate"]),
                                DueDate = Convert.ToDateTime(rdr["BookDate"]),
                                InvoiceDate = Convert.ToDateTime(rdr["DocDate"]),
                                FinancialYear = Convert.ToInt16(rdr["AccYear"]),
                                Type = CreditorDebtorEntryType.PartialPayment,
                                UserID = Convert.ToString(rdr["CreUsr"]),
                                TotalAmount = Convert.ToDecimal(rdr["AmountDosC"]),
                                NettAmount = Convert.ToDecimal(rdr["AmountDosC"]),
                                ReductionAmount = 0,
                                VatAmount = 0
                            };
                            de.FinancialPeriod = GetPeriodNumber(Convert.ToDateTime(rdr["BookDate"]), Convert.ToString(rdr["Book"]), Convert.ToString(rdr["DocNum"]));
                            yield return de;
                        }
                    }
                }
            }
            _connection.Close();
            _connection2.Close();
        }

        /// <summary>
        /// Customer counterpart of ReadCreditors, reading CST records with SubNumber 0 and the same
        /// phone and fax selection.
        /// </summary>
        public IEnumerable<Debtor> ReadDebtors()
        {
            if (!TableExists("CST"))
            {
                yield break;
            }
            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                cmd.CommandText = $@"Select  Number, Name, Street, City, PostalCode, Tel1, Tel2, Tel3, Tel4, TelType1, TelType2, TelType3, TelType4, Email, VatNum, 
                                            CreDate, WWW, CountryName, BankAccount1, BankAccount2, ExpTerm From CST where SubNumber = 0";
                using (PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        var d = new Debtor
                        {
                            ID = Convert.ToString(rdr["Number"].ToString().Trim()),
                            BankAccount = {Convert.ToString(rdr["BankAccount1"]),Convert.ToString(rdr["BankAccount2"])},
                            CompanyName = Convert.ToString(rdr["Name"]),
                            StreetAddress = new Address { Street = Convert.ToString(rdr["Street"]), PostalCode = Convert.ToString(rdr["PostalCode"]), City = Convert.ToString(rdr["City"]), Country = Convert.ToString(rdr["CountryName"]) },
                            Email = Convert.ToString(rdr["Email"]),
                            Website = Convert.ToString(rdr["WWW"]),
                            VATVerificationDate = Convert.ToDateTime(rdr["CreDate"]),
                            VATNumber = Convert.ToString(rdr["VatNum"]),
                            TermsOfPayment = Convert.ToString(rdr["ExpTerm"])
                        };

                        // The first number of type 9 or 10 becomes Telephone and the first of type
                        // 0 or 1 becomes Fax.
                        for (int i = 1; i < 5; i++)
                        {
                            if (!string.IsNullOrEmpty(Convert.ToString(rdr[$"Tel{i}"])))
                            {
                                if ((Convert.ToInt16(rdr[$"TelType{i}"]) == 9 || Convert.ToInt16(rdr[$"TelType{i}"]) == 10) && string.IsNullOrEmpty(d.Telephone))
                                {
                                    d.Telephone = Convert.ToString(rdr[$"Tel{i}"]);
                                }
                                if ((Convert.ToInt16(rdr[$"TelType{i}"]) == 0 || Convert.ToInt16(rdr[$"TelType{i}"]) == 1) && string.IsNullOrEmpty(d.Fax))
                                {
                                    d.Fax = Convert.ToString(rdr[$"Tel{i}"]);
                                }
                            }
                        }
                        yield return d;
                    }
                }
                _connection.Close();
            }
        }

        /// <summary>
        /// Turns every ENT&lt;year&gt; row into one journal entry per dimension line. Rows are
        /// ordered by BookType, DocNum and EntryNum, and three variables carry state from row to
        /// row. In books of type 1 and 2, the EntryNum 0 row sets the invoice number and the row on
        /// a supplier or customer account sets the relation; following lines of the same document
        /// reuse both. Changing the ORDER BY would attach lines to the wrong invoice or relation.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntries()
        {
            if (!TableExists("ENT" + Selection.General.YearPeriodFirst.Year))
            {
                yield break;
            }
            string lastDebtorCreditor = string.Empty;
            string lastInvoice = string.Empty;
            bool itIsDebtor = false;

            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                _connection2.Open();
                cmd.CommandText = string.Format($@"SELECT SysNum, Account, DocNum, DocNumOrg, EntryNum, TickSysNum, Book, BookType, BookOrg, BookDate, CreDate, DocDate,  {Selection.General.YearPeriodFirst.Year} AS FinYear, AccYearOrg,
                    Remark, AmountDosC, IsCredit, CreUsr FROM ENT{Selection.General.YearPeriodFirst.Year} order by BookType, DocNum, EntryNum");
                using (PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                       // Getting Dimensions
                         _dimEntries = GetDimEntries(Convert.ToInt32(rdr["SysNum"]), Convert.ToDecimal(rdr["AmountDosC"]));
                        foreach (var dimEntry in _dimEntries)
                        {
                           
                            string ledgerAccountId = Convert.ToString(rdr["Account"]);
                            // Rows with an empty account produce no entries.
                            if (String.IsNullOrEmpty(ledgerAccountId))
                            {
                                continue;
                            }
                            long ledgerAccountNum = Convert.ToInt64(rdr["Account"]);

                            // A subledger account is replaced by its control account, the bare
                            // prefix, and the relation number is remembered; e.g. 440000000123
                            // becomes ledger account "4400" with creditor 123. If both prefix
                            // tests match, the customer test runs last and wins.
                            if (Convert.ToString(rdr["Account"]).StartsWith(_supplierPrefix) && ledgerAccountNum >= _baseNumberSup)
                            {
                                lastDebtorCreditor = Convert.ToString(ledgerAccountNum - _baseNumberSup);
                                itIsDebtor = false;
                                ledgerAccountId = _supplierPrefix;
                            }
                            if (Convert.ToString(rdr["Account"]).StartsWith(_customerPrefix) && ledgerAccountNum >= _baseNumberCst)
                            {
                                lastDebtorCreditor = Convert.ToString(ledgerAccountNum - _baseNumberCst);
                                itIsDebtor = true;
                                ledgerAccountId = _customerPrefix;
                            }
                            bool itIsInvoice = false;
                            if (Convert.ToString(rdr["BookType"]) == "1" || Convert.ToString(rdr["BookType"]) == "2")
                            {
                                itIsInvoice = true;
                                // The EntryNum 0 line sets the invoice number from FinYear and
                                // DocNum, e.g. 2024 and 57 give "2024000057".
                                if (Convert.ToString(rdr["EntryNum"]) == "0")
                                {
                                    lastInvoice = Convert.ToString(Convert.ToInt32(rdr["FinYear"]) * 1000000 + Convert.ToInt32(rdr["DocNum"]));
                                }
                            }
                            bool isCredit = Convert.ToBoolean(rdr["IsCredit"]);
                            string id = Convert.ToString(rdr["DocNum"]);
                            var je = new JournalEntry
                            {
                                ID = id,
                                JournalID = Convert.ToString(rdr["Book"]) + "-" + Convert.ToString(rdr["BookType"]),
                                LedgerAccountID = ledgerAccountId,
                                Description = Convert.ToString(rdr["Remark"]),
                                EntryDate = Convert.ToDateTime(rdr["CreDate"]),
                                EffectiveDate = Convert.ToDateTime(rdr["BookDate"]),
                                DocumentDate = Convert.ToDateTime(rdr["DocDate"]),
                                UserID = Convert.ToString(rdr["CreUsr"]),
                                VATAmount = 0,
                                FinancialYear = Convert.ToInt16(rdr["FinYear"])
                            };

                            if (Selection.Entities.HasFlag(EntityType.JournalEntryDimension))
                            {
                                // The dimension value is empty when the row had no ACN lines.
                                je.Dimensions.Add(new JournalEntryDimension { Dimension = 1, Description = "Global Dimension 1 Code", Value = dimEntry.Dimension, ID = dimEntry.Dimension });
                            }
                            // Credit rows take the negated line amount as CreditAmount; debit rows
                            // take it as it is.
                            if (isCredit)
                            {
                                je.DebitAmount = 0;
                                je.CreditAmount = dimEntry.Amount * -1;
                            }
                            else
                            {
                                je.CreditAmount = 0;
                                je.DebitAmount = dimEntry.Amount;
                            }
                            je.FinancialPeriod = GetPeriodNumber(je.EffectiveDate, Convert.ToString(rdr["Book"]), Convert.ToString(rdr["DocNum"]));

                            // Lines of purchase and sales books take their relation and invoice
                            // number from the values carried over from earlier rows.
                            if (itIsInvoice)
                            {
                                if (itIsDebtor)
                                {
                                    je.DebtorID = lastDebtorCreditor;

                                }
                                else
                                {
                                    je.CreditorID = lastDebtorCreditor;
                                }
                                je.InvoiceNumber = lastInvoice;
                            }
                            else
                            {
                                // In other books only customer and supplier lines get a relation.
                                // A tick entry without an origin book gets the ticked invoice's
                                // number; other lines get AccYearOrg and DocNumOrg when DocNumOrg
                                // is set, else FinYear and DocNum. LedgerAccountID already holds
                                // the bare prefix here, so StartsWith passes and the range test
                                // decides.
                                if (je.LedgerAccountID.StartsWith(_supplierPrefix) && ledgerAccountNum >= _baseNumberSup)
                                {
                                    je.CreditorID = Convert.ToString(ledgerAccountNum - _baseNumberSup);
                                    if (Convert.ToUInt64(rdr["TickSysNum"]) > 0 && String.IsNullOrEmpty(Convert.ToString(rdr["BookOrg"])))
                                    {
                                        je.InvoiceNumber = GetInvoiceNumber(Convert.ToInt64(rdr["TickSysNum"]), Convert.ToString(rdr["Account"]));
                                    }
                                    else
                                    {
                                        if (Convert.ToUInt64(rdr["DocNumOrg"]) != 0)
                                        {
                                            je.InvoiceNumber = Convert.ToString(Convert.ToInt32(rdr["AccYearOrg"]) * 1000000 + Convert.ToInt32(rdr["DocNumOrg"]));
                                        }
                                        else
                                        {
                                            je.InvoiceNumber = Convert.ToString(Convert.ToInt32(rdr["FinYear"]) * 1000000 + Convert.ToInt32(rdr["DocNum"]));
                                        }
                                    }
                                }
                                else if (je.LedgerAccountID.StartsWith(_customerPrefix) && ledgerAccountNum >= _baseNumberCst)
                                {
                                    je.DebtorID = Convert.ToString(ledgerAccountNum - _baseNumberCst);
                                    if (Convert.ToUInt64(rdr["TickSysNum"]) > 0 && String.IsNullOrEmpty(Convert.ToString(rdr["BookOrg"])))
                                    {
                                        je.InvoiceNumber = GetInvoiceNumber(Convert.ToInt64(rdr["TickSysNum"]), Convert.ToString(rdr["Account"]));
                                    }
                                    else
                                    {
                                        if (Convert.ToUInt64(rdr["DocNumOrg"]) != 0)
                                        {
                                            je.InvoiceNumber = Convert.ToString(Convert.ToInt32(rdr["AccYearOrg"]) * 1000000 + Convert.ToInt32(rdr["DocNumOrg"]));
                                        }
                                        else
                                        {
                                            je.InvoiceNumber = Convert.ToString(Convert.ToInt32(rdr["FinYear"]) * 1000000 + Convert.ToInt32(rdr["DocNum"]));
                                        }
                                    }
                                }
                            }

                            yield return je;
                        }
                    }
                }
                _connection.Close();
                _connection2.Close();
            }
        }

        /// <summary>
        /// Returns the ACN lines of one entry, or a single undimensioned line with the entry's
        /// amount. E.g. an entry of 100 with ACN lines (A, 60), (B, 40), (C, 0) gives lines of 60
        /// and 40, and an entry with no ACN lines gives one line of 100. The scan over
        /// _yearDimEntries is linear and runs for every ENT row.
        /// </summary>
        private List<DimEntry> GetDimEntries (int sysnum, decimal amount)
        {
            var dimEntries = new List<DimEntry>();
            int dimCount = 0;
            if (_yearDimEntries.Count > 0)
            {
                foreach(var dim in _yearDimEntries)
                {
                    if(dim.EntSysNum == sysnum)
                    {
                        // A zero dimension line is kept only when the entry amount is zero too, so
                        // zero-amount entries still produce lines.
                        if (dim.AmountDosC != 0 || (dim.AmountDosC == 0 && amount == 0))
                        { 
                            DimEntry dimEntry = new DimEntry
                            {
                                Dimension = dim.AnaAccount,
                                Amount = dim.AmountDosC
                            };
                            dimEntries.Add(dimEntry);
                            dimCount++;
                        }
                    }
                }
            }
            // Fallback when no line was kept, which also covers a run without dimensions.
            if(dimCount == 0)
            {
                DimEntry dimEntry = new DimEntry
                {
                    Dimension = string.Empty,
                    Amount = amount
                };
                dimEntries.Add(dimEntry);
            }
            return dimEntries;
        }
        
        /// <summary>
        /// Returns the first cached invoice number with this SysNum and account, or an empty
        /// string.
        /// </summary>
        private string GetInvoiceNumber(long sysnum, string account)
        {
            string invoiceNumber = string.Empty;
            if(_invoiceNumbers.Count > 0)
            {
                foreach(var invoice in _invoiceNumbers)
                {
                    if(invoice.Sysnum == sysnum && invoice.Account == account)
                    {
                        return invoice.DocNum;
                    }
                }
            }
            return invoiceNumber;
        }

        /// <summary>
        /// Yields the AAC analytic accounts with AnaAccType '1', with the description column chosen
        /// by _language. Dimension is therefore 1 for all of them, the same number
        /// ReadJournalEntries gives its dimension lines.
        /// </summary>
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions()
        {
            if (!TableExists("AAC"))
            {
                yield break;
            }
            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                cmd.CommandText = $@"Select Code, Descr{_language} as Description, AnaAccType From AAC where AnaAccType = '1'";
                using (PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        yield return new JournalEntryDimension
                        {
                            Dimension = Convert.ToInt32(rdr["AnaAccType"]),
                            ID =Convert.ToString(rdr["Code"].ToString().Trim()),
                            Description = Convert.ToString(rdr["Description"])
                        };
                    }
                }
                _connection.Close();
            }
        }

        /// <summary>
        /// Yields journals from BOO, FBK or both. In the union the column names come from the first
        /// SELECT, so FBK's FBookType, Number and SubPrefix are read as Type, Number and Prefix,
        /// and FromType tells the branches apart.
        /// </summary>
        public IEnumerable<Journal> ReadJournals()
        {
            if (!TableExists("BOO") && !TableExists("FBK"))
            {
                yield break;
            }
            using(PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                if (TableExists("BOO"))
                {
                    // BOO descriptions come from Name followed by _language, while FBK rows use
                    // plain Name.
                    cmd.CommandText = @"SELECT  Book, Name" + _language + " as Description, BookType As Type, 0 As Number , 0 as Prefix ,'BOO' as FromType FROM BOO";
                    if (TableExists("FBK"))
                    {
                        cmd.CommandText += @"
                                    union all
                                    SELECT  Book, Name, FBookType, Number, SubPrefix ,'FBK' FROM FBK";
                    }
                }
                else 
                {
                    cmd.CommandText = @"SELECT  Book, Name as Description, FBookType As Type, Number, SubPrefix as Prefix, 'FBK' as FromType FROM FBK";
                }

                using(PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while(rdr.Read())
                    {
                        var j = new Journal
                        {
                            Description = Convert.ToString(rdr["Description"])
                        };
                        string fromtype = Convert.ToString(rdr["FromType"]);
                        string journal = Convert.ToString(rdr["Type"]);
                        string prefix;
                        switch (fromtype)
                        {
                            case "BOO":
                                // BOO journals get "<Book>-<BookType>", the form the entry readers
                                // use for JournalID. Type 1 becomes a purchase journal on the
                                // supplier prefix, type 2 a sales journal on the customer prefix,
                                // and any other type a general journal.
                                j.ID = Convert.ToString(rdr["Book"]) + "-" + Convert.ToString(rdr["Type"]);
                                switch (journal.ToLowerInvariant())
                                {
                                    case "1":
                                        j.Type = JournalType.PurchaseEntry;
                                        j.LedgerAccountID = _supplierPrefix;

                                        break;
                                    case "2":
                                        j.Type = JournalType.SalesEntry;
                                        j.LedgerAccountID = _customerPrefix;
                                        break;
                                    default:
                                        j.Type = JournalType.GeneralJournalEntry;
                                        break;
                                }
                                break;
                            case "FBK":
                                // FBK journals get "-3" and a ledger account built from the prefix
                                // for their FBookType, the sub-prefix and the journal number;
                                // types outside 0 to 3 leave the ledger account unset.
                                j.ID = Convert.ToString(rdr["Book"]) + "-3";
                                j.Type = JournalType.FinancialEntry;
                                prefix = Convert.ToString(rdr["Prefix"]);
                                switch (Convert.ToInt32(rdr["Type"]))
                                {
                                    case 0:
                                        j.LedgerAccountID = GetPrefixedLedgerAccountId(_depositPrefix + prefix, Convert.ToInt32(rdr["Number"]));
                                        break;
                                    case 1:
                                        j.LedgerAccountID = GetPrefixedLedgerAccountId(_bankPrefix + prefix, Convert.ToInt32(rdr["Number"]));
                                        break;
                                    case 2:
                                        j.LedgerAccountID = GetPrefixedLedgerAccountId(_postalChequePrefix + prefix, Convert.ToInt32(rdr["Number"]));
                                        break;
                                    case 3:
                                        j.LedgerAccountID = GetPrefixedLedgerAccountId(_fundsPrefix + prefix, Convert.ToInt32(rdr["Number"]));
                                        break;
                                }
                                break;
                            default:
                                j.Type = JournalType.Unknown;
                                break;
                        }
                        yield return j;
                    }
                }
                _connection.Close();
            }
        }

        /// <summary>
        /// Pads prefix and sub-prefix to seven digits, then adds the number. E.g. prefix "55" and
        /// sub-prefix "0" give "5500000", and number 12 gives "5500012". A combined prefix longer
        /// than seven characters makes Substring throw.
        /// </summary>
        private string GetPrefixedLedgerAccountId(string prefix, int number)
        {
            return Convert.ToString(Convert.ToInt32(prefix + "0000000".Substring(0, 7 - prefix.Length)) + number);
        }

        /// <summary>
        /// Yields ledger accounts from ACC and the FBK financial accounts. OkeCount sums the six
        /// DCR columns, and accounts where it reaches 12 are left out unless their number equals
        /// the customer or supplier prefix. ACC accounts with class sub-group below 2 or equal to 4
        /// are Standard, and all others are Profit. FBK accounts are Standard, with the same IDs
        /// ReadJournals gives their journals.
        /// </summary>
        public IEnumerable<LedgerAccount> ReadLedgerAccounts()
        {
            if (!TableExists("ACC") && !TableExists("FBK"))
            {
                yield break;
            }
            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                if (TableExists("ACC"))
                {
                    // The description column is Descr followed by _language.
                    cmd.CommandText = @"SELECT Number, ClassSubGroup, Descr" + _language + @" as Description, AccType as Type, 0 as Prefix , 'ACC' As FromType,
                        (DCRAprInv +  DCRAprCre +  DCRAslInv +  DCRAslCre +  DCRFinDoc +  DCRSndDoc) as OkeCount
                      FROM ACC";
                    if (TableExists("FBK"))
                    {
                        cmd.CommandText += @"
                        union all 
                        SELECT Number,  0, Name, FBookType, SubPrefix, 'FBK', 0 FROM FBK";
                    }
                }
                else
                {
                  cmd.CommandText = @"SELECT Number,  0 as ClassSubGroup, Name as Description, FBookType as Type, SubPrefix as Prefix, 'FBK'As FromType, 0 as OkeCount FROM FBK";

                }
                using (PsqlDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // FBK rows carry OkeCount 0 and are never skipped.
                        if (Convert.ToInt32(rdr["OkeCount"]) >= 12 && Convert.ToString(rdr["Number"]) != _customerPrefix && Convert.ToString(rdr["Number"]) != _supplierPrefix)
                        {
                            continue;
                        }
                        var l = new LedgerAccount();
                        if (Convert.ToString(rdr["FromType"]) == "ACC")
                        {
                            l.ID = Convert.ToString(rdr["Number"]);
                            l.Description = Convert.ToString(rdr["Description"]);
                            // ClassSubGroup is converted through its string form to a 16-bit
                            // number.
                            var classgroup = Convert.ToInt16(Convert.ToString(rdr["ClassSubGroup"]));
                            if (classgroup < 2 || classgroup == 4)
                            {
                                l.Type = LedgerAccountType.Standard;
                            }
                            else
                            {
                                l.Type = LedgerAccountType.Profit;
                            }
                        }
                        else
                        {
                            l.Description = Convert.ToString(rdr["Description"]);
                            l.Type = LedgerAccountType.Standard;
                            string prefix = Convert.ToString(rdr["Prefix"]);
                            switch (Convert.ToInt32(rdr["Type"]))
                            {
                                case 0:
                                    l.ID = GetPrefixedLedgerAccountId(_depositPrefix + prefix, Convert.ToInt32(rdr["Number"]));
                                    break;
                                case 1:
                                    l.ID = GetPrefixedLedgerAccountId(_bankPrefix + prefix, Convert.ToInt32(rdr["Number"]));
                                    break;
                                case 2:
                                    l.ID = GetPrefixedLedgerAccountId(_postalChequePrefix + prefix, Convert.ToInt32(rdr["Number"]));
                                    break;
                                case 3:
                                    l.ID = GetPrefixedLedgerAccountId(_fundsPrefix + prefix, Convert.ToInt32(rdr["Number"]));
                                    break;
                            }
                        }
                        yield return l;
                    }
                }
                _connection.Close();
            }
        }

        /// <summary>
        /// Yields the period table as new Period objects. Every entry in _periodTable is built with
        /// the selected year, so all of them pass the filter, including period 0 when present.
        /// </summary>
        public IEnumerable<Period> ReadPeriods()
        {
            foreach (var period in _periodTable)
            {
                if (period.FinancialYear == Selection.General.YearPeriodFirst.Year)
                {

                    Period p = new Period
                    {
                        Type = period.Type,
                        FinancialPeriod = period.FinancialPeriod,
                        FinancialYear = period.FinancialYear,
                        Description = period.Description,
                        DateBegin = period.DateBegin,
                        DateEnd = period.DateEnd
                    };
                    yield return p;
                }
            }
        }

        public IEnumerable<TaxCode> ReadTaxCodes()
        {
            yield break;
        }

        public IEnumerable<UserGroup> ReadUserGroups()
        {
            yield break;
        }

        /// <summary>
        /// Collects user names from the creation and update user columns of every listed table that
        /// exists, in one UNION ALL query. Each SELECT is distinct only within itself, so the
        /// sorted result can repeat names, and a row equal to the previous one is skipped. The
        /// comparison uses the untrimmed value, while ID and Name are trimmed.
        /// </summary>
        public IEnumerable<User> ReadUsers()
        {
            var year = Selection.General.YearPeriodFirst.Year;
            var usedTable = new string[] { "AAC", "ACC", "BOO", "FBK", "CST", "SUP", "APR" + year, "ASL" + year, "ENT" + year};
            var union = "";
            using (PsqlCommand cmd = _connection.CreateCommand())
            {
                cmd.CommandTimeout = 1200;
                _connection.Open();
                foreach(var t in usedTable)
                { 
                    if (TableExists(t))
                    {
                        // Update users are taken only when non-empty, and the first existing table
                        // gets no leading " union all ".
                        cmd.CommandText += union + $@"select distinct(CreUsr) as Usr from " + t +" union all select distinct(UpdUsr) from "  +t + " where updusr != ''";
                        union = @" union all ";
                    }
                }
                cmd.CommandText += " order by 1 ";

                 using (PsqlDataReader rdr = cmd.ExecuteReader())
                 {
                    string lastusr = string.Empty;
                    while (rdr.Read())
                    {
                        if(lastusr != Convert.ToString(rdr["Usr"]))
                        {
                            lastusr = Convert.ToString(rdr["Usr"]);
                            var u = new User
                            {
                                ID = Convert.ToString(rdr["Usr"]).Trim(),
                                Name = Convert.ToString(rdr["Usr"]).Trim()
                            };
                            yield return u;
                        }
                    }
                 }
            }
            // Runs only after the caller has enumerated every user.
            _connection.Close();
        }
    }
}
