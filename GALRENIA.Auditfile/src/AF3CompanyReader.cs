/*
 * Reads an audit file in XML 3.x form and turns its contents into the company objects that
 * ICompanyReader hands out: ledger accounts, journals, journal entries, debtors, creditors, their
 * open items and entries, periods, dimensions and tax codes. The constructor loads the file
 * through AF3DB, opens a SQLite connection to a database in the temp folder, and records which
 * software produced the audit file. Every Read method except ReadTaxCodes builds SELECT statements
 * with SelectStatementBuilder and runs them on that one shared connection. ReadTaxCodes parses the
 * XML file directly with AF3Reader. AF3DB answers whether an ID is a debtor or a creditor, and the
 * static Get helpers turn raw column values into typed values, using defaults for DBNull and empty
 * strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
using TALDAVIA;
using TALDAVIA.DC;
using System.IO;
using TALDAVIA.Base.DynamicSQL;

namespace TALDAVIA.DC
{
	public class AF3CompanyReader : ICompanyReader, IDisposable
	{
		/// <summary>
		/// The selection this reader was built for. Its Parameters supply the opening balance
		/// switch, its Company.Connection.FileName names the audit file, and its
		/// Company.DimensionNames sets how many dimensions each journal entry gets.
		/// </summary>
		public ISelection Selection { get; private set; }
		/// <summary>
		/// Used for status messages from the constructor and from ReadCreditors and ReadDebtors. It
		/// is called without a null check, so the constructor needs a callback that is not null.
		/// </summary>
		private ImportProgressCallback _progressCallBack = null;
		/// <summary>
		/// SQLite connection that the constructor opens and Dispose(true) closes. Every query
		/// except the tax code read runs on it, so all enumerations have to finish before Dispose
		/// is called.
		/// </summary>
		private DbConnection _connection = null;
		/// <summary>
		/// Loaded audit file. It decides through IsDebtor and IsCreditor which subledger lines,
		/// entries and journal entry relations are kept.
		/// </summary>
		protected readonly AF3DB _db;
		/// <summary>
		/// Taken from the "ExportOpeningBalance" selection parameter and passed to AF3DB.Load. It
		/// is not read again in this class.
		/// </summary>
		private bool _includeOpeningBalance;
		readonly Dictionary<string, User> _users = new Dictionary<string, User>();
		readonly Dictionary<string, UserGroup> _user_groups = new Dictionary<string, UserGroup>();
		/// <summary>
		/// Stays NotSet unless the constructor finds a Header row whose software fields
		/// AF3Corrections recognises. ReadJournals passes it to JournalIDCorrection to adjust the
		/// offset account per software type.
		/// </summary>
		protected AF3Corrections.enmSoftwareType _auditfileIdent = AF3Corrections.enmSoftwareType.NotSet;
		/// <summary>
		/// Path of the SQLite database file in the user's temp folder. The constructor sets it, and
		/// every query in this class reads through the connection opened on it.
		/// </summary>
		string file = string.Empty;

		string tempFile = Path.Combine(Path.GetTempPath(), "import.tmp.dat");
		/// <param name="selection"></param>
		/// <param name="progressCallBack"></param>
		public AF3CompanyReader(ISelection selection, ImportProgressCallback progressCallBack)
		{
			// Steps run in a fixed order: read the parameter, report progress, load the audit
			// file, open the temp SQLite database, then identify the software. The Header query at
			// the end needs the open connection.
			this.Selection = selection;

            // Parameter.Find is dereferenced without a check, so the selection must carry an
            // "ExportOpeningBalance" parameter whose Value Convert.ToBoolean accepts.
            this._includeOpeningBalance = Convert.ToBoolean(Parameter.Find(this.Selection.Parameters, "ExportOpeningBalance").Value);

			_progressCallBack = progressCallBack;

            // Reported before the load, because AF3DB.Load can take a long time on a large file.
            _progressCallBack(0, 0, "Reading and interpreting the XML 3.X auditfile, this can take a while . . .", null, false);

            // The audit file is loaded from the company connection's file name. Every later query
            // reads through the SQLite connection opened below, after this load has returned.
            _db = AF3DB.Load(this.Selection.Company.Connection.FileName, this._includeOpeningBalance);

            file = Path.Combine(Path.GetTempPath(), "import.tmp.db3");

            // With SyncMode Off, SQLite does not wait for each write to reach the disk, which
            // makes access to this temp database faster.
            SQLiteConnectionStringBuilder csb = new SQLiteConnectionStringBuilder()
            {
                DataSource = file,
                SyncMode = SynchronizationModes.Off
            };
            _connection = new SQLiteConnection(csb.ConnectionString);
            _connection.Open();

            //Get Softwaretype identification
            SelectStatementBuilder sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("Header"));
            
            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                // CommandTimeout is in seconds, so every query in this class may run for up to 20
                // minutes. The same value is used throughout.
                cmd.CommandTimeout = 1200;
               
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    // Only the first Header row is used to identify the software. When the table
                    // has no rows, _auditfileIdent stays NotSet and no message is sent.
                    if (rdr.Read())
                    {
                        string softwaredesc = Convert.ToString(rdr["softwareDesc"]);
                        string softwareversion = Convert.ToString(rdr["softwareVersion"]);

                        // The identification uses only the software description and version from
                        // the header. Later journal reads rely on the value set here.
                        _auditfileIdent = AF3Corrections.GetAuditfileIdentification(softwaredesc, softwareversion);

                        progressCallBack(0, 0, "Found auditfile with identification : " + softwaredesc + ", version " + softwareversion, null, false);

                        // An unknown software type does not stop the import. The message is sent
                        // with the last argument true, while the other messages pass false.
                        if (_auditfileIdent == AF3Corrections.enmSoftwareType.NotSet)
                        {
                            progressCallBack(0, 0, "The specified Auditfile of " + softwaredesc + " is unknown.\r\n" +
                                "Please check carefully if results are correct.", null, true);
                        }
                    }
                }
            }
		}

        /// <summary>
        /// Reads AccountsPayable from file
        /// </summary>
        public IEnumerable<AccountPayable> ReadAccountsPayable()
        {
            // Yields creditor open items in two passes: first the opening balance subledger lines,
            // then the transaction subledger lines joined to their periods. Because the method is
            // an iterator, no query runs until the caller starts enumerating.
            String subledgerType = string.Empty;
            SelectStatementBuilder sb = new SelectStatementBuilder();

            // These are the defaults used when the Header table has no rows: year 1980 and
            // currency "EUR".
            int financialyear = 1980;
            DateTime periodEndDate = DateTime.Now;

            string currencyCode = "EUR";

            // Now the db file is loaded, read and process the data
            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("Header"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;
                
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    // Each Header row overwrites the year and the currency, so the last row wins.
                    // Year text "2019-2020" gives 2019 through GetYear.
                    while (rdr.Read())
                    {
                        financialyear = AF3CompanyReader.GetYear(rdr["fiscalyear"]);
                        periodEndDate = AF3CompanyReader.GetDateTime(rdr["dateCreated"]);
                        currencyCode = AF3CompanyReader.GetString(rdr["curCode"]);
                    }
                }
            }

            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("OpeningBalanceSubledgerLine"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
			{
				cmd.CommandTimeout = 1200;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while(rdr.Read())
                    {
                        // Creditor sign: amntTp "c" or "C" keeps the amount and every other type
                        // negates it. An amnt of 100 with type "C" gives 100, and with type "D"
                        // gives -100. ReadAccountsReceivable uses the opposite signs.
                        int amntPosNeg = AF3CompanyReader.GetString(rdr["amntTp"]).ToLowerInvariant() == "c" ? 1 : -1;

                        AccountPayable ap = new AccountPayable();

                        ap.CreditorID = AF3CompanyReader.GetString(rdr["custSupID"]);
                        ap.Description = AF3CompanyReader.GetString(rdr["desc"]);
                        ap.FinancialYear = financialyear;
                        ap.FinancialPeriod = 0;
                        ap.InvoiceDate = AF3CompanyReader.GetDateTime(rdr["invDt"]);
                        ap.InvoiceDueDate = AF3CompanyReader.GetDateTime(rdr["invDueDt"]);
                        ap.InvoiceNumber = AF3CompanyReader.GetString(rdr["invRef"]);
                        ap.InvoiceAmount = AF3CompanyReader.GetDecimal(rdr["amnt"]) * amntPosNeg;
                        // Opening balance items carry no foreign currency amount, so the currency
                        // amounts repeat the local amounts and take the header currency.
                        ap.CurrencyInvoiceAmount = ap.InvoiceAmount;
                        ap.InvoiceOpenAmount = AF3CompanyReader.GetDecimal(rdr["amnt"]) * amntPosNeg;
                        ap.CurrencyInvoiceOpenAmount = ap.InvoiceOpenAmount;
                        ap.CurrencyCode = currencyCode;

                        subledgerType = AF3CompanyReader.GetString(rdr["subledgerType"]);
                        // A line is kept only when its subledger type is "SU" or "CS" and AF3DB
                        // also knows the customer or supplier ID as a creditor.
                        if (subledgerType == "SU" || subledgerType == "CS")
                        {
                            if (this._db.IsCreditor(ap.CreditorID))
                                yield return ap;
                        }
                    }
                }
            }

            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            Table t1 = new Table("SubledgerLine", "SL");
            Table t2 = new Table("SubledgerLinePeriod", "SLP");
            // The LEFT OUTER JOIN keeps subledger lines that have no SubledgerLinePeriod row,
            // matched on journal ID and transaction number. For those lines the period column is
            // DBNull.
            Join j1 = new Join(t1, new Join.Clause[] { new Join.Clause() { 
				Type = Join.JoinType.LeftOuter,
				Target = t2,
				Expression = "SL.jrnID=SLP.jrnID and SL.trNr=SLP.trNr"
			} });
            sb.From.Add(j1);

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
			{
				cmd.CommandTimeout = 1200;
				using (DbDataReader rdr = cmd.ExecuteReader())
                {
					while (rdr.Read())
					{
                        // Same sign rule as the opening balance pass: "c" keeps the amount and any
                        // other type negates it.
                        int amntPosNeg = AF3CompanyReader.GetString(rdr["amntTp"]).ToLowerInvariant() == "c" ? 1 : -1;

                        AccountPayable ap = new AccountPayable();

                        ap.CreditorID = AF3CompanyReader.GetString(rdr["custSupID"]);
                        ap.Description = AF3CompanyReader.GetString(rdr["desc"]);
                        ap.FinancialYear = financialyear;
                        ap.FinancialPeriod = 0;
                        ap.InvoiceDueDate = AF3CompanyReader.GetDateTime(rdr["invDueDt"]);
                        ap.InvoiceNumber = AF3CompanyReader.GetString(rdr["invRef"]);

                        string period = AF3CompanyReader.GetString(rdr["period"]);
                        // An empty period, for example from a line without a matching period row,
                        // becomes 15. Text that is not a number makes Convert.ToInt16 throw, which
                        // ends the enumeration.
                        ap.FinancialPeriod = !string.IsNullOrEmpty(period) ? Convert.ToInt16(period) : 15;

                        ap.InvoiceDate = AF3CompanyReader.GetDateTime(rdr["invDt"]);
                        ap.InvoiceAmount = AF3CompanyReader.GetDecimal(rdr["amnt"]) * amntPosNeg;
                        ap.InvoiceVatAmount = AF3CompanyReader.GetDecimal(rdr["vatAmnt"]) * amntPosNeg;
                        // The open amount starts equal to the full invoice amount, because this
                        // code does not net any payments against it.
                        ap.InvoiceOpenAmount = ap.InvoiceAmount;
                        ap.CurrencyInvoiceAmount = AF3CompanyReader.GetDecimal(rdr["curAmnt"]) * amntPosNeg;
                        ap.CurrencyInvoiceOpenAmount = ap.CurrencyInvoiceAmount;

                        // When curAmnt is zero or empty, the currency amounts fall back to the
                        // local amounts. For example, amnt 50 with an empty curAmnt gives a
                        // currency amount of 50.
                        if (ap.CurrencyInvoiceAmount == 0)
                        {
                            ap.CurrencyInvoiceAmount = ap.InvoiceAmount;
                            ap.CurrencyInvoiceOpenAmount = ap.InvoiceOpenAmount;
                        }
                        // A line without its own currency code takes the header currency. If
                        // Header was empty, that is "EUR".
                        ap.CurrencyCode = AF3CompanyReader.GetString(rdr["curCode"]);
                        if (string.IsNullOrEmpty(ap.CurrencyCode))
                        {
                            ap.CurrencyCode = currencyCode;
                        }

                        subledgerType = AF3CompanyReader.GetString(rdr["subledgerType"]);
                        // In this pass only lines whose period is exactly 0 are yielded. Empty
                        // periods map to 15 and are therefore skipped, as are all other periods.
                        if (ap.FinancialPeriod == 0)
                        {
                            if (subledgerType == "SU" || subledgerType == "CS")
                            {
                                if (this._db.IsCreditor(ap.CreditorID))
                                    yield return ap;
                            }
                        }
                	}
				}
            }
		}

		/// <summary>
		/// Reads AccountsReceivable from file
		/// </summary>
		public IEnumerable<AccountReceivable> ReadAccountsReceivable()
		{
			// Mirror of ReadAccountsPayable for debtors. It yields opening balance items and then
			// transaction items, and uses the subledger types "CU" or "CS" and AF3DB.IsDebtor.
			String subledgerType = string.Empty;
            SelectStatementBuilder sb = new SelectStatementBuilder();

            int financialyear = 1980;
            DateTime periodEndDate = DateTime.Now;

            string currencyCode = "EUR";

            // Now the db file is loaded, read and process the data
            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("Header"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;

                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        financialyear = AF3CompanyReader.GetYear(rdr["fiscalyear"]);
                        periodEndDate = AF3CompanyReader.GetDateTime(rdr["dateCreated"]);
                        currencyCode = AF3CompanyReader.GetString(rdr["curCode"]);
                    }
                }
            }

			// Read Opening Balanace Subledger lines
            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("OpeningBalanceSubledgerLine"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
			{
				cmd.CommandTimeout = 1200;
				using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while(rdr.Read())
                    {
                        // Debtor sign: amntTp "c" negates the amount and every other type keeps
                        // it. An amnt of 100 with type "C" gives -100 here but +100 as a payable.
                        int amntPosNeg = AF3CompanyReader.GetString(rdr["amntTp"]).ToLowerInvariant() == "c" ? -1 : 1;

                        AccountReceivable ar = new AccountReceivable();
                        ar.DebtorID = AF3CompanyReader.GetString(rdr["custSupID"]);
                        ar.Description = AF3CompanyReader.GetString(rdr["desc"]);
                        ar.FinancialYear = financialyear;
                        ar.FinancialPeriod = 0;
                        ar.InvoiceDate = AF3CompanyReader.GetDateTime(rdr["invDt"]);
                        ar.InvoiceDueDate = AF3CompanyReader.GetDateTime(rdr["invDueDt"]);
                        ar.InvoiceNumber = AF3CompanyReader.GetString(rdr["invRef"]);
                        ar.InvoiceAmount = AF3CompanyReader.GetDecimal(rdr["amnt"]) * amntPosNeg;
                        ar.InvoiceOpenAmount = AF3CompanyReader.GetDecimal(rdr["amnt"]) * amntPosNeg;
                        ar.CurrencyInvoiceAmount = ar.InvoiceAmount;
                        ar.CurrencyInvoiceOpenAmount = ar.InvoiceOpenAmount;
                        ar.CurrencyCode = currencyCode;

                        subledgerType = AF3CompanyReader.GetString(rdr["subledgerType"]);
                        // "CS" lines are offered both here and in the payable read. IsDebtor
                        // decides whether they appear as receivables.
                        if (subledgerType == "CU" || subledgerType == "CS")
                        {
                            if (this._db.IsDebtor(ar.DebtorID))
                                yield return ar;
                        }
                    }
                }
            }

            // Read transaction subledger lines

            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            // Same left outer join as the payable read, so a line without a period row gets period
            // 15.
            Table t1 = new Table("SubledgerLine", "SL");
            Table t2 = new Table("SubledgerLinePeriod", "SLP");
            Join j1 = new Join(t1, new Join.Clause[] { new Join.Clause() { 
				Type = Join.JoinType.LeftOuter,
				Target = t2,
				Expression = "SL.jrnID=SLP.jrnID and SL.trNr=SLP.trNr"
			} });
            sb.From.Add(j1);

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
			{
				cmd.CommandTimeout = 1200;
				using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        {

                            // Same debtor sign rule as the opening balance pass above.
                            int amntPosNeg = AF3CompanyReader.GetString(rdr["amntTp"]).ToLowerInvariant() == "c" ? -1 : 1;

                            AccountReceivable ar = new AccountReceivable();
                            ar.DebtorID = AF3CompanyReader.GetString(rdr["custSupID"]);
                            ar.Description = AF3CompanyReader.GetString(rdr["desc"]);
                            ar.FinancialYear = financialyear;
                            ar.FinancialPeriod = 0;
                            ar.InvoiceDueDate = AF3CompanyReader.GetDateTime(rdr["invDueDt"]);
                            ar.InvoiceNumber = AF3CompanyReader.GetString(rdr["invRef"]);

                            string period = AF3CompanyReader.GetString(rdr["period"]);
                            // An empty period becomes 15. A non-numeric value throws from
                            // Convert.ToInt16.
                            ar.FinancialPeriod = !string.IsNullOrEmpty(period) ? Convert.ToInt16(period) : 15;

                            ar.InvoiceDate = AF3CompanyReader.GetDateTime(rdr["invDt"]);
                            ar.InvoiceAmount = AF3CompanyReader.GetDecimal(rdr["amnt"]) * amntPosNeg;
                            ar.InvoiceVatAmount = AF3CompanyReader.GetDecimal(rdr["vatAmnt"]) * amntPosNeg;
                            ar.InvoiceOpenAmount = ar.InvoiceAmount;
                            ar.CurrencyInvoiceAmount = AF3CompanyReader.GetDecimal(rdr["curAmnt"]) * amntPosNeg;
                            ar.CurrencyInvoiceOpenAmount = ar.CurrencyInvoiceAmount;

                            // A zero currency amount falls back to the local amounts, as in the
                            // payable read.
                            if (ar.CurrencyInvoiceAmount == 0)
                            {
                                ar.CurrencyInvoiceAmount = ar.InvoiceAmount;
                                ar.CurrencyInvoiceOpenAmount = ar.InvoiceOpenAmount;
                            }
                            ar.CurrencyCode = AF3CompanyReader.GetString(rdr["curCode"]);
                            if (string.IsNullOrEmpty(ar.CurrencyCode))
                            {
                                ar.CurrencyCode = currencyCode;
                            }

                            subledgerType = AF3CompanyReader.GetString(rdr["subledgerType"]);
                            // As in the payable read, only period 0 transaction lines are yielded
                            // from this pass.
                            if (ar.FinancialPeriod == 0)
                            {
                                if (subledgerType == "CU" || subledgerType == "CS")
                                {
                                    if (this._db.IsDebtor(ar.DebtorID))
                                        yield return ar;
                                }
                            }
                        }
                    }
                }
            }
		}

		
		/// <summary>
		/// Reads Creditors from file
		/// </summary>
		public IEnumerable<Creditor> ReadCreditors()
		{
            // Reads every CustomerSupplier row and yields those that count as creditors. The same
            // table is read by ReadDebtors with a different type filter.
            SelectStatementBuilder sb = new SelectStatementBuilder();
            int failCount = 0;

            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("CustomerSupplier"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        Creditor c = new Creditor();
                        c.ID = AF3CompanyReader.GetString(rdr["custSupID"]);
                        c.CompanyName = AF3CompanyReader.GetString(rdr["custSupName"]);

                        c.StreetAddress = new Address();
                        c.StreetAddress.Street = AF3CompanyReader.GetString(rdr["SstreetName"]);
                        c.StreetAddress.City = AF3CompanyReader.GetString(rdr["Scity"]);
                        c.StreetAddress.Country = AF3CompanyReader.GetString(rdr["Scountry"]);
                        c.StreetAddress.Region = AF3CompanyReader.GetString(rdr["Sregion"]);
                        c.StreetAddress.Property = AF3CompanyReader.GetString(rdr["Sproperty"]);
                        c.StreetAddress.PostalCode = AF3CompanyReader.GetString(rdr["SpostalCode"]);

                        c.PostalAddress = new Address();
                        c.PostalAddress.Street = AF3CompanyReader.GetString(rdr["PstreetName"]);
                        c.PostalAddress.City = AF3CompanyReader.GetString(rdr["Pcity"]);
                        c.PostalAddress.Country = AF3CompanyReader.GetString(rdr["Pcountry"]);
                        c.PostalAddress.Region = AF3CompanyReader.GetString(rdr["Pregion"]);
                        c.PostalAddress.Property = AF3CompanyReader.GetString(rdr["Pproperty"]);
                        c.PostalAddress.PostalCode = AF3CompanyReader.GetString(rdr["PpostalCode"]);

                        // When the street address is empty, the postal address is used in its
                        // place.
                        if (c.StreetAddress.IsEmpty)
                        {
                            c.StreetAddress = c.PostalAddress;
                        }

                        c.Telephone = AF3CompanyReader.GetString(rdr["telephone"]);
                        c.Fax = AF3CompanyReader.GetString(rdr["fax"]);
                        c.Email = AF3CompanyReader.GetString(rdr["eMail"]);
                        c.Website = AF3CompanyReader.GetString(rdr["website"]);

                        // These fields get fixed values: no terms of payment, and no VAT
                        // verification date (DateTime.MinValue).
                        c.TermsOfPayment = string.Empty;

                        c.VATNumber = AF3CompanyReader.GetString(rdr["taxRegIdent"]);
                        c.VATVerificationDate = DateTime.MinValue;

                        // Both bank account columns are added even when they are empty, so each
                        // creditor's BankAccount gains two entries, one of them possibly an empty
                        // string.
                        c.BankAccount.Add(AF3CompanyReader.GetString(rdr["bankAccNr1"]));
                        c.BankAccount.Add(AF3CompanyReader.GetString(rdr["bankAccNr2"]));

                        // ToUpper makes the type check case-insensitive. A DBNull type becomes the
                        // empty string through GetString.
                        string custSupType = AF3CompanyReader.GetString(rdr["csTp"]).ToUpper();
                        // "C" and "B" rows are yielded, and so are rows with no type. A "B" or
                        // untyped row is therefore yielded by both ReadCreditors and ReadDebtors.
                        if (custSupType == "C" || custSupType == "B" || string.IsNullOrEmpty(custSupType))
                        {
                            yield return c;
                        }

                        // Untyped rows are counted so that they can be reported once after the
                        // loop.
                        if (string.IsNullOrEmpty(custSupType))
                            failCount++;
                    }
                    // The notification is sent only when the caller enumerates to the end, because
                    // it comes after the last yield. A caller that stops early never sends it.
                    if (failCount > 0)
                    {
                        _progressCallBack(0, 0, "Notification : " + failCount.ToString() + " CustomerSuppliers couldn't be determined as being a Debtor or a Creditor.", null, false);
                        _progressCallBack(0, 0, "These items are therefore processed as being a Creditor", null, false);
                    }
                }
            }
		}

		/// <summary>
		/// Read the Creditor Entries from file
		/// </summary>
		public IEnumerable<CreditorEntry> ReadCreditorEntries()
		{
            // Yields creditor entries from the transaction subledger lines joined to their
            // periods. It reads the OpeningBalance and Header tables first for the description
            // default and the financial year.
            DateTime openingBalanaceDate = DateTime.Now;
            string desc = string.Empty;
            SelectStatementBuilder sb = new SelectStatementBuilder();

			// Read Opening Balance
            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("OpeningBalance"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    // Each OpeningBalance row overwrites the date and the description, so the last
                    // row wins. DBNull.ToString() gives the empty string, so a null opBalDesc
                    // becomes "".
                    while (rdr.Read())
                    {
                        openingBalanaceDate = AF3CompanyReader.GetDateTime(rdr["opBalDate"]);
                        desc = rdr["opBalDesc"].ToString();
                    }
                }
            }

            // Default year 1980 when the Header table has no rows. Unlike the open item reads,
            // this method does not take the header currency.
            int financialyear = 1980;
            DateTime periodEndDate = DateTime.Now;

            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("Header"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;

                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        financialyear = AF3CompanyReader.GetYear(rdr["fiscalyear"]);
                        periodEndDate = AF3CompanyReader.GetDateTime(rdr["dateCreated"]);
                    }
                }
            }

            // The left outer join keeps subledger lines that have no period row. Their period
            // reads as empty and becomes 15 below.
            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            Table t1 = new Table("SubledgerLine", "SL");
            Table t2 = new Table("SubledgerLinePeriod", "SLP");
            Join j1 = new Join(t1, new Join.Clause[] { new Join.Clause() { 
				Type = Join.JoinType.LeftOuter,
				Target = t2,
				Expression = "SL.jrnID=SLP.jrnID and SL.trNr=SLP.trNr"
			} });
            sb.From.Add(j1);

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
			{
				cmd.CommandTimeout = 1200;
				using (DbDataReader rdr = cmd.ExecuteReader())
                {
					while (rdr.Read())
					{
						CreditorEntry c = new CreditorEntry();
						c.Description = desc;
						c.JournalID = AF3CompanyReader.GetString(rdr["jrnID"]);
						c.Reference = AF3CompanyReader.GetString(rdr["docRef"]);
						c.Description = AF3CompanyReader.GetString(rdr["desc"]);
						c.FinancialYear = financialyear;
						
						// An empty period becomes 15, so entries without a period row still pass
						// the period check further down.
						string period = AF3CompanyReader.GetString(rdr["period"]);
						c.FinancialPeriod = !string.IsNullOrEmpty(period) ? Convert.ToInt16(period) : 15;

						string effectiveDate = AF3CompanyReader.GetString(rdr["entryDate"]);
						c.EntryDate = string.IsNullOrEmpty(period) ? DateTime.MinValue : Convert.ToDateTime(effectiveDate);
						
						c.InvoiceNumber = AF3CompanyReader.GetString(rdr["invRef"]);
						c.DueDate = AF3CompanyReader.GetDateTime(rdr["invDueDt"]);
						c.InvoiceDate = AF3CompanyReader.GetDateTime(rdr["invDt"]);
						c.Type = CreditorDebtorEntryType.Normal;
				
						c.CreditorID = AF3CompanyReader.GetString(rdr["custSupID"]);

						// The VAT type column is read but does not take part in the sign. The
						// amount type sets the sign of both the total and the VAT.
						decimal amount = AF3CompanyReader.GetDecimal(rdr["amnt"]);
						decimal vatAmount = AF3CompanyReader.GetDecimal(rdr["vatAmnt"]);
						string amountTp = AF3CompanyReader.GetString(rdr["amntTp"]);
						string vatAmountTp = AF3CompanyReader.GetString(rdr["vatAmntTp"]);

						// "c" negates both amounts and "d" keeps them. Any other type leaves
						// TotalAmount and VatAmount at whatever a new CreditorEntry starts with.
						switch (amountTp.ToLowerInvariant())
						{
							case "c":
								c.TotalAmount = amount * -1;
								c.VatAmount = vatAmount * -1;
								break;
							case "d":
								c.TotalAmount = amount;
								c.VatAmount = vatAmount;
								break;
						}
						// Worked example: amnt 121, vatAmnt 21, type "c" gives Total -121, Vat -21
						// and Nett -100.
						c.NettAmount = (c.TotalAmount - c.VatAmount);
						
						string subledgerType = AF3CompanyReader.GetString(rdr["subledgerType"]);
						// Only lines with a period above 0 are kept. This is the opposite of the
						// period 0 filter in ReadAccountsPayable, so a subledger line never
						// appears in both results.
						if (c.FinancialPeriod > 0)
						{
							if (subledgerType == "SU" || subledgerType == "CS")
							{
								if (this._db.IsCreditor(c.CreditorID))
									yield return c;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Debtor counterpart of ReadCreditors. It reads the same CustomerSupplier table, maps the
		/// fields in the same way, and keeps "D", "B" and untyped rows.
		/// </summary>
		public IEnumerable<Debtor> ReadDebtors()
		{
            SelectStatementBuilder sb = new SelectStatementBuilder();
            int failCount = 0;

            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("CustomerSupplier"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        Debtor d = new Debtor();
                        d.ID = AF3CompanyReader.GetString(rdr["custSupID"]);
                        d.CompanyName = AF3CompanyReader.GetString(rdr["custSupName"]);

                        d.StreetAddress = new Address();
                        d.StreetAddress.Street = AF3CompanyReader.GetString(rdr["SstreetName"]);
                        d.StreetAddress.City = AF3CompanyReader.GetString(rdr["Scity"]);
                        d.StreetAddress.Country = AF3CompanyReader.GetString(rdr["Scountry"]);
                        d.StreetAddress.Region = AF3CompanyReader.GetString(rdr["Sregion"]);
                        d.StreetAddress.Property = AF3CompanyReader.GetString(rdr["Sproperty"]);
                        d.StreetAddress.PostalCode = AF3CompanyReader.GetString(rdr["SpostalCode"]);

                        d.PostalAddress = new Address();
                        d.PostalAddress.Street = AF3CompanyReader.GetString(rdr["PstreetName"]);
                        d.PostalAddress.City = AF3CompanyReader.GetString(rdr["Pcity"]);
                        d.PostalAddress.Country = AF3CompanyReader.GetString(rdr["Pcountry"]);
                        d.PostalAddress.Region = AF3CompanyReader.GetString(rdr["Pregion"]);
                        d.PostalAddress.Property = AF3CompanyReader.GetString(rdr["Pproperty"]);
                        d.PostalAddress.PostalCode = AF3CompanyReader.GetString(rdr["PpostalCode"]);

                        if (d.StreetAddress.IsEmpty)
                        {
                            d.StreetAddress = d.PostalAddress;
                        }

                        d.Telephone = AF3CompanyReader.GetString(rdr["telephone"]);
                        d.Fax = AF3CompanyReader.GetString(rdr["fax"]);
                        d.Email = AF3CompanyReader.GetString(rdr["eMail"]);
                        d.Website = AF3CompanyReader.GetString(rdr["website"]);

                        d.TermsOfPayment = string.Empty;
                        d.VATNumber = AF3CompanyReader.GetString(rdr["taxRegIdent"]);
                        d.VATVerificationDate = DateTime.MinValue;
                        d.BankAccount.Add(AF3CompanyReader.GetString(rdr["bankAccNr1"]));
                        d.BankAccount.Add(AF3CompanyReader.GetString(rdr["bankAccNr2"]));

                        // Uppercasing makes "d" and "D" match. An untyped row is yielded here and
                        // also by ReadCreditors.
                        string custSupType = AF3CompanyReader.GetString(rdr["csTp"]).ToUpper();
                        if (custSupType == "D" || custSupType == "B" || string.IsNullOrEmpty(custSupType))
                        {
                            yield return d;
                        }

                        if (string.IsNullOrEmpty(custSupType))
                            failCount++;
                    }
                    // As in ReadCreditors, this notification is sent only after a full
                    // enumeration.
                    if (failCount > 0)
                    {
                        _progressCallBack(0, 0, "Notification : " + failCount.ToString() + " CustomerSuppliers couldn't be determined as being a Debtor or a Creditor.", null, false);
                        _progressCallBack(0, 0, "These items are therefore processed as being a Debtor", null, false);
                    }
                }
            }
		}

		/// <summary>
		/// Debtor counterpart of ReadCreditorEntries. It uses subledger types "CU" or "CS", checks
		/// with IsDebtor, and uses the same sign and period rules.
		/// </summary>
		public IEnumerable<DebtorEntry> ReadDebtorEntries()
		{
            DateTime openingBalanaceDate = DateTime.Now;
            string desc = string.Empty;
            SelectStatementBuilder sb = new SelectStatementBuilder();

            // Read Opening Balance
            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("OpeningBalance"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        openingBalanaceDate = AF3CompanyReader.GetDateTime(rdr["opBalDate"]);
                        desc = rdr["opBalDesc"].ToString();
                    }
                }
            }

            int financialyear = 1980;
            DateTime periodEndDate = DateTime.Now;

            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("Header"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;

                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        financialyear = AF3CompanyReader.GetYear(rdr["fiscalyear"]);
                        periodEndDate = AF3CompanyReader.GetDateTime(rdr["dateCreated"]);
                    }
                }
            }

            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            Table t1 = new Table("SubledgerLine", "SL");
            Table t2 = new Table("SubledgerLinePeriod", "SLP");
            Join j1 = new Join(t1, new Join.Clause[] { new Join.Clause() { 
				Type = Join.JoinType.LeftOuter,
				Target = t2,
				Expression = "SL.jrnID=SLP.jrnID and SL.trNr=SLP.trNr"
			} });
            sb.From.Add(j1);

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
			{
				cmd.CommandTimeout = 1200;
				using (DbDataReader rdr = cmd.ExecuteReader())
                {
					while (rdr.Read())
					{
						DebtorEntry d = new DebtorEntry();
						d.Description = desc;
						d.JournalID = AF3CompanyReader.GetString(rdr["jrnID"]);
						d.Reference = AF3CompanyReader.GetString(rdr["docRef"]);
						d.FinancialYear = financialyear;
						d.Description = AF3CompanyReader.GetString(rdr["desc"]);
						
						string period = AF3CompanyReader.GetString(rdr["period"]);
						d.FinancialPeriod = !string.IsNullOrEmpty(period) ? Convert.ToInt16(period) : 15;

						string effectiveDate = AF3CompanyReader.GetString(rdr["entryDate"]);
						d.EntryDate = string.IsNullOrEmpty(period) ? DateTime.MinValue : Convert.ToDateTime(effectiveDate);
						
						d.InvoiceNumber = AF3CompanyReader.GetString(rdr["invRef"]);
						d.DueDate = AF3CompanyReader.GetDateTime(rdr["invDueDt"]);
						d.InvoiceDate = AF3CompanyReader.GetDateTime(rdr["invDt"]);
						d.Type = CreditorDebtorEntryType.Normal;
				
						d.DebtorID = AF3CompanyReader.GetString(rdr["custSupID"]);

						decimal amount = AF3CompanyReader.GetDecimal(rdr["amnt"]);
						string amountTp = AF3CompanyReader.GetString(rdr["amntTp"]);
						decimal vatAmount = AF3CompanyReader.GetDecimal(rdr["vatAmnt"]);
						string vatAmountTp = AF3CompanyReader.GetString(rdr["vatAmntTp"]);

						// "c" negates the total and the VAT, "d" keeps them, and other types leave
						// both unset. So 121 with VAT 21 and type "c" gives Nett -100.
						switch (amountTp.ToLowerInvariant())
						{
							case "c":
								d.TotalAmount = amount * -1;
								d.VatAmount = vatAmount * -1;
								break;
							case "d":
								d.TotalAmount = amount;
								d.VatAmount = vatAmount;
								break;
						}
						d.NettAmount = (d.TotalAmount - d.VatAmount);
						
						
						string subledgerType = AF3CompanyReader.GetString(rdr["subledgerType"]);
						// As in ReadCreditorEntries, only period 1 and higher (including the
						// fallback 15) is kept. This keeps these rows apart from the period 0
						// items in ReadAccountsReceivable.
						if (d.FinancialPeriod > 0)
						{
							if (subledgerType == "CU" || subledgerType == "CS")
							{
								if (this._db.IsDebtor(d.DebtorID))
									yield return d;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Yields one LedgerAccount per GeneralLedger row, with its description, lead references
		/// and a type taken from accTp.
		/// </summary>
		public IEnumerable<LedgerAccount> ReadLedgerAccounts()
		{

            SelectStatementBuilder sb = new SelectStatementBuilder();

            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("GeneralLedger"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
			{
				cmd.CommandTimeout = 1200;
				using (DbDataReader rdr = cmd.ExecuteReader())
                {
					while (rdr.Read())
					{
						LedgerAccount l = new LedgerAccount();
						l.ID = AF3CompanyReader.GetString(rdr["accID"]);							
						l.Description = AF3CompanyReader.GetString(rdr["accDesc"]);
						// If reading either lead reference throws, for example because the column
						// is absent, the whole row is skipped and not yielded. When the column is
						// absent from the table, every account is skipped.
						try
						{
							l.LeadReference = AF3CompanyReader.GetString(rdr["leadReference"]);
						}
						catch
						{
							continue;
						}
						try
						{
							l.LeadCrossReference = AF3CompanyReader.GetString(rdr["leadCrossRef"]);
						}
						catch
						{
							continue;
						}
						// accTp is compared in lower case: "b" gives a balance account, "p" a
						// profit and loss account, and any other value, including empty, gives
						// NoType.
						string accType = AF3CompanyReader.GetString(rdr["accTp"]).ToLowerInvariant();
						switch (accType)
						{
							case "b": //balance
								l.Type = LedgerAccountType.Ballance;
								break;
							case "p":
								l.Type = LedgerAccountType.ProfitLoss;
								break;
							default:
								l.Type = LedgerAccountType.NoType;
								break;
						}
						yield return l;
					}
                }
            }
		}

		/// <summary>
		/// Unlike the other reads, tax codes come straight from the XML audit file through
		/// AF3Reader and not from the SQLite connection. This makes the read independent of the
		/// temp database.
		/// </summary>
		public IEnumerable<TaxCode> ReadTaxCodes()
		{
			// The XmlReader opens the company file again, and the using block disposes AF3Reader
			// when the enumeration ends or is disposed early.
			using (AF3Reader r = new AF3Reader(XmlReader.Create(this.Selection.Company.Connection.FileName)))
			{
				foreach (AF3_VATCode h in r.VatCodes)
				{
					TaxCode t = new TaxCode();
					t.ID = h.VatID;
					t.Description = h.Desc;
					t.LedgerAccountPayable = h.VatToPayAccID;
					t.LedgerAccountReceivable = h.VatToClaimAccID;
					yield return t;
				}
			}
		}

		/// <summary>
		/// Yields the journals with their type and corrected offset account. It only selects the
		/// four columns that are mapped.
		/// </summary>
		public IEnumerable<Journal> ReadJournals()
		{
            SelectStatementBuilder sb = new SelectStatementBuilder();

            sb.Columns.Add(new Column("jrnID"), new ComputedColumn("desc", "desc"), new Column("offsetAccID"), new Column("jrnTp"));
            sb.From.Add(new Table("Journal"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
			{
				cmd.CommandTimeout = 1200;
				using (DbDataReader rdr = cmd.ExecuteReader())
                {
					while (rdr.Read())
					{
						Journal j = new Journal();
						
						j.ID				= AF3CompanyReader.GetString(rdr["jrnID"]);
						j.Description		= AF3CompanyReader.GetString(rdr["desc"]);
                        // The offset account comes from AF3Corrections, which receives the
                        // software type found in the constructor together with the raw offset
                        // account and the journal ID.
                        j.LedgerAccountID   = AF3Corrections.JournalIDCorrection(this._auditfileIdent, AF3CompanyReader.GetString(rdr["offsetAccID"]), AF3CompanyReader.GetString(rdr["jrnID"]));
						
						string journalType = AF3CompanyReader.GetString(rdr["jrnTp"]).ToLowerInvariant();
						// Lower-casing makes the type check case-insensitive. "b" and "c" both
						// give Cash, "p" gives Purchase, "s" gives Sales, and everything else,
						// including an empty type, falls back to Memorial.
						switch (journalType)
						{
							case "b":
							case "c":
								j.Type = JournalType.Cash;
								break;
							case "p":
								j.Type = JournalType.Purchase;
								break;
							case "s":
								j.Type = JournalType.Sales;
								break;
							default:
								j.Type = JournalType.Memorial;
								break;
						}
						yield return j;
					}
                }
            }
		}

        /// <summary>
        /// Yields the dimension values of eight fixed dimensions, 1 to 8. Each one is read from the
        /// Basics rows of one basicType code, in the order 02, 03, 04, 05, 12, 14, 23, 29.
        /// </summary>
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions()
        {
            // The loop bound and the if chain must stay in step. Adding a dimension means raising
            // the bound and adding a code.
            for (int i = 1; i <= 8; i++)
            {
                string basicType = "";

                if (i == 1)
                {
                    basicType = "02";
                }
                else if (i == 2)
                {
                    basicType = "03";
                }
                else if (i == 3)
                {
                    basicType = "04";
                }
                else if (i == 4)
                {
                    basicType = "05";
                }
                else if (i == 5)
                {
                    basicType = "12";
                }
                else if (i == 6)
                {
                    basicType = "14";
                }
                else if (i == 7)
                {
                    basicType = "23";
                }
                else if (i == 8)
                {
                    basicType = "29";
                }
                else
                {
                    basicType = "";
                }

                SelectStatementBuilder sb = new SelectStatementBuilder();
                sb.Columns.Add(new Column("*"));
                sb.From.Add(new Table("Basics"));

                // The filter is built by concatenating the code in quotes. This only works here
                // because each code is one of the fixed literals above.
                sb.Where = "basicType = " + SingleQuotes(basicType);

                using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
                {
                    cmd.CommandTimeout = 1200;
                    using (DbDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            JournalEntryDimension j = new JournalEntryDimension();
                            // The dimension number is the loop index. Rows of code "12", for
                            // example, are yielded as dimension 5.
                            j.Dimension = i;

                            j.ID = AF3CompanyReader.GetString(rdr["basicID"]);
                            j.Description = AF3CompanyReader.GetString(rdr["basicDesc"]);

                            yield return j;
                        }
                    }
                }

            }
		}

        /// <summary>
        /// Yields journal entries in two blocks: first the opening balance lines in the fixed
        /// journal "TALDAVIA" with period 0, then every TransactionLine row. Both use the financial
        /// year from the Header table.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntries()
        {
            DateTime openingBalanaceDate = DateTime.Now;
            String desc = string.Empty;
            SelectStatementBuilder sb = new SelectStatementBuilder();

            // Read Opening Balance
            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("OpeningBalance"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
			{
				cmd.CommandTimeout = 1200;
				using (DbDataReader rdr = cmd.ExecuteReader())
                {
					while (rdr.Read())
					{
						openingBalanaceDate = AF3CompanyReader.GetDateTime(rdr["opBalDate"]);
						desc = rdr["opBalDesc"].ToString();
                    }
                }
			}

			// Default year when Header has no rows. The last Header row wins otherwise.
			int financialyear = 1980;
			DateTime periodEndDate = DateTime.Now;

            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("Header"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
			{
				cmd.CommandTimeout = 1200;

				using (DbDataReader rdr = cmd.ExecuteReader())
                {
					while (rdr.Read())
					{
						financialyear	= AF3CompanyReader.GetYear(rdr["fiscalyear"]);
						periodEndDate	= AF3CompanyReader.GetDateTime(rdr["dateCreated"]);
					}
				}
			}

            // Read Opening Balace  Lines
            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("OpeningBalanceLine"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
			{
				cmd.CommandTimeout = 1200;
				using (DbDataReader rdr = cmd.ExecuteReader())
                {
					while (rdr.Read())
					{
						// Opening balance lines go into the fixed journal "TALDAVIA" with period 0
						// and the OpeningBalance date. The amount keeps the sign it has in the
						// file; the type only decides the debit or credit side. Any other type
						// leaves both sides unset.
						JournalEntry j = new JournalEntry();
						j.LedgerAccountID = AF3CompanyReader.GetString(rdr["accID"]);
						j.JournalID = "TALDAVIA";
						j.EntryDate = openingBalanaceDate;
						j.EffectiveDate = openingBalanaceDate;
						j.Description = desc;
						j.FinancialYear = financialyear;
						j.FinancialPeriod = 0;
						
						decimal amount = AF3CompanyReader.GetDecimal(rdr["amnt"]);
					
						switch (AF3CompanyReader.GetString(rdr["amntTp"]).ToLowerInvariant())
						{
							case "c":
								j.CreditAmount = amount;
								break;
							case "d":
								j.DebitAmount = amount;
								break;
						}
						
						yield return j;
					}
                }
            }

			// Now read the transaction lines
            sb = new SelectStatementBuilder();
            // Every transaction line is yielded, and no period or relation filter is applied.
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("TransactionLine"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
			{
				cmd.CommandTimeout = 1200;
				using (DbDataReader rdr = cmd.ExecuteReader())
                {
					while (rdr.Read())
					{
                        // The relation ID is read first so that it can be classified after the
                        // amounts are set.
                        string custSupID = AF3CompanyReader.GetString(rdr["custSupID"]);
                        JournalEntry j = new JournalEntry();
						j.ID					= AF3CompanyReader.GetString(rdr["docRef"]);
						j.LedgerAccountID		= AF3CompanyReader.GetString(rdr["accID"]);
						j.JournalID				= AF3CompanyReader.GetString(rdr["jrnID"]);
						j.EntryDate				= AF3CompanyReader.GetDateTime(rdr["transDt"]);
						j.EffectiveDate			= AF3CompanyReader.GetDateTime(rdr["effDate"]);
						j.Description			= AF3CompanyReader.GetString(rdr["desc"]);
						j.FinancialYear			= financialyear;
						// A DBNull transPer gives period 0, the same period as the opening balance
						// lines.
						j.FinancialPeriod		= AF3CompanyReader.GetInteger(rdr["transPer"]);
						j.InvoiceNumber			= AF3CompanyReader.GetString(rdr["invRef"]);
						j.VATCode				= AF3CompanyReader.GetString(rdr["vatID"]);
						j.VATPercentage         = AF3CompanyReader.GetString(rdr["vatPerc"]);
						j.VATAmount				= AF3CompanyReader.GetDecimal(rdr["vatAmnt"]);
                       
                        string dimType = string.Empty;
						// One dimension is added per company dimension name, up to the number of
						// names. Indexes 0 to 7 map to fixed TransactionLine columns. From index 8
						// on, dimType keeps its last value, "SourceID", so the value is read from
						// that column again.
						for (int dim = 0; dim < this.Selection.Company.DimensionNames.Count; dim++)
						{
							switch (dim)
							{
								case 0:
									dimType = "costID";
									break;
								case 1:
									dimType = "prodID";
									break;
								case 2:
									dimType = "projID";
									break;
								case 3:
									dimType = "artGrpID";
									break;
								case 4:
									dimType = "JournalID";
									break;
								case 5:
									dimType = "qntityID";
									break;
								case 6:
									dimType = "RelShID";
									break;
								case 7:
									dimType = "SourceID";
									break;
							}
							// The ID is the company's dimension name and the description is
							// numbered from 1. For dim 0 this gives "Global Dimension 1 Code",
							// with the value read from costID.
							j.Dimensions.Add(new JournalEntryDimension() {Dimension = dim, ID = this.Selection.Company.DimensionNames[dim], Description = string.Format("Global Dimension {0} Code",dim+1), Value = AF3CompanyReader.GetString(rdr[dimType])}); 
						}						
						
						decimal amount = AF3CompanyReader.GetDecimal(rdr["amnt"]);
						
						// Amounts keep their sign in the file, and the type only picks the debit
						// or credit side. Any type other than "c" or "d" leaves both sides unset.
						switch (AF3CompanyReader.GetString(rdr["amntTp"]).ToLowerInvariant())
						{
							case "c":
								j.CreditAmount = amount;
								// On the credit side the VAT sign follows the amount. With amnt
								// 100 and vatAmnt 21 the VAT becomes -21. With amnt -100 and
								// vatAmnt -21 it becomes +21. The debit side keeps the VAT sign
								// from the file.
								j.VATAmount = Math.Abs(j.VATAmount);
								if (amount > 0)
								{
									j.VATAmount = j.VATAmount*-1;
								}
								break;
							case "d":
								j.DebitAmount = amount;
								break;
						}

						// An empty relation ID links to neither side. The debtor check runs first,
						// so an ID that AF3DB knows as both debtor and creditor only sets
						// DebtorID.
						if (custSupID != string.Empty)
						{
							if (this._db.IsDebtor(custSupID))
								j.DebtorID = custSupID;
							else if (this._db.IsCreditor(custSupID))
								j.CreditorID = custSupID;
						}
						yield return j;
					}
                }
            }
		}

		/// <summary>
		/// This reader has no user data to offer, so it yields nothing. The same holds for user
		/// rights and user groups below.
		/// </summary>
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

        /// <summary>
        /// Yields the periods from the Periods table, each stamped with the financial year from the
        /// last Header row, or 1980 when Header is empty.
        /// </summary>
        public IEnumerable<Period> ReadPeriods()
        {
            int financialyear = 1980;
            SelectStatementBuilder sb = new SelectStatementBuilder();

            // Now the db file is loaded, read and process the data
            sb = new SelectStatementBuilder();
            sb.Columns.Add(new Column("*"));
            sb.From.Add(new Table("Header"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;

                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Only the fiscal year is kept from the header. The creation date is
                        // converted but its value is dropped.
                        financialyear = AF3CompanyReader.GetYear(rdr["fiscalyear"]);
                        AF3CompanyReader.GetDateTime(rdr["dateCreated"]);
                    }
                }
            }

            sb = new SelectStatementBuilder();
            // Only the four columns that are mapped are selected.
            sb.Columns.Add(new Column("periodNumber"), new ComputedColumn("periodDesc", "periodDesc"), new ComputedColumn("startDatePeriod", "startDatePeriod"), new ComputedColumn("endDatePeriod", "endDatePeriod"));
            sb.From.Add(new Table("Periods"));

            using (DbCommand cmd = sb.ToCommand(new DbCommandFactory(_connection.CreateCommand)))
            {
                cmd.CommandTimeout = 1200;
                using (DbDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        Period a = new Period();
                        // A DBNull period number gives 0, and empty dates give DateTime.MinValue.
                        a.FinancialPeriod = AF3CompanyReader.GetInteger(rdr["periodNumber"]);
                        a.FinancialYear = financialyear;
                        a.DateBegin = AF3CompanyReader.GetDateTime(rdr["startDatePeriod"]);
                        a.DateEnd = AF3CompanyReader.GetDateTime(rdr["endDatePeriod"]);
                        a.Description = AF3CompanyReader.GetString(rdr["periodDesc"]);
                        yield return a;
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for DBNull. Any other value goes through Convert.ToBoolean.
        /// </summary>
        private static bool GetBoolean(object aV)
		{
			return !Convert.IsDBNull(aV) && Convert.ToBoolean(aV);
		}

		/// <summary>
		/// Convert.ToString turns DBNull and null into the empty string, so both return
		/// DateTime.MinValue at the first check. Non-empty text is parsed with the current culture,
		/// and text that is not a date throws.
		/// </summary>
		private static DateTime GetDateTime(object aV)
		{
            if (Convert.ToString(aV) == string.Empty)
                return DateTime.MinValue;

            if (!Convert.IsDBNull(aV))
				return Convert.ToDateTime(aV);

			return DateTime.MinValue;
		}

        /// <summary>
        /// Empty or DBNull values give 0.
        /// </summary>
        private static decimal GetDecimal(object aV)
        {
            if (Convert.ToString(aV) == string.Empty)
                return 0.00M;

            // Commas are replaced by dots and "." is the only decimal separator, so "12,50" and
            // "12.50" both give 12.50 whatever the current culture is.
            NumberFormatInfo nfi = new NumberFormatInfo();
            nfi.NumberDecimalSeparator = ".";
            return Convert.ToDecimal(aV.ToString().Replace(",", "."), nfi);
        }

		/// <summary>
		/// Returns 0 for DBNull, otherwise the value converted to double.
		/// </summary>
		private static double GetDouble(object aV)
		{
			if (!Convert.IsDBNull(aV))
				return Convert.ToDouble(aV);

			return 0d;
		}

		/// <summary>
		/// DBNull gives 0. Other values pass to Convert.ToInt32, which throws on text that is not a
		/// number.
		/// </summary>
		private static int GetInteger(object aV)
		{
			if (!Convert.IsDBNull(aV))
				return Convert.ToInt32(aV);

			return 0;
		}

		/// <summary>
		/// Returns the empty string for DBNull, so callers can compare and lower-case the result
		/// without a null check.
		/// </summary>
		private static string GetString(object aV)
		{
			if (!Convert.IsDBNull(aV))
				return Convert.ToString(aV);

			return string.Empty;
		}

		/// <summary>
		/// Turns a fiscal year value into a year number for the financial year fields.
		/// </summary>
		private static int GetYear(object aV)
		{
			string value = Convert.ToString(aV);

			// A nine-character value containing a dash, such as "2019-2020", yields the first four
			// characters, here 2019. A plain value such as "2020" is parsed whole.
			if (value.Length == 9 && value.Contains("-"))
			{
				if (!Convert.IsDBNull(value))
					return Convert.ToInt32(value.Substring(0, 4));

				return 0;
			}
			
			if (!Convert.IsDBNull(value))
				return Convert.ToInt32(value);

			return 0;
		}

        /// <summary>
        /// Wraps the text in single quotes for use in a SQL literal. Quotes inside the text are not
        /// escaped.
        /// </summary>
        private static string SingleQuotes(string aS)
        {
            return "'" + aS + "'";
        }

		#region IDisposable Members

		/// <summary>
		/// The finalizer passes false, so it releases nothing. The connection and AF3DB are only
		/// released through Dispose().
		/// </summary>
		~AF3CompanyReader()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Releases the connection and the loaded audit file, then suppresses the finalizer, since
		/// nothing is left for it to do.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
		/// <param name="disposing"></param>
		protected virtual void Dispose(bool disposing)
		{
			// Managed resources are released only on an explicit Dispose. The connection is set to
			// null so that a second call skips it.
			if (disposing)
			{
				if (_connection != null)
				{
					_connection.Close();
					_connection.Dispose();
					_connection = null;
				}
                if (this._db != null)
                {
                    _db.Dispose();
                }
			}
		}
		#endregion
	}
}
