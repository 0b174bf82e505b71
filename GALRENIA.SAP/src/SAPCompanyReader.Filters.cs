/*
 * Builds the selection criteria that are sent with ERPConnect ReadTable requests, loads company
 * settings from SAP configuration tables, and reads document numbers back from the local SQLite
 * database (LocalDB). The filter methods turn the year, period and date bounds in
 * _selection.General, and the filter strings _filter_BSTAT and _filter_UMSKZ, into criteria text.
 * GetSAPSettings reads T001, T002, TKA02, TBSL and T005 into a new SAPSettings and stores it in
 * _settings, and GetJournalSuffix then reads its posting-key maps, so it needs that call to have
 * run first. The range readers encode each document number with StringToUInt64 through
 * ConvertDocumentToLong and collect the results in a LongRange. The remaining helpers parse
 * amounts and due dates, assemble ReadTable and insert commands, and handle base conversion and
 * padding of strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Text;
using ERPConnect;
using ERPConnect.Utils;
using GALRENIA.SAP;
using GALRENIA.SAP.Properties;
using TALDAVIA.Base;
using TALDAVIA.Base.DynamicSQL;

namespace TALDAVIA.DC
{
    public partial class SAPCompanyReader : ICompanyReader, IDisposable
    {
        /// <summary>
        /// Adds one "BSTAT NE" exclusion criterion for each letter or digit in the filter string,
        /// and skips separators and spaces. For example "A, S" yields two criteria, one for A and
        /// one for S. Each criterion starts with "AND", so the query must already hold at least one
        /// criterion before this call.
        /// </summary>
        internal void AddBSTATFilter(ReadTable query, string _filter_BSTAT)
        {
            foreach (char c in _filter_BSTAT)
            {
                if (char.IsLetterOrDigit(c))
                {
                    query.AddCriteria("AND ( BSTAT NE " + c.SingleQuotes() + " ) ");
                }
            }
        }

        /// <summary>
        /// Works like AddBSTATFilter, but appends the exclusions to the table's WhereClause text
        /// instead of its criteria list, so the same leading-"AND" precondition applies to that
        /// text.
        /// </summary>
        internal void AddBSTATFilterWhere(ReadTable table, string _filter_BSTAT)
        {
            foreach (char c in _filter_BSTAT)
            {
                if (char.IsLetterOrDigit(c))
                {
                    table.WhereClause += "AND ( BSTAT NE " + c.SingleQuotes() + " ) ";
                }
            }
        }
        
        /// <summary>
        /// Wraps the fiscal year/period condition, and the posting-date condition when UseDate is
        /// set, in a single "AND ( ... )" group. The result has the form AND ( (year/period) AND
        /// (BUDAT range) ).
        /// </summary>
        internal void AddDateFilter(ReadTable query)
        {
            query.AddCriteria("AND ( ");

            foreach (string s in CreateYearPeriodFilter())
            {
                query.AddCriteria(s);
            }

            if (_selection.General.UseDate)
            {
                query.AddCriteria(" AND ");
                foreach (string s in CreateDateFilter())
                {
                    query.AddCriteria(s);
                }
            }

            query.AddCriteria(" )");
        }

        /// <summary>
        /// Reads the _filter_UMSKZ field, unlike AddUMSKZFilterWhere, whose parameter of the same
        /// name hides that field.
        /// </summary>
        internal void AddUMSKZFilter(ReadTable query)
        {
            foreach (char c in _filter_UMSKZ)
            {
                if (char.IsLetterOrDigit(c))
                {
                    query.AddCriteria("AND ( UMSKZ NE " + c.SingleQuotes() + " ) ");
                }
            }
        }

        internal void AddUMSKZFilterWhere(ReadTable table, string _filter_UMSKZ)
        {
            foreach (char c in _filter_UMSKZ)
            {
                if (char.IsLetterOrDigit(c))
                {
                    table.WhereClause += "AND ( UMSKZ NE " + c.SingleQuotes() + " ) ";
                }
            }
        }
        
        /// <summary>
        /// Builds a comma-separated list of quoted characters from the letters and digits in
        /// _filter_BSTAT, for use in SQLite text. For example "A; S" gives 'A','S'. If the filter
        /// holds no letters or digits, the result is an empty string.
        /// </summary>
        internal string GetBstatFilterForSqlite()
        {
            string filter = string.Empty;
            int i = 0;
            foreach (char c in _filter_BSTAT)
            {
                if (char.IsLetterOrDigit(c))
                {
                    // The counter i counts only characters that were kept, so a comma is placed
                    // before every entry except the first. Skipped separators therefore never
                    // produce an empty slot.
                    filter += i > 0 ? ",'" + c.ToString() + "'" : "'" + c.ToString() + "'";
                    i++;
                }
            }

            return filter;
        }

        /// <summary>
        /// Same construction as GetBstatFilterForSqlite, applied to _filter_UMSKZ.
        /// </summary>
        internal string GetUmskzFilterForSqlite()
        {
            string filter = string.Empty;
            int i = 0;
            foreach (char c in _filter_UMSKZ)
            {
                if (char.IsLetterOrDigit(c))
                {
                    filter += i > 0 ? ",'" + c.ToString() + "'" : "'" + c.ToString() + "'";
                    i++;
                }
            }

            return filter;
        }

        /// <summary>
        /// Wraps the fiscal-year-only condition in "AND ( ... )". Unlike AddDateFilter, it ignores
        /// periods and posting dates.
        /// </summary>
        internal void AddYearFilter(ReadTable query)
        {
            query.AddCriteria("AND ( ");

            foreach (string s in CreateYearFilter())
            {
                query.AddCriteria(s);
            }

            query.AddCriteria(" )");
        }

        internal void AddYearPeriodFilter(ReadTable query)
        {
            query.AddCriteria("AND ( ");

            foreach (string s in CreateYearPeriodFilter())
            {
                query.AddCriteria(s);
            }

            query.AddCriteria(" )");
        }

        /// <summary>
        /// Formats both bounds as yyyyMMdd text, so BUDAT is compared as a string, and both ends
        /// are inclusive.
        /// </summary>
        internal IList<string> CreateDateFilter()
        {
            List<string> filter = new List<string>();
            var dateFirst = _selection.General.DateFirst.ToString("yyyyMMdd").SingleQuotes();
            var dateLast = _selection.General.DateLast.ToString("yyyyMMdd").SingleQuotes();

            filter.Add(" ( BUDAT GE " + dateFirst + " AND BUDAT LE " + dateLast + " ) ");

            return filter;
        }

        /// <summary>
        /// When the first and last years are equal it emits a single equality test. Otherwise it
        /// emits an inclusive GE/LE range on GJAHR.
        /// </summary>
        internal IList<string> CreateYearFilter()
        {
            List<string> filter = new List<string>();
            int firstYear = _selection.General.YearPeriodFirst.Year;
            int lastYear = _selection.General.YearPeriodLast.Year;
            
            if (_selection.General.YearPeriodFirst.Year == _selection.General.YearPeriodLast.Year)
            {
                filter.Add(" ( GJAHR EQ " + firstYear + " ) ");
            }
            else
            {
                filter.Add(" ( GJAHR GE " + firstYear + " AND GJAHR LE " + lastYear + " )");
            }

            return filter;
        }

        /// <summary>
        /// Within a single year the condition keeps periods from firstPeriod to lastPeriod
        /// inclusive; for example periods 3 to 7 give "MONAT GE 3 AND MONAT LE 7". Across years it
        /// ORs three cases: the tail of the first year, the head of the last year, and every whole
        /// year strictly between them. For example, from period 10 of one year to period 2 of the
        /// next, the third clause matches nothing, and only months 10 and up plus months up to 2
        /// are selected.
        /// </summary>
        internal IList<string> CreateYearPeriodFilter()
        {
            List<string> filter = new List<string>();
            int firstYear = _selection.General.YearPeriodFirst.Year;
            int lastYear = _selection.General.YearPeriodLast.Year;
            int firstPeriod = _selection.General.YearPeriodFirst.Period;
            int lastPeriod = _selection.General.YearPeriodLast.Period;

            if (_selection.General.YearPeriodFirst.Year == _selection.General.YearPeriodLast.Year)
            {
                filter.Add(" ( GJAHR EQ " + firstYear + " AND MONAT GE " + firstPeriod + " AND MONAT LE " + lastPeriod + " ) ");
            }
            else
            {
                // The surrounding parentheses keep the three OR'ed cases grouped, so the enclosing
                // "AND ( ... )" does not bind to only part of them.
                filter.Add(" ( ");
                filter.Add(" ( GJAHR EQ " + firstYear + " AND MONAT GE " + firstPeriod + " ) OR");
                filter.Add(" ( GJAHR EQ " + lastYear + " AND MONAT LE " + lastPeriod + " ) OR");
                filter.Add(" ( GJAHR GT " + firstYear + " AND GJAHR LT " + lastYear + " )");
                filter.Add(" ) ");
            }

            return filter;
        }

        /// <summary>
        /// Get list of transaction numbers in BKPF.
        /// </summary>
        internal LongRange GetBELNRRangeFromBKPF(int year, string belnr, int coerce)
        {
            // Reads distinct BELNR values of one fiscal year from the local BKPF table. When belnr
            // is given, values are filtered with an SQLite text comparison (>=), because the
            // parameter is bound as a string.
            var result = new LongRange();

            try
            {
                using (SQLiteCommand command = this.LocalDB.CreateCommand())
                {
                    command.CommandTimeout = 1200;
                    if (string.IsNullOrEmpty(belnr))
                    {
                        command.CommandText = "SELECT DISTINCT BELNR FROM BKPF WHERE GJAHR = @year ORDER BY BELNR";
                        command.Parameters.Add(new SQLiteParameter("year", year));
                    }
                    else
                    {
                        command.CommandText = "SELECT DISTINCT BELNR FROM BKPF WHERE GJAHR = @year AND BELNR >= @belnr ORDER BY BELNR";
                        command.Parameters.Add(new SQLiteParameter("year", year));
                        command.Parameters.Add(new SQLiteParameter("belnr", belnr));
                    }

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // A number that cannot be encoded comes back as -1, and it is left out
                            // of the range rather than stopping the read.
                            long parsedValue = ConvertDocumentToLong(Convert.ToString(reader[0]), true);
                            if (parsedValue != -1)
                                result.Insert(parsedValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including an error opening the reader, is rethrown as SAPException
                // with the year and start number attached as context.
                throw new SAPException(string.Format(Resources.MSG_GET_NUMBER_RANGE_ERROR, "BKPF"), ex, Resources.MSG_ID_NUMBER_RANGE, "Year: " + year + "Belnr: " + belnr);
            }

            return result.Coerce(coerce);
        }

        /// <summary>
        /// Get list of transaction numbers in BSID.
        /// </summary>
        internal LongRange GetBELNRRangeFromBSID()
        {
            // Only rows with an empty UMSKZ are read, and each BELNR is converted with
            // Convert.ToInt64 instead of the base encoding used by the other range readers. A
            // non-numeric number therefore throws and is reported as a list error.
            LongRange result = new LongRange();
            string stage = "Create command";

            try
            {
                using (SQLiteCommand command = this.LocalDB.CreateCommand())
                {
                    command.CommandTimeout = 1200;
                    command.CommandText = "SELECT DISTINCT BELNR FROM BSID WHERE UMSKZ='' ORDER BY BELNR";
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            result.Insert(Convert.ToInt64(reader[0]));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new SAPException(string.Format(Resources.MSG_GET_NUMBER_LIST_ERROR, "BSID"), ex, Resources.MSG_ID_NUMBER_RANGE, stage);
            }

            return result.Coerce();
        }

        /// <summary>
        /// Returns "-" followed by the account-type letter mapped to the posting key, plus "b" when
        /// that key is flagged as a payment key. For example, a key mapped to B that is also in
        /// PostingKeyPayment gives "-Bb". For an unknown key, TryGetValue leaves key at null, and
        /// null is returned.
        /// </summary>
        internal string GetJournalSuffix(string bschl)
        {
            string key;

            if (_settings.PostingKey.TryGetValue(bschl, out key))
            {
                key = "-" + key;

                if (_settings.PostingKeyPayment.ContainsKey(bschl))
                    key += "b";
            }

            return key;
        }

        /// <summary>
        /// Starts from the system temp folder and a fixed file name, then lets the connection
        /// parameters "filename" and "pathname" override them, matched without regard to case. The
        /// chosen path is stored in _local_fn.
        /// </summary>
        internal void GetLocalSettings()
        {
            var path = Path.GetTempPath();
            var file = "import.tmp.db3";

            foreach (IParameter p in this.Company.Connection.Parameters)
            {
                switch (p.Name.ToLowerInvariant())
                {
                    case "filename":
                        file = p.ValueString;
                        break;
                    case "pathname":
                        // A pathname that does not point to an existing directory is ignored, and
                        // the temp folder is kept.
                        if (Directory.Exists(p.ValueString))
                        {
                            path = p.ValueString;
                        }
                        break;
                }
            }
            
            _local_fn = Path.Combine(path, file);
        }

        /// <summary>
        /// Lists distinct PERSNUMBER values from the local USR21 table, sorted by SQLite's text
        /// ordering.
        /// </summary>
        internal IList<string> GetPERSNUMBERfromUSR21()
        {
            List<string> result = new List<string>();
            string stage = "Create command";

            try
            {
                using (SQLiteCommand command = this.LocalDB.CreateCommand())
                {
                    command.CommandTimeout = 1200;
                    command.CommandText = "SELECT DISTINCT PERSNUMBER FROM USR21 ORDER BY PERSNUMBER";

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            result.Add(Convert.ToString(reader[0]));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new SAPException(string.Format(Resources.MSG_GET_NUMBER_LIST_ERROR, "USR21"), ex, Resources.MSG_ID_NUMBER_RANGE, stage);
            }

            return result;
        }

        internal IList<string> GetPROFILEfromUST04()
        {
            List<string> result = new List<string>();
            string stage = "Create command";

            try
            {
                using (SQLiteCommand command = this.LocalDB.CreateCommand())
                {
                    command.CommandTimeout = 1200;
                    command.CommandText = "SELECT DISTINCT PROFILE FROM UST04 ORDER BY PROFILE";

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            result.Add(Convert.ToString(reader[0]));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new SAPException(string.Format(Resources.MSG_GET_NUMBER_LIST_ERROR, "UST04"), ex, Resources.MSG_ID_NUMBER_RANGE, stage);
            }

            return result;
        }

        /// <summary>
        /// Opens a fresh R3Connection for this call; the using block closes it even when a table
        /// read throws. Company.Connection must be a SAPConnection, because the cast result is used
        /// without a check. The router string is placed directly in front of the host name.
        /// </summary>
        internal void GetSAPSettings()
        {
            SAPSettings settings = new SAPSettings();
            SAPConnection connectionInfo = this.Company.Connection as SAPConnection;

            using (R3Connection connection = new R3Connection(connectionInfo.Router + connectionInfo.HostName, connectionInfo.System, connectionInfo.UserName, connectionInfo.Password, connectionInfo.ISOLanguage, connectionInfo.Client))
            {
                connection.Open();

                #region [ Table > T001. Country code and ledger type. ]

                // Only the first row for the company code is used. If no row is found, CountryCode
                // and LedgerType keep the values set by the SAPSettings constructor.
                ReadTable table = new ReadTable(connection) { TableName = "T001" };
                table.AddField("LAND1");
                table.AddField("KTOPL");
                table.AddCriteria("BUKRS EQ " + this.Company.ID.SingleQuotes());

                try
                {
                    table.Run();

                    if (table.Result.Rows.Count > 0)
                    {
                        settings.CountryCode = Convert.ToString(table.Result.Rows[0]["LAND1"]);
                        settings.LedgerType = Convert.ToString(table.Result.Rows[0]["KTOPL"]);
                    }
                }
                catch (Exception ex)
                {
                    var message = new StringBuilder(string.Format(Resources.MSG_READ_TABLE_ERROR, table.TableName));
                    message.AppendFormat(" ({0})", ex.Message);
                    // Each table read wraps its error with the table name, the inner message, a
                    // section-specific message ID, and the first requested field as context.
                    throw new SAPException(message.ToString(), ex, Resources.MSG_ID_COUNTRY_LEDGERTYPE, table.Fields[0].FieldName);
                }

                #endregion

                #region [ Table > T002. Language code. ]

                table = new ReadTable(connection) { TableName = "T002" };
                table.AddField("SPRAS");
                table.AddField("LAISO");

                try
                {
                    table.Run();
                    // Every row is scanned, and the last row whose LAISO equals the connection's
                    // ISO language (ignoring case) sets LanguageCode.
                    foreach (DataRow row in table.Result.Rows)
                    {
                        if (Convert.ToString(row["LAISO"]).Equals(connectionInfo.ISOLanguage, StringComparison.OrdinalIgnoreCase))
                        {
                            settings.LanguageCode = Convert.ToString(row["SPRAS"]);
                        }
                    }
                }
                catch (Exception ex)
                {
                    var message = new StringBuilder(string.Format(Resources.MSG_READ_TABLE_ERROR, table.TableName));
                    message.AppendFormat(" ({0})", ex.Message);
                    throw new SAPException(message.ToString(), ex, Resources.MSG_ID_LANGUAGE, table.Fields[0].FieldName);
                }

                #endregion

                #region [ Table > TKA02. Area code. ]

                table = new ReadTable(connection) { TableName = "TKA02" };
                table.AddField("KOKRS");
                table.AddCriteria("BUKRS EQ " + this.Company.ID.SingleQuotes());

                try
                {
                    table.Run();
                    if (table.Result.Rows.Count > 0)
                    {
                        settings.AreaCode = Convert.ToString(table.Result.Rows[0]["KOKRS"]);
                    }
                }
                catch (Exception ex)
                {
                    var message = new StringBuilder(string.Format(Resources.MSG_READ_TABLE_ERROR, table.TableName));
                    message.AppendFormat(" ({0})", ex.Message);
                    throw new SAPException(message.ToString(), ex, Resources.MSG_ID_AREA_CODE, table.Fields[0].FieldName);
                }

                #endregion

                #region [ Table > TBSL. Posting Keys. ]

                table = new ReadTable(connection) { TableName = "TBSL" };
                table.AddField("BSCHL");
                table.AddField("KOART");
                table.AddField("XZAHL");

                try
                {
                    table.Run();
                    foreach (DataRow row in table.Result.Rows)
                    {
                        string key = Convert.ToString(row["BSCHL"]);
                        string acc = Convert.ToString(row["KOART"]);
                        string payment = Convert.ToString(row["XZAHL"]);

                        string type;

                        // Maps the SAP account type KOART to the single letters later returned by
                        // GetJournalSuffix: A stays A, D becomes B, K becomes C, M becomes D, and
                        // any other value becomes E.
                        switch (acc)
                        {
                            case "A":
                                type = "A";
                                break;

                            case "D":
                                type = "B";
                                break;

                            case "K":
                                type = "C";
                                break;

                            case "M":
                                type = "D";
                                break;

                            default:
                                type = "E";
                                break;
                        }

                        settings.PostingKey.Add(key, type);

                        // Only the exact value "X" marks a payment key; the map is used as a set,
                        // so its value is empty.
                        if (payment.Equals("X"))
                        {
                            settings.PostingKeyPayment[key] = string.Empty;
                        }
                    }
                }
                catch (Exception ex)
                {
                    var message = new StringBuilder(string.Format(Resources.MSG_READ_TABLE_ERROR, table.TableName));
                    message.AppendFormat(" ({0})", ex.Message);
                    throw new SAPException(message.ToString(), ex, Resources.MSG_ID_POSTINGKEY, table.Fields[0].FieldName);
                }

                #endregion

                #region [ Table > T005. Country code. ]

                // This read must come after the T001 read, because its criterion uses the
                // CountryCode filled in there.
                table = new ReadTable(connection) { TableName = "T005" };
                table.AddField("KALSM");
                table.AddCriteria("LAND1 = " + settings.CountryCode.SingleQuotes());

                try
                {
                    table.Run();
                    if (table.Result.Rows.Count > 0)
                    {
                        settings.VatCode = Convert.ToString(table.Result.Rows[0]["KALSM"]);
                    }
                }
                catch (Exception ex)
                {
                    var message = new StringBuilder(string.Format(Resources.MSG_READ_TABLE_ERROR, table.TableName));
                    message.AppendFormat(" ({0})", ex.Message);
                    throw new SAPException(message.ToString(), ex, Resources.MSG_ID_VAT_CODE, table.Fields[0].FieldName);
                }

                #endregion
            }

            // The settings are published only after every read has succeeded. A failure part-way
            // through leaves the previous _settings unchanged.
            _settings = settings;
        }

        /// <summary>
        /// Get list of user names in BKPF.
        /// </summary>
        internal IList<string> GetUSNAMfromBKPF()
        {
            List<string> result = new List<string>();
            string stage = "Create command";

            try
            {
                using (SQLiteCommand command = this.LocalDB.CreateCommand())
                {
                    // Unlike the readers with a fixed stage, this one stores the SQL text in
                    // stage, so the error context shows the statement that failed.
                    command.CommandTimeout = 1200;
                    command.CommandText = "SELECT DISTINCT USNAM FROM BKPF ORDER BY USNAM";
                    stage = command.CommandText;

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                            result.Add(Convert.ToString(reader[0]));
                    }
                }
            }
            catch (Exception ex)
            {
                throw new SAPException(string.Format(Resources.MSG_GET_NUMBER_LIST_ERROR, "BKPF"), ex, Resources.MSG_ID_NUMBER_RANGE, stage);
            }

            return result;
        }

        /// <summary>
        /// Same flow as GetBELNRRangeFromBKPF, on FAGLFLEXA keyed by RYEAR. When docnr is given,
        /// isGreaterOrEqual chooses an inclusive (&gt;=) or exclusive (&gt;) lower bound; when
        /// docnr is empty the flag has no effect.
        /// </summary>
        internal LongRange GetDOCNRRangeFromFAGLFLEXA(int year, string docnr, int coerce, bool isGreaterOrEqual)
        {
            var result = new LongRange();

            try
            {
                using (SQLiteCommand command = this.LocalDB.CreateCommand())
                {
                    command.CommandTimeout = 1200;
                    if (string.IsNullOrEmpty(docnr))
                    {
                        command.CommandText = "SELECT DISTINCT DOCNR FROM FAGLFLEXA WHERE RYEAR = @year ORDER BY DOCNR";
                        command.Parameters.Add(new SQLiteParameter("year", year));
                    }
                    else if (isGreaterOrEqual)
                    {
                        command.CommandText = "SELECT DISTINCT DOCNR FROM FAGLFLEXA WHERE RYEAR = @year AND DOCNR >= @docnr ORDER BY DOCNR";
                        command.Parameters.Add(new SQLiteParameter("year", year));
                        command.Parameters.Add(new SQLiteParameter("docnr", docnr));
                    }
                    else
                    {
                        command.CommandText = "SELECT DISTINCT DOCNR FROM FAGLFLEXA WHERE RYEAR = @year AND DOCNR > @docnr ORDER BY DOCNR";
                        command.Parameters.Add(new SQLiteParameter("year", year));
                        command.Parameters.Add(new SQLiteParameter("docnr", docnr));
                    }

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            long parsedValue = ConvertDocumentToLong(Convert.ToString(reader[0]), true);
                            if (parsedValue != -1)
                                result.Insert(parsedValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new SAPException(string.Format(Resources.MSG_GET_NUMBER_RANGE_ERROR, "FAGLFLEXA"), ex, Resources.MSG_ID_NUMBER_RANGE, "Year: " + year + "Docnr: " + docnr);
            }

            return result.Coerce(coerce);
        }

        /// <summary>
        /// Get list of transaction numbers in BKPFBELNRS.
        /// </summary>
        internal LongRange GetDOCNRRangeFromBKPFBELNRS(int year, string belnr, int coerce)
        {
            // Same flow as GetBELNRRangeFromBKPF, on the BKPFBELNRS table. No CommandTimeout is
            // set here, so the command's default applies.
            var result = new LongRange();

            try
            {
                using (SQLiteCommand command = this.LocalDB.CreateCommand())
                {
                    if (string.IsNullOrEmpty(belnr))
                    {
                        command.CommandText = "SELECT DISTINCT BELNR FROM BKPFBELNRS WHERE GJAHR = @year ORDER BY BELNR";
                        command.Parameters.Add(new SQLiteParameter("year", year));
                    }
                    else
                    {
                        command.CommandText = "SELECT DISTINCT BELNR FROM BKPFBELNRS WHERE GJAHR = @year AND BELNR >= @belnr ORDER BY BELNR";
                        command.Parameters.Add(new SQLiteParameter("year", year));
                        command.Parameters.Add(new SQLiteParameter("belnr", belnr));
                    }

                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            long parsedValue = ConvertDocumentToLong(Convert.ToString(reader[0]), true);
                            if (parsedValue != -1)
                                result.Insert(parsedValue);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw new SAPException(string.Format(Resources.MSG_GET_NUMBER_RANGE_ERROR, "BKPFBELNRS"), ex, Resources.MSG_ID_NUMBER_RANGE, "Year: " + year + "Belnr: " + belnr);
            }

            return result.Coerce(coerce);
        }

        /// <summary>
        /// Returns DateTime.MinValue when there is no base date, that is, when it is empty or all
        /// zeros. Otherwise it adds the largest of the three day counts to the yyyyMMdd base date.
        /// For example, with day counts 14, 30 and 0, the due date is the base date plus 30 days.
        /// </summary>
        internal static DateTime GetDueDate(IDataRecord record)
        {
            DateTime dueDate = DateTime.MinValue;

            string @base = Convert.ToString(record["DueDateBase"]);
            if (!string.IsNullOrEmpty(@base) && !@base.Equals("00000000"))
            {
                double days1 = Convert.ToDouble(record["DueDateDays1"]);
                double days2 = Convert.ToDouble(record["DueDateDays2"]);
                double days3 = Convert.ToDouble(record["DueDateDays3"]);

                double days = Math.Max(Math.Max(days1, days2), days3);

                dueDate = DateTime.ParseExact(@base, "yyyyMMdd", CultureInfo.InvariantCulture).AddDays(days);
            }

            return dueDate;
        }

        /// <summary>
        /// Null and DBNull count as zero. Any other value is converted to Int64 and divided by
        /// rangeMaxCount. A conversion failure is rethrown as SAPException with the raw value as
        /// context.
        /// </summary>
        internal static decimal ParseAmount(object amount)
        {
            if (amount == null || amount == DBNull.Value)
                return decimal.Zero;

            try
            {
                return (decimal)Convert.ToInt64(amount) / rangeMaxCount;
            }
            catch (Exception ex)
            {
                throw new SAPException(Resources.MSG_PARCE_ERROR, ex, Resources.MSG_ID_CONVERSION, "Amount: " + amount);
            }
        }

        /// <summary>
        /// Strips a single leading '*' and then parses with the invariant culture, so '.' is the
        /// decimal separator. For example "*12.50" gives 12.50, and an empty or null string gives
        /// zero.
        /// </summary>
        internal static decimal ParseAmount(string amount)
        {
            if (string.IsNullOrEmpty(amount))
                return decimal.Zero;

            if (amount[0] == '*')
                amount = amount.Substring(1);

            try
            {
                return decimal.Parse(Convert.ToString(amount), CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                throw new SAPException(Resources.MSG_PARCE_ERROR, ex, Resources.MSG_ID_CONVERSION, "Amount: " + amount);
            }
        }

        /// <summary>
        /// Adds the fields of every set, in argument order, to a new ReadTable for the given table.
        /// </summary>
        private static ReadTable CreateReadTable(R3Connection connection, string tableName, params IEnumerable<string>[] fieldSets)
        {
            var table = new ReadTable(connection) { TableName = tableName };

            foreach (IEnumerable<string> fieldSet in fieldSets)
            {
                foreach (string field in fieldSet)
                {
                    table.AddField(field);
                }
            }

            return table;
        }

        /// <summary>
        /// Clears the builder first so that a builder reused across tables carries no columns over.
        /// The SQL text is rendered before the parameters are attached, and both are built from the
        /// same column list.
        /// </summary>
        private static void CreateCommand(InsertStatementBuilder isb, DbCommand command,
            string tableName, params IEnumerable<Column>[] fieldSets)
        {
            isb.Clear();
            isb.Into = tableName;

            foreach (IEnumerable<Column> fieldSet in fieldSets)
            {
                foreach (Column field in fieldSet)
                {
                    isb.Columns.Add(field);
                }
            }

            command.CommandText = isb.ToString();
            isb.ToCommandParameters(command);
        }

        /// <summary>
        /// Lazy iterator: Column objects are created only while the caller enumerates.
        /// </summary>
        private static IEnumerable<Column> ToColumns(IEnumerable<string> columnNames)
        {
            foreach (string name in columnNames)
            {
                yield return new Column(name);
            }
        }

        /// <summary>
        /// Sanitizes the control characters of a text by removing any control characters from the text.
        /// </summary>
        /// <param name="text">The text to sanitized.</param>
        /// <param name="type">
        /// The <see cref="CharacterType"/> indicating what type of characters to remove from the text.
        /// The argument is a bitwise combination of <see cref="CharacterType"/> values
        /// </param>
        /// <returns>The text without control characters.</returns>
        public static string SanitizeControlCharacters(string text, CharacterType type)
        {
            StringBuilder result = new StringBuilder(text.Length);

            foreach (char c in text)
            {
                // Control characters are dropped only when type is 0 or exactly ControlCharacters.
                // Symbols are dropped only when type is exactly All or SymbolCharacters. These are
                // equality tests, not flag tests; for example, with All a control character passes
                // the first test and is kept.
                if (!char.IsControl(c) || (type != 0 && type != CharacterType.ControlCharacters))
                {
                    // If it's a symbol and we don't want symbols then skip it
                    if (char.IsSymbol(c) && (type == CharacterType.All || type == CharacterType.SymbolCharacters))
                        continue;

                    result.Append(c);
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Encodes a document number with StringToUInt64 in base 41. The result is accepted only if
        /// its decimal form also parses as a signed long. Any failure, including a FormatException
        /// for a padding or invalid character, returns -1 and, when logErrors is set, reports the
        /// number through _progressCallback.
        /// </summary>
        private long ConvertDocumentToLong(string docNumber, bool logErrors = true)
        {
            long result;

            try
            {
                if (long.TryParse(StringToUInt64(docNumber, 41).ToString(), out result) == false)
                {
                    if (logErrors == true)
                        _progressCallback(0, 0, string.Format(" > > Document number [{0}] could not be included in range.", docNumber), null, false);

                    return -1;
                }
            }
            catch
            {
                if (logErrors == true)
                    _progressCallback(0, 0, string.Format(" > > Document number [{0}] could not be included in range.", docNumber), null, false);

                return -1;
            }

            return result;
        }

        /// <summary>
        /// Reverses StringToUInt64: the digits come out least significant first and are reversed.
        /// The first character, which is the "1" prefix added during encoding, is dropped, and the
        /// trailing '!' padding is stripped.
        /// </summary>
        public string UInt64ToString(UInt64 value, uint toBase = 41)
        {
            string result = string.Empty;

            while (value != 0)
            {
                UInt64 remainder = value % toBase;
                result += AlphaDigits[(int)remainder];
                value = value / toBase;
            }

            result = ReverseString(result);

            result = result.Substring(1, result.Length - 1);

            if (result.Substring(result.Length - 1) == "!")
            {
                // Scans back from the end and removes '!' while it is the last character. It stops
                // at index 1, so the first character is never removed.
                for (int i = result.Length - 1; i > 0; i--)
                {
                    if (result.Substring(i) != "!")
                        break;
                    
                    result = result.Remove(i, 1);
                }
            }

            return result;
        }

        /// <summary>
        /// Unless withoutAddition is set, the input is prefixed with "1" and padded with '!' or cut
        /// to 11 characters, so only the first 10 characters of the number count. For example "AB"
        /// becomes "1AB!!!!!!!!". Each character's index in AlphaDigits is then used as one digit
        /// in the given base, most significant first.
        /// </summary>
        public UInt64 StringToUInt64(string s, UInt64 toBase, bool withoutAddition = false)
        {
            // Short numbers ending in '!' are refused because padding would make them collide with
            // a shorter number: "AB!" and "AB" both pad to "1AB!!!!!!!!".
            if (s.Length < 10 && s.Substring(s.Length - 1, 1) == "!")
                throw new FormatException("Document number ends with a padding character.");

            s = withoutAddition == true ? s : "1" + s;
            s = withoutAddition == true ? s : (s + "!!!!!!!!!!").Substring(0, 11);

            UInt64 result = 0;

            for (int i = 0; i < s.Length; i++)
            {
                result *= toBase;
                int unit = AlphaDigits.IndexOf(s[i]);

                if(unit < 0 ) 
                    throw new FormatException("Document number contains an invalid character.");

                result += (UInt64)unit;
            }

            return result;
        }

        private static string ReverseString(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Swaps characters from both ends inward, in place, and returns the same builder. With an
        /// odd length, the middle character is swapped with itself.
        /// </summary>
        private static StringBuilder Reverse(StringBuilder builder)
        {
            int i = 0;
            int j = builder.Length - 1;

            while (i <= j)
            {
                char ch = builder[i];
                builder[i] = builder[j];
                builder[j] = ch;

                i++;
                j--;
            }

            return builder;
        }

        /// <summary>
        /// Left-pads with '0' to maxFieldLength; for example ("123", 6) gives "000123". A field
        /// already at or over that length is returned unchanged, because the loop count is then
        /// zero or negative.
        /// </summary>
        public static string AddLeadingZeroes(string field, int maxFieldLength)
        {
            var zeroesToAdd = maxFieldLength - field.Length;

            for (int i = 0; i < zeroesToAdd; i++)
            {
                field = "0" + field;
            }

            return field;
        }

        #region Nested type: ColumnIndex

        internal partial class ColumnIndex
        {
            /// <summary>
            /// All members have private setters, so only ColumnIndex itself can assign these
            /// arrays.
            /// </summary>
            public int Count { get; private set; }

            public bool[] IsRate { get; private set; }

            public bool[] IsAmount { get; private set; }

            public bool[] IsConstant { get; private set; }

            public int[] Parameter { get; private set; }

            public int[] Record { get; private set; }

            public string[] Name { get; private set; }

            public object[] ConstantValue { get; private set; }
        }

        #endregion
    }
}
