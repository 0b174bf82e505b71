/*
 * Reads a company's ledger data from an Oracle database into the import model, with one lazily
 * enumerated stream per kind of record. The constructor resolves the configured ledger and
 * balancing segment once. Queries then bind the ledger ID, and in most cases the balancing segment
 * code, and splice the ledger's segment column names into the SQL text. Reading the AP, AR,
 * creditor, debtor and journal entry streams records user codes in _users and journal IDs in
 * _journals. ReadUsers and ReadJournals draw on those sets, so they should be enumerated after the
 * entry streams. Journal codes longer than 25 characters are shortened through a shared map, so
 * one source code gives the same ID in every stream.
 */
using System;
using System.Collections.Generic;
using System.Data.OracleClient;
using System.Text;
using TALDAVIA;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Carries state from call to call: the ledger and balancing segment fixed at construction,
    /// plus the user, journal and journal-code maps that fill up as entry streams are enumerated.
    /// Nothing ever clears those maps, so one instance belongs to one import.
    /// </summary>
    public class Oracle11CompanyReader : ICompanyReader, IDisposable
    {
        /// <summary>
        /// Dimension field names picked by ReadJournalEntries, packed from slot 0 in source order
        /// with room for twenty; refilled on each call and read back for every row of that same
        /// call.
        /// </summary>
        private readonly string[] _dimensions = new string[20];

        /// <summary>
        /// Resolved in the constructor from the balancing_segment parameter; its
        /// BalancingSegmentCode is bound as p_balancing_segment in most queries.
        /// </summary>
        private readonly Oracle11Connection.BalancingSegmentInfo _balancing_segment_info = Oracle11Connection.BalancingSegmentInfo.Empty;

        /// <summary>
        /// Source of parameters, ledger metadata and the query language; the queries themselves run
        /// on new OracleConnection instances built from _connStr.
        /// </summary>
        private readonly Oracle11Connection _conn;

        /// <summary>
        /// Copied once so that each reader method can open its own connection; it is also the
        /// context text attached to connect and command-setup errors.
        /// </summary>
        private readonly string _connStr;

        /// <summary>
        /// Ledger whose LedgerID equals the ledger_id parameter; supplies the value bound as
        /// p_ledger_id and the segment column names spliced into the SQL text.
        /// </summary>
        private readonly Oracle11Connection.LedgerInfo _ledger_info = Oracle11Connection.LedgerInfo.Empty;

        /// <summary>
        /// Maps a source journal code to the ID handed out for it and is written only by
        /// MapJournalId; because it lives as long as the reader, a code maps to the same ID in
        /// every entry stream.
        /// </summary>
        private readonly Dictionary<string, string> _journal_code_map = new Dictionary<string, string>();

        /// <summary>
        /// Never null after construction: a missing callback is replaced by one that accepts every
        /// call and returns true.
        /// </summary>
        private ImportProgressCallback _progressCallBack;

        /// <summary>
        /// Used as a set of trimmed user codes seen in AP, AR, creditor, debtor and journal entry
        /// rows; the values are always empty strings. ReadUsers yields only users found here.
        /// </summary>
        private Dictionary<string, string> _users = new Dictionary<string, string>();

        /// <summary>
        /// Journal IDs seen in creditor, debtor and journal entry rows, with the mapped ID as both
        /// key and value; ReadJournals turns each one into a Journal.
        /// </summary>
        private Dictionary<string, string> _journals = new Dictionary<string, string>();

        /// <summary>
        /// Resolves the ledger first and the balancing segment second, because the segment list is
        /// requested for the chosen ledger. A ledger_id or balancing_segment parameter that matches
        /// no entry throws ArgumentException, so a reader that is constructed has both resolved.
        /// </summary>
        public Oracle11CompanyReader(ISelection selection, ImportProgressCallback progressCallBack)
        {
            this.Selection = selection;
            this._progressCallBack = progressCallBack ?? ((step, count, message, exception, done) => true);
            // The connection's version is reported as the first progress message, with step and
            // count 0, before any lookup can fail.
            this._progressCallBack(0, 0, selection.Company.Connection.Version, null, false);

            // The company's connection must be an Oracle11Connection; a null one is rejected below
            // with a company-reader error that names the company description.
            this._conn = (Oracle11Connection)this.Selection.Company.Connection;
            if (this._conn == null)
                throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_ERROR_CASTING_CONNECTION, GALRENIA.Oracle.Properties.Resource.EXCEPTION_ID_COMPANY_READER, ((Oracle11Company)selection.Company).Description);

            this._connStr = this._conn.ConnectionString;

            string ledgerId = this._conn.GetParameter("ledger_id").ValueString;

            // Compared with string Equals, so the parameter must match LedgerID exactly, including
            // case; the first match wins and later duplicates are ignored.
            foreach (Oracle11Connection.LedgerInfo ledger in this._conn.LedgerInfos())

                if (ledger.LedgerID.Equals(ledgerId))
                {
                    this._ledger_info = ledger;
                    break;
                }

            if (this._ledger_info == Oracle11Connection.LedgerInfo.Empty)
                throw new System.ArgumentException();


            // Looked up only among the segments of the chosen ledger, so a code that exists only
            // under another ledger fails the check below.
            string balancingSegment = this._conn.GetParameter("balancing_segment").ValueString;

            foreach (Oracle11Connection.BalancingSegmentInfo bs in this._conn.BalancingSegmentInfos(this._ledger_info))
                if (bs.BalancingSegmentCode.Equals(balancingSegment))
                {
                    this._balancing_segment_info = bs;
                    break;
                }

            if (this._balancing_segment_info == Oracle11Connection.BalancingSegmentInfo.Empty)
                throw new System.ArgumentException();
        }

        /// <summary>
        /// Supplies the company connection, the selected year-period range, the AP/AR check date
        /// and the opening-balance settings that the readers bind or test.
        /// </summary>
        public ISelection Selection { get; private set; }

        /// <summary>
        /// Lazy iterator: nothing runs, not even the connection opening, until the first MoveNext.
        /// It yields one AccountPayable per row of the Q31 query, bound with the ledger, the
        /// balancing segment, the DateAPAR check date and the last selected year-period.
        /// </summary>
        public IEnumerable<AccountPayable> ReadAccountsPayable()
        {
            // Any {0} in the resource text is filled by string.Format with the ledger's balancing
            // segment column name; data values travel as bind parameters instead.
            string sql = string.Format(Oracle11Connector.GetQueryResource("Q31. Accounts Payable.sql"), this._ledger_info.BalancingSegmentColumnName);

            // Each call owns a fresh connection. The using block closes it when enumeration ends,
            // and also when the consumer disposes the enumerator before the last row.
            using (OracleConnection con = new OracleConnection(this._connStr))
            {
                // Connect, command setup, execution and field reads are wrapped separately so that
                // each failure carries its own message. Connect and setup failures attach the
                // connection string, later ones the SQL text.
                try
                {
                    con.Open();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, e, this._connStr);
                }

                OracleCommand cmd;

                try
                {
                    cmd = con.CreateCommand();
                    // Gives the query up to 1200 seconds, that is twenty minutes.
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = sql;

                    // Passed as day-month-year digits, e.g. 31 December 2023 becomes 31122023.
                    string checkDate = this.Selection.General.DateAPAR.ToString("ddMMyyyy");

                    // Encodes year and period as one sortable number: year 2023, period 4 gives
                    // 2023*100+4 = 202304. This stays unambiguous only while periods are below
                    // 100.
                    int yearPeriodLast = this.Selection.General.YearPeriodLast.Year * 100 + this.Selection.General.YearPeriodLast.Period;

                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", this._ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment", this._balancing_segment_info.BalancingSegmentCode));
                    cmd.Parameters.Add(new OracleParameter("p_checkdate_apar", checkDate));
                    cmd.Parameters.Add(new OracleParameter("p_ypl", yearPeriodLast));
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, e, this._connStr);
                }

                OracleDataReader rdr;

                try
                {
                    rdr = cmd.ExecuteReader();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }

                // Each row is mapped inside its own try so that a conversion failure reports the
                // SQL text. The yield sits after the try, because C# does not allow yield return
                // inside a try that has a catch clause.
                while (rdr.Read())
                {
                    AccountPayable p = new AccountPayable();

                    try
                    {
                        decimal decInvoiceAmountCurr = 0.0M;
                        decimal decPaymentAmountCurr = 0.0M;

                        // If either currency column is null, both currency amounts fall back to
                        // the base amounts, so the pair always comes from one source. E.g.
                        // InvoiceAmountCurr 100 with a null UnpaidAmountCurr gives currency
                        // amounts equal to InvoiceAmount and UnpaidAmount.
                        if (rdr["InvoiceAmountCurr"] == DBNull.Value || rdr["UnpaidAmountCurr"] == DBNull.Value)
                        {
                            decInvoiceAmountCurr = GetDecimal(rdr["InvoiceAmount"]);
                            decPaymentAmountCurr = GetDecimal(rdr["UnpaidAmount"]);
                        }
                        else
                        {
                            decInvoiceAmountCurr = GetDecimal(rdr["InvoiceAmountCurr"]);
                            decPaymentAmountCurr = GetDecimal(rdr["UnpaidAmountCurr"]);
                        }


                        p.CreditorID = GetString(rdr["CreditorNo"]);
                        p.Description = GetString(rdr["Description"]);
                        p.CurrencyCode = GetString(rdr["CurrencyCode"]);
                        p.InvoiceDate = GetDateTime(rdr["InvoiceDate"]);
                        p.InvoiceDueDate = GetDateTime(rdr["DueDate"]);
                        p.InvoiceAmount = GetDecimal(rdr["InvoiceAmount"]);
                        p.InvoiceOpenAmount = GetDecimal(rdr["UnpaidAmount"]);
                        p.CurrencyInvoiceAmount = decInvoiceAmountCurr;
                        p.CurrencyInvoiceOpenAmount = decPaymentAmountCurr;
                        p.InvoiceNumber = GetString(rdr["InvoiceNo"]);
                        // A null year or period becomes -1 through GetInteger.
                        p.FinancialYear = GetInteger(rdr["FinancialYear"]);
                        p.FinancialPeriod = GetInteger(rdr["Period"]);

                        p.UserID = GetString(rdr["User"]);

                        // GetString returns an empty string for null, so ToUpper always has a
                        // string to work on; any casing of NOT AVAILABLE clears the user ID to
                        // null.
                        if (p.UserID.ToUpper() == "NOT AVAILABLE")
                            p.UserID = null;

                        // Records the trimmed raw value, including NOT AVAILABLE, which ReadUsers
                        // later skips. Blank values are not recorded, and the ContainsKey check
                        // keeps Add from throwing on a repeat.
                        if (!string.IsNullOrEmpty(GetString(rdr["User"]).Trim()))
                            if (!this._users.ContainsKey(GetString(rdr["User"]).Trim()))
                                this._users.Add(GetString(rdr["User"]).Trim(), string.Empty);

                    }
                    catch (GALRENIA.Oracle.OracleFinancialsException)
                    {
                        // Errors that are already wrapped pass through unchanged, so they are not
                        // wrapped twice.
                        throw;
                    }
                    catch (System.Exception e)
                    {
                        throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }

                    yield return p;
                }

                // Reached only after the last row has been read; the connection itself is closed
                // by the using block.
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Same flow as ReadAccountsPayable, over the Q41 query, except that no year-period
        /// parameter is bound: only the ledger, the balancing segment and the DateAPAR check date.
        /// </summary>
        public IEnumerable<AccountReceivable> ReadAccountsReceivable()
        {
            string sql = string.Format(Oracle11Connector.GetQueryResource("Q41. Accounts Receivable.sql"), this._ledger_info.BalancingSegmentColumnName);

            using (OracleConnection con = new OracleConnection(this._connStr))
            {
                try
                {
                    con.Open();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, e, this._connStr);
                }

                OracleCommand cmd;

                try
                {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = sql;

                    string checkDate = this.Selection.General.DateAPAR.ToString("ddMMyyyy");

                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", this._ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment", this._balancing_segment_info.BalancingSegmentCode));
                    cmd.Parameters.Add(new OracleParameter("p_checkdate_apar", checkDate));
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, e, this._connStr);
                }

                OracleDataReader rdr;

                try
                {
                    rdr = cmd.ExecuteReader();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, e,
                        cmd.CommandText);
                }

                while (rdr.Read())
                {
                    AccountReceivable p = new AccountReceivable();

                    try
                    {
                        decimal decInvoiceAmountCurr = 0.0M;
                        decimal decPaymentAmountCurr = 0.0M;

                        // Same currency fallback as for payables: one null currency column
                        // switches both currency amounts to the base amounts.
                        if (rdr["InvoiceAmountCurr"] == DBNull.Value || rdr["UnpaidAmountCurr"] == DBNull.Value)
                        {
                            decInvoiceAmountCurr = GetDecimal(rdr["InvoiceAmount"]);
                            decPaymentAmountCurr = GetDecimal(rdr["UnpaidAmount"]);
                        }
                        else
                        {
                            decInvoiceAmountCurr = GetDecimal(rdr["InvoiceAmountCurr"]);
                            decPaymentAmountCurr = GetDecimal(rdr["UnpaidAmountCurr"]);
                        }

                        p.DebtorID = GetString(rdr["DebtorNo"]);
                        p.Description = GetString(rdr["Description"]);
                        p.CurrencyCode = GetString(rdr["CurrencyCode"]);
                        p.InvoiceDate = GetDateTime(rdr["InvoiceDate"]);
                        p.InvoiceDueDate = GetDateTime(rdr["DueDate"]);
                        p.InvoiceAmount = GetDecimal(rdr["InvoiceAmount"]);
                        p.InvoiceOpenAmount = GetDecimal(rdr["UnpaidAmount"]);
                        p.CurrencyInvoiceAmount = decInvoiceAmountCurr;
                        p.CurrencyInvoiceOpenAmount = decPaymentAmountCurr;
                        p.InvoiceNumber = GetString(rdr["InvoiceNo"]);
                        p.FinancialYear = GetInteger(rdr["FinancialYear"]);
                        p.FinancialPeriod = GetInteger(rdr["Period"]);

                        p.UserID = GetString(rdr["User"]);

                        if (p.UserID.ToUpper() == "NOT AVAILABLE")
                            p.UserID = null;

                        if (!string.IsNullOrEmpty(GetString(rdr["User"]).Trim()))
                            if (!this._users.ContainsKey(GetString(rdr["User"]).Trim()))
                                this._users.Add(GetString(rdr["User"]).Trim(), string.Empty);

                    }
                    catch (GALRENIA.Oracle.OracleFinancialsException)
                    {
                        throw;
                    }
                    catch (System.Exception e)
                    {
                        throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }

                    yield return p;
                }

                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields creditor entries from Q32 between the first and last selected year-periods. It
        /// also records users and journal IDs for ReadUsers and ReadJournals, which are complete
        /// only after this stream has been fully enumerated.
        /// </summary>
        public IEnumerable<CreditorEntry> ReadCreditorEntries()
        {
            string sql = string.Format(Oracle11Connector.GetQueryResource("Q32. Creditors entries.sql"), this._ledger_info.BalancingSegmentColumnName);

            using (OracleConnection con = new OracleConnection(this._connStr))
            {
                try
                {
                    con.Open();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, e, this._connStr);
                }

                OracleCommand cmd;

                try
                {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = sql;

                    // Both ends use the year*100+period encoding, e.g. a range from 2023/1 to
                    // 2023/12 binds 202301 and 202312.
                    int yearPeriodFirst = this.Selection.General.YearPeriodFirst.Year * 100 + this.Selection.General.YearPeriodFirst.Period;
                    int yearPeriodLast = this.Selection.General.YearPeriodLast.Year * 100 + this.Selection.General.YearPeriodLast.Period;

                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", this._ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment", this._balancing_segment_info.BalancingSegmentCode));
                    cmd.Parameters.Add(new OracleParameter("p_ypf", yearPeriodFirst));
                    cmd.Parameters.Add(new OracleParameter("p_ypl", yearPeriodLast));
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, e, this._connStr);
                }

                OracleDataReader rdr;

                try
                {
                    rdr = cmd.ExecuteReader();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }

                while (rdr.Read())
                {
                    CreditorEntry p = new CreditorEntry();

                    try
                    {
                        // The cached mapping is tried first, and MapJournalId runs only for a code
                        // not seen before, storing the new mapping; so the same code gets the same
                        // ID in every entry stream.
                        string journalEntryId = GetString(rdr["JournalCode"]);
                        string journalId;
                        if (!this._journal_code_map.TryGetValue(journalEntryId, out journalId))
                            journalId = this.MapJournalId(journalEntryId);
                        int iFinancialYear = GetInteger(rdr["FinancialYear"]);
                        int iFinancialPeriod = GetInteger(rdr["Period"]);
                        // Entries before the first selected year-period are moved into period 0 of
                        // the first year. E.g. with a first year-period of 2023/4, rows in 2023/2
                        // and 2022/11 both become 2023/0, while 2023/4 stays as it is. A null year
                        // reads as -1 and is therefore always moved.
                        if (iFinancialYear < this.Selection.General.YearPeriodFirst.Year || (iFinancialYear == this.Selection.General.YearPeriodFirst.Year && iFinancialPeriod < this.Selection.General.YearPeriodFirst.Period))
                        {
                            iFinancialYear = this.Selection.General.YearPeriodFirst.Year;
                            iFinancialPeriod = 0;
                        }

                        p.CreditorID = GetString(rdr["CreditorNo"]);
                        p.JournalID = journalId;
                        p.FinancialYear = iFinancialYear;
                        p.FinancialPeriod = iFinancialPeriod;
                        p.InvoiceNumber = GetString(rdr["InvoiceNo"]);
                        p.EntryDate = GetDateTime(rdr["EntryDate"]);
                        p.InvoiceDate = GetDateTime(rdr["TrxDate"]);
                        p.DueDate = GetDateTime(rdr["EffectiveDate"]);
                        p.Description = GetString(rdr["Description"]);
                        p.Reference = GetString(rdr["Reference"]);
                        p.NettAmount = GetDecimal(rdr["NettAmount"]);
                        p.VatAmount = GetDecimal(rdr["TaxAmount"]);
                        p.TotalAmount = GetDecimal(rdr["TotalAmount"]);
                        p.UserID = GetString(rdr["User"]);
                        p.ReductionAmount = GetDecimal(rdr["ReductionAmount"]);

                        if (p.UserID.ToUpper() == "NOT AVAILABLE")
                            p.UserID = null;

                        if (!string.IsNullOrEmpty(GetString(rdr["User"]).Trim()))
                            if (!this._users.ContainsKey(GetString(rdr["User"]).Trim()))
                                this._users.Add(GetString(rdr["User"]).Trim(), string.Empty);

                        // Keyed by the mapped ID, which also serves as the value, so ReadJournals
                        // gets the shortened ID as both the journal ID and its description.
                        if (!this._journals.ContainsKey(p.JournalID))
                            this._journals.Add(p.JournalID, journalId);

                        // EntryType is compared as text: 1 gives Invoice and 2 gives Payment. Any
                        // other value gives Unknown, including null, which Convert.ToString turns
                        // into an empty string.
                        switch (Convert.ToString(rdr["EntryType"]))
                        {
                            case "1":
                                p.Type = CreditorDebtorEntryType.Invoice;
                                break;
                            case "2":
                                p.Type = CreditorDebtorEntryType.Payment;
                                break;
                            default:
                                p.Type = CreditorDebtorEntryType.Unknown;
                                break;
                        }
                    }
                    catch (GALRENIA.Oracle.OracleFinancialsException)
                    {
                        // MapJournalId throws OracleFinancialsException itself, and this clause
                        // lets that through without wrapping it again.
                        throw;
                    }
                    catch (System.Exception e)
                    {
                        throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }

                    yield return p;
                }

                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields creditor master data from Q30, bound to the ledger, the balancing segment and the
        /// connection's language; it records nothing in the shared maps.
        /// </summary>
        public IEnumerable<Creditor> ReadCreditors()
        {
            string sql = string.Format(Oracle11Connector.GetQueryResource("Q30. Creditors.sql"), this._ledger_info.BalancingSegmentColumnName);

            using (OracleConnection con = new OracleConnection(this._connStr))
            {
                try
                {
                    con.Open();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, e, this._connStr);
                }

                OracleCommand cmd;

                try
                {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = sql;

                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", this._ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment", this._balancing_segment_info.BalancingSegmentCode));
                    cmd.Parameters.Add(new OracleParameter("p_language", this._conn.Language));
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, e, this._connStr);
                }

                OracleDataReader rdr;

                try
                {
                    rdr = cmd.ExecuteReader();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }

                while (rdr.Read())
                {
                    Creditor p = new Creditor();

                    try
                    {
                        p.ID = GetString(rdr["Code"]);
                        p.CompanyName = GetString(rdr["Name"]);

                        // Null address parts become empty strings, so no Address field is null.
                        p.StreetAddress = new Address
                        {
                            Street = GetString(rdr["address"]),
                            City = GetString(rdr["City"]),
                            PostalCode = GetString(rdr["ZIPCode"]),
                            Country = GetString(rdr["Country"])
                        };

                        p.Telephone = GetString(rdr["Telephone"]);
                        p.Fax = GetString(rdr["Telefax"]);

                        p.Email = GetString(rdr["Email"]);

                        p.TermsOfPayment = GetString(rdr["PaymentTerm"]);

                        p.VATNumber = GetString(rdr["TaxRegistrationNumber"]);

                        // Exactly one bank account value is added per row; it is an empty string
                        // when the column is null.
                        p.BankAccount.Add(GetString(rdr["Bankaccount"]));
                    }
                    catch (GALRENIA.Oracle.OracleFinancialsException)
                    {
                        throw;
                    }
                    catch (System.Exception e)
                    {
                        throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }

                    yield return p;
                }

                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Mirrors ReadCreditorEntries over Q42 with debtor columns: the period clamp, journal
        /// mapping, user and journal recording and entry type mapping follow the same rules. It
        /// takes the invoice date from InvoiceDate, where the creditor query uses TrxDate, and sets
        /// no reduction amount.
        /// </summary>
        public IEnumerable<DebtorEntry> ReadDebtorEntries()
        {
            string sql = string.Format(Oracle11Connector.GetQueryResource("Q42. Debtor entries.sql"), this._ledger_info.BalancingSegmentColumnName);

            using (OracleConnection con = new OracleConnection(this._connStr))
            {
                try
                {
                    con.Open();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, e, this._connStr);
                }

                OracleCommand cmd;

                try
                {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = sql;

                    int yearPeriodFirst = this.Selection.General.YearPeriodFirst.Year * 100 + this.Selection.General.YearPeriodFirst.Period;
                    int yearPeriodLast = this.Selection.General.YearPeriodLast.Year * 100 + this.Selection.General.YearPeriodLast.Period;

                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", this._ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment", this._balancing_segment_info.BalancingSegmentCode));
                    cmd.Parameters.Add(new OracleParameter("p_ypf", yearPeriodFirst));
                    cmd.Parameters.Add(new OracleParameter("p_ypl", yearPeriodLast));
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, e, this._connStr);
                }

                OracleDataReader rdr;

                try
                {
                    rdr = cmd.ExecuteReader();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }

                while (rdr.Read())
                {
                    DebtorEntry p = new DebtorEntry();

                    try
                    {
                        string journalEntryId = GetString(rdr["JournalCode"]);
                        string journalId;
                        if (!this._journal_code_map.TryGetValue(journalEntryId, out journalId))
                            journalId = this.MapJournalId(journalEntryId);
                        int iFinancialYear = GetInteger(rdr["FinancialYear"]);
                        int iFinancialPeriod = GetInteger(rdr["Period"]);
                        // Same clamp as for creditor entries: rows before the first selected
                        // year-period land in period 0 of the first year.
                        if (iFinancialYear < this.Selection.General.YearPeriodFirst.Year || (iFinancialYear == this.Selection.General.YearPeriodFirst.Year && iFinancialPeriod < this.Selection.General.YearPeriodFirst.Period))
                        {
                            iFinancialYear = this.Selection.General.YearPeriodFirst.Year;
                            iFinancialPeriod = 0;
                        }

                        p.DebtorID = GetString(rdr["DebtorNo"]);
                        p.JournalID = journalId;
                        p.FinancialYear = iFinancialYear;
                        p.FinancialPeriod = iFinancialPeriod;
                        p.InvoiceNumber = GetString(rdr["InvoiceNo"]);
                        p.EntryDate = GetDateTime(rdr["EntryDate"]);
                        p.InvoiceDate = GetDateTime(rdr["InvoiceDate"]);
                        p.DueDate = GetDateTime(rdr["EffectiveDate"]);
                        p.Description = GetString(rdr["Description"]);
                        p.Reference = GetString(rdr["Reference"]);
                        p.NettAmount = GetDecimal(rdr["NettAmount"]);
                        p.VatAmount = GetDecimal(rdr["TaxAmount"]);
                        p.TotalAmount = GetDecimal(rdr["TotalAmount"]);
                        p.UserID = GetString(rdr["User"]);

                        if (p.UserID.ToUpper() == "NOT AVAILABLE")
                            p.UserID = null;

                        if (!this._journals.ContainsKey(p.JournalID))
                            this._journals.Add(p.JournalID, journalId);

                        if (!string.IsNullOrEmpty(GetString(rdr["User"]).Trim()))
                            if (!this._users.ContainsKey(GetString(rdr["User"]).Trim()))
                                this._users.Add(GetString(rdr["User"]).Trim(), string.Empty);

                        switch (Convert.ToString(rdr["EntryType"]))
                        {
                            case "1":
                                p.Type = CreditorDebtorEntryType.Invoice;
                                break;
                            case "2":
                                p.Type = CreditorDebtorEntryType.Payment;
                                break;
                            default:
                                p.Type = CreditorDebtorEntryType.Unknown;
                                break;
                        }
                    }
                    catch (GALRENIA.Oracle.OracleFinancialsException)
                    {
                        throw;
                    }
                    catch (System.Exception e)
                    {
                        throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }

                    yield return p;
                }

                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Unlike ReadCreditors, the SQL text is used as loaded and only the ledger ID is bound, so
        /// no balancing segment column or language reaches this query.
        /// </summary>
        public IEnumerable<Debtor> ReadDebtors()
        {
            string sql = Oracle11Connector.GetQueryResource("Q40. Debtors.sql");

            using (OracleConnection con = new OracleConnection(this._connStr))
            {
                try
                {
                    con.Open();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, e, this._connStr);
                }

                OracleCommand cmd;

                try
                {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = sql;

                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", this._ledger_info.LedgerID));
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, e, this._connStr);
                }

                OracleDataReader rdr;

                try
                {
                    rdr = cmd.ExecuteReader();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }

                while (rdr.Read())
                {
                    Debtor p = new Debtor();

                    try
                    {
                        p.ID = GetString(rdr["Code"]);
                        p.CompanyName = GetString(rdr["Name"]);

                        p.StreetAddress = new Address
                        {
                            Street = GetString(rdr["address"]),
                            City = GetString(rdr["City"]),
                            PostalCode = GetString(rdr["ZIPCode"]),
                            Country = GetString(rdr["Country"])
                        };

                        p.Telephone = GetString(rdr["Telephone"]);
                        p.Fax = GetString(rdr["Telefax"]);

                        p.TermsOfPayment = GetString(rdr["PaymentTerm"]);

                        // The tax number comes from TaxRegistrationNo here, while the creditor
                        // query's column is TaxRegistrationNumber.
                        p.VATNumber = GetString(rdr["TaxRegistrationNo"]);

                        // Only the first bank account column is read, giving one value per row.
                        p.BankAccount.Add(GetString(rdr["Bankaccount1"]));
                    }
                    catch (GALRENIA.Oracle.OracleFinancialsException)
                    {
                        throw;
                    }
                    catch (System.Exception e)
                    {
                        throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }

                    yield return p;
                }

                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields opening-balance lines first when ImportOpeningBalance is set, then the journal
        /// entries of the selected year-period range with their dimension values. Because this is
        /// an iterator, every opening-balance row is yielded before the main query is even built.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntries()
        {
            if (this.Selection.General.ImportOpeningBalance)
                foreach (JournalEntry je in this.ReadJournalEntriesOpeningBalance(this.Selection.General.YearPeriodFirst.Year))
                    yield return je;


            // Fills _dimensions from _DimensionFieldName. A name at position 0 is skipped, and so
            // are positions above Segment10 or above the number of dimension names. Array.IndexOf
            // returns the first position of a name, so a repeated name is judged by its first
            // occurrence.
            int iDimIndex = 0;
            foreach (string fieldName in Oracle11Company._DimensionFieldName)

            {
                int iIndex = Array.IndexOf(Oracle11Company._DimensionFieldName, fieldName);

                if (iIndex > 0)
                    if (iIndex <= Convert.ToInt32(ORACLE11_Dimension.Segment10) && iIndex <= Oracle11Company._DimensionsNames.Count)
                    {
                        this._dimensions[iDimIndex] = fieldName;

                        iDimIndex++;
                    }
            }

            // Builds one select-list line per configured dimension, each starting with a comma so
            // that it can follow an existing column. E.g. two dimensions with fields A and B give
            // ",A AS DIM1" and ",B AS DIM2", each ending in a newline.
            string strDimLine = string.Empty;

            for (int iDimNo = 1; iDimNo <= Oracle11Company._DimensionsNames.Count; iDimNo++)
            {
                strDimLine += "," + this._dimensions[iDimNo - 1] + " AS DIM" + iDimNo + "\n" ;
            }

            // The placeholders {0}, {1} and {2} take the balancing segment column, the account
            // segment column and the dimension lines; the year-period range and the IDs are bound
            // as parameters below.
            string sql = string.Format(Oracle11Connector.GetQueryResource("Q20. Journal entries.sql"), this._ledger_info.BalancingSegmentColumnName, this._ledger_info.AccountSegmentColumnName, strDimLine);


            using (OracleConnection con = new OracleConnection(this._connStr))
            {
                try
                {
                    con.Open();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, e, this._connStr);
                }

                OracleCommand cmd;

                try
                {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = sql;

                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", this._ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment", this._balancing_segment_info.BalancingSegmentCode));

                    int yearPeriodFirst = this.Selection.General.YearPeriodFirst.Year * 100 + this.Selection.General.YearPeriodFirst.Period;
                    int yearPeriodLast = this.Selection.General.YearPeriodLast.Year * 100 + this.Selection.General.YearPeriodLast.Period;

                    cmd.Parameters.Add(new OracleParameter("p_ypf", yearPeriodFirst));
                    cmd.Parameters.Add(new OracleParameter("p_ypl", yearPeriodLast));
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, e, this._connStr);
                }

                OracleDataReader rdr;

                try
                {
                    rdr = cmd.ExecuteReader();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }

                while (rdr.Read())
                {
                    JournalEntry p = new JournalEntry();

                    try
                    {
                        string journalEntryId = GetString(rdr["JournalCode"]);
                        string journalId;

                        if (!this._journal_code_map.TryGetValue(journalEntryId, out journalId))
                            journalId = this.MapJournalId(journalEntryId);

                        p.ID = GetString(rdr["EntryNo"]);
                        p.Description = GetString(rdr["Description"]);
                        p.LedgerAccountID = GetString(rdr["LedgerAccount"]);
                        p.JournalID = journalId;
                        // Year and period are taken as read, without the move to period 0 that
                        // creditor and debtor entries apply.
                        p.FinancialYear = GetInteger(rdr["FinancialYear"]);
                        p.FinancialPeriod = GetInteger(rdr["FinancialPeriod"]);
                        p.EntryDate = GetDateTime(rdr["EntryDate"]);
                        p.EffectiveDate = GetDateTime(rdr["EffectiveDate"]);
                        p.DebitAmount = GetDecimal(rdr["DebitAmount"]);
                        p.CreditAmount = GetDecimal(rdr["CreditAmount"]);
                        p.DebtorID = GetString(rdr["DebtorNo"]);
                        p.CreditorID = GetString(rdr["CreditorNo"]);
                        p.UserID = GetString(rdr["User"]);
                        p.DocumentDate = GetDateTime(rdr["DocumentDate"]);
                        p.InvoiceNumber = GetString(rdr["InvoiceNum"]);

                        if (!this._journals.ContainsKey(p.JournalID))
                            this._journals.Add(p.JournalID, journalId);


                        if (p.UserID.ToUpper() == "NOT AVAILABLE")
                            p.UserID = null;

                        if (!string.IsNullOrEmpty(GetString(rdr["User"]).Trim()))
                            if (!this._users.ContainsKey(GetString(rdr["User"]).Trim()))
                                this._users.Add(GetString(rdr["User"]).Trim(), string.Empty);

                        // Each slot's dimension number is its position in _dimensions plus one, as
                        // found by Array.IndexOf. The same bounds as in the selection loop decide
                        // whether a JournalEntryDimension is added.
                        foreach (string fieldName in this._dimensions)
                        {
                            int iIndex = Array.IndexOf(this._dimensions, fieldName) + 1;
                            if (iIndex <= Convert.ToInt32(ORACLE11_Dimension.Segment10) && iIndex <= Oracle11Company._DimensionsNames.Count)
                            {
                                // ID takes the configured dimension name, and Value takes the
                                // row's DimensionCode column with the same number, e.g.
                                // DimensionCode2 for dimension 2.
                                string dimDescription = Oracle11Company._DimensionsNames[iIndex - 1];
                                string dimensionValue = GetString(rdr["DimensionCode" + iIndex]);

                                p.Dimensions.Add(new JournalEntryDimension
                                {
                                    Dimension = iIndex,
                                    Description = "Global Dimension " + iIndex + " Code",
                                    Value = dimensionValue,
                                    ID = dimDescription
                                });
                            }
                        }
                    }
                    catch (GALRENIA.Oracle.OracleFinancialsException)
                    {
                        throw;
                    }
                    catch (System.Exception e)
                    {
                        throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }

                    yield return p;
                }

                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields one balance line per row of Q21 for the given year, placed in journal TALDAVIA at
        /// period 0 and given no entry ID. Lines whose debit and credit are both zero are dropped.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntriesOpeningBalance(int aYear)
        {
            string sql = string.Format(Oracle11Connector.GetQueryResource("Q21. Begin balances.sql"), this._ledger_info.BalancingSegmentColumnName, this._ledger_info.AccountSegmentColumnName);

            using (OracleConnection con = new OracleConnection(this._connStr))
            {
                try
                {
                    con.Open();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, e, this._connStr);
                }

                OracleCommand cmd;

                try
                {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = sql;

                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", this._ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment", this._balancing_segment_info.BalancingSegmentCode));

                    // Always starts at period 1 of aYear, e.g. 2023 gives 202301, whatever the
                    // first selected period is.
                    int yearPeriodFirst = aYear * 100 + 1;

                    cmd.Parameters.Add(new OracleParameter("p_ypf", yearPeriodFirst));
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, e, this._connStr);
                }

                OracleDataReader rdr;

                try
                {
                    rdr = cmd.ExecuteReader();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }

                while (rdr.Read())
                {
                    JournalEntry p = new JournalEntry();

                    try
                    {
                        // Must match the ID of the opening-balance journal that ReadJournals
                        // yields.
                        string journalId = "TALDAVIA";

                        p.Description = "Reconstructed opening balance (" + aYear + ")";
                        p.LedgerAccountID = GetString(rdr["LedgerAccount"]);
                        p.JournalID = journalId;
                        p.FinancialYear = aYear;
                        p.FinancialPeriod = 0;
                        // The year comes from aYear and the month and day from DateOpeningBalance.
                        // A 29 February opening date with a non-leap aYear makes the DateTime
                        // constructor throw, and that is reported as a field error.
                        p.EntryDate = new DateTime(aYear, this.Selection.General.DateOpeningBalance.Month, this.Selection.General.DateOpeningBalance.Day);

                        p.DebitAmount = GetDecimal(rdr["DebitAmount"]);
                        p.CreditAmount = GetDecimal(rdr["CreditAmount"]);
                    }
                    catch (GALRENIA.Oracle.OracleFinancialsException)
                    {
                        throw;
                    }
                    catch (System.Exception e)
                    {
                        throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }

                    // Checked after the try, so zero lines are read but never yielded.
                    if (p.DebitAmount != 0.0M || p.CreditAmount != 0.0M)
                        yield return p;
                }

                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields the values of each configured dimension, running one query on its own connection
        /// per dimension, one after another. A field name at position uidx is used when uidx is
        /// below the number of dimension names, and the resource name is derived from it: uidx 0
        /// loads Q10. Dimension 1.sql and uidx 2 loads Q12. Dimension 3.sql.
        /// </summary>
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions()
        {
            foreach (string fieldName in Oracle11Company._DimensionFieldName)

            {
                int uidx = Array.IndexOf(Oracle11Company._DimensionFieldName, fieldName);

                if (uidx < Oracle11Company._DimensionsNames.Count)
                {
                    string sql = Oracle11Connector.GetQueryResource(string.Format("Q{0}. Dimension {1}.sql", 10 + uidx, 1 + uidx));

                    using (OracleConnection con = new OracleConnection(this._connStr))
                    {
                        try
                        {
                            con.Open();
                        }
                        catch (System.Exception e)
                        {
                            throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, e, this._connStr);
                        }

                        OracleCommand cmd;

                        try
                        {
                            cmd = con.CreateCommand();
                            cmd.CommandTimeout = 1200;
                            cmd.CommandText = sql;

                            cmd.Parameters.Add(new OracleParameter("p_ledger_id", this._ledger_info.LedgerID));
                            cmd.Parameters.Add(new OracleParameter("p_language", this._conn.Language));
                        }
                        catch (System.Exception e)
                        {
                            throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, e, this._connStr);
                        }

                        OracleDataReader rdr;

                        try
                        {
                            rdr = cmd.ExecuteReader();
                        }
                        catch (System.Exception e)
                        {
                            throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                        }

                        while (rdr.Read())
                        {
                            JournalEntryDimension p = new JournalEntryDimension();

                            try
                            {
                                // Dimension numbers are one-based, matching the 1 + uidx used in
                                // the resource name.
                                p.Dimension = uidx + 1;
                                p.ID = GetString(rdr["Code"]);
                                p.Description = GetString(rdr["Name"]);
                            }
                            catch (GALRENIA.Oracle.OracleFinancialsException)
                            {
                                throw;
                            }
                            catch (System.Exception e)
                            {
                                throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_GET_FIELD_ERROR,
                                    e, cmd.CommandText);
                            }

                            yield return p;
                        }

                        rdr.Dispose();
                        cmd.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Builds journals from _journals rather than from a query. Until an entry stream has been
        /// enumerated it yields at most the opening-balance journal.
        /// </summary>
        public IEnumerable<Journal> ReadJournals()
        {
            // ReadJournalEntries uses the same flag to decide whether "TALDAVIA" entries are produced,
            // so the journal and its entries appear together.
            if (this.Selection.General.ImportOpeningBalance)
                yield return new Journal
                {
                    ID = "TALDAVIA",
                    Type = JournalType.Miscellaneous,
                    Description = "Opening balance"
                };

            foreach (KeyValuePair<string, string> journal in this._journals)
            {
                JournalType typ = JournalType.Unknown;

                // Only these four names get a specific type, and the comparison is exact and
                // case-sensitive; any other ID stays Unknown.
                switch (journal.Key)
                {
                    case "Receivables":
                        typ = JournalType.Sales;
                        break;
                    case "Cash Management":
                        typ = JournalType.Bank;
                        break;
                    case "Payables":
                        typ = JournalType.Purchases;
                        break;
                    case "Miscellaneous":
                        typ = JournalType.Miscellaneous;
                        break;
                }

                // ID and Description both come from the same mapped journal ID.
                yield return new Journal
                {
                    ID = journal.Value,
                    Type = typ,
                    Description = journal.Key
                };
            }
        }

        /// <summary>
        /// Yields the ledger's accounts from Q02, bound to the ledger ID and the connection's
        /// language for the descriptions.
        /// </summary>
        public IEnumerable<LedgerAccount> ReadLedgerAccounts()
        {
            string sql = Oracle11Connector.GetQueryResource("Q02. Ledger Accounts.sql");

            using (OracleConnection con = new OracleConnection(this._connStr))
            {
                try
                {
                    con.Open();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, e, this._connStr);
                }

                OracleCommand cmd;

                try
                {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = sql;

                    cmd.Parameters.Add(new OracleParameter("p_ledger_id", this._ledger_info.LedgerID));
                    cmd.Parameters.Add(new OracleParameter("p_language", this._conn.Language));
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, e, this._connStr);
                }

                OracleDataReader rdr;

                try
                {
                    rdr = cmd.ExecuteReader();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }

                while (rdr.Read())
                {
                    LedgerAccount p = new LedgerAccount();

                    try
                    {
                        p.ID = GetString(rdr["Code"]);
                        p.Description = GetString(rdr["Description"]);
                        // AccountType is cast straight to LedgerAccountType, so a null column
                        // becomes -1 and is cast as it is.
                        p.Type = (LedgerAccountType)GetInteger(rdr["AccountType"]);
                    }
                    catch (GALRENIA.Oracle.OracleFinancialsException)
                    {
                        throw;
                    }
                    catch (System.Exception e)
                    {
                        throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, e,
                            cmd.CommandText);
                    }

                    yield return p;
                }

                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// No tax codes are read from this source; an empty array is returned.
        /// </summary>
        public IEnumerable<TaxCode> ReadTaxCodes()
        {
            return new TaxCode[0];
        }

        /// <summary>
        /// No periods are read from this source; an empty array is returned.
        /// </summary>
        public IEnumerable<Period> ReadPeriods()
        {
            return new Period[0];
        }

        /// <summary>
        /// Runs Q90 with no parameters and yields only users whose trimmed code was recorded in
        /// _users. It therefore depends on the AP, AR and entry streams having been enumerated
        /// first; called before them, it yields nothing.
        /// </summary>
        public IEnumerable<User> ReadUsers()
        {
            string sql = Oracle11Connector.GetQueryResource("Q90. Users.sql");

            using (OracleConnection con = new OracleConnection(this._connStr))
            {
                try
                {
                    con.Open();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, e, this._connStr);
                }

                OracleCommand cmd;

                try
                {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = sql;
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, e, this._connStr);
                }

                OracleDataReader rdr;

                try
                {
                    rdr = cmd.ExecuteReader();
                }
                catch (System.Exception e)
                {
                    throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, e, cmd.CommandText);
                }

                while (rdr.Read())
                {
                    User p = new User();

                    try
                    {
                        // Trimmed to match the trimming applied when codes were recorded.
                        p.ID = GetString(rdr["Code"]).Trim();
                        p.Name = GetString(rdr["Name"]);
                    }
                    catch (GALRENIA.Oracle.OracleFinancialsException)
                    {
                        throw;
                    }
                    catch (System.Exception e)
                    {
                        throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, e, cmd.CommandText);
                    }

                    // The exact text NOT AVAILABLE is skipped even when it was recorded, since the
                    // entries carry a null user ID for it.
                    if (this._users.ContainsKey(p.ID))
                        if (p.ID != "NOT AVAILABLE")
                            yield return p;
                }

                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// No user groups are read from this source; an empty array is returned.
        /// </summary>
        public IEnumerable<UserGroup> ReadUserGroups()
        {
            return new UserGroup[0];
        }

        /// <summary>
        /// Codes of up to 25 characters map to themselves. Longer codes are cut to 22 characters
        /// and, if that result is already in use, get a suffix from -01 to -99, so every result
        /// stays within 25 characters. The chosen ID is stored in _journal_code_map so that later
        /// rows reuse it.
        /// </summary>
        private string MapJournalId(string id)
        {
            string target;
            if (id.Length > 25)
            {
                // Returns the earlier mapping when this long code was already mapped.
                if (this._journal_code_map.TryGetValue(id, out target))
                    return target;

                var sb = new StringBuilder();
                // Keeps only the first 22 characters, e.g. a 30-character code keeps characters 1
                // to 22.
                foreach (char c in id)
                {
                    if (sb.Length < 22)
                        sb.Append(c);
                }
                target = sb.ToString();

                // Checks against IDs already handed out. E.g. if two long codes share their first
                // 22 characters, the second gets -01 appended and a third gets -02.
                if (this._journal_code_map.ContainsValue(target))
                {
                    string baseTarget = target;
                    // Stops at the first free suffix; if all 99 are taken, target keeps the -99
                    // form.
                    for (int iSuffix = 1; iSuffix < 100; iSuffix++)
                    {
                        target = baseTarget + string.Format("-{0:D02}", iSuffix);
                        if (!this._journal_code_map.ContainsValue(target))
                            break;
                    }
                }
            }
            else
            {
                target = id;
            }

            // Stored only when absent, so a repeat call for the same code keeps the first mapping;
            // a failure here surfaces as a field error carrying the connection string.
            try
            {
                if (!this._journal_code_map.ContainsKey(id))
                    this._journal_code_map.Add(id, target);
            }
            catch (System.Exception e)
            {
                throw new GALRENIA.Oracle.OracleFinancialsException(GALRENIA.Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, e, this._connStr);
            }

            return target;
        }

        /// <summary>
        /// Null dates become DateTime.MinValue instead of throwing.
        /// </summary>
        private static DateTime GetDateTime(object aV)
        {
            return Convert.IsDBNull(aV) ? DateTime.MinValue : Convert.ToDateTime(aV);
        }

        /// <summary>
        /// Null amounts read as zero, and the opening-balance filter counts zero as an empty side.
        /// </summary>
        private static decimal GetDecimal(object aV)
        {
            return Convert.IsDBNull(aV) ? 0.0M : Convert.ToDecimal(aV);
        }

        /// <summary>
        /// Null integers become -1, which the period clamp in the entry readers then moves to the
        /// first selected year.
        /// </summary>
        private static int GetInteger(object aV)
        {
            return Convert.IsDBNull(aV) ? -1 : Convert.ToInt32(aV);
        }

        /// <summary>
        /// Null strings become empty strings, so callers can call Trim and ToUpper on the result
        /// without a null check.
        /// </summary>
        private static string GetString(object aV)
        {
            return Convert.IsDBNull(aV) ? string.Empty : Convert.ToString(aV);
        }

        #region IDisposable Members

        /// <summary>
        /// Finalizer path: passes false so that Dispose(bool) can tell it is not being called from
        /// user code.
        /// </summary>
        ~Oracle11CompanyReader()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Suppresses finalization after explicit disposal, since the finalizer has nothing further
        /// to do.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        /// <summary>
        /// Has nothing to release: each reader method opens and closes its own connection inside
        /// its iterator.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

        }

        /// <summary>
        /// Orders pairs by their Second value alone; First plays no part, so pairs with equal
        /// Second values compare as equal.
        /// </summary>
        private class PairSecondComparer<T, U> : IComparer<Pair<T, U>> where T : IComparable<T> where U : IComparable<U>
        {
            #region IComparer<Pair<T,U>> Members

            public int Compare(Pair<T, U> aP, Pair<T, U> aQ)
            {
                U u = aP.Second;
                return u.CompareTo(aQ.Second);
            }
            #endregion
        }

    }
}
