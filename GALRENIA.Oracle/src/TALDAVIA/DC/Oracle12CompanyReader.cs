/*
 * Reads one Oracle ledger's company data and yields it as model objects: ledger accounts,
 * dimension values, journal entries with optional opening balances, creditors, debtors, their open
 * items and entries, users and user groups. The constructor resolves the ledger and balancing
 * segment named by connection parameters. Each read method then loads an SQL resource, formats in
 * the ledger's segment column names, binds those IDs and the selection's periods, and streams rows
 * lazily through Get helpers that turn database nulls into defaults. Entry readers record every
 * user code and mapped journal ID they meet in shared dictionaries. ReadJournals and ReadUsers
 * therefore only give complete results after those entry readers have been fully enumerated.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Text;
using TALDAVIA;
using TALDAVIA.Base;
using GALRENIA.Oracle;
using GALRENIA.Oracle.Properties;

namespace TALDAVIA.DC {
    public class Oracle12CompanyReader : ICompanyReader, IDisposable {
        #region Private Fields

        /// <summary>
        /// Company connection object, used only for its parameters, its ledger and segment lists
        /// and its Language. Queries never run on it; they run on fresh OracleConnections built
        /// from _connStr, so each read method holds its own session for as long as its enumeration
        /// lasts.
        /// </summary>
        private readonly Oracle12Connection         _conn;
        /// <summary>
        /// Copied once in the constructor and used by every read method to open its own connection;
        /// it is also attached to connect and command-setup errors.
        /// </summary>
        private readonly string                     _connStr;
        /// <summary>
        /// Twenty slots that ReadJournalEntries refills from slot 0 on every call with the
        /// dimension field names it maps to DimensionCodeN columns; slots it does not reach stay
        /// null.
        /// </summary>
        private readonly string[]                   _dimensions = new string[20];
        /// <summary>
        /// Starts as Empty and must be replaced by a match in the constructor, which throws
        /// otherwise, so every read method can bind the segment code.
        /// </summary>
        private readonly Oracle12Connection.BalancingSegmentInfo _balancing_segment_info = Oracle12Connection.BalancingSegmentInfo.Empty;
        private readonly List<Pair<string,string>>  journalIdList = new List<Pair<string,string>>();
        /// <summary>
        /// Journal code to short journal ID, shared by all entry readers. MapJournalId adds a code
        /// the first time it is seen, and from then on that code keeps the same ID for the life of
        /// this reader, so entries and the journals built from them agree.
        /// </summary>
        private readonly Dictionary<string,string>  _journal_code_map  = new Dictionary<string,string>();
        /// <summary>
        /// Starts as Empty and is replaced in the constructor by the ledger whose ID matches the
        /// ledger_id parameter; its segment column names are formatted into most queries.
        /// </summary>
        private readonly Oracle12Connection.LedgerInfo _ledger_info = Oracle12Connection.LedgerInfo.Empty;
        /// <summary>
        /// User group code to group ID, read by ReadUserGroups; only CreateUserGroupIDMap adds
        /// entries to it.
        /// </summary>
        private readonly Dictionary<string,string>  _usergroup_code_map = new Dictionary<string,string>();
        /// <summary>
        /// Trimmed user codes met in the User column of open-item and entry rows; the values are
        /// empty strings. ReadUsers returns only users whose code is a key here.
        /// </summary>
        private          Dictionary<string,string>  _users = new Dictionary<string,string>();
        /// <summary>
        /// Journal IDs met while reading entries, with the same mapped ID as key and value;
        /// ReadJournals turns each one into a Journal.
        /// </summary>
        private          Dictionary<string,string>  _journals = new Dictionary<string,string>();

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Resolves the ledger and the balancing segment once, so that every read can bind them.
        /// The cast of Selection.Company.Connection throws InvalidCastException for a connection of
        /// another type, so the null check only catches a missing connection. Both lookups take the
        /// first entry whose ID equals the parameter text; no match leaves the Empty value and ends
        /// in an ArgumentException before any read can run.
        /// </summary>
        public Oracle12CompanyReader(ISelection selection, ImportProgressCallback progressCallBack) {
            Selection = selection;
            _conn     = (Oracle12Connection) Selection.Company.Connection;
            if (_conn == null)
                throw new OracleFinancialsException(Resource.MSG_ERROR_CASTING_CONNECTION, Resource.EXCEPTION_ID_COMPANY_READER, ((Oracle12Company) selection.Company).Description);

            _connStr  = _conn.ConnectionString;
            // The ledger_id parameter is compared with each listed ledger's ID; the loop stops at
            // the first match.
            string lLedgerID = _conn.GetParameter("ledger_id").ValueString;
            foreach (Oracle12Connection.LedgerInfo lLedgerInfo in _conn.LedgerInfos()) {
                if (lLedgerInfo.LedgerID.Equals(lLedgerID)) {
                    _ledger_info = lLedgerInfo;
                    break;
                }
            }
            // No ledger with that ID: construction fails here.
            if (_ledger_info == Oracle12Connection.LedgerInfo.Empty)
                throw new System.ArgumentException();
            // Balancing segments are listed per ledger, so this lookup needs the ledger found
            // above and must stay after it.
            string lBalancingSegmentCode = _conn.GetParameter("balancing_segment").ValueString;
            foreach (Oracle12Connection.BalancingSegmentInfo lBalancingSegmentInfo in _conn.BalancingSegmentInfos(_ledger_info)) {
                if (lBalancingSegmentInfo.BalancingSegmentCode.Equals(lBalancingSegmentCode)) {
                    _balancing_segment_info = lBalancingSegmentInfo;
                    break;
                }
            }
            // No segment with that code in the chosen ledger: construction fails here too.
            if (_balancing_segment_info == Oracle12Connection.BalancingSegmentInfo.Empty)
                throw new System.ArgumentException();
        }

        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Source of the period range, APAR date, opening balance date and import flags that the
        /// read methods consult on each call.
        /// </summary>
        public ISelection Selection { get; private set; }
        public ICompany Company { get; private set; }

        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Streams open payable invoices. Like every reader here it is an iterator: no connection
        /// opens until the caller starts enumerating, failures in opening, command setup, execution
        /// or field conversion appear as OracleFinancialsException on the first or a later
        /// MoveNext, and the connection stays open until enumeration ends or the enumerator is
        /// disposed. Each row's user code is added to _users for ReadUsers.
        /// </summary>
        public IEnumerable<AccountPayable> ReadAccountsPayable() {
            // date conversion is now done in the query, so different dates can be used, e.g. for APAR as defined in makesets
            string lSQL = string.Format(Oracle12Connector.GetQueryResource("Q31. Accounts Payable.sql"),_ledger_info.BalancingSegmentColumnName);
            using (OracleConnection con = new OracleConnection(_connStr)) {
                try {
                    con.Open();
                }
                catch (Exception e) {
                    // Connect failures carry the connection string; command-setup failures below
                    // carry it too, while execute failures carry the SQL text.
                    throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, e, _connStr);
                }
                OracleCommand cmd;
                try {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200; // 20 minutes should do...
                    cmd.CommandText = lSQL;
                    DateTime lCheckDateAPAR = Selection.General.DateAPAR;
                    // Two-digit day, two-digit month and four-digit year with no separators; the
                    // query has to convert it back with the same pattern.
                    string lCheckDateOraAPAR = lCheckDateAPAR.ToString("ddMMyyyy");

                    // Last selected year and period packed as year*100+period: year 2001, period 7
                    // gives 200107. Numeric order then follows period order as long as periods
                    // stay below 100.
                    int ype = Selection.General.YearPeriodLast.Year * 100 + Selection.General.YearPeriodLast.Period;

                    // Parameter names must match the bind names used in the SQL resource.
                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", _ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment", _balancing_segment_info.BalancingSegmentCode));
                    cmd.Parameters.Add(new OracleParameter("p_checkdate_apar", lCheckDateOraAPAR));
                    cmd.Parameters.Add(new OracleParameter("p_ypl", ype));
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, e, _connStr);
                }
                OracleDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }
                while (rdr.Read()) {
                    AccountPayable lAP = new AccountPayable();

                    try {
                      // When either currency column is null, both currency amounts fall back to
                      // the ledger-currency amounts, so the pair always comes from one source.
                      // Example: InvoiceAmountCurr 100, UnpaidAmountCurr null, InvoiceAmount 90
                      // and UnpaidAmount 40 give currency amounts 90 and 40.
                      decimal curr_ia = 0, curr_oa = 0; 
                      if ((rdr["InvoiceAmountCurr"] == DBNull.Value) || (rdr["UnpaidAmountCurr"] == DBNull.Value)) {
                        // why is the other currency dependent on there being a value ???
                        curr_ia = GetDecimal(rdr["InvoiceAmount"]);
                        curr_oa = GetDecimal(rdr["UnpaidAmount"]);
                      }
                      else {
                        curr_ia = GetDecimal(rdr["InvoiceAmountCurr"]);
                        curr_oa = GetDecimal(rdr["UnpaidAmountCurr"]);
                      }
                      
                      // The Get helpers turn database nulls into an empty string,
                      // DateTime.MinValue, 0 or -1; an unknown column name or an unconvertible
                      // value throws and is wrapped below.
                      lAP.CreditorID                = GetString(rdr["CreditorNo"]);
                      lAP.Description               = GetString(rdr["Description"]);
                      lAP.CurrencyCode              = GetString(rdr["CurrencyCode"]);
                      lAP.InvoiceDate               = GetDateTime(rdr["InvoiceDate"]);
                      lAP.InvoiceDueDate            = GetDateTime(rdr["DueDate"]);
                      lAP.InvoiceAmount             = GetDecimal(rdr["InvoiceAmount"]);
                      lAP.InvoiceOpenAmount         = GetDecimal(rdr["UnpaidAmount"]);
                      lAP.CurrencyInvoiceAmount     = curr_ia;
                      lAP.CurrencyInvoiceOpenAmount = curr_oa;
                      
                      lAP.InvoiceNumber             = GetString(rdr["InvoiceNo"]);
                      // A null year or period arrives here as -1.
                      lAP.FinancialYear             = GetInteger(rdr["FinancialYear"]);
                      lAP.FinancialPeriod           = GetInteger(rdr["Period"]);
                      lAP.UserID                    = GetString(rdr["User"]);
                    }
                    catch (OracleFinancialsException) {
                        throw;
                    }
                    catch (Exception e) {
                        throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }
                    // The placeholder user text becomes null, matched without regard to case
                    // through ToUpper; GetString never returns null, so ToUpper cannot fail here.
                    if (lAP.UserID.ToUpper() == "NOT AVAILABLE") {
                        lAP.UserID = null;
                    }
                    // The raw User value, trimmed, is recorded even when it is the placeholder;
                    // ReadUsers drops that text later. Empty and whitespace-only codes are not
                    // recorded.
                    if (!string.IsNullOrEmpty(GetString(rdr["User"]).Trim()) && !_users.ContainsKey(GetString(rdr["User"]).Trim())) {
                        _users.Add(GetString(rdr["User"]).Trim(), string.Empty);
                    }
                    // Yielding inside the using block keeps the connection and reader open between
                    // rows.
                    yield return lAP;
                }
                    // These Dispose calls run only after the last row; if enumeration stops early
                    // they are skipped and only the using block closes the connection.
                    rdr.Dispose();
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Streams open receivable invoices the same way as ReadAccountsPayable, with the same
        /// currency fallback, placeholder handling and user tracking. It binds only the ledger, the
        /// balancing segment and the APAR date, with no last-period parameter.
        /// </summary>
        public IEnumerable<AccountReceivable> ReadAccountsReceivable() {
            string lSQL = string.Format(Oracle12Connector.GetQueryResource("Q41. Accounts Receivable.sql"), _ledger_info.BalancingSegmentColumnName);
            using (OracleConnection con = new OracleConnection(_connStr)) {
                try {
                    con.Open();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, e, _connStr);
                }
                OracleCommand cmd;
                try {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200; // 20 minutes should do...
                    cmd.CommandText = lSQL;
                    DateTime lCheckDateAPAR = Selection.General.DateAPAR;
                    // Same ddMMyyyy text as for payables, so the query converts it with the same
                    // pattern.
                    string lCheckDateOraAPAR = lCheckDateAPAR.ToString("ddMMyyyy");
                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", _ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment", _balancing_segment_info.BalancingSegmentCode));
                    cmd.Parameters.Add(new OracleParameter("p_checkdate_apar", lCheckDateOraAPAR));
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, e, _connStr);
                }
                OracleDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }
                while (rdr.Read()) {
                    AccountReceivable lAR = new AccountReceivable();

                    try {
                      decimal curr_ia = 0, curr_oa = 0; 
                      // As for payables, a null in either currency column switches both currency
                      // amounts to the ledger-currency amounts.
                      if ((rdr["InvoiceAmountCurr"] == DBNull.Value) || (rdr["UnpaidAmountCurr"] == DBNull.Value)) {
                        // why is the other currency dependent on there being a value ???
                        curr_ia = GetDecimal(rdr["InvoiceAmount"]);
                        curr_oa = GetDecimal(rdr["UnpaidAmount"]);
                      }
                      else {
                        curr_ia = GetDecimal(rdr["InvoiceAmountCurr"]);
                        curr_oa = GetDecimal(rdr["UnpaidAmountCurr"]);
                      }
                      
                      // DebtorNo fills DebtorID; the other fields map as in the payable reader.
                      lAR.DebtorID                  = GetString(rdr["DebtorNo"]);
                      lAR.Description               = GetString(rdr["Description"]);
                      lAR.CurrencyCode              = GetString(rdr["CurrencyCode"]);
                      lAR.InvoiceDate               = GetDateTime(rdr["InvoiceDate"]);
                      lAR.InvoiceDueDate            = GetDateTime(rdr["DueDate"]);
                      lAR.InvoiceAmount             = GetDecimal(rdr["InvoiceAmount"]);
                      lAR.InvoiceOpenAmount         = GetDecimal(rdr["UnpaidAmount"]);
                      lAR.CurrencyInvoiceAmount     = curr_ia;
                      lAR.CurrencyInvoiceOpenAmount = curr_oa;
                      
                      lAR.InvoiceNumber             = GetString(rdr["InvoiceNo"]);
                      lAR.FinancialYear             = GetInteger(rdr["FinancialYear"]);
                      lAR.FinancialPeriod           = GetInteger(rdr["Period"]);
                      lAR.UserID                    = GetString(rdr["User"]);
                    }
                    catch (OracleFinancialsException) {
                        throw;
                    }
                    catch (Exception e) {
                        throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }
                    if (lAR.UserID.ToUpper() == "NOT AVAILABLE") {
                        lAR.UserID = null;
                    }
                    // Adds the trimmed user code to _users as the payable reader does.
                    if (!string.IsNullOrEmpty(GetString(rdr["User"]).Trim()) && !_users.ContainsKey(GetString(rdr["User"]).Trim())) {
                        _users.Add(GetString(rdr["User"]).Trim(), string.Empty);
                    }
                    yield return lAR;
                }
                    rdr.Dispose();
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Streams creditor master data with one address each, binding ledger, balancing segment
        /// and the connection's language. It adds nothing to _users or _journals.
        /// </summary>
        public IEnumerable<Creditor> ReadCreditors() {
            string lSQL = string.Format(Oracle12Connector.GetQueryResource("Q30. Creditors.sql"),_ledger_info.BalancingSegmentColumnName);
            using (OracleConnection con = new OracleConnection(_connStr)) {
                try {
                    con.Open();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, e, _connStr);
                }
                OracleCommand cmd;
                try {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200; // 20 minutes should do...
                    cmd.CommandText = lSQL;
                    cmd.Parameters.Add(new OracleParameter("p_ledger_id",_ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment",_balancing_segment_info.BalancingSegmentCode));
                    cmd.Parameters.Add(new OracleParameter("p_language",_conn.Language));
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, e, _connStr);
                }
                OracleDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }
                while (rdr.Read()) {
                    Creditor c = new Creditor();
                    // A fresh Address per row, so no two creditors share one address object.
                    Address a = new Address();
                    try {
                        c.ID          = GetString(rdr["Code"]);
                        c.CompanyName = GetString(rdr["Name"]);
                        a.Street      = GetString(rdr["address"]);
                        a.City        = GetString(rdr["City"]);
                        a.PostalCode  = GetString(rdr["ZIPCode"]);
                        a.Country     = GetString(rdr["Country"]);
                        c.StreetAddress = a;
                        c.Telephone   = GetString(rdr["Telephone"]);
                        c.Fax         = GetString(rdr["Telefax"]);
                        c.Email       = GetString(rdr["Email"]);
                        c.TermsOfPayment= GetString(rdr["PaymentTerm"]);
                        c.VATNumber   = GetString(rdr["TaxRegistrationNumber"]);
                        // One bank account string is added per row; a null column adds an empty
                        // string.
                        c.BankAccount.Add(GetString(rdr["Bankaccount"]));
                    }
                    catch (OracleFinancialsException) {
                        throw;
                    }
                    catch (Exception e) {
                        throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }
                    yield return c;
                }
                    rdr.Dispose();
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Streams creditor ledger entries for the selected year-period range. Each journal code is
        /// mapped to its short ID, and both users and journals are recorded for later ReadUsers and
        /// ReadJournals calls. Entries before the first selected period are folded into period 0 of
        /// the first selected year.
        /// </summary>
        public IEnumerable<CreditorEntry> ReadCreditorEntries() {
            string lSQL = string.Format(Oracle12Connector.GetQueryResource("Q32. Creditors entries.sql"),_ledger_info.BalancingSegmentColumnName);
            using (OracleConnection con = new OracleConnection(_connStr)) {
                try {
                    con.Open();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, e, _connStr);
                }
                OracleCommand cmd;
                try {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200; // 20 minutes should do...
                    cmd.CommandText = lSQL;
                    // Both range ends are packed as year*100+period: first year 2001 period 1 and
                    // last year 2001 period 12 bind 200101 and 200112.
                    int lFrom = Selection.General.YearPeriodFirst.Year * 100 + Selection.General.YearPeriodFirst.Period;
                    int lTo = Selection.General.YearPeriodLast.Year * 100 + Selection.General.YearPeriodLast.Period;
                    cmd.Parameters.Add(new OracleParameter("p_ledger_id",_ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment",_balancing_segment_info.BalancingSegmentCode));
                    cmd.Parameters.Add(new OracleParameter("p_ypf", lFrom));
                    cmd.Parameters.Add(new OracleParameter("p_ypl", lTo));
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, e, _connStr);
                }
                OracleDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }
                while (rdr.Read()) {
                    CreditorEntry ce = new CreditorEntry();
                    try {
                        string lJournalCode = GetString(rdr["JournalCode"]);
                        string lJournalID;
                        // The map is checked first, so MapJournalId runs only for codes not seen
                        // yet, and a code keeps one ID across all entry readers.
                        if (!_journal_code_map.TryGetValue(lJournalCode, out lJournalID)) {
                            lJournalID = MapJournalId(lJournalCode);
                        }
                        int year = GetInteger(rdr["FinancialYear"]);
                        int period = GetInteger(rdr["Period"]);
                        /* opening balance testing
                         * entries before first finyear are gathered in first finyear and period 0
                         * */
                        if (year < Selection.General.YearPeriodFirst.Year || (year == Selection.General.YearPeriodFirst.Year && period < Selection.General.YearPeriodFirst.Period)) {
                            // Example: with year 2001 period 4 as first selection, a row in 2001
                            // period 2 or any row in 2000 becomes 2001 period 0. A null year
                            // arrives as -1 from GetInteger and is folded the same way.
                            year = Selection.General.YearPeriodFirst.Year;
                            period = 0;
                        }
                        ce.CreditorID        = GetString(rdr["CreditorNo"]);
                        ce.JournalID         = lJournalID;
                        ce.FinancialYear     = year;
                        ce.FinancialPeriod   = period;
                        ce.InvoiceNumber     = GetString(rdr["InvoiceNo"]);
                        ce.EntryDate         = GetDateTime(rdr["EntryDate"]);
                        // TrxDate fills the invoice date and EffectiveDate the due date.
                        ce.InvoiceDate       = GetDateTime(rdr["TrxDate"]);
                        ce.DueDate           = GetDateTime(rdr["EffectiveDate"]);
                        ce.Description       = GetString(rdr["Description"]);
                        ce.Reference         = GetString(rdr["Reference"]);
                        ce.NettAmount        = GetDecimal(rdr["NettAmount"]);
                        ce.VatAmount         = GetDecimal(rdr["TaxAmount"]);
                        ce.TotalAmount       = GetDecimal(rdr["TotalAmount"]);
                        ce.UserID            = GetString(rdr["User"]);
                        // ReductionAmount is read only for creditor entries; a null gives 0.
                        ce.ReductionAmount   = GetDecimal(rdr["ReductionAmount"]);
                        
                        if (ce.UserID.ToUpper() == "NOT AVAILABLE") {
                            ce.UserID = null;
                        }
                        if (!string.IsNullOrEmpty(GetString(rdr["User"]).Trim()) && !_users.ContainsKey(GetString(rdr["User"]).Trim())) {
                            _users.Add(GetString(rdr["User"]).Trim(), string.Empty);
                        }
                        // Records the mapped journal so ReadJournals can emit it; key and value
                        // are the same ID.
                        if (!_journals.ContainsKey(ce.JournalID)) {
                            _journals.Add(ce.JournalID, lJournalID);
                        }
                        // Convert.ToString of a null column gives an empty string, which falls to
                        // Other; only the texts 1 and 2 select Invoice and Payment.
                        switch (Convert.ToString(rdr["EntryType"])) {
                            case "1" : ce.Type = CreditorDebtorEntryType.Invoice; break;
                            case "2" : ce.Type = CreditorDebtorEntryType.Payment; break;
                            default  : ce.Type = CreditorDebtorEntryType.Other;   break;
                        }
                    }
                    catch (OracleFinancialsException) {
                        throw;
                    }
                    catch (Exception e) {
                        throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }
                    yield return ce;
                }
                    rdr.Dispose();
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Streams debtor master data. This resource is not formatted and binds only the ledger ID.
        /// It reads TaxRegistrationNo and Bankaccount1 where the creditor query has
        /// TaxRegistrationNumber and Bankaccount, so column names here must follow this resource,
        /// not the creditor one.
        /// </summary>
        public IEnumerable<Debtor> ReadDebtors() {
            string lSQL = Oracle12Connector.GetQueryResource("Q40. Debtors.sql");
            using (OracleConnection con = new OracleConnection(_connStr)) {
                try {
                    con.Open();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, e, _connStr);
                }
                OracleCommand cmd;
                try {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200; // 20 minutes should do...
                    cmd.CommandText = lSQL;
                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", _ledger_info.LedgerID));
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, e, _connStr);
                }
                OracleDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }
                while (rdr.Read()) {
                    Debtor d = new Debtor();
                    Address a = new Address();
                    try {
                        d.ID                = GetString(rdr["Code"]);
                        d.CompanyName       = GetString(rdr["Name"]);
                        a.Street = GetString(rdr["address"]);
                        a.City = GetString(rdr["City"]);
                        a.PostalCode = GetString(rdr["ZIPCode"]);
                        a.Country = GetString(rdr["Country"]);
                        d.StreetAddress = a;
                        d.Telephone         = GetString(rdr["Telephone"]);
                        d.Fax               = GetString(rdr["Telefax"]);
                        d.TermsOfPayment    = GetString(rdr["PaymentTerm"]);
                        d.VATNumber         = GetString(rdr["TaxRegistrationNo"]);
                        // One bank account string per row, an empty string when the column is
                        // null.
                        d.BankAccount.Add(GetString(rdr["Bankaccount1"]));
                    }
                    catch (OracleFinancialsException) {
                        throw;
                    }
                    catch (Exception e) {
                        throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }
                    yield return d;
                }
                    rdr.Dispose();
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Streams debtor entries like ReadCreditorEntries: same period range, journal mapping,
        /// folding of earlier periods into period 0, and user and journal tracking. It reads no
        /// ReductionAmount and takes the invoice date from the InvoiceDate column.
        /// </summary>
        public IEnumerable<DebtorEntry> ReadDebtorEntries() {
            string lSQL = string.Format(Oracle12Connector.GetQueryResource("Q42. Debtor entries.sql"),_ledger_info.BalancingSegmentColumnName);
            using (OracleConnection con = new OracleConnection(_connStr)) {
                // Open is not wrapped here, so a connection failure reaches the caller as the
                // provider's own exception rather than as an OracleFinancialsException.
                con.Open();
                OracleCommand cmd;
                try {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = lSQL;
                    // Packed as year*100+period, as in ReadCreditorEntries.
                    int lFrom = Selection.General.YearPeriodFirst.Year * 100 + Selection.General.YearPeriodFirst.Period;
                    int lTo = Selection.General.YearPeriodLast.Year * 100 + Selection.General.YearPeriodLast.Period;
                    cmd.Parameters.Add(new OracleParameter("p_ledger_id",_ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment",_balancing_segment_info.BalancingSegmentCode));
                    cmd.Parameters.Add(new OracleParameter("p_ypf", lFrom));
                    cmd.Parameters.Add(new OracleParameter("p_ypl", lTo));
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, e, _connStr);
                }
                OracleDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }
                while (rdr.Read()) {
                    DebtorEntry de = new DebtorEntry();
                    try {
                        string lJournalCodeDE = GetString(rdr["JournalCode"]);
                        string lJournalIDDE;
                        // Codes already mapped keep their ID; new codes get one from MapJournalId.
                        if (!_journal_code_map.TryGetValue(lJournalCodeDE, out lJournalIDDE)) {
                            lJournalIDDE = MapJournalId(lJournalCodeDE);
                        }
                        int year = GetInteger(rdr["FinancialYear"]);
                        int period = GetInteger(rdr["Period"]);
                        /* opening balance testing
                         * entries before first finyear are gathered in first finyear and period 0
                         * */
                        if (year < Selection.General.YearPeriodFirst.Year
                                || (year == Selection.General.YearPeriodFirst.Year && period < Selection.General.YearPeriodFirst.Period)) {
                            // Same folding as for creditor entries: anything before the first
                            // selected period, including a null year of -1, lands in period 0 of
                            // the first selected year.
                            year = Selection.General.YearPeriodFirst.Year;
                            period = 0;
                        }
                        de.DebtorID         = GetString(rdr["DebtorNo"]);
                        de.JournalID        = lJournalIDDE;
                        de.FinancialYear    = year;
                        de.FinancialPeriod  = period;
                        de.InvoiceNumber    = GetString(rdr["InvoiceNo"]);
                        de.EntryDate        = GetDateTime(rdr["EntryDate"]);
                        de.InvoiceDate      = GetDateTime(rdr["InvoiceDate"]);
                        de.DueDate          = GetDateTime(rdr["EffectiveDate"]);
                        de.Description      = GetString(rdr["Description"]);
                        de.Reference        = GetString(rdr["Reference"]);
                        de.NettAmount       = GetDecimal(rdr["NettAmount"]);
                        de.VatAmount        = GetDecimal(rdr["TaxAmount"]);
                        de.TotalAmount      = GetDecimal(rdr["TotalAmount"]);
                        de.UserID           = GetString(rdr["User"]);
                        
                        if (de.UserID.ToUpper() == "NOT AVAILABLE") {
                            de.UserID = null;
                        }
                        if (!string.IsNullOrEmpty(GetString(rdr["User"]).Trim()) && !_users.ContainsKey(GetString(rdr["User"]).Trim())) {
                            _users.Add(GetString(rdr["User"]).Trim(), string.Empty);
                        }
                        // Records the mapped journal for ReadJournals.
                        if (!_journals.ContainsKey(de.JournalID)) {
                            _journals.Add(de.JournalID, lJournalIDDE);
                        }
                        // A null or any text other than 1 and 2 gives Other.
                        switch (Convert.ToString(rdr["EntryType"])) {
                            case "1" : de.Type = CreditorDebtorEntryType.Invoice; break;
                            case "2" : de.Type = CreditorDebtorEntryType.Payment; break;
                            default  : de.Type = CreditorDebtorEntryType.Other;   break;
                        }
                    }
                    catch (OracleFinancialsException) {
                        throw;
                    }
                    catch (Exception e) {
                        throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }
                    yield return de;
                }
                
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Streams ledger accounts, with descriptions in the connection's language, for the
        /// selected ledger.
        /// </summary>
        public IEnumerable<LedgerAccount> ReadLedgerAccounts() {
            string lSQL = Oracle12Connector.GetQueryResource("Q02. Ledger Accounts.sql");
            using (OracleConnection con = new OracleConnection(_connStr)) {
                try {
                    con.Open();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, e, _connStr);
                }
                OracleCommand cmd;
                try {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200; // 20 minutes should do...
                    cmd.CommandText = lSQL;
                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", _ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_language",_conn.Language));
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, e, _connStr);
                }
                OracleDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }
                while (rdr.Read()) {
                    LedgerAccount la = new LedgerAccount();
                    try {
                        la.ID = GetString(rdr["Code"]);
                        la.Description = GetString(rdr["Description"]);
                        // AccountType is cast straight to LedgerAccountType, so the query must
                        // return the enum's numeric values; a null becomes -1 and is cast without
                        // a check.
                        la.Type = (LedgerAccountType)GetInteger(rdr["AccountType"]);
                    }
                    catch (OracleFinancialsException) {
                        throw;
                    }
                    catch (Exception e) {
                        throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }
                    yield return la;
                }
                    rdr.Dispose();
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Builds journals from _journals, so it returns only the journals met by entry readers
        /// that were enumerated before it. Called first, it yields at most the opening balance
        /// journal.
        /// </summary>
        public IEnumerable<Journal> ReadJournals() {
            if (Selection.General.ImportOpeningBalance) {
                // The fixed ID TALDAVIA matches the JournalID given to every opening balance line
                // in ReadJournalEntriesOpeningBalance.
                yield return new Journal() {ID = "TALDAVIA",
                                            Type = JournalType.Other,
                                            Description = "Opening balance"};
            }

            foreach (KeyValuePair<string,string> lKeyValue in _journals) {
                JournalType lType = JournalType.Unknown;
                // Key and value are both the mapped ID, so a case matches only when the ID equals
                // one of these texts exactly, as a code of 25 characters or fewer kept unchanged
                // by MapJournalId would. Any other ID stays Unknown, and Description repeats the
                // ID.
                switch (lKeyValue.Key) {
                    case "Receivables"       : lType = JournalType.Accountsreceivable; break;
                    case "Cash Management"   : lType = JournalType.Bank;               break;
                    case "Payables"          : lType = JournalType.Accountspayable;    break;
                    case "Miscellaneous"     : lType = JournalType.Other;              break;
                }
                yield return new Journal() {ID = lKeyValue.Value,
                                            Type = lType,
                                            Description = lKeyValue.Key};
            }
        }

        /// <summary>
        /// Runs one query per dimension field name, each on its own connection, and yields the code
        /// and name of every dimension value, numbered by the field's position.
        /// </summary>
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions() {
            foreach (string lName in Oracle12Company._DimensionFieldName) {
                // IndexOf gives the first position of the name, so a name listed twice maps to its
                // first position both times. Only positions below the count of dimension names get
                // a query.
                int uidx = Array.IndexOf(Oracle12Company._DimensionFieldName, lName);
                if (uidx < Oracle12Company._DimensionsNames.Count) {
                    // Position 0 loads "Q10. Dimension 1.sql", position 1 loads "Q11. Dimension
                    // 2.sql", and so on.
                    string lSQL = Oracle12Connector.GetQueryResource($"Q{10 + uidx}. Dimension {1 + uidx}.sql");
                    using (OracleConnection con = new OracleConnection(_connStr)) {
                        // Open is outside any try here, so a connection failure surfaces
                        // unwrapped.
                        con.Open();
                        OracleCommand cmd;
                        try {
                            cmd = con.CreateCommand();
                            cmd.CommandTimeout = 1200; // 20 minutes should do...
                            cmd.CommandText = lSQL;
                            cmd.Parameters.Add(new OracleParameter("p_ledger_id", _ledger_info.LedgerID));
                            cmd.Parameters.Add(new OracleParameter("p_language",_conn.Language));
                        }
                        catch (Exception e) {
                            throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, e, _connStr);
                        }
                        OracleDataReader rdr;
                        try {
                            rdr = cmd.ExecuteReader();
                        }
                        catch (Exception e) {
                            throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                        }
                        while (rdr.Read()) {
                            JournalEntryDimension lED = new JournalEntryDimension();
                            try {
                                // Dimension numbers are 1-based: position 0 gives Dimension 1.
                                lED.Dimension = 1 + uidx;
                                lED.ID = GetString(rdr["Code"]);
                                lED.Description = GetString(rdr["Name"]);
                            }
                            catch (OracleFinancialsException) {
                                throw;
                            }
                            catch (Exception e) {
                                throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                            }
                            yield return lED;
                        }
                            rdr.Dispose();
                            cmd.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Yields the opening balance lines first when ImportOpeningBalance is set, then every
        /// journal entry in the selected period range with its dimension values. Like the other
        /// entry readers it maps journal codes and records users and journals for later reads.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntries() {
            if (Selection.General.ImportOpeningBalance) {
              // Opening balances are read for the first selected year, and all of them are yielded
              // before the main query's connection is opened.
              foreach (JournalEntry id in ReadJournalEntriesOpeningBalance(Selection.General.YearPeriodFirst.Year))
                yield return id;
            }

            // i counts filled slots of _dimensions. Field names at positions 1 up to Segment10,
            // and no higher than the count of dimension names, go in order from slot 0; position 0
            // is left out by uidx > 0.
            int i = 0;
            
            foreach (string lName in Oracle12Company._DimensionFieldName) {
                int uidx = Array.IndexOf(Oracle12Company._DimensionFieldName, lName);
                if (uidx > 0 && uidx <= Convert.ToInt32(ORACLE12_Dimension.Segment10) && uidx<= Oracle12Company._DimensionsNames.Count) {
                    _dimensions[i] = lName;
                    ++i;
                }
            }
            // {0} receives the balancing segment column and {1} the account segment column.
            string lSQL = string.Format(Oracle12Connector.GetQueryResource("Q20. Journal entries.sql"),_ledger_info.BalancingSegmentColumnName,
                                                                                                        _ledger_info.AccountSegmentColumnName);
            using (OracleConnection con = new OracleConnection(_connStr)) {
                try {
                    con.Open();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, e, _connStr);
                }
                OracleCommand cmd;
                try {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200; // 20 minutes should do...
                    cmd.CommandText = lSQL;
                    cmd.Parameters.Add(new OracleParameter("p_ledger_id",_ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment",_balancing_segment_info.BalancingSegmentCode));
                    // Packed as year*100+period, as in the other entry readers.
                    int lFrom = Selection.General.YearPeriodFirst.Year * 100 + Selection.General.YearPeriodFirst.Period;
                    int lTo = Selection.General.YearPeriodLast.Year * 100 + Selection.General.YearPeriodLast.Period;
                    cmd.Parameters.Add(new OracleParameter("p_ypf", lFrom));
                    cmd.Parameters.Add(new OracleParameter("p_ypl", lTo));
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, e, _connStr);
                }
                OracleDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }
                while (rdr.Read()) {
                    string lJournalCode = GetString(rdr["JournalCode"]);
                    string lJournalID;
                    // Mapped here, outside the try, so a failure in MapJournalId keeps its own
                    // OracleFinancialsException.
                    if (!_journal_code_map.TryGetValue(lJournalCode, out lJournalID)) {
                        lJournalID = MapJournalId(lJournalCode);
                    }
                    JournalEntry je = new JournalEntry();
                    try {
                        je.ID = GetString(rdr["EntryNo"]);
                        je.Description = GetString(rdr["Description"]);
                        je.LedgerAccountID = GetString(rdr["LedgerAccount"]);
                        je.JournalID = lJournalID;
                        je.FinancialYear = GetInteger(rdr["FinancialYear"]);
                        je.FinancialPeriod = GetInteger(rdr["FinancialPeriod"]);
                        je.EntryDate = GetDateTime(rdr["EntryDate"]);
                        je.EffectiveDate = GetDateTime(rdr["EffectiveDate"]);
                        je.DebitAmount = GetDecimal(rdr["DebitAmount"]);
                        je.CreditAmount = GetDecimal(rdr["CreditAmount"]);
                        je.DebtorID = GetString(rdr["DebtorNo"]);
                        je.CreditorID = GetString(rdr["CreditorNo"]);
                        je.UserID = GetString(rdr["User"]);
                        je.DocumentDate = GetDateTime(rdr["DocumentDate"]);
                        je.InvoiceNumber = GetString(rdr["InvoiceNum"]);
                        
                        // Same placeholder handling as in the other readers.
                        if (je.UserID.ToUpper() == "NOT AVAILABLE") {
                            je.UserID = null;
                        }
                        if (!string.IsNullOrEmpty(GetString(rdr["User"]).Trim()) && !_users.ContainsKey(GetString(rdr["User"]).Trim())) {
                            _users.Add(GetString(rdr["User"]).Trim(), string.Empty);
                        }
                        // Records the mapped journal for ReadJournals.
                        if (!_journals.ContainsKey(je.JournalID)) {
                            _journals.Add(je.JournalID, lJournalID);
                        }
                        foreach (string lColumn in _dimensions) {
                            // IndexOf gives each slot the position of its first equal entry;
                            // adding 1 makes it N, so the first slot reads DimensionCode1 and
                            // takes the name _DimensionsNames[0].
                            int uidx = Array.IndexOf(_dimensions, lColumn) + 1;    // the 1-based offset
                            if (uidx <= Convert.ToInt32(ORACLE12_Dimension.Segment10) && uidx <= Oracle12Company._DimensionsNames.Count) {
                                string lDimension = Oracle12Company._DimensionsNames[uidx - 1];
                                string lValue = GetString(rdr["DimensionCode"+uidx]);
                                // Description is a fixed text built from N; ID is the dimension
                                // name and Value the code read from this row.
                                je.Dimensions.Add(new JournalEntryDimension() { Dimension = uidx,
                                                                                Description = "Global Dimension " + uidx + " Code",
                                                                                Value = lValue,
                                                                                ID = lDimension});
                            }
                        }
                    }
                    catch (OracleFinancialsException) {
                        throw;
                    }
                    catch (Exception e) {
                        throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }
                    yield return je;
                }
                    rdr.Dispose();
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Builds one opening balance line per row of the begin-balance query, all booked in period
        /// 0 of aYear on the "TALDAVIA" journal. It is reached only through ReadJournalEntries when
        /// ImportOpeningBalance is set.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntriesOpeningBalance(int aYear) {
            string lSQL = string.Format(Oracle12Connector.GetQueryResource("Q21. Begin balances.sql"),_ledger_info.BalancingSegmentColumnName,
                                                                                                       _ledger_info.AccountSegmentColumnName);
            using (OracleConnection con = new OracleConnection(_connStr)) {
                try {
                    con.Open();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, e, _connStr);
                }
                OracleCommand cmd;
                try {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200; // 20 minutes should do...
                    cmd.CommandText = lSQL;
                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", _ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment",_balancing_segment_info.BalancingSegmentCode));
                    // Only the first period of aYear is bound: year 2001 gives 200101.
                    int lFrom = aYear * 100 + 1;
                    cmd.Parameters.Add(new OracleParameter("p_ypf", lFrom));
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, e, _connStr);
                }
                OracleDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }
                while (rdr.Read()) {
                    JournalEntry je = new JournalEntry();
                    try {
                      string JournalID;
                      JournalID = "TALDAVIA";          
                      je.Description     = "Reconstructed opening balance ("+aYear+")";
                      je.LedgerAccountID = GetString(rdr["LedgerAccount"]);
                      je.JournalID       = JournalID;
                      je.FinancialYear   = aYear;
                      je.FinancialPeriod = 0;
                      // Takes the month and day of the opening balance date with aYear; a 29
                      // February setting with a non-leap aYear throws in the DateTime constructor
                      // and is wrapped below as a field error.
                      je.EntryDate       = new DateTime(aYear, Selection.General.DateOpeningBalance.Month, Selection.General.DateOpeningBalance.Day);
                      je.DebitAmount     = GetDecimal(rdr["DebitAmount"]);
                      je.CreditAmount    = GetDecimal(rdr["CreditAmount"]);
                    }
                    catch (OracleFinancialsException) {
                        throw;
                    }
                    catch (Exception e) {
                        throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }
                    // Rows with zero debit and zero credit, including rows where both are null,
                    // are skipped.
                    if (je.DebitAmount!=0 || je.CreditAmount!=0)
                      yield return je;
                }
                    rdr.Dispose();
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields no tax codes.
        /// </summary>
        public IEnumerable<TaxCode> ReadTaxCodes() {
            yield break;
        }

        /// <summary>
        /// Streams only users whose trimmed code appears in _users, so it must be enumerated after
        /// the readers that fill _users; run first, it yields nothing.
        /// </summary>
        public IEnumerable<User> ReadUsers() {
            string lSQL = Oracle12Connector.GetQueryResource("Q90. Users.sql");
            using (OracleConnection con = new OracleConnection(_connStr)) {
                try {
                    con.Open();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, e, _connStr);
                }
                OracleCommand cmd;
                try {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200; // 20 minutes should do...
                    cmd.CommandText = lSQL;
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, e, _connStr);
                }
                OracleDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }
                while (rdr.Read()) {
                    User u = new User();
                    try {
                        // Trimmed so it matches the trimmed keys stored in _users.
                        u.ID   = GetString(rdr["Code"]).Trim();
                        u.Name = GetString(rdr["Name"]);
                    }
                    catch (OracleFinancialsException) {
                        throw;
                    }
                    catch (Exception e) {
                        throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }
                    // The placeholder code is left out even when a row recorded it as a user code.
                    if (_users.ContainsKey(u.ID) && u.ID != "NOT AVAILABLE") {
                        yield return u;
                    }
                }
                    rdr.Dispose();
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields no user rights.
        /// </summary>
        public IEnumerable<UserRight> ReadUserRights() {
            yield break;
        }

        /// <summary>
        /// Streams user groups with names in the connection's language, translating each code
        /// through _usergroup_code_map.
        /// </summary>
        public IEnumerable<UserGroup> ReadUserGroups() {
            string lSQL = Oracle12Connector.GetQueryResource("Q91. User groups.sql");
            using (OracleConnection con = new OracleConnection(_connStr)) {
                try {
                    con.Open();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, e, _connStr);
                }
                OracleCommand cmd;
                try {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200; // 20 minutes should do...
                    cmd.CommandText = lSQL;
                    cmd.Parameters.Add(new OracleParameter("p_language",_conn.Language));
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, e, _connStr);
                }
                OracleDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                }
                catch (Exception e) {
                    throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }
                while (rdr.Read()) {
                    UserGroup ug = new UserGroup();
                    try {
                        string lUserGroupCode = GetString(rdr["Code"]);
                        string lUserGroupID;
                        if (!_usergroup_code_map.TryGetValue(lUserGroupCode, out lUserGroupID)) {
                          lUserGroupID = lUserGroupCode;  // Nodig voor importfout als deze niet bestaat
                        }
                        ug.ID = lUserGroupID;
                        ug.Name = GetString(rdr["Name"]);
                    }
                    catch (OracleFinancialsException) {
                        throw;
                    }
                    catch (Exception e) {
                        throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }
                    yield return ug;
                }
                    rdr.Dispose();
                    cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields no periods.
        /// </summary>
        public IEnumerable<Period> ReadPeriods() {
            yield break;
        }

        #endregion Public Methods
        #region Private Methods

        /// <summary>
        /// Orders pairs by their Second value alone, which lets the ID-map builders sort
        /// abbreviations so that equal ones sit next to each other.
        /// </summary>
        private class PairSecondComparer<T,U> : IComparer<Pair<T,U>> where T: IComparable<T>
                                                                     where U: IComparable<U> {
            public int Compare(Pair<T, U> aP, Pair<T, U> aQ) {
              U u = aP.Second;
              return u.CompareTo(aQ.Second);
            }
        }

        /// <summary>
        /// Builds short journal IDs from the uppercase letters of each journal ID, at most 22 of
        /// them, and makes duplicates unique with two-digit suffixes. It enumerates ReadJournals,
        /// so it sees only journals already in _journals. It adds with Dictionary.Add, which throws
        /// if a journal ID is already in the map.
        /// </summary>
        private void CreateJournalIDMap() {
            List<Pair<string,string>> jid = new List<Pair<string,string>>();
            foreach (Journal j in ReadJournals()) {
                StringBuilder s = new StringBuilder();
                string ID = j.ID;
                for (int i = 0; i < ID.Length; i++) {
                    char c = ID[i];
                    // Only uppercase letters count, so an ID without any gives an empty
                    // abbreviation, grouped with other empty ones.
                    if (Char.IsUpper(c) && s.Length < 22) {
                        s.Append(c);
                    }
                }
                jid.Add(new Pair<string,string>(j.ID, s.ToString()));
            }
            // After sorting, equal abbreviations are adjacent, so the block below can treat each
            // run of equal values as one group.
            jid.Sort(   new PairSecondComparer<string,string>()    );
            {
                int i = 0;
                while ( i < jid.Count ) {
                    // Last index of this abbreviation; if it differs from i, the run holds
                    // duplicates. Example: Cash Management and Cost Matching both give CM and
                    // become CM-01 and CM-02, while a lone abbreviation gets no suffix.
                    int last = jid.FindLastIndex( aP => aP.Second.Equals(jid[i].Second) );  // needs C# 3.0
                    if (i != last) {
                        int number = 1;
                        for (int j = i; j <= last; j++) {
                            // {0:D02} pads to two digits, so the first gets -01; from the 100th on
                            // the suffix has three digits.
                            jid[j] = new Pair<string,string>(jid[j].First, jid[j].Second + string.Format("-{0:D02}", number++));
                        }
                        // Jumps to the end of the run; the ++i below then moves on to the next
                        // abbreviation.
                        i = last;
                    }
                    ++i;
                }
            }
            foreach (Pair<string,string> p in jid) {
                _journal_code_map.Add(p.First, p.Second);
            }
        }

        /// <summary>
        /// Returns the short ID for a journal code and stores it in _journal_code_map. Codes of 25
        /// characters or fewer are used unchanged. Longer ones are cut to their first 22
        /// characters; if that text is already used as an ID, suffixes -01 to -99 are tried until
        /// one is free. Example: two 30-character codes sharing their first 22 characters give X
        /// and X-01, 22 and 25 characters long.
        /// </summary>
        private string MapJournalId(string id) {
            string uid;
            if (id.Length > 25) {
                if ( !_journal_code_map.TryGetValue(id, out uid) ) {
                   StringBuilder s = new StringBuilder();
                   // Every character is visited, but only the first 22 are kept.
                   foreach (char c in id) {
                       if (s.Length < 22) {
                           s.Append(c);
                       }
                   }
	               uid = s.ToString();
	               string lBaseUid = uid;
	               if ( _journal_code_map.ContainsValue(uid) ) {
	                   // If every suffix from -01 to -99 is taken, the loop ends holding the -99
	                   // form.
	                   for (int j = 1; j < 100; j++) {
                           uid = lBaseUid + string.Format("-{0:D02}", j);
                           if ( !_journal_code_map.ContainsValue(uid) )
                                break;
	                   }
	               }
                }
            }
            else {
                   uid = id;        // might not be unique ???
            }
            try {
                // Short codes and long codes not yet mapped are added here; a long code already in
                // the map keeps its stored ID and is not added again.
                if (!_journal_code_map.ContainsKey(id))
                _journal_code_map.Add(id, uid);
            }
            catch (Exception e) {
                // A failure while adding is reported as a field error with the connection string.
                throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, e, _connStr);
            }
            return uid;
        }

        /// <summary>
        /// Applies the journal abbreviation scheme to the user groups from ReadUserGroups. While it
        /// runs, ReadUserGroups can only translate through entries already in the map, so unmapped
        /// groups arrive with their raw codes. Adding with Dictionary.Add throws if a group ID is
        /// already mapped.
        /// </summary>
        private void CreateUserGroupIDMap() {
            List<Pair<string,string>> ugid = new List<Pair<string,string>>();
            foreach (UserGroup j in ReadUserGroups()) {
                StringBuilder s = new StringBuilder();
                string ID = j.ID;
                for (int i = 0; i < ID.Length; i++) {
                    char c = ID[i];
                    if (Char.IsUpper(c) && s.Length < 22) {
                        s.Append(c);
                    }
                }
                ugid.Add(new Pair<string,string>(j.ID, s.ToString()));
            }
            // Sorting by abbreviation puts duplicates next to each other for the grouping below.
            ugid.Sort(   new PairSecondComparer<string,string>()    );
            {
                int i = 0;
                while ( i < ugid.Count ) {
                    // A run of equal abbreviations is numbered -01, -02 and so on; a lone one
                    // keeps no suffix.
                    int last = ugid.FindLastIndex( aP => aP.Second.Equals(ugid[i].Second) );  // needs C# 3.0
                    if (i != last) {
                        int number = 1;
                        for (int j = i; j <= last; j++) {
                            ugid[j] = new Pair<string,string>(ugid[j].First, ugid[j].Second + string.Format("-{0:D02}", number++));
                        }
                        // Jumps to the end of the run before the ++i below.
                        i = last;
                    }
                    ++i;
                }
            }
            foreach (Pair<string,string> p in ugid) {
                _usergroup_code_map.Add(p.First, p.Second);
            }
        }
        #endregion Private Methods

        #region Getting dataReader variables with possible NULL values

        /// <summary>
        /// Null becomes DateTime.MinValue; any other value goes through Convert.ToDateTime and
        /// throws if it cannot be converted, which the readers wrap as a field error.
        /// </summary>
        private static DateTime GetDateTime(object aV) {
            if (!Convert.IsDBNull(aV)) {
                return Convert.ToDateTime(aV);
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// Null becomes 0, so a missing amount reads as a zero amount; opening balance rows with
        /// both amounts null are then skipped.
        /// </summary>
        private static decimal GetDecimal(object aV) {
            if (!Convert.IsDBNull(aV)) {
                return Convert.ToDecimal(aV);
            }
            return 0;
        }

        /// <summary>
        /// Null becomes -1; the entry readers fold that year into period 0 of the first selected
        /// year, and ReadLedgerAccounts casts it to the account type unchanged.
        /// </summary>
        private static int GetInteger(object aV) {
            if (!Convert.IsDBNull(aV)) {
                return Convert.ToInt32(aV);
            }
            return -1;
        }

        /// <summary>
        /// Null becomes an empty string, never null, so callers can call Trim and ToUpper on the
        /// result.
        /// </summary>
        private static string GetString(object aV) {
            if (!Convert.IsDBNull(aV)) {
                return Convert.ToString(aV);
            }
            return string.Empty;
        }

        #endregion Getting dataReader variables with possible NULL values

        #region IDispose
        /// <summary>
        /// The finalizer and Dispose both route to Dispose(bool); every connection lives inside a
        /// read method's own using block, so the reader itself holds none open.
        /// </summary>
        ~Oracle12CompanyReader() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            // SuppressFinalize skips the finalizer once Dispose has run.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Override point for subclasses; disposing is true when called from Dispose and false when
        /// called from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
        }
        #endregion IDispose
    }

}
