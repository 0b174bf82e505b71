/*
 * Reads accounting data for one selected company from a SQL Server database and turns query rows
 * into the import model's objects: ledger accounts, journals, journal entries with dimensions,
 * creditors, debtors and their entries, open payables and receivables, tax codes, periods and
 * users. The constructor does the eager work. It builds the fiscal period table, resolves the
 * selected first and last periods, reads the local currency and, when dimensions are selected,
 * refills the static dimension name and set caches on NavisionCompany. Most Read methods are lazy
 * iterators: each opens its own connection when enumeration starts, fills a SQL resource template
 * with string.Format, and maps rows through the DBNull-tolerant Get helpers. FindPeriod turns
 * posting dates into a financial year and period by searching the cached, date-ordered period
 * list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using GALRENIA.Navision.Properties;
using TALDAVIA.Base.DynamicSQL;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Construct one reader per selection. The constructor's queries must succeed before any Read
    /// method runs, because they set the period bounds, the currency and the dimension caches that
    /// those methods format into their queries. Dispose closes the connection that the constructor
    /// keeps open for ReadUserGroups.
    /// </summary>
    public class NavisionCompanyReader : ICompanyReader, IDisposable
    {
        /// <summary>
        /// Bit flag tested against the selected entities. When it is set, the constructor loads
        /// dimension names and sets, and ReadJournalEntries adds dimension columns and values to
        /// each entry.
        /// </summary>
        private const int DimensionsEntity = 512;
        /// <summary>
        /// Applied to every command in this class, so each query may run for up to 1200 seconds,
        /// which is 20 minutes.
        /// </summary>
        private const int CommandTimeoutSeconds = 1200;

        /// <summary>
        /// Opened in the constructor and held open until Dispose. In this class only ReadUserGroups
        /// runs commands on it; every other query opens its own short-lived SqlConnection from
        /// _connStr.
        /// </summary>
        private readonly DbConnection _connection;
        private readonly string _connStr;
        /// <summary>
        /// All fiscal periods returned by ~GetPeriods.sql, kept in query order. FindPeriod
        /// binary-searches this list by DateBegin, so it has to be in ascending order of start
        /// date.
        /// </summary>
        private readonly List<Period> _periodList;

        /// <summary>
        /// Assigned once in the constructor. Every query reads its company, date range, entity
        /// flags and opening-balance options from it.
        /// </summary>
        public ISelection Selection { get; private set; }

        /// <summary>
        /// Holds dimension field names collected by ReadJournalEntries, in the order they appear in
        /// NavisionCompany._DimensionFieldName. The array has a fixed size of 20 slots.
        /// </summary>
        private readonly string[] _dimensions = new string[20];
        /// <summary>
        /// Bounds of the selected range, resolved in the constructor. Their DateBegin and DateEnd
        /// values are formatted into the entry queries. If the selection matches no period, each
        /// bound remains a freshly constructed Period.
        /// </summary>
        private readonly Period _periodFirst = new Period();
        private readonly Period _periodLast = new Period();
        /// <summary>
        /// Local currency code from the company's ledger setup table. It stays empty when that
        /// table returns no row. AccountsPayable.sql and AccountsReceivable.sql receive it as their
        /// last format argument.
        /// </summary>
        private readonly string _localCurrency = string.Empty;
        /// <summary>
        /// Company ID after ReplaceIllegalCharacters. It fills the {0} prefix of every company
        /// table name, such as [{0}$General Ledger Setup].
        /// </summary>
        private readonly string _companyID = string.Empty;
        /// <summary>
        /// Chooses query variants. The value 4 selects Creditors4 and Debtors4, and 2013 selects
        /// the 2013 resources and the dimension-set path. Any other value uses the default resource
        /// names. In ReadJournalEntries, every value below 2013 builds the per-dimension
        /// subqueries.
        /// </summary>
        private readonly int _internalVersion = 4;

        public NavisionCompanyReader(ISelection selection, ImportProgressCallback progressCallBack)
        {
            // Order matters here. Selection, _companyID and _connStr must all be set before
            // GetPeriodTable runs, because it reads all three.
            Selection = selection;
            _companyID = NavisionCompanyList.ReplaceIllegalCharacters(Selection.Company.ID);
            _connStr = Selection.Company.Connection.ConnectionString;
            _connection = new SqlConnection(_connStr);
            // This connection is left open for the lifetime of the object; only Dispose(true)
            // closes it.
            _connection.Open();
            // The periods must be loaded before the first and last bounds can be looked up below.
            _periodList = GetPeriodTable();

            // The cast requires the selected company to be a NavisionCompany whose Connection is a
            // NavisionConnection; any other type throws InvalidCastException here.
            NavisionConnection navisionConnection = (NavisionConnection)((NavisionCompany)Selection.Company).Connection;
            // An empty Version string keeps the field's default of 4.
            if (navisionConnection.Version != string.Empty)
            {
                _internalVersion = navisionConnection.InternalVersion;
            }

            // Finds the first period of the first selected year whose number is at least the
            // selected first period. Example: a selection of 2023/0 matches period 1 of 2023, so
            // period 0 begins where period 1 begins. A selection of 2023/3 matches period 3.
            int firstIndex = _periodList.FindIndex(p =>
                p.FinancialYear == selection.General.YearPeriodFirst.Year &&
                p.FinancialPeriod >= selection.General.YearPeriodFirst.Period);
            // Reset to a fresh Period so that an unmatched selection still leaves a non-null bound
            // for the date formatting in the Read methods.
            _periodFirst = new Period();
            if (firstIndex >= 0)
            {
                _periodFirst = _periodList[firstIndex];
            }

            // Finds the last period of the last selected year whose number is at most the selected
            // last period. Example: in a twelve-period year, 2024/12 matches period 12, and
            // 2024/13 also matches period 12 because the test is <=.
            int lastIndex = _periodList.FindLastIndex(p =>
                p.FinancialYear == selection.General.YearPeriodLast.Year &&
                p.FinancialPeriod <= selection.General.YearPeriodLast.Period);
            _periodLast = new Period();
            if (lastIndex >= 0)
            {
                _periodLast = _periodList[lastIndex];
            }

            // The currency lookup runs on its own connection, which is disposed at the end of this
            // block.
            using (SqlConnection currencyConnection = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(currencyConnection);
                if (_localCurrency.Length < 1)
                {
                    SqlCommand command = NavisionDatabaseOperations.CreateCommand(currencyConnection);
                    command.CommandTimeout = CommandTimeoutSeconds;
                    command.CommandText = string.Format(
                        "SELECT \r\n                                                            [LCY Code]      AS localCurrency \r\n                                                        FROM   \r\n                                                            [{0}$General Ledger Setup]",
                        _companyID);
                    SqlDataReader reader = NavisionDatabaseOperations.ExecuteReader(command);
                    // If the setup table returns several rows, the last row read wins. If it
                    // returns none, _localCurrency stays empty.
                    while (reader.Read())
                    {
                        // Conversion errors are wrapped in a NavisionException that carries the
                        // SQL text. A NavisionException raised inside is rethrown unchanged so it
                        // is not wrapped twice. Every row loop in this class uses the same
                        // pattern.
                        try
                        {
                            _localCurrency = GetString(reader["localCurrency"]);
                        }
                        catch (NavisionException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, command.CommandText);
                        }
                    }
                }
            }

            // The dimension caches are refreshed only when the dimensions bit is set in the
            // selected entities. Otherwise the static lists keep whatever an earlier reader left
            // in them.
            if (((int)selection.Entities & DimensionsEntity) == DimensionsEntity)
            {
                using (SqlConnection dimensionConnection = new SqlConnection(_connStr))
                {
                    NavisionDatabaseOperations.Open(dimensionConnection);
                    SqlCommand command = NavisionDatabaseOperations.CreateCommand(dimensionConnection);
                    command.CommandTimeout = CommandTimeoutSeconds;
                    // Version 2013 reads names from ~GetDimensionNames2013.sql; every other
                    // version reads them from ~GetDimensionNames.sql.
                    command.CommandText = string.Format(
                        QueryResourceReader.GetQueryResource(_internalVersion == 2013 ? "~GetDimensionNames2013.sql" : "~GetDimensionNames.sql"),
                        _companyID);
                    SqlDataReader reader = NavisionDatabaseOperations.ExecuteReader(command);
                    // _DimensionsNames is static and shared by every reader. It is cleared before
                    // refilling so that names from an earlier company do not remain.
                    // ReadJournalEntries later uses its count and order to number the DIM columns.
                    NavisionCompany._DimensionsNames.Clear();
                    while (reader.Read())
                    {
                        try
                        {
                            // Each Code passes through FixQuoteAndBracket before it is stored.
                            // ReadJournalEntries later formats these stored names into its
                            // subqueries as the quoted '{1}' value.
                            NavisionCompany._DimensionsNames.Add(NavisionCompanyList.FixQuoteAndBracket(Convert.ToString(reader["Code"])));
                        }
                        catch (NavisionException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, command.CommandText);
                        }
                    }
                    reader.Close();

                    // Only version 2013 reads dimension sets. It reuses the same command on the
                    // same connection after the name reader has been closed.
                    if (_internalVersion == 2013)
                    {
                        command.CommandText = string.Format(QueryResourceReader.GetQueryResource("~GetDimensionSets2013.sql"), _companyID);
                        reader = NavisionDatabaseOperations.ExecuteReader(command);
                        // DimensionSets is static, like the name list, and is cleared before
                        // refilling.
                        NavisionCompany.DimensionSets.Clear();
                        while (reader.Read())
                        {
                            try
                            {
                                List<string> values = new List<string>();
                                // Column 0 is skipped, and every later column becomes one value in
                                // column order. The position of a value later becomes its
                                // dimension number, with position 0 as dimension 1. Example: a row
                                // with SetID and two value columns gives [v1, v2].
                                for (int field = 1; field < reader.FieldCount; field++)
                                {
                                    values.Add(Convert.ToString(reader[field]));
                                }
                                // The indexer overwrites existing keys, so a repeated SetID keeps
                                // the values of its last row. A new copy of the list is stored.
                                NavisionCompany.DimensionSets[Convert.ToInt32(reader["SetID"])] = new List<string>(values);
                            }
                            catch (NavisionException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, command.CommandText);
                            }
                        }
                    }
                    reader.Close();
                    dimensionConnection.Close();
                }
            }
        }

        /// <summary>
        /// Reads the open payables as of DateAPAR. The date is passed as yyyyMMdd in invariant
        /// culture, a form that SQL Server reads the same way under any language setting. The next
        /// argument is an empty string and the last is the local currency.
        /// </summary>
        public IEnumerable<AccountPayable> ReadAccountsPayable()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                cmd.CommandText = string.Format(
                    QueryResourceReader.GetQueryResource("AccountsPayable.sql"),
                    _companyID,
                    Selection.General.DateAPAR.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                    "",
                    _localCurrency);
                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                // The method is lazy: the query runs only when enumeration starts, and the
                // connection stays open until the caller finishes or disposes the enumerator.
                while (rdr.Read())
                {
                    AccountPayable payable = new AccountPayable();
                    // The object is filled inside the try block and returned after it, because C#
                    // does not allow yield return inside a try block that has a catch clause.
                    try
                    {
                        DateTime postingDate = GetDateTime(rdr["PostingDate"]);
                        // A posting date outside every cached period gives Period.Empty, and the
                        // entry then falls back to the calendar year and month. Example:
                        // 2019-03-14 with no matching period gives year 2019, period 3.
                        Period period = FindPeriod(postingDate);
                        int financialYear = period.FinancialYear;
                        int financialPeriod = period.FinancialPeriod;
                        if (ReferenceEquals(period, Period.Empty))
                        {
                            financialYear = postingDate.Year;
                            financialPeriod = postingDate.Month;
                        }
                        payable.CreditorID = GetString(rdr["CreditorId"]);
                        payable.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
                        // All four amounts are negated, unlike in ReadAccountsReceivable. Example:
                        // a stored -150.00 becomes 150.00, and a stored 40.00 becomes -40.00.
                        payable.InvoiceAmount = GetDecimal(rdr["InvoiceAmount"]) * decimal.MinusOne;
                        payable.InvoiceOpenAmount = GetDecimal(rdr["InvoiceOpenAmount"]) * decimal.MinusOne;
                        payable.CurrencyCode = GetString(rdr["CurrencyCode"]);
                        payable.CurrencyInvoiceAmount = GetDecimal(rdr["CurrencyInvoiceAmount"]) * decimal.MinusOne;
                        payable.CurrencyInvoiceOpenAmount = GetDecimal(rdr["CurrencyInvoiceOpenAmount"]) * decimal.MinusOne;
                        payable.InvoiceDate = GetDateTime(rdr["InvoiceDate"]);
                        payable.InvoiceDueDate = GetDateTime(rdr["InvoiceDueDate"]);
                        payable.Description = GetString(rdr["Descr"]);
                        payable.FinancialYear = financialYear;
                        payable.FinancialPeriod = financialPeriod;
                        payable.UserID = GetString(rdr["UserID"]);
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return payable;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Uses the same query arguments and period fallback as ReadAccountsPayable, but the
        /// amounts keep the sign the query returns.
        /// </summary>
        public IEnumerable<AccountReceivable> ReadAccountsReceivable()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                cmd.CommandText = string.Format(
                    QueryResourceReader.GetQueryResource("AccountsReceivable.sql"),
                    _companyID,
                    Selection.General.DateAPAR.ToString("yyyyMMdd", CultureInfo.InvariantCulture),
                    "",
                    _localCurrency);
                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                while (rdr.Read())
                {
                    AccountReceivable receivable = new AccountReceivable();
                    try
                    {
                        DateTime postingDate = GetDateTime(rdr["PostingDate"]);
                        Period period = FindPeriod(postingDate);
                        int financialYear = period.FinancialYear;
                        int financialPeriod = period.FinancialPeriod;
                        if (ReferenceEquals(period, Period.Empty))
                        {
                            financialYear = postingDate.Year;
                            financialPeriod = postingDate.Month;
                        }
                        receivable.DebtorID = GetString(rdr["DebtorId"]);
                        receivable.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
                        receivable.InvoiceAmount = GetDecimal(rdr["InvoiceAmount"]);
                        receivable.InvoiceOpenAmount = GetDecimal(rdr["InvoiceOpenAmount"]);
                        receivable.CurrencyCode = GetString(rdr["CurrencyCode"]);
                        receivable.CurrencyInvoiceAmount = GetDecimal(rdr["CurrencyInvoiceAmount"]);
                        receivable.CurrencyInvoiceOpenAmount = GetDecimal(rdr["CurrencyInvoiceOpenAmount"]);
                        receivable.InvoiceDate = GetDateTime(rdr["InvoiceDate"]);
                        receivable.InvoiceDueDate = GetDateTime(rdr["InvoiceDueDate"]);
                        receivable.Description = GetString(rdr["Descr"]);
                        receivable.FinancialYear = financialYear;
                        receivable.FinancialPeriod = financialPeriod;
                        receivable.UserID = GetString(rdr["UserID"]);
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return receivable;
                }
            }
        }

        /// <summary>
        /// Reads the creditor ledger entries. Arguments {1} and {2} are the first period's start
        /// and the last period's end, and {3} is DateAPAR; SingleQuotes wraps each one.
        /// </summary>
        public IEnumerable<CreditorEntry> ReadCreditorEntries()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                cmd.CommandText = string.Format(
                    QueryResourceReader.GetQueryResource("CreditorEntries.sql"),
                    _companyID,
                    SingleQuotes(_periodFirst.DateBegin.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
                    SingleQuotes(_periodLast.DateEnd.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
                    SingleQuotes(Selection.General.DateAPAR.ToString("yyyyMMdd", CultureInfo.InvariantCulture)));
                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                while (rdr.Read())
                {
                    CreditorEntry entry = new CreditorEntry();
                    try
                    {
                        // The Entries-side posting date is preferred. A DBNull value reads as
                        // DateTime.MinValue, which selects the Amounts-side column instead.
                        DateTime postingDate = GetDateTime(rdr["PostingDate_Entries"]) != DateTime.MinValue
                            ? GetDateTime(rdr["PostingDate_Entries"])
                            : GetDateTime(rdr["PostingDate_Amounts"]);
                        Period period = FindPeriod(postingDate);
                        // Entries posted before the first selected period go to period 0 of the
                        // first selected year. Other dates take their year and period from
                        // FindPeriod, with no calendar fallback here. Example: with the first
                        // period beginning 2023-01-01, a posting on 2022-11-30 gives 2023/0.
                        int financialYear = postingDate < _periodFirst.DateBegin ? Selection.General.YearPeriodFirst.Year : period.FinancialYear;
                        int financialPeriod = postingDate < _periodFirst.DateBegin ? 0 : period.FinancialPeriod;

                        entry.CreditorID = GetString(rdr["CreditorID"]);
                        // ReadDebtorEntries uses the same helper; only the ID column differs.
                        FillCreditorDebtorEntry(entry, rdr, financialYear, financialPeriod);
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return entry;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Internal version 4 uses Creditors4.sql, and every other version uses Creditors.sql.
        /// </summary>
        public IEnumerable<Creditor> ReadCreditors()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                cmd.CommandText = string.Format(
                    QueryResourceReader.GetQueryResource(_internalVersion == 4 ? "Creditors4.sql" : "Creditors.sql"),
                    _companyID);
                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                while (rdr.Read())
                {
                    Creditor creditor = new Creditor();
                    try
                    {
                        // FillCreditorDebtor copies the common columns. ReadDebtors fills Debtor
                        // objects with the same helper.
                        FillCreditorDebtor(creditor, rdr);
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return creditor;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Mirrors ReadCreditorEntries for the debtor ledger, with the same date arguments and the
        /// same period-0 rule for earlier postings.
        /// </summary>
        public IEnumerable<DebtorEntry> ReadDebtorEntries()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                cmd.CommandText = string.Format(
                    QueryResourceReader.GetQueryResource("DebtorEntries.sql"),
                    _companyID,
                    SingleQuotes(_periodFirst.DateBegin.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
                    SingleQuotes(_periodLast.DateEnd.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
                    SingleQuotes(Selection.General.DateAPAR.ToString("yyyyMMdd", CultureInfo.InvariantCulture)));
                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                while (rdr.Read())
                {
                    DebtorEntry entry = new DebtorEntry();
                    try
                    {
                        DateTime postingDate = GetDateTime(rdr["PostingDate_Entries"]) != DateTime.MinValue
                            ? GetDateTime(rdr["PostingDate_Entries"])
                            : GetDateTime(rdr["PostingDate_Amounts"]);
                        Period period = FindPeriod(postingDate);
                        int financialYear = postingDate < _periodFirst.DateBegin ? Selection.General.YearPeriodFirst.Year : period.FinancialYear;
                        int financialPeriod = postingDate < _periodFirst.DateBegin ? 0 : period.FinancialPeriod;

                        entry.DebtorID = GetString(rdr["DebtorID"]);
                        FillCreditorDebtorEntry(entry, rdr, financialYear, financialPeriod);
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return entry;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Version 4 uses Debtors4.sql and any other version uses Debtors.sql; the rows are mapped
        /// exactly as creditors are.
        /// </summary>
        public IEnumerable<Debtor> ReadDebtors()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                cmd.CommandText = string.Format(
                    QueryResourceReader.GetQueryResource(_internalVersion == 4 ? "Debtors4.sql" : "Debtors.sql"),
                    _companyID);
                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                while (rdr.Read())
                {
                    Debtor debtor = new Debtor();
                    try
                    {
                        FillCreditorDebtor(debtor, rdr);
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return debtor;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// First yields the opening-balance entries, when they are requested. It then yields every
        /// ledger entry in the selected date range, each with its creation date, its debtor or
        /// creditor link and, if selected, its dimension values.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntries()
        {
            int dimensionCount = 0;
            // Collects the field names whose first position in _DimensionFieldName lies between 1
            // and the integer value of DimensionsName8; position 0 is left out. Array.IndexOf
            // finds the first match, so a repeated name is judged by its first position.
            foreach (string fieldName in NavisionCompany._DimensionFieldName)
            {
                int index = Array.IndexOf(NavisionCompany._DimensionFieldName, fieldName);
                if (index > 0 && index <= Convert.ToInt32(NAVISIONDimension.DimensionsName8))
                {
                    _dimensions[dimensionCount] = fieldName;
                    dimensionCount++;
                }
            }

            string dim_columns = string.Empty;
            // Below version 2013, each dimension value comes from its own correlated subquery per
            // ledger entry. The subqueries are aliased DIM1, DIM2 and so on, in the order of
            // _DimensionsNames; for example, two names give DIM1 and DIM2. Version 2013 reads a
            // set ID instead.
            if (_internalVersion < 2013)
            {
                for (int dim = 1; dim <= NavisionCompany._DimensionsNames.Count; dim++)
                {
                    dim_columns += string.Format(
                        ",\r\n                (\r\n\t\t            SELECT \r\n\t\t\t            [Dimension Value Code] \r\n\t\t            FROM\r\n\t\t\t            [{0}$Ledger Entry Dimension] AS JED\r\n\t\t            INNER JOIN \r\n\t\t\t            [{0}$Dimension] ON Code = [Dimension Code]\r\n\t\t            WHERE\r\n\t\t\t            JE.[Entry No_]      = JED.[Entry No_]\tAND \r\n\t\t\t            Name                = '{1}'\tAND\r\n\t\t\t            [Table ID]          = 17\r\n                ) AS DIM{2}",
                        _companyID, NavisionCompany._DimensionsNames[dim - 1], dim);
                }
            }

            // Opening balances are produced for each year from the first through the last selected
            // year, before the main query runs. Example: a selection from 2022 to 2024 yields
            // three batches.
            if (Selection.General.ImportOpeningBalance)
            {
                for (int year = Selection.General.YearPeriodFirst.Year; year <= Selection.General.YearPeriodLast.Year; year++)
                {
                    foreach (JournalEntry openingEntry in ReadJournalEntriesOpeningBalance(year))
                    {
                        yield return openingEntry;
                    }
                }
            }

            // This flag also decides whether the DIM columns or the SetID column are added to the
            // query.
            bool importDimensions = ((int)Selection.Entities & DimensionsEntity) == DimensionsEntity;

            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                // Creation dates are loaded in full before the entry query runs, reusing the same
                // command and connection.
                cmd.CommandText = string.Format(QueryResourceReader.GetQueryResource("~GetCreationDates.sql"), _companyID);
                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                // Holds pairs of (ToEntryNumber, CreationDate) in query order.
                List<KeyValuePair<int, DateTime>> creationDates = new List<KeyValuePair<int, DateTime>>();
                while (rdr.Read())
                {
                    int toEntryNumber = GetInteger(rdr["ToEntryNumber"]);
                    DateTime creationDate = GetDateTime(rdr["CreationDate"]);
                    creationDates.Add(new KeyValuePair<int, DateTime>(toEntryNumber, creationDate));
                }
                rdr.Dispose();

                // The format arguments are: {0} the company, {1} and {2} the quoted range bounds,
                // {3} the DIM subquery columns or nothing, and {4} the set ID column or nothing.
                cmd.CommandText = string.Format(
                    QueryResourceReader.GetQueryResource("JournalEntries.sql"),
                    _companyID,
                    SingleQuotes(_periodFirst.DateBegin.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
                    SingleQuotes(_periodLast.DateEnd.ToString("yyyyMMdd", CultureInfo.InvariantCulture)),
                    importDimensions && dim_columns.Length > 0 ? dim_columns : "",
                    importDimensions && _internalVersion == 2013 ? ", [Dimension Set ID] AS SetID" : "");
                rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                while (rdr.Read())
                {
                    JournalEntry entry = new JournalEntry();
                    try
                    {
                        DateTime postingDate = GetDateTime(rdr["Posting Date"]);
                        Period period = FindPeriod(postingDate);
                        int financialYear = period.FinancialYear;
                        int financialPeriod = period.FinancialPeriod;
                        // Uses the same calendar-month fallback as the open-item readers when the
                        // date matches no period.
                        if (ReferenceEquals(period, Period.Empty))
                        {
                            financialYear = postingDate.Year;
                            financialPeriod = postingDate.Month;
                        }
                        entry.ID = GetString(rdr["Transaction No_"]);
                        entry.InvoiceNumber = GetString(rdr["Document No_"]);
                        entry.LedgerAccountID = GetString(rdr["G_L Account No_"]);
                        entry.JournalID = GetString(rdr["Source Code"]);
                        entry.EffectiveDate = postingDate;
                        entry.DocumentDate = GetDateTime(rdr["Document Date"]);
                        entry.Description = GetString(rdr["Description"]);
                        entry.CreditAmount = GetDecimal(rdr["CreditAmount"]);
                        entry.DebitAmount = GetDecimal(rdr["DebitAmount"]);
                        entry.VATCode = GetString(rdr["VATCode"]);
                        entry.VATAmount = GetDecimal(rdr["VATAmount"]);
                        entry.FinancialYear = financialYear;
                        entry.FinancialPeriod = financialPeriod;

                        int entryNumber = GetInteger(rdr["Entry No_"]);
                        // List.Find returns the first pair in query order whose key is at least
                        // the entry number, so the result depends on that order. Example: pairs
                        // (100, d1) and (250, d2) with entry 180 give d2. When nothing matches, a
                        // default pair is returned and EntryDate becomes DateTime.MinValue.
                        entry.EntryDate = creationDates.Find(item => item.Key >= entryNumber).Value;

                        // Source type 1 fills DebtorID and 2 fills CreditorID. Any other value,
                        // including DBNull read as 0, links neither.
                        switch (GetInteger(rdr["Source Type"]))
                        {
                            case 1:
                                entry.DebtorID = GetString(rdr["Source No_"]);
                                break;
                            case 2:
                                entry.CreditorID = GetString(rdr["Source No_"]);
                                break;
                        }
                        entry.UserID = GetString(rdr["User ID"]);

                        if (importDimensions)
                        {
                            // The SetID column read here exists only when the query received the
                            // set ID column, which happens for version 2013 with dimensions
                            // selected.
                            if (_internalVersion == 2013)
                            {
                                List<string> setValues;
                                // An unknown set ID leaves setValues null, so no dimensions are
                                // added.
                                NavisionCompany.DimensionSets.TryGetValue(GetInteger(rdr["SetID"]), out setValues);
                                if (setValues != null && setValues.Count > 0)
                                {
                                    // Dimension numbers here start at 1, as in
                                    // ReadJournalEntryDimensions, and follow the column order of
                                    // the set row.
                                    for (int dim = 0; dim < setValues.Count; dim++)
                                    {
                                        // ID is the enum member name for dim + 1. For a number
                                        // that has no enum member, Enum.ToString returns the
                                        // number as text.
                                        entry.Dimensions.Add(new JournalEntryDimension
                                        {
                                            Dimension = dim + 1,
                                            Description = "Global Dimension " + (dim + 1) + " Code",
                                            Value = setValues[dim],
                                            ID = ((NAVISIONDimension)(dim + 1)).ToString()
                                        });
                                    }
                                }
                            }
                            else
                            {
                                // Reads the DIMn columns built above, one for each stored
                                // dimension name, but only while dim is at most the integer value
                                // of DimensionsName8.
                                for (int dim = 0; dim < NavisionCompany._DimensionsNames.Count; dim++)
                                {
                                    if (dim <= Convert.ToInt32(NAVISIONDimension.DimensionsName8))
                                    {
                                        entry.Dimensions.Add(new JournalEntryDimension
                                        {
                                            Dimension = dim + 1,
                                            Description = "Global Dimension " + (dim + 1) + " Code",
                                            Value = GetString(rdr["DIM" + (dim + 1)]),
                                            ID = ((NAVISIONDimension)(dim + 1)).ToString()
                                        });
                                    }
                                }
                            }
                        }
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return entry;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields the value codes of each dimension name, numbering dimensions by their 1-based
        /// position in DimensionNames. Empty names are skipped but still use up their number, so
        /// later dimensions keep their positions. Example: names [A, "", C] give dimensions 1 and
        /// 3.
        /// </summary>
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions()
        {
            // Uses the company's own DimensionNames property, not the static list that the
            // constructor fills.
            IList<string> dimNames = ((NavisionCompany)Selection.Company).DimensionNames;
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                for (int i = 1; i <= dimNames.Count; i++)
                {
                    if (dimNames[i - 1].Length <= 0)
                    {
                        continue;
                    }

                    // Argument {1} is the dimension name as stored in the list.
                    cmd.CommandText = string.Format(
                        QueryResourceReader.GetQueryResource(_internalVersion == 2013 ? "JournalEntryDimensions2013.sql" : "JournalEntryDimensions.sql"),
                        _companyID, dimNames[i - 1]);
                    SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                    while (rdr.Read())
                    {
                        JournalEntryDimension dimension = new JournalEntryDimension();
                        try
                        {
                            dimension.Dimension = i;
                            dimension.ID = GetString(rdr["Code"]);
                            dimension.Description = GetString(rdr["Name"]);
                        }
                        catch (NavisionException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                        }
                        // Rows with an empty Code, including DBNull read as empty text, are
                        // dropped.
                        if (dimension.ID.Length > 0)
                        {
                            yield return dimension;
                        }
                    }
                    // The reader is disposed before the next dimension's query reuses the command
                    // on the same connection.
                    rdr.Dispose();
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// When the first selected period is 0, a fixed Memorial journal with ID "TALDAVIA" is
        /// yielded first. Opening-balance entries from ReadJournalEntriesOpeningBalance use the
        /// same journal ID.
        /// </summary>
        public IEnumerable<Journal> ReadJournals()
        {
            if (Selection.General.YearPeriodFirst.Period == 0)
            {
                yield return new Journal { ID = "TALDAVIA", Type = JournalType.Memorial, Description = "Opening balance" };
            }

            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                cmd.CommandText = string.Format(QueryResourceReader.GetQueryResource("Journals.sql"), _companyID);
                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                while (rdr.Read())
                {
                    Journal journal = new Journal();
                    try
                    {
                        journal.ID = GetString(rdr["Code"]);
                        journal.Description = GetString(rdr["Description"]);
                        // Types 11 and 12 (the query's cash receipts and payments templates that
                        // balance to a bank account) both map to Bank. Any unlisted value, including
                        // DBNull read as 0, becomes Memorial.
                        switch (GetInteger(rdr["Type"]))
                        {
                            case 1:
                                journal.Type = JournalType.Sales;
                                break;
                            case 2:
                                journal.Type = JournalType.Purchase;
                                break;
                            case 11:
                            case 12:
                                journal.Type = JournalType.Bank;
                                break;
                            default:
                                journal.Type = JournalType.Memorial;
                                break;
                        }
                        // BAType 0 takes the BANumber column and 3 takes the GLNumber column.
                        // DBNull reads as 0 and so also takes BANumber. Any other value leaves the
                        // ledger account empty.
                        switch (GetInteger(rdr["BAType"]))
                        {
                            case 0:
                                journal.LedgerAccountID = GetString(rdr["BANumber"]);
                                break;
                            case 3:
                                journal.LedgerAccountID = GetString(rdr["GLNumber"]);
                                break;
                            default:
                                journal.LedgerAccountID = string.Empty;
                                break;
                        }
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return journal;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        public IEnumerable<LedgerAccount> ReadLedgerAccounts()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                cmd.CommandText = string.Format(QueryResourceReader.GetQueryResource("LedgerAccounts.sql"), _companyID);
                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                while (rdr.Read())
                {
                    LedgerAccount account = new LedgerAccount();
                    try
                    {
                        account.ID = GetString(rdr["Id"]);
                        account.Description = GetString(rdr["Description"]);
                        // Type 1 maps to BalanceSheet; every other value, DBNull included, becomes
                        // ProfitAndLoss.
                        account.Type = GetInteger(rdr["Type"]) == 1 ? LedgerAccountType.BalanceSheet : LedgerAccountType.ProfitAndLoss;
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return account;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Version 2013 reads from TaxCodes2013.sql; every other version reads from TaxCodes.sql.
        /// </summary>
        public IEnumerable<TaxCode> ReadTaxCodes()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                cmd.CommandText = string.Format(
                    QueryResourceReader.GetQueryResource(_internalVersion == 2013 ? "TaxCodes2013.sql" : "TaxCodes.sql"),
                    _companyID);
                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                while (rdr.Read())
                {
                    TaxCode taxCode = new TaxCode();
                    try
                    {
                        taxCode.ID = GetString(rdr["VATCode"]);
                        // ID keeps the raw VATCode text and Description is the same text trimmed;
                        // no separate description column is read.
                        taxCode.Description = GetString(rdr["VATCode"]).Trim();
                        taxCode.LedgerAccountPayable = GetString(rdr["LedgerAccountPayable"]);
                        taxCode.LedgerAccountReceivable = GetString(rdr["LedgerAccountReceivable"]);
                        // Percentage is read as a double, and DBNull gives 0.
                        taxCode.Percentage = GetDouble(rdr["Percentage"]);
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return taxCode;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Reconstructs one year's opening balance for each ledger account from the total the query
        /// returns. Example: with the first period beginning 2023-01-01 and a first selected year
        /// of 2023, year 2025 queries '20250101'.
        /// </summary>
        private IEnumerable<JournalEntry> ReadJournalEntriesOpeningBalance(int year)
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                // Each year's balance is taken at its own start: the first period's start, moved on
                // by the years since the first selected year.
                cmd.CommandText = string.Format(
                    QueryResourceReader.GetQueryResource("JournalEntriesOpeningBalance.sql"),
                    _companyID,
                    SingleQuotes(_periodFirst.DateBegin.AddYears(year - Selection.General.YearPeriodFirst.Year).ToString("yyyyMMdd", CultureInfo.InvariantCulture)));
                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                while (rdr.Read())
                {
                    JournalEntry entry = new JournalEntry();
                    try
                    {
                        entry.LedgerAccountID = GetString(rdr["LedgerAccountId"]);
                        // Every opening entry goes to the fixed "TALDAVIA" journal, is dated
                        // DateOpeningBalance and falls in period 0 of its year.
                        entry.JournalID = "TALDAVIA";
                        entry.EntryDate = Selection.General.DateOpeningBalance;
                        entry.EffectiveDate = Selection.General.DateOpeningBalance;
                        entry.Description = "Reconstructed opening balance (" + year + ")";
                        entry.FinancialPeriod = 0;
                        entry.FinancialYear = year;
                        decimal totalAmount = GetDecimal(rdr["TotalAmount"]);
                        // The sign of the total picks the side. Example: -500 becomes CreditAmount
                        // 500, 300 becomes DebitAmount 300, and 0 becomes DebitAmount 0.
                        if (totalAmount < decimal.Zero)
                        {
                            entry.CreditAmount = -totalAmount;
                        }
                        else
                        {
                            entry.DebitAmount = totalAmount;
                        }
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return entry;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        public IEnumerable<User> ReadUsers()
        {
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                // Unlike the other queries, this resource is not formatted with the company ID.
                cmd.CommandText = QueryResourceReader.GetQueryResource(_internalVersion == 2013 ? "Users2013.sql" : "Users.sql");
                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                User user = null;
                while (rdr.Read())
                {
                    // Remembers the user from before this row, so a finished user can be yielded
                    // once its last row has been passed.
                    User previous = user;
                    try
                    {
                        // The rows come ordered by user, one per role: a user's rows make one User
                        // with a group per role.
                        if (user == null || user.ID != GetString(rdr["UserID"]))
                        {
                            user = new User();
                            user.ID = GetString(rdr["UserID"]);
                            user.Name = GetString(rdr["UserName"]);
                        }
                        // Each row adds one group, so duplicate role rows give duplicate groups.
                        user.Groups.Add(GetString(rdr["RoleID"]));
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    // A user is yielded only when a row for a different user begins. Example: rows
                    // (A, r1), (A, r2), (B, r1) yield A when the B row is read, and B after the
                    // loop. Rows of one user that are not adjacent produce separate User objects.
                    if (previous != null && previous != user)
                    {
                        yield return previous;
                    }
                }
                // The last user is yielded after the loop, and no rows means nothing is yielded.
                if (user != null)
                {
                    yield return user;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Always yields an empty sequence.
        /// </summary>
        public IEnumerable<UserRight> ReadUserRights()
        {
            yield break;
        }

        /// <summary>
        /// Builds the query with SelectStatementBuilder and runs it on the shared _connection
        /// opened in the constructor, so it must be enumerated before Dispose. The table name
        /// carries no company prefix.
        /// </summary>
        public IEnumerable<UserGroup> ReadUserGroups()
        {
            SelectStatementBuilder builder = new SelectStatementBuilder();
            builder.Columns.Add(new string[] { "Role ID", "Name" });
            builder.From.Add(new Table("User Role"));
            using (DbCommand cmd = builder.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = CommandTimeoutSeconds;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        yield return new UserGroup { ID = GetString(rdr["Role ID"]), Name = GetString(rdr["Name"]) };
                    }
                }
            }
        }

        /// <summary>
        /// Builds the list once, from the constructor. ~GetPeriods.sql receives the company ID and
        /// the first selected year.
        /// </summary>
        private List<Period> GetPeriodTable()
        {
            List<Period> periods = new List<Period>();
            using (SqlConnection con = new SqlConnection(_connStr))
            {
                NavisionDatabaseOperations.Open(con);
                SqlCommand cmd = NavisionDatabaseOperations.CreateCommand(con);
                cmd.CommandTimeout = CommandTimeoutSeconds;
                cmd.CommandText = string.Format(
                    QueryResourceReader.GetQueryResource("~GetPeriods.sql"),
                    _companyID, Selection.General.YearPeriodFirst.Year);
                SqlDataReader rdr = NavisionDatabaseOperations.ExecuteReader(cmd);
                // periodNumber counts the rows since the last row flagged NewFiscalYear. It starts
                // at 0, so the first row becomes period 1 even without the flag, and periods[Count
                // - 1] is read only after at least one row has been added.
                int periodNumber = 0;
                while (rdr.Read())
                {
                    Period period = new Period();
                    try
                    {
                        period.Type = PeriodType.Month;
                        period.DateBegin = GetDateTime(rdr["DateBegin"]);
                        // Each period is treated as one calendar month from its start. Example:
                        // 2023-07-01 ends on 2023-07-31, and 2023-07-15 would end on 2023-08-14.
                        // DateEnd is midnight at the start of that last day.
                        period.DateEnd = period.DateBegin.AddMonths(1).AddDays(-1d);
                        period.Description = GetString(rdr["Description"]);
                        if (GetBoolean(rdr["NewFiscalYear"]))
                        {
                            periodNumber = 0;
                        }
                        periodNumber++;
                        period.FinancialPeriod = periodNumber;
                        // The year is the calendar year of the row that opened the fiscal year
                        // (period 1), as in the company list. Example: July 2023 opens 2023, and
                        // January 2024 of that fiscal year stays in 2023.
                        period.FinancialYear = periodNumber == 1 ? period.DateBegin.Year : periods[periods.Count - 1].FinancialYear;
                    }
                    catch (NavisionException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new NavisionException(Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    periods.Add(period);
                }
                rdr.Dispose();
                cmd.Dispose();
            }
            return periods;
        }

        /// <summary>
        /// Returns only periods of the first selected year whose numbers lie between the selected
        /// first and last periods. Each result is a new Period, so callers that change it do not
        /// alter _periodList.
        /// </summary>
        public IEnumerable<Period> ReadPeriods()
        {
            for (int i = 0; i < _periodList.Count; i++)
            {
                Period source = _periodList[i];
                if (source.FinancialYear == Selection.General.YearPeriodFirst.Year &&
                    source.FinancialPeriod >= Selection.General.YearPeriodFirst.Period &&
                    source.FinancialPeriod <= Selection.General.YearPeriodLast.Period)
                {
                    yield return new Period
                    {
                        Type = PeriodType.Month,
                        DateBegin = source.DateBegin,
                        DateEnd = source.DateEnd,
                        FinancialPeriod = source.FinancialPeriod,
                        FinancialYear = source.FinancialYear,
                        Description = source.Description
                    };
                }
            }
        }

        /// <summary>
        /// Finds the period whose DateBegin to DateEnd range holds the date, or returns
        /// Period.Empty, which callers test with ReferenceEquals. Relies on _periodList being
        /// sorted by DateBegin.
        /// </summary>
        private Period FindPeriod(DateTime date)
        {
            Period result = Period.Empty;
            int index = _periodList.BinarySearch(new Period { DateBegin = date, Type = PeriodType.Month }, PeriodBeginDateComparer.Default);
            if (index < 0)
            {
                // A negative result is the complement of the insertion point, and one before that
                // is the last period starting before the date. Example: starts on Jan 1, Feb 1 and
                // Mar 1 with a date of Feb 15 give ~2, so previous is 1, the February period. A
                // date before Jan 1 gives -1 and stays unmatched.
                int previous = ~index - 1;
                if (previous >= 0 && previous < _periodList.Count)
                {
                    index = previous;
                }
            }
            // The range check rejects dates after the found period's end, such as a date past the
            // last period or one in a gap between periods.
            if (index >= 0 && date >= _periodList[index].DateBegin && date <= _periodList[index].DateEnd)
            {
                result = _periodList[index];
            }
            return result;
        }

        /// <summary>
        /// Copies the columns that creditors and debtors share. A new Address is created on each
        /// call, and two bank account entries are always added, with empty strings for DBNull.
        /// </summary>
        private static void FillCreditorDebtor(CreditorDebtor target, SqlDataReader rdr)
        {
            target.ID = GetString(rdr["Id"]);
            target.CompanyName = GetString(rdr["CompanyName"]);
            target.StreetAddress = new Address();
            target.StreetAddress.Street = GetString(rdr["StreetAddressStreet"]);
            target.StreetAddress.Property = GetString(rdr["StreetAddressProperty"]);
            target.StreetAddress.PostalCode = GetString(rdr["StreetAddressPostalCode"]);
            target.StreetAddress.City = GetString(rdr["StreetAddressCity"]);
            target.StreetAddress.Country = GetString(rdr["StreetAddressCountry"]);
            target.Telephone = GetString(rdr["Telephone"]);
            target.Fax = GetString(rdr["Fax"]);
            target.Email = GetString(rdr["Email"]);
            target.Website = GetString(rdr["Website"]);
            target.VATNumber = GetString(rdr["VATNumber"]);
            target.BankAccount.Add(GetString(rdr["BankAccount1"]));
            target.BankAccount.Add(GetString(rdr["BankAccount2"]));
        }

        /// <summary>
        /// Fills the shared entry fields. Each field prefers its _Entries column and falls back to
        /// the matching _Amounts column when the first is empty text or DBNull.
        /// </summary>
        private static void FillCreditorDebtorEntry(CreditorDebtorEntry target, SqlDataReader rdr, int financialYear, int financialPeriod)
        {
            target.Description = GetString(rdr["Description_Entries"]) != string.Empty
                ? GetString(rdr["Description_Entries"])
                : GetString(rdr["Description_Amounts"]);
            target.JournalID = GetString(rdr["JournalID_Entries"]) != string.Empty
                ? GetString(rdr["JournalID_Entries"])
                : GetString(rdr["JournalID_Amounts"]);
            target.UserID = GetString(rdr["UserID"]);
            target.Reference = GetString(rdr["Reference"]);
            target.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
            target.DueDate = GetDateTime(rdr["InvoiceDueDate_Entries"]) != DateTime.MinValue
                ? GetDateTime(rdr["InvoiceDueDate_Entries"])
                : GetDateTime(rdr["InvoiceDueDate_Amounts"]);
            // EntryDate uses the same preference as the posting date the callers compute, so it
            // matches the date used for the year and period.
            target.EntryDate = GetDateTime(rdr["PostingDate_Entries"]) != DateTime.MinValue
                ? GetDateTime(rdr["PostingDate_Entries"])
                : GetDateTime(rdr["PostingDate_Amounts"]);
            target.InvoiceDate = GetDateTime(rdr["InvoiceDate"]);
            // The amounts are copied as returned, with no sign change.
            target.TotalAmount = GetDecimal(rdr["InvoiceAmount"]);
            target.VatAmount = GetDecimal(rdr["InvoiceVATAmount"]);
            target.ReductionAmount = GetDecimal(rdr["InvoiceReductionAmount"]);
            target.NettAmount = GetDecimal(rdr["InvoiceNetAmount"]);
            target.FinancialYear = financialYear;
            target.FinancialPeriod = financialPeriod;
            // Booking types 2, 3 and 4 map to Invoice, and 1 and 6 map to Payment. All other
            // values, including DBNull read as 0, map to Other.
            switch (GetInteger(rdr["BookingType"]))
            {
                case 2:
                case 3:
                case 4:
                    target.Type = CreditorDebtorEntryType.Invoice;
                    break;
                case 1:
                case 6:
                    target.Type = CreditorDebtorEntryType.Payment;
                    break;
                default:
                    target.Type = CreditorDebtorEntryType.Other;
                    break;
            }
        }

        /// <summary>
        /// DBNull reads as false.
        /// </summary>
        private static bool GetBoolean(object value)
        {
            return !Convert.IsDBNull(value) && Convert.ToBoolean(value);
        }

        /// <summary>
        /// DBNull becomes DateTime.MinValue, which the entry readers use as the "no value" test
        /// when choosing between the _Entries and _Amounts columns.
        /// </summary>
        private static DateTime GetDateTime(object value)
        {
            if (!Convert.IsDBNull(value))
            {
                return Convert.ToDateTime(value);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// DBNull becomes zero, so missing amounts add nothing.
        /// </summary>
        private static decimal GetDecimal(object value)
        {
            if (!Convert.IsDBNull(value))
            {
                return Convert.ToDecimal(value);
            }
            return decimal.Zero;
        }

        private static double GetDouble(object value)
        {
            if (!Convert.IsDBNull(value))
            {
                return Convert.ToDouble(value);
            }
            return 0d;
        }

        /// <summary>
        /// DBNull becomes 0, so the switches on type columns treat a null value as 0.
        /// </summary>
        private static int GetInteger(object value)
        {
            if (!Convert.IsDBNull(value))
            {
                return Convert.ToInt32(value);
            }
            return 0;
        }

        /// <summary>
        /// DBNull becomes an empty string, which the empty-text comparisons and Length checks in
        /// the readers rely on.
        /// </summary>
        private static string GetString(object value)
        {
            if (!Convert.IsDBNull(value))
            {
                return Convert.ToString(value);
            }
            return string.Empty;
        }

        /// <summary>
        /// Wraps a yyyyMMdd date in single quotes to form a SQL string literal; for example,
        /// 20230101 becomes '20230101'.
        /// </summary>
        private static string SingleQuotes(string value)
        {
            return "'" + value + "'";
        }

        /// <summary>
        /// Builds an ODBC escape date literal with a zero-padded month and day; for example,
        /// 2023-07-05 gives {d'2023-07-05'}.
        /// </summary>
        public static string GetDateString(DateTime aDate)
        {
            return "{d'" + aDate.Year + "-" + aDate.Month.ToString().PadLeft(2, '0') + "-" + aDate.Day.ToString().PadLeft(2, '0') + "'}";
        }

        /// <summary>
        /// The finalizer calls Dispose(false), which closes nothing; the connection is closed only
        /// through Dispose().
        /// </summary>
        ~NavisionCompanyReader()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Suppresses the finalizer after explicit disposal, following the standard dispose
            // pattern.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only the constructor's _connection is closed here; every other connection is closed
            // by its own using block.
            if (disposing && _connection != null && _connection.State == ConnectionState.Open)
            {
                _connection.Close();
            }
        }
    }
}
