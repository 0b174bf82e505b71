/*
 * Reads one company's bookkeeping data from Visual FoxPro tables over ODBC and turns the rows into
 * the import model: contacts, open payables and receivables, ledger lines, journal entries with
 * dimensions, ledger accounts, journals, tax codes, periods and users. The constructor works out
 * the company's data folder from the selection's connection file and the company location, and
 * stores it in location. Each Read method then builds its own connection to that folder through
 * ConnectionString. Most Read methods are iterators, so a query runs only when the caller starts
 * enumerating and its connection stays open until enumeration ends. Users instead come from the
 * main connection created at construction. The DBNull-tolerant Get helpers turn missing values
 * into empty or zero defaults.
 */
using System;
using System.Collections.Generic;
using TALDAVIA;
using System.Data.Odbc;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using TALDAVIA.Base.DynamicSQL;
using Microsoft.Win32;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Serves a single selection: every folder-based query reads from the folder resolved in the
    /// constructor, so a new reader is needed for another company. Both the finalizer and the
    /// public Dispose route to the overridable Dispose(bool).
    /// </summary>
    public class AccountviewCompanyReader : DC.ICompanyReader, IDisposable
    {
        #region Fields

        /// <summary>
        /// Holds up to 20 dimension field names, filled in order by ReadJournalEntries from
        /// AccountviewCompany._DimensionFieldName. Slot p becomes the SQL column DIM(p+1). Slots
        /// that are not filled stay null, and the per-entry loop expects the first Kostensoort
        /// slots to be filled.
        /// </summary>
        private readonly string[] _dimensions = new string[20];
        /// <summary>
        /// Users keyed by ID from sec_usr.dbf. Dictionary.Add throws ArgumentException on a
        /// repeated key, so each ID may be added only once over the reader's lifetime.
        /// </summary>
        private readonly Dictionary<string, User> _users = new Dictionary<string, User>();
        /// <summary>
        /// Its Values are returned as they stand by ReadUserGroups.
        /// </summary>
        private readonly Dictionary<string, UserGroup> _user_groups = new Dictionary<string, UserGroup>();
        /// <summary>
        /// Maps each trimmed VAT code to its trimmed VAT ledger account. GetVatCodes fills it, and
        /// ReadJournalEntries reads it to drop the VAT code on lines posted to that code's own VAT
        /// account.
        /// </summary>
        private Dictionary<string, string> _vatCodes = new Dictionary<string, string>();


        /// <summary>
        /// Progress callback handed in by the caller and kept for the lifetime of the reader.
        /// </summary>
        private ImportProgressCallback _progressCallBack;
        /// <summary>
        /// Built on the selection's own connection string, which points at the main system database
        /// and not at the company folder. It is not opened in the constructor;
        /// GetUsersAndUserGroups opens it and closes it around its single query.
        /// </summary>
        private System.Data.Common.DbConnection _connectionMain;
        private readonly List<Period> _period_table = null;
        /// <summary>
        /// Taken from the "includeStartBalance" selection parameter. At the end of
        /// ReadJournalEntries it lets period-0 rows through the final filter.
        /// </summary>
        private bool includeStartBalance;
        /// <summary>
        /// The company data folder, resolved once in the constructor. Every folder-based Read
        /// method passes it to ConnectionString.
        /// </summary>
        private string location;

        /// <summary>
        /// Binds the Unicode GetPrivateProfileStringW export of kernel32 for reading INI values.
        /// The caller passes a pre-sized string as the output buffer with nSize set to its length
        /// in characters, then cuts the text at the first NUL character.
        /// </summary>
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, string lpReturnString, int nSize, string lpFilename);

        #endregion


        #region IAccountingCompanyReader Members
        #region Properties
        /// <summary>
        /// The selection this reader was built for. The queries read its company, connection,
        /// parameters and general settings such as DateAPAR and YearPeriodFirst.
        /// </summary>
        public DC.ISelection Selection { get; private set; }
        #endregion

        /// <summary>
        /// Stores the selection and the callback, creates the main connection without opening it,
        /// reads the start-balance flag and resolves location. Selection.Company must be an
        /// AccountviewCompany, otherwise the cast below throws InvalidCastException.
        /// </summary>
        public AccountviewCompanyReader(DC.ISelection selection, DC.ImportProgressCallback progressCallBack)
        {
            this.Selection = selection;
            // Kept as given; no null check is made here.
            _progressCallBack = progressCallBack;

            // Only constructed here. GetUsersAndUserGroups opens it when users are read.
            _connectionMain = new System.Data.Odbc.OdbcConnection(selection.Company.Connection.ConnectionString);

         

            //loop parameters
            foreach (DC.IParameter parameter in selection.Parameters)
            {
                // Only the parameter named "includeStartBalance" is recognised; all other names
                // fall through unchanged. Convert.ToBoolean gives false for a null value and
                // accepts bools or "true"/"false" text, case-insensitively. Text such as "1"
                // throws FormatException and stops construction.
                switch (parameter.Name)
                {
                    case "includeStartBalance":
                        this.includeStartBalance = Convert.ToBoolean(parameter.Value);
                        break;
                }
            }

            // Throws InvalidCastException when a different company type is passed in, before any
            // path work is done.
            AccountviewCompany company = (AccountviewCompany)this.Selection.Company;

            // Lower-cases the connection file name and strips the "\sys_vfp\sys_vfp.dbc" tail,
            // which leaves the install folder. For example, "C:\AV\SYS_VFP\SYS_VFP.DBC" becomes
            // "c:\av". A name without that tail stays whole but lower-cased, because Replace then
            // finds nothing.
            string acvDir = selection.Company.Connection.FileName.ToLower().Replace(@"\sys_vfp\sys_vfp.dbc", "");

            // Prefix placed in front of location. It stays empty when location is already
            // absolute.
            string AccountiewCompLoc = string.Empty;

            // Either a path relative to the install folder or an absolute path with a drive
            // letter, meaning a colon at index 1. It must not be null, because IndexOf is called
            // on it below.
            location = company.Location;

            // A '$' after the first character marks a share-style folder such as "\\srv\av$".
            // Because the test is IndexOf > 0, a '$' at index 0 counts as no '$' at all.
            if (acvDir.IndexOf("$") > 0)
            {
                //bij drive met $ liefst uitsluitend /sys_vfp/sys_vfp.dbc pad uit laten komen
                if (location.IndexOf(":") == 1)
                {
                    //bij absoluut pad eerste gelijke deel vervangen door he sys_vfp pad. dat had normaal btw het $ teken moeten zitten...
                    AccountiewCompLoc = acvDir.Substring(0, acvDir.IndexOf("$") + 1);
                    // Absolute location on a share: the prefix keeps acvDir up to and including
                    // the '$', and location loses its first three characters. For example, acvDir
                    // "\\srv\av$\sub" gives the prefix "\\srv\av$", and location "X:\TEST" becomes
                    // "TEST", so the final folder is "\\srv\av$\TEST". A location shorter than
                    // three characters would make Substring throw ArgumentOutOfRangeException.
                    location = location.Substring(3); // "$:\\TEST" -> "TEST"
                }
                else
                {
                    // Relative location next to a share: the whole acvDir, including anything
                    // after the '$', is used as the prefix.
                    AccountiewCompLoc = acvDir;
                }
            }
            else
            {
                // No share marker and an absolute location: an empty prefix leaves location
                // unchanged after Path.Combine.
                if (location.IndexOf(":") == 1)
                {
                    //absolute path, remove drive letter
                    AccountiewCompLoc = "";
                }
                else
                {
                    // Relative location: it resolves under the install folder, so "c:\av" with
                    // "data\comp1" gives "c:\av\data\comp1".
                    AccountiewCompLoc = acvDir;
                }
            }

            // Path.Combine returns the second part on its own when that part is rooted. So an
            // absolute location still beats a non-empty prefix here.
            location = Path.Combine(AccountiewCompLoc, location);
        }


        /// <summary>
        /// Yields open payables as of Selection.General.DateAPAR, one per supplier and invoice, for
        /// contacts whose ledger account has ACCT_LINK 3 and whose summed amount is nonzero.
        /// Because this is an iterator, nothing runs until the first MoveNext. The connection
        /// closes when enumeration finishes or the enumerator is disposed.
        /// </summary>
        public IEnumerable<AccountPayable> ReadAccountsPayable()
        {
            string folder = location;

            // A private connection per call, so enumerating two readers at once never shares a
            // connection or an open data reader.
            using (System.Data.Odbc.OdbcConnection con = new System.Data.Odbc.OdbcConnection(ConnectionString(folder)))
            {
                con.Open();

                using (System.Data.Odbc.OdbcCommand cmd = con.CreateCommand())
                {
                    // Allows 1200 seconds (20 minutes) per query. The same limit is set on every
                    // command in this class.
                    cmd.CommandTimeout = 1200;
                    // Groups TRANSACT lines by SUB_NR and INV_NR and keeps only groups whose
                    // summed AMOUNT is nonzero. For journal '900' page '1', the invoice amount
                    // comes from OPEN_BB: the debit or credit side chosen by DR_TYPE, with the
                    // currency amount preferred when it is nonzero. Otherwise the smallest TRN
                    // amount is used. All four amounts are multiplied by -1, so a summed ledger
                    // amount of -250 is reported as an open amount of 250. The cutoff is inlined
                    // as an ODBC date literal built by GetDateString.
                    cmd.CommandText =
                        @"SELECT 
                            TRN.SUB_NR                                                         AS SupplierCode,
                            TRN.INV_NR                                                         AS InvoiceNumber,
                            ''                                                                 AS FinancialYear,
                            MIN(TRN.PERIOD)                                                    AS FinancialPeriod,
                            MIN(TRN.TRN_DATE)                                                  AS InvoiceDate,
                            MIN(TRN.TRN_DESC)                                                  AS Description,
                            IIF(TRN.DJ_CODE = '900' AND RTRIM(LTRIM(TRN.PAGE_NR)) = '1', 
                                IIF(OPN.DR_TYPE = 1, 
                                    OPN.DR_AMT, 
                                    OPN.CR_AMT
                                ), 
                                MIN(TRN.AMOUNT)	
                            ) * -1						                                       AS InvoiceAmount, 
                            SUM(TRN.AMOUNT) * -1                                               AS OpenAmount, 
                            IIF(TRN.DJ_CODE = '900' AND RTRIM(LTRIM(TRN.PAGE_NR)) = '1', 
                                IIF(OPN.DR_TYPE = 1, 
                                    IIF(OPN.CUR_DAMT <> 0, 
                                        OPN.CUR_DAMT, 
                                        OPN.DR_AMT
                                    ), 
                                    IIF(OPN.CUR_CAMT <> 0, 
                                        OPN.CUR_CAMT, 
                                        OPN.CR_AMT
                                    )
                                ), 
                                MIN(TRN.CUR_AMT)	
                            ) * -1						                                       AS InvoiceAmountCurrency,  
                            SUM(TRN.CUR_AMT) * -1                                              AS OpenAmountCurrency,
                            MIN(TRN.CUR_CODE)                                                  AS CurrencyCode,
                            HDR.CRED_DAYS                                                      AS ConditieFactuur,
                            BET.CRED_DAYS                                                      AS ConditieBetaling,
                            DB.DJ_TYPE                                                         AS Type,
		                        HDR.inp_usr                                                        AS UserName
                        FROM contact as con 
                        INNER JOIN TRANSACT        AS TRN  
                            ON con.sub_nr = TRN.sub_nr
                            AND con.acct_nr = TRN.acct_nr
                        INNER JOIN TRN_HDR         AS HDR  
                            ON HDR.PAGE_NR = TRN.PAGE_NR
                            AND HDR.DJ_CODE = TRN.DJ_CODE
                        INNER JOIN LEDGER          AS L    
                            ON L.ACCT_NR = CON.ACCT_NR
                            AND L.ACCT_LINK = 3
                        INNER JOIN DAILY           AS DB   
                            ON TRN.DJ_CODE = DB.DJ_CODE
                        LEFT OUTER JOIN OPENITEM   AS BET  
                            ON BET.SUB_NR = TRN.SUB_NR
                            AND BET.INV_NR = TRN.INV_NR
                        LEFT OUTER JOIN OPEN_BB AS OPN	
                            ON con.sub_nr = OPN.sub_nr     
                            AND OPN.INV_NR = TRN.INV_NR
                        WHERE TRN.TRN_DATE <= " + GetDateString(this.Selection.General.DateAPAR) + @" 
                        GROUP BY TRN.SUB_NR , TRN.INV_NR
                        HAVING OpenAmount <> 0";

                    // Column names read below must match the AS aliases in the SQL text; a
                    // mismatch throws IndexOutOfRangeException at the first row.
                    using (System.Data.Odbc.OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // The year comes from the selection's first period and not from a
                            // query column. The period is the smallest TRN.PERIOD in the group.
                            AccountPayable accountPayable = new AccountPayable
                            {
                                CreditorID = GetString(rdr["SupplierCode"]),
                                InvoiceDate = GetDateTime(rdr["InvoiceDate"]),
                                Description = GetString(rdr["Description"]),
                                InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                                InvoiceAmount = GetDecimal(rdr["InvoiceAmount"]),
                                InvoiceOpenAmount = GetDecimal(rdr["OpenAmount"]),
                                CurrencyCode = GetString(rdr["CurrencyCode"]),
                                CurrencyInvoiceAmount = GetDecimal(rdr["InvoiceAmountCurrency"]),
                                CurrencyInvoiceOpenAmount = GetDecimal(rdr["OpenAmountCurrency"]),
                                FinancialYear = this.Selection.General.YearPeriodFirst.Year,
                                FinancialPeriod = GetInteger(rdr["FinancialPeriod"]),
                                UserID = GetString(rdr["UserName"])
                                
                            };

                          
                            // GetString turns DBNull into "", so Trim never meets null here. A
                            // blank currency code defaults to "EUR".
                            if (accountPayable.CurrencyCode.Trim() == "")
                                accountPayable.CurrencyCode = "EUR";

                            // A zero currency invoice amount is taken as having no
                            // foreign-currency figures. Both currency amounts then copy the base
                            // amounts, so an invoice of 250 with no currency amount reports 250 in
                            // both.
                            if (accountPayable.CurrencyInvoiceAmount == 0)
                            {
                                accountPayable.CurrencyInvoiceAmount = accountPayable.InvoiceAmount;
                                accountPayable.CurrencyInvoiceOpenAmount = accountPayable.InvoiceOpenAmount;
                            }
                            // The DJ_TYPE of the booking journal decides where the credit days
                            // come from. ReadJournals maps "1" to Bank, "2" to Sale, "3" to
                            // Purchase and "4" to Cash.
                            string JournalType = GetString(rdr["Type"]);
                            // Sale and purchase journals add the TRN_HDR credit days to the
                            // invoice date, so CRED_DAYS 30 gives a date 30 days later. Bank and
                            // cash journals use the OPENITEM credit days instead. A null
                            // credit-days value becomes 0, which makes the due date equal the
                            // invoice date. Any other journal type leaves InvoiceDueDate at its
                            // default.
                            if (JournalType == "2" || JournalType == "3")
                            {
                                // voor facturen gebruik veld 
                                accountPayable.InvoiceDueDate = GetDateTime(rdr["InvoiceDate"]).AddDays(GetInteger(rdr["ConditieFactuur"]));
                            }
                            else if (JournalType == "1" || JournalType == "4")
                            {
                                // voor bank en kas crediteurt gebruik veld datum  
                                accountPayable.InvoiceDueDate = GetDateTime(rdr["InvoiceDate"]).AddDays(GetInteger(rdr["ConditieBetaling"]));
                            }
                          

                            // Items are handed out one at a time, and the data reader and
                            // connection stay open between them.
                            yield return accountPayable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Counterpart of ReadAccountsPayable for customers. It uses contacts whose ledger has
        /// ACCT_LINK 2 and the same grouping, cutoff, currency fallback and due-date rules. The
        /// amounts keep their ledger sign instead of being negated.
        /// </summary>
        public IEnumerable<AccountReceivable> ReadAccountsReceivable()
        {

            string folder = location;


            using (System.Data.Odbc.OdbcConnection con = new System.Data.Odbc.OdbcConnection(ConnectionString(folder)))
            {
                con.Open();

                using (System.Data.Odbc.OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 1200;
                    // Same SQL as the payables query except for L.ACCT_LINK = 2 and the missing *
                    // -1. A summed debit of 250 therefore reports an open amount of 250.
                    cmd.CommandText =
                        @"SELECT TRN.SUB_NR                                                         AS CustomerCode,
                            TRN.INV_NR                                                         AS InvoiceNumber,
                            ''                                                                 AS FinancialYear,
                            MIN(TRN.PERIOD)                                                    AS FinancialPeriod,
                            MIN(TRN.TRN_DATE)                                                  AS InvoiceDate,
                            MIN(TRN.TRN_DESC)                                                  AS Description,
                            IIF(TRN.DJ_CODE = '900' AND RTRIM(LTRIM(TRN.PAGE_NR)) = '1', 
                                IIF(OPN.DR_TYPE = 1, 
                                    OPN.DR_AMT, 
                                    OPN.CR_AMT
                                ), 
                                MIN(TRN.AMOUNT)	
                            ) 						                                              AS InvoiceAmount, 
                            SUM(TRN.AMOUNT)                                                    AS OpenAmount, 
                            IIF(TRN.DJ_CODE = '900' AND RTRIM(LTRIM(TRN.PAGE_NR)) = '1', 
                                IIF(OPN.DR_TYPE = 1, 
                                    IIF(OPN.CUR_DAMT <> 0, 
                                        OPN.CUR_DAMT, 
                                        OPN.DR_AMT
                                    ), 
                                    IIF(OPN.CUR_CAMT <> 0, 
                                        OPN.CUR_CAMT, 
                                        OPN.CR_AMT
                                    )
                                ), 
                                MIN(TRN.CUR_AMT)	
                            ) 						                                              AS InvoiceAmountCurrency,  
                            SUM(TRN.CUR_AMT)                                                   AS OpenAmountCurrency,
                            MIN(TRN.CUR_CODE)                                                  AS CurrencyCode,
                            HDR.CRED_DAYS                                                      AS ConditieFactuur,
                            BET.CRED_DAYS                                                      AS ConditieBetaling,
                            DB.DJ_TYPE                                                         AS Type,
		                        HDR.inp_usr                                                        AS UserName
                        FROM contact AS con 
                        INNER JOIN TRANSACT        AS TRN  
                            ON con.sub_nr = TRN.sub_nr
                            AND con.acct_nr = TRN.acct_nr
                        INNER JOIN TRN_HDR         AS HDR  
                            ON HDR.PAGE_NR = TRN.PAGE_NR
                            AND HDR.DJ_CODE = TRN.DJ_CODE
                        INNER JOIN LEDGER          AS L    
                            ON L.ACCT_NR = CON.ACCT_NR
                            AND L.ACCT_LINK=2
                        INNER JOIN DAILY           AS DB   
                            ON TRN.DJ_CODE = DB.DJ_CODE
                        LEFT OUTER JOIN OPENITEM   AS BET  
                            ON BET.SUB_NR = TRN.SUB_NR
                            AND BET.INV_NR = TRN.INV_NR
                        LEFT OUTER JOIN OPEN_BB AS OPN	
                            ON con.sub_nr = OPN.sub_nr
                            AND OPN.INV_NR = TRN.INV_NR
                        WHERE TRN.TRN_DATE <= " + GetDateString(this.Selection.General.DateAPAR) + @" 
                        GROUP BY TRN.SUB_NR , TRN.INV_NR 
                        HAVING OpenAmount <> 0";

                    using (System.Data.Odbc.OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            AccountReceivable accountReceivable = new AccountReceivable
                            {
                                DebtorID = GetString(rdr["CustomerCode"]),
                                InvoiceDate = GetDateTime(rdr["InvoiceDate"]),
                                Description = GetString(rdr["Description"]),
                                InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                                InvoiceAmount = GetDecimal(rdr["InvoiceAmount"]),
                                InvoiceOpenAmount = GetDecimal(rdr["OpenAmount"]),
                                CurrencyCode = GetString(rdr["CurrencyCode"]),
                                CurrencyInvoiceAmount = GetDecimal(rdr["InvoiceAmountCurrency"]),
                                CurrencyInvoiceOpenAmount = GetDecimal(rdr["OpenAmountCurrency"]),
                                FinancialYear = this.Selection.General.YearPeriodFirst.Year,
                                FinancialPeriod = GetInteger(rdr["FinancialPeriod"]),
                                UserID = GetString(rdr["UserName"])
                                

                            };

                            // Same "EUR" default as for payables, applied before the
                            // currency-amount check.
                            if (accountReceivable.CurrencyCode.Trim() == "")
                                accountReceivable.CurrencyCode = "EUR";

                            // As with payables, a zero currency invoice amount makes both currency
                            // amounts mirror the base amounts.
                            if (accountReceivable.CurrencyInvoiceAmount == 0)
                            {
                                accountReceivable.CurrencyInvoiceAmount = accountReceivable.InvoiceAmount;
                                accountReceivable.CurrencyInvoiceOpenAmount = accountReceivable.InvoiceOpenAmount;
                            }


                            {
                                // Same due-date rule as ReadAccountsPayable: header credit days
                                // for journal types "2" and "3", OPENITEM credit days for "1" and
                                // "4", and no due date otherwise.
                                string JournalType = GetString(rdr["Type"]);
                                if (JournalType == "2" || JournalType == "3")
                                {
                                    // voor facturen gebruik veld 
                                    accountReceivable.InvoiceDueDate = GetDateTime(rdr["InvoiceDate"]).AddDays(GetInteger(rdr["ConditieFactuur"]));
                                }
                                else if (JournalType == "1" || JournalType == "4")
                                {
                                    // voor bank en kas crediteurt gebruik veld datum  
                                    accountReceivable.InvoiceDueDate = GetDateTime(rdr["InvoiceDate"]).AddDays(GetInteger(rdr["ConditieBetaling"]));
                                }
                            }

                            yield return accountReceivable;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields creditor contacts, which are contact.dbf rows with acct_link 3. Payment terms
        /// come from pay_cond through a left join on disc_code, so a contact without a matching
        /// condition still appears, with an empty TermsOfPayment.
        /// </summary>
        public IEnumerable<DC.Creditor> ReadCreditors()
        {
            string folder = location;

            using (System.Data.Odbc.OdbcConnection connection = new System.Data.Odbc.OdbcConnection(ConnectionString(folder)))
            {
                // SelectStatementBuilder assembles the SQL from the column aliases, the joined
                // tables and the Where text. ToCommand is given the connection's CreateCommand as
                // the factory for the command.
                SelectStatementBuilder builder = new SelectStatementBuilder();
                builder.Columns.Add(
                    new Column[]
                    {
                        new ComputedColumn("SUB_NR", "Id"),
                        new ComputedColumn("ACCT_NAME", "CompanyName"),
                        new ComputedColumn("address1", "StreetAddressStreet"),
                        new ComputedColumn("Post_code", "StreetAddressPostalCode"),
                        new ComputedColumn("City", "StreetAddressCity"),
                        new ComputedColumn("Country", "StreetAddressCountry"),
                        new ComputedColumn("Tel_bus", "Telephone"),
                        new ComputedColumn("Fax_bus", "Fax"),
                        new ComputedColumn("Mail_bus", "Email"),
                        new ComputedColumn("www_url", "Website"),
                        new ComputedColumn("vat_nr", "VATnumber"),
                        new ComputedColumn("p.cred_days", "TermsOfPayment"),
                        new ComputedColumn("bank_acct", "BankAccount"),
                        new ComputedColumn("bank_acc2", "BankAccount2")
                    });
                // The contact table is aliased d and pay_cond is aliased p. The Where text and the
                // "p.cred_days" column refer to these aliases.
                builder.From.Add(
                    new Join(
                        new Table("contact.dbf", "d"),
                        new Join.Clause[]
                        {
                            new Join.Clause
                            {
                                Type = Join.JoinType.LeftJoin,
                                Target = new Table("pay_cond", "p"),
                                Expression = "p.disc_code = d.disc_code"
                            }
                        }));
                // acct_link 3 picks creditor contacts, which matches L.ACCT_LINK = 3 in the
                // payables and creditor-entry queries.
                builder.Where = "d.acct_link = 3";

                connection.Open();
                using (System.Data.Common.DbCommand command = builder.ToCommand(connection.CreateCommand))
                {
                    // Same 1200-second limit as the other queries.
                    command.CommandTimeout = 1200;

                    using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Only the ID is trimmed; the other text fields are passed through
                            // GetString as read. BankAccount = { ... } is a collection
                            // initializer: it calls Add on the collection the new Creditor already
                            // holds. Both accounts, empty ones included, are therefore appended,
                            // and that collection must exist after construction.
                            yield return
                                new Creditor
                                {
                                    ID = GetString(reader["Id"].ToString().Trim()),
                                    CompanyName = GetString(reader["CompanyName"]),
                                    StreetAddress = new TALDAVIA.Address
                                    {
                                        Street = GetString(reader["StreetAddressStreet"]),
                                        PostalCode = GetString(reader["StreetAddressPostalCode"]),
                                        City = GetString(reader["StreetAddressCity"]),
                                        Country = GetString(reader["StreetAddressCountry"])
                                    },
                                    Telephone = GetString(reader["Telephone"]),
                                    Fax = GetString(reader["Fax"]),
                                    Email = GetString(reader["Email"]),
                                    VATNumber = GetString(reader["VATnumber"]),
                                    Website = GetString(reader["Website"]),
                                    TermsOfPayment = GetString(reader["TermsOfPayment"]),
                                    BankAccount = { 
                                        GetString(reader["BankAccount"]), 
                                        GetString(reader["BankAccount2"])
                                    }
                                };
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields creditor ledger lines, one row per TRANSACT line because REC_ID is part of the
        /// GROUP BY. It covers contacts with ACCT_LINK 3 in periods above 0, with the VAT of
        /// matching dj_line rows summed per line. Unlike ReadAccountsPayable there is no date
        /// cutoff and no open-amount filter.
        /// </summary>
        public IEnumerable<DC.CreditorEntry> ReadCreditorEntries()
        {
            string folder = location;

            using (System.Data.Odbc.OdbcConnection con = new System.Data.Odbc.OdbcConnection(ConnectionString(folder)))
            {
                con.Open();

                using (System.Data.Odbc.OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 1200;
                    // dj_line rows match on invoice, contact, journal code and page. A line with
                    // no match gives a VAT sum of 0 through iif/isnull. VATamount is that sum
                    // negated. Reference joins the trimmed journal code and page, so "70" and "12"
                    // become "70-12". Period 0 rows are left out by the WHERE clause.
                    cmd.CommandText = @"SELECT 
                        TRN.Period                                                            AS FinancialYear,
                        TRN.Period                                                            AS FinancialPeriod,
                        TRN.SUB_NR                                                            AS SupplierCode,
                        TRN.INV_NR                                                            AS InvoiceNumber,
                        TRN.TRN_DATE                                                          AS InvoiceDate,
                        (TRN.AMOUNT)                                                          AS TotalAmount,
                        TRN.REC_ID                                                            AS RecId, 
                        SUM(iif(isnull(dj_line.vat_amt),0,dj_line.vat_amt)) * -1              AS VATamount,
                        TRN.AMOUNT-(SUM(iif(isnull(dj_line.vat_amt),0,dj_line.vat_amt))) * -1 AS NettAmount,
                        TRN.TRN_DESC                                                          AS Description,
                        TRN.DJ_CODE                                                           AS JournalCode,
                        RTRIM(LTRIM(TRN.DJ_CODE)) + '-' + RTRIM(LTRIM(TRN.PAGE_NR))           AS Reference,
                        HDR.CRED_DAYS                                                         AS ConditieFactuur,
                        BET.CRED_DAYS                                                         AS ConditieBetaling,
                        DB.DJ_TYPE                                                            AS Type,
		                    HDR.inp_usr                                                           AS UserName
                    FROM contact as con
                    INNER JOIN TRANSACT         AS TRN  
                        ON con.sub_nr = trn.sub_nr
                        AND con.acct_nr = trn.acct_nr
                    INNER JOIN TRN_HDR          AS HDR  
                        ON HDR.PAGE_NR = TRN.PAGE_NR
                        AND HDR.DJ_CODE = TRN.DJ_CODE
                    INNER JOIN LEDGER           AS L    
                        ON L.ACCT_NR = CON.ACCT_NR
                        AND L.ACCT_LINK=3
                    LEFT OUTER JOIN dj_line
                        ON dj_line.inv_nr = TRN.inv_nr
                        AND dj_line.sub_nr = TRN.sub_nr
                        AND dj_line.DJ_CODE = TRN.DJ_CODE
                        AND dj_line.page_nr = TRN.page_nr
                    INNER JOIN DAILY            AS DB   
                        ON TRN.DJ_CODE = DB.DJ_CODE
                    LEFT OUTER JOIN OPENITEM    AS BET  
                        ON BET.SUB_NR = TRN.SUB_NR
                        AND BET.INV_NR = TRN.INV_NR
                    WHERE TRN.Period > 0 " +
                      @"GROUP BY TRN.Period , TRN.SUB_NR , TRN.INV_NR , TRN.TRN_DATE, 
                         TRN.TRN_DATE , trn.AMOUNT , TRN.TRN_DESC , TRN.DJ_CODE, TRN.REC_ID";

                    using (System.Data.Odbc.OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // EntryDate and InvoiceDate both take the transaction date. The year
                            // comes from the selection's first period, and the period from
                            // TRN.Period.
                            CreditorEntry creditorEntry = new CreditorEntry
                            {
                                CreditorID = GetString(rdr["SupplierCode"]),
                                Description = GetString(rdr["Description"]),
                                EntryDate = GetDateTime(rdr["InvoiceDate"]),
                                FinancialPeriod = GetInteger(rdr["FinancialPeriod"]),
                                FinancialYear = this.Selection.General.YearPeriodFirst.Year,
                                InvoiceDate = GetDateTime(rdr["InvoiceDate"]),
                                InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                                JournalID = GetString(rdr["JournalCode"]),
                                NettAmount = GetDecimal(rdr["NettAmount"]),
                                TotalAmount = GetDecimal(rdr["TotalAmount"]),
                                VatAmount = GetDecimal(rdr["VATAmount"]),
                                Reference = GetString(rdr["Reference"]),
                                UserID = GetString(rdr["UserName"])
                                

                            };


                            {
                                // Same journal-type rule for DueDate as the open-item readers.
                                // Types other than "1" to "4" leave DueDate at its default.
                                string JournalType = GetString(rdr["Type"]);
                                if (JournalType == "2" || JournalType == "3")
                                {
                                    // voor facturen gebruik veld 
                                    creditorEntry.DueDate = GetDateTime(rdr["InvoiceDate"]).AddDays(GetInteger(rdr["ConditieFactuur"]));
                                }
                                else if (JournalType == "1" || JournalType == "4")
                                {
                                    // voor bank en kas crediteurt gebruik veld datum  
                                    creditorEntry.DueDate = GetDateTime(rdr["InvoiceDate"]).AddDays(GetInteger(rdr["ConditieBetaling"]));
                                }             
                            }

                            // Yielded while the data reader is still open; the connection closes
                            // only after the last row or on disposal.
                            yield return creditorEntry;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields debtor contacts, which are contact.dbf rows with acct_link 2. The columns and the
        /// pay_cond left join are the same as in ReadCreditors.
        /// </summary>
        public IEnumerable<DC.Debtor> ReadDebtors()
        {
            string folder = location;

            using (System.Data.Odbc.OdbcConnection connection = new System.Data.Odbc.OdbcConnection(ConnectionString(folder)))
            {

                // Here the connection is opened before the builder is filled, while ReadCreditors
                // opens it after. Both orders reach ToCommand with an open connection.
                connection.Open();
                SelectStatementBuilder builder = new SelectStatementBuilder();
                builder.Columns.Add(
                    new Column[]
                    {
                        new ComputedColumn("SUB_NR", "Id"),
                        new ComputedColumn("ACCT_NAME", "CompanyName"),
                        new ComputedColumn("address1", "StreetAddressStreet"),
                        new ComputedColumn("Post_code", "StreetAddressPostalCode"),
                        new ComputedColumn("City", "StreetAddressCity"),
                        new ComputedColumn("Country", "StreetAddressCountry"),
                        new ComputedColumn("Tel_bus", "Telephone"),
                        new ComputedColumn("Fax_bus", "Fax"),
                        new ComputedColumn("Mail_bus", "Email"),
                        new ComputedColumn("www_url", "Website"),
                        new ComputedColumn("p.cred_days", "TermsOfPayment"),
                        new ComputedColumn("vat_nr", "VATnumber"),
                        new ComputedColumn("bank_acct", "BankAccount"),
                        new ComputedColumn("bank_acc2", "BankAccount2")
                    });
                builder.From.Add(
                    new Join(
                        new Table("contact.dbf", "d"),
                        new Join.Clause[]
                        {
                            new Join.Clause
                            {
                                Type = Join.JoinType.LeftJoin,
                                Target = new Table("pay_cond", "p"),
                                Expression = "p.disc_code = d.disc_code"
                            }
                        }));
                // acct_link 2 picks debtor contacts, which matches L.ACCT_LINK = 2 in the
                // receivables and debtor-entry queries.
                builder.Where = "d.acct_link = 2";

                using (System.Data.Common.DbCommand command = builder.ToCommand(connection.CreateCommand))
                {
                    command.CommandTimeout = 1200;
                    
                        using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The ID is trimmed and BankAccount is filled through Add on the
                            // existing collection, the same as for creditors.
                            yield return
                                new Debtor
                                {
                                    ID = GetString(reader["Id"].ToString().Trim()),
                                    CompanyName = GetString(reader["CompanyName"]),
                                    StreetAddress = new TALDAVIA.Address
                                    {
                                        Street = GetString(reader["StreetAddressStreet"]),
                                        PostalCode = GetString(reader["StreetAddressPostalCode"]),
                                        City = GetString(reader["StreetAddressCity"]),
                                        Country = GetString(reader["StreetAddressCountry"])
                                    },
                                    Telephone = GetString(reader["Telephone"]),
                                    Fax = GetString(reader["Fax"]),
                                    Email = GetString(reader["Email"]),
                                    Website = GetString(reader["Website"]),
                                    VATNumber = GetString(reader["VATnumber"]),
                                    TermsOfPayment = GetString(reader["TermsOfPayment"]),
                                    BankAccount = { GetString(reader["BankAccount"]), 
                                        GetString(reader["BankAccount2"]) }
                                };
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Yields debtor ledger lines for contacts with ACCT_LINK 2 in periods above 0, one per
        /// TRANSACT line. The VAT of matching dj_line rows is summed and keeps its sign, unlike the
        /// creditor variant.
        /// </summary>
        public IEnumerable<DC.DebtorEntry> ReadDebtorEntries()
        {
            string folder = location;

            using (System.Data.Odbc.OdbcConnection con = new System.Data.Odbc.OdbcConnection(ConnectionString(folder)))
            {
                con.Open();

                using (System.Data.Odbc.OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 1200;
                    // NettAmount is TRN.AMOUNT minus the summed VAT, so 121 with 21 VAT gives 100.
                    // With no dj_line match the VAT is 0 and NettAmount equals TotalAmount.
                    cmd.CommandText = @"SELECT TRN.Period                                                        AS FinancialYear,
                        TRN.Period                                                        AS FinancialPeriod,
                        TRN.SUB_NR                                                        AS CustomerCode,
                        TRN.INV_NR                                                        AS InvoiceNumber,
                        TRN.TRN_DATE                                                      AS InvoiceDate,
                        TRN.AMOUNT                                                        AS TotalAmount,
                        SUM(iif(isnull(dj_line.vat_amt),0,dj_line.vat_amt))               AS VATamount,
                        TRN.AMOUNT-(SUM(iif(isnull(dj_line.vat_amt),0,dj_line.vat_amt)))  AS NettAmount,
                        TRN.TRN_DESC                                                      AS Description,
                        TRN.DJ_CODE                                                       AS JournalCode,
                        RTRIM(LTRIM(TRN.DJ_CODE)) + '-' + RTRIM(LTRIM(TRN.PAGE_NR))       AS Reference,
                        HDR.CRED_DAYS                                                         AS ConditieFactuur,
                        BET.CRED_DAYS                                                         AS ConditieBetaling,
                        DB.DJ_TYPE                                                            AS Type,
		                    HDR.inp_usr                                                       AS UserName
                    FROM contact AS con
                    INNER JOIN TRANSACT        AS TRN  
                        ON con.sub_nr = TRN.sub_nr
                        AND con.acct_nr = TRN.acct_nr
                    INNER JOIN TRN_HDR         AS HDR  
                        ON HDR.PAGE_NR = TRN.PAGE_NR
                        AND HDR.DJ_CODE = TRN.DJ_CODE
                    INNER JOIN LEDGER          AS L    
                        ON L.ACCT_NR = CON.ACCT_NR
                        AND L.ACCT_LINK = 2
                    LEFT OUTER JOIN dj_line
                        ON dj_line.inv_nr = trn.inv_nr
                        AND dj_line.sub_nr = trn.sub_nr
                        AND dj_line.DJ_CODE = TRN.DJ_CODE
                        AND dj_line.page_nr = TRN.page_nr
                    INNER JOIN DAILY           AS DB   
                        ON TRN.DJ_CODE = DB.DJ_CODE
                    LEFT OUTER JOIN OPENITEM   AS BET  
                        ON BET.SUB_NR = TRN.SUB_NR
                        AND BET.INV_NR = TRN.INV_NR
                    WHERE TRN.Period > 0 " +
                           @"GROUP BY TRN.Period , TRN.SUB_NR , TRN.INV_NR , TRN.TRN_DATE, 
                         TRN.TRN_DATE , trn.AMOUNT , TRN.TRN_DESC , TRN.DJ_CODE, TRN.REC_ID";

                    using (System.Data.Odbc.OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Built the same way as a creditor entry, with the customer code taken
                            // from the same TRN.SUB_NR column.
                            DebtorEntry debtorEntry = new DebtorEntry
                            {
                                DebtorID = GetString(rdr["CustomerCode"]),
                                Description = GetString(rdr["Description"]),
                                EntryDate = GetDateTime(rdr["InvoiceDate"]),
                                FinancialPeriod = GetInteger(rdr["FinancialPeriod"]),
                                FinancialYear = this.Selection.General.YearPeriodFirst.Year,
                                InvoiceDate = GetDateTime(rdr["InvoiceDate"]),
                                InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                                JournalID = GetString(rdr["JournalCode"]),
                                NettAmount = GetDecimal(rdr["NettAmount"]),
                                TotalAmount = GetDecimal(rdr["TotalAmount"]),
                                VatAmount = GetDecimal(rdr["VATAmount"]),
                                Reference = GetString(rdr["Reference"]),
                                UserID = GetString(rdr["UserName"])
                            };

                            {
                                // Same due-date rule as the other readers: header credit days for
                                // journal types "2" and "3", OPENITEM credit days for "1" and "4".
                                string JournalType = GetString(rdr["Type"]);
                                if (JournalType == "2" || JournalType == "3")
                                {
                                    // voor facturen gebruik veld 
                                    debtorEntry.DueDate = GetDateTime(rdr["InvoiceDate"]).AddDays(GetInteger(rdr["ConditieFactuur"]));
                                }
                                else if (JournalType == "1" || JournalType == "4")
                                {
                                    // voor bank en kas crediteurt gebruik veld datum  
                                    debtorEntry.DueDate = GetDateTime(rdr["InvoiceDate"]).AddDays(GetInteger(rdr["ConditieBetaling"]));
                                }
                                
                            }

                            yield return debtorEntry;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields every row of ledger.dbf without a filter, with ID and description trimmed.
        /// </summary>
        public IEnumerable<DC.LedgerAccount> ReadLedgerAccounts()
        {
            string folder = location;

            using (System.Data.Odbc.OdbcConnection connection = new System.Data.Odbc.OdbcConnection(ConnectionString(folder)))
            {
                SelectStatementBuilder builder = new SelectStatementBuilder();
                builder.Columns.Add(
                    new Column[]
                    {
                        new ComputedColumn("ACCT_NR", "Id"),
                        new ComputedColumn("ACCT_NAME", "Description"),
                        new ComputedColumn("ACCT_TYPE", "Type")
                    });
                // The Table is given without an alias, so the column names above are used
                // unqualified.
                builder.From.Add(new Table("ledger.dbf"));

                connection.Open();
                using (System.Data.Common.DbCommand command = builder.ToCommand(connection.CreateCommand))
                {
                    command.CommandTimeout = 1200;
                    using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // ACCT_TYPE "1" maps to Balance and "2" to ProfitAndLoss. Anything
                            // else, including blank or null (Convert.ToString of DBNull gives ""),
                            // also falls back to Balance, so the initial Unknown is never
                            // returned.
                            LedgerAccountType type = LedgerAccountType.Unknown;
                            switch (Convert.ToString(reader["Type"]).Trim())
                            {
                                case "1":
                                    type = LedgerAccountType.Balance;
                                    break;
                                case "2":
                                    type = LedgerAccountType.ProfitAndLoss;
                                    break;
                                default:
                                    type = LedgerAccountType.Balance;
                                    break;
                            }

                            LedgerAccount tmpLedgerAccount =
                                new LedgerAccount
                                {
                                    ID = Convert.ToString(reader["Id"]).Trim(),
                                    Description = Convert.ToString(reader["Description"]).Trim(),
                                    Type = type
                                };


                            yield return tmpLedgerAccount;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields every row of daily.dbf as a journal, with ID, description and contra ledger
        /// account trimmed.
        /// </summary>
        public IEnumerable<DC.Journal> ReadJournals()
        {

            string folder = location;

            using (System.Data.Odbc.OdbcConnection connection = new System.Data.Odbc.OdbcConnection(ConnectionString(folder)))
            {
                SelectStatementBuilder builder = new SelectStatementBuilder();
                builder.Columns.Add(
                    new Column[]
                    {
                        new ComputedColumn("DJ_CODE", "Id"),
                        new ComputedColumn("DJ_NAME", "Description"),
                        new ComputedColumn("DJ_TYPE", "Type"),
                        new ComputedColumn("DJ_ACCT", "LedgerAccountId")
                    });
                builder.From.Add(new Table("daily.dbf"));

                connection.Open();
                using (System.Data.Common.DbCommand command = builder.ToCommand(connection.CreateCommand))
                {
                    command.CommandTimeout = 1200;
                    using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // DJ_TYPE "1" maps to Bank, "2" to Sale, "3" to Purchase and "4" to
                            // Cash. Any other value, including blank, also becomes Cash, so
                            // Unknown is never returned. The open-item and entry readers rely on
                            // the same codes for due dates.
                            JournalType type = JournalType.Unknown;
                            switch (Convert.ToString(reader["Type"]).Trim())
                            {
                                case "1":
                                    type = JournalType.Bank;
                                    break;
                                case "2":
                                    type = JournalType.Sale;
                                    break;
                                case "3":
                                    type = JournalType.Purchase;
                                    break;
                                case "4":                                  
                                    type = JournalType.Cash;
                                    break;
                                default:
                                    type = JournalType.Cash;
                                    break;
                            }

                            Journal tmpJournal =
                                new Journal
                                {
                                    ID = Convert.ToString(reader["Id"]).Trim(),
                                    Description = Convert.ToString(reader["Description"]).Trim(),
                                    LedgerAccountID = Convert.ToString(reader["LedgerAccountId"]).Trim(),
                                    Type = type
                                };


                            yield return tmpJournal;

                        }
                    }
                }
            }
        }


        /// <summary>
        /// Yields the codes of two dimensions in turn: cost.dbf rows as dimension 1, then
        /// pc_type.dbf rows as dimension 2. The caller sees every dimension-1 item before any
        /// dimension-2 item.
        /// </summary>
        public IEnumerable<DC.JournalEntryDimension> ReadJournalEntryDimensions()
        {

            string folder = location;

            using (System.Data.Odbc.OdbcConnection con = new System.Data.Odbc.OdbcConnection(ConnectionString(folder)))
            {
                con.Open();


                using (OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = @"SELECT 
                            COST_CODE as Code,  
                            COST_DESC as Name
                        FROM cost.dbf ";

                    // This data reader is disposed before the second command runs, so the shared
                    // connection never has two open readers.
                    using (OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Code and name are trimmed; a null code becomes "" through
                            // DBNull.ToString.
                            yield return
                                new JournalEntryDimension
                                {
                                    Dimension = 1,
                                    ID = GetString(rdr["Code"].ToString().Trim()),
                                    Description = GetString(rdr["Name"]).Trim()
                                };
                        }
                    }
                }

                // A second command on the same open connection, run only after the first loop has
                // been enumerated to its end.
                using (OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = @"SELECT 
                            PC_CODE as Code,  
                            PC_DESC as Name 
                        FROM pc_type.dbf ";

                    using (OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            yield return
                                new JournalEntryDimension
                                {
                                    Dimension = 2,
                                    ID = GetString(rdr["Code"].ToString().Trim()),
                                    Description = GetString(rdr["Name"]).Trim()
                                };
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Yields every ledger line of the company as a journal entry. The amount is split into
        /// debit and credit, the creditor or debtor is chosen from the contact type, and the
        /// dynamic dimension columns and VAT data are attached. Period-0 opening lines are included
        /// only when the start-balance parameter is true.
        /// </summary>
        public IEnumerable<DC.JournalEntry> ReadJournalEntries()
        {
            string folder = location;


            // i counts accepted names only, so accepted names are packed from _dimensions[0]
            // upward. i is local, so each call starts again at slot 0 and overwrites the shared
            // field.
            int i = 0;
            foreach (string value in AccountviewCompany._DimensionFieldName)
            {
              // Array.IndexOf returns the first occurrence, so a name listed twice is judged by
              // its first position. Position 0 is always skipped, and only positions 1 to
              // Kostensoort are kept.
              int ind = Array.IndexOf(AccountviewCompany._DimensionFieldName, value);
              if (ind > 0 && ind <= Convert.ToInt32(ACCOUNTVIEW_Dimension.Kostensoort))
              {
                _dimensions[i] = value;
                i++;
              }
            }

            using (System.Data.Odbc.OdbcConnection con = new System.Data.Odbc.OdbcConnection(ConnectionString(folder)))
            {
                con.Open();
                // Collects extra select-list items, one per dimension, which are appended after
                // UserName.
                string journalEntryFields = string.Empty;


                //adding the dimension lines
                for (int dimensionNumber = 1; dimensionNumber <= Convert.ToInt32(ACCOUNTVIEW_Dimension.Kostensoort); dimensionNumber++)
                {
                  // With Kostensoort equal to 2 and slots A and B, this builds ",A AS DIM1\n,B AS
                  // DIM2\n". A null slot concatenates as an empty name, so the first Kostensoort
                  // slots must hold field names for the SQL to be valid.
                  journalEntryFields += ","+ _dimensions[dimensionNumber - 1] + " AS DIM" + dimensionNumber + "\n";
                }


                using (System.Data.Odbc.OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 1200;
                    // SupplierCode and CustomerCode both read TRN.SUB_NR and are split apart in
                    // code below. Amount, DebitAmount and CreditAmount all read TRN.AMOUNT; only
                    // Amount is used for the split. contact.dbf and TRN_HDR are left-joined, so
                    // lines without a contact or header still come back, with nulls in those
                    // columns.
                    string selectstatement = @"SELECT 
                            (TRN.DJ_CODE + '.' + TRN.PAGE_NR)  AS JournalEntryNumber,
                            TRN.ACCT_NR                        AS LedgerCode,
                            TRN.SUB_NR                         AS SupplierCode,
                            TRN.SUB_NR                         AS CustomerCode,
                            TRN.DJ_CODE                        AS JournalId,
                            TRN.TRN_DATE                       AS Date,
                            TRN.Period                         AS FinancialYear,
                            TRN.Period                         AS FinancialPeriod,
                            TRN.AMOUNT                         AS Amount,
                            TRN.AMOUNT                         AS DebitAmount,
                            TRN.AMOUNT                         AS CreditAmount,
                            TRN.INV_NR                         AS InvoiceNumber,
                            TRN.TRN_DESC                       AS Description,
                            TRN.COST_CODE                      AS CostCenterCode,
                            TRN.PC_CODE                        AS CostTypeCode,
                            TRN.vat_amt                        AS VAT_Amount,
                            TRN.vat_code                       AS VATcode,
                            con.acct_link                      AS DebCredType,
                            dgb.DJ_TYPE                        AS xxx_acv_journaltype,
		                        HDR.inp_usr                        AS UserName
                            " + journalEntryFields + @"
                        FROM transact                         AS TRN 
                        INNER JOIN daily.dbf                  AS dgb
                            ON dgb.DJ_CODE = TRN.DJ_CODE 
                        LEFT OUTER JOIN contact.dbf           AS con
                            ON con.SUB_NR = TRN.SUB_NR
                        LEFT OUTER JOIN TRN_HDR               AS HDR
                            ON hdr.page_nr = TRN.PAGE_NR
                            AND hdr.dj_code = TRN.DJ_CODE ";

                    // Reads the parameter again through Parameter.Find instead of the field set in
                    // the constructor. When it is true, the period-0 select is placed first and
                    // joined with UNION ALL, so opening lines come before the regular lines.
                    if (Convert.ToBoolean(Parameter.Find(Selection.Parameters, "includeStartBalance").ValueString) == true)
                    {
                      cmd.CommandText = selectstatement + @"WHERE TRN.Period = 0
                                          UNION ALL ";
                    }

                    // += appends either to the UNION ALL prefix or to a new command's CommandText,
                    // which OdbcCommand reports as "" when unset.
                    cmd.CommandText +=
                        selectstatement +
                        @"WHERE TRN.Period > 0";

                    using (System.Data.Odbc.OdbcDataReader rdr = cmd.ExecuteReader())
                    {

                      while (rdr.Read())
                      {
                        // Get Journal Entry number, by splitting the Entry Number at the format M000001.00000015
                        string[] JournalEntryNumber_split = rdr["JournalEntryNumber"].ToString().Split(Convert.ToChar("."));

                        // Trimming each part removes the FoxPro fixed-width padding, so "70   "
                        // and "12   " give "70.12".
                        string JournalEntryNumber = JournalEntryNumber_split[0].Trim() + "." + JournalEntryNumber_split[1].Trim();

                        string supplierid = rdr["SupplierCode"].ToString().Trim();
                        string customerid = rdr["CustomerCode"].ToString().Trim();



                        // A null Amount becomes 0 through GetDecimal.
                        decimal d = GetDecimal(rdr["Amount"]);
                        decimal creditamount = 0;
                        decimal debetamount = 0;


                        // A negative amount becomes a positive credit, and zero or more becomes
                        // the debit. For example, -150 gives credit 150 and debit 0, and 80 gives
                        // debit 80 and credit 0. The two fields are never both nonzero.
                        if (d < 0)
                          creditamount = -d;
                        else
                          debetamount = d;

                        // The supplier is kept only for contacts with acct_link 3. A line without
                        // a contact has a null link, which prints as "", so both IDs are cleared.
                        if (rdr["DebCredType"].ToString() != "3")
                        {
                          // 4-9-2015 : blijkbaar is code in Accountview heel slodderig ingegeven, slechts debtor of crediteur raakt ingevuld in journal;
                          supplierid = string.Empty;
                        }

                        // The customer is kept only for contacts with acct_link 2. Together with
                        // the previous step, at most one of the two IDs stays non-empty.
                        if (rdr["DebCredType"].ToString() != "2")
                        {
                          // 4-9-2015 : blijkbaar is code in Accountview heel slodderig ingegeven, slechts debtor of crediteur raakt ingevuld in journal;
                          customerid = string.Empty;
                        }

                        // Both columns come from TRN.SUB_NR, so this branch is taken for each row.
                        // The journal type then decides which side is cleared.
                        if ((rdr["SupplierCode"].ToString() == rdr["CustomerCode"].ToString()))
                        {
                          // journaalposten van de gekozen journaalsoort omdat TRN.SUB_NR altijd gevuld wordt met het relatienummer dat uit DB_CODE kan worden afgelezen
                          // 8-10-2015: SUB_NR, natuurlijk, is altijd voor alle 3 relaties techn. juist; zie ernaast

                          if (rdr["xxx_acv_journaltype"].ToString().Trim() == "2") supplierid = string.Empty;
                          // Sales journals (type "2") clear the supplier, and purchase journals
                          // (type "3") clear the customer. Other journal types keep whatever the
                          // contact-type step left.
                          if (rdr["xxx_acv_journaltype"].ToString().Trim() == "3") customerid = string.Empty;

                        }




                        // The year here comes from Company.ActualFinancialYear, unlike the other
                        // readers, which use Selection.General.YearPeriodFirst. EntryDate,
                        // EffectiveDate and DocumentDate all take the transaction date.
                        JournalEntry journalEntry = new JournalEntry
                        {
                          ID = JournalEntryNumber,
                          JournalID = GetString(rdr["JournalId"]),
                          LedgerAccountID = GetString(rdr["LedgerCode"]).Trim(),
                          UserID = GetString(rdr["UserName"]).Trim(),
                          Description = GetString(rdr["Description"]),
                          InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                          EntryDate = GetDateTime(rdr["Date"]),
                          EffectiveDate = GetDateTime(rdr["Date"]),
                          DocumentDate = GetDateTime(rdr["Date"]),
                          DebitAmount = debetamount,
                          CreditAmount = creditamount,
                          CreditorID = supplierid,
                          DebtorID = customerid,
                          FinancialYear = this.Selection.Company.ActualFinancialYear,
                          FinancialPeriod = GetInteger(rdr["FinancialPeriod"])

                        };

                        // Add dynamic dimensions

                        journalEntry.UserID = GetString(rdr["UserName"]);

                        // Walks all 20 slots. A filled slot at position p adds dimension p+1 with
                        // the value of column DIMp+1. A null slot resolves to the position of the
                        // first null slot, so it adds nothing only while that position is past
                        // Kostensoort. A repeated name resolves to its first slot and would add
                        // that dimension twice.
                        foreach (string dim in _dimensions)
                        {
                          int ind = Array.IndexOf(_dimensions, dim) + 1;
                          if (ind <= Convert.ToInt32(ACCOUNTVIEW_Dimension.Kostensoort))
                          {
                            // The ID is the name of the ACCOUNTVIEW_Dimension member whose value
                            // is ind. A value with no member prints as its number.
                            string dimensionID = ((ACCOUNTVIEW_Dimension)ind).ToString();
                            string dimensionValue = GetString(rdr["DIM" + ind]);
                            // Each dimension is added with the Description "Global Dimension n
                            // Code", where n is its position, and the raw column text as Value.
                            // Dimensions is expected to exist on a new JournalEntry.
                            journalEntry.Dimensions.Add(new JournalEntryDimension { Dimension = (ind), Description = "Global Dimension " + ind + " Code", Value = dimensionValue, ID = dimensionID });
                          }
                        }

                        // toegevoegd  
                        string VATcode = Convert.ToString(rdr["VATcode"]).Trim();
                        // When the line's ledger account is the VAT account of its own VAT code,
                        // the code is dropped, so lines posted to the VAT account itself carry no
                        // VAT code. When _vatCodes is empty, every code is kept.
                        if (_vatCodes.ContainsKey(VATcode) && (_vatCodes[VATcode] == journalEntry.LedgerAccountID))
                        {
                          VATcode = "";
                        }

                        journalEntry.VATCode = VATcode;

                        // VATAmount is set only for a nonzero amount. A zero line keeps the
                        // JournalEntry default.
                        if (GetDecimal(rdr["Amount"]) != 0)
                          journalEntry.VATAmount = GetDecimal(rdr["VAT_Amount"]);

                        // Period-0 rows reach this point only when the SQL included them. The
                        // field check keeps them out when the constructor read the flag as false.
                        if (journalEntry.FinancialPeriod != 0 || includeStartBalance == true)
                           yield return journalEntry;

                       
                      }
                    }
                }
            }
        }

        /// <summary>
        /// Yields every row of vat.dbf as a tax code. The VAT ledger account is stored on the
        /// payable or receivable side according to vat_type.
        /// </summary>
        public IEnumerable<DC.TaxCode> ReadTaxCodes()
        {

            string folder = location;

            using (System.Data.Odbc.OdbcConnection connection = new System.Data.Odbc.OdbcConnection(ConnectionString(folder)))
            {

                connection.Open();
                SelectStatementBuilder builder = new SelectStatementBuilder();
                builder.Columns.Add(
                    new Column[]
                    {
                        new ComputedColumn("vat_code", "Id"),
                        new ComputedColumn("vat_pct", "Percentage"),
                        new ComputedColumn("vat_acct", "LedgerCodePayableVAT"),
                        new ComputedColumn("vat_type", "Type"),
                        new ComputedColumn("vat_name", "Description")
                    });
                builder.From.Add(new Table("vat.dbf"));

                using (System.Data.Common.DbCommand command = builder.ToCommand(connection.CreateCommand))
                {
                    command.CommandTimeout = 1200;
                    using (System.Data.Common.DbDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            TaxCode tmpTaxCode = new TaxCode();
                            tmpTaxCode.ID = GetString(reader["Id"]);
                            tmpTaxCode.Description = GetString(reader["Description"]);
                            // A null percentage becomes 0 through GetDouble.
                            tmpTaxCode.Percentage = GetDouble(reader["Percentage"]);
                            // Types 1, 3 and 5 fill LedgerAccountPayable, and types 2, 4 and 6
                            // fill LedgerAccountReceivable. Any other type, including blank,
                            // leaves both accounts unset but still yields the code. The type text
                            // is not trimmed before the match.
                            switch (GetString(reader["Type"]))
                            {
                                case "1":
                                case "3":
                                case "5":
                                    // sales
                                    tmpTaxCode.LedgerAccountPayable = GetString(reader["LedgerCodePayableVAT"]);
                                    break;
                                case "2":
                                case "4":
                                case "6":
                                    // purchase
                                    tmpTaxCode.LedgerAccountReceivable = GetString(reader["LedgerCodePayableVAT"]);
                                    break;
                            }

                            yield return tmpTaxCode;

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Not an iterator: the query runs at the moment of the call, and the result is the live
        /// Values view of _users. A second call re-adds the same IDs, and Add then throws
        /// ArgumentException.
        /// </summary>
        public IEnumerable<DC.User> ReadUsers()
        {
            GetUsersAndUserGroups();
            return _users.Values;
        }

        public IEnumerable<DC.UserRight> ReadUserRights()
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// Returns the live Values view of the field without running a query.
        /// </summary>
        public IEnumerable<DC.UserGroup> ReadUserGroups()
        {
            return _user_groups.Values;
        }

        /// <summary>
        /// Loads sec_usr.dbf through the main connection, which points at the system database
        /// rather than the company folder. The connection is opened before the query and closed
        /// afterwards. An exception in between skips the Close call.
        /// </summary>
        private void GetUsersAndUserGroups()
        {
            _connectionMain.Open();
            using (System.Data.Common.DbCommand command = _connectionMain.CreateCommand())
            {
                command.CommandTimeout = 1200;
                command.CommandText =
                    @"select usr_id as Id, usr_name as Name FROM sec_usr.dbf";

                using (System.Data.Common.DbDataReader rdr = command.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        // Convert.ToString turns a null Id or Name into "". Two such rows would
                        // then collide on the "" key.
                        User user = new User { ID = Convert.ToString(rdr["Id"]), Name = Convert.ToString(rdr["Name"]) };
                        _users.Add(user.ID, user);
                    }
                }
            }
            _connectionMain.Close();
        }

        /// <summary>
        /// Rebuilds _vatCodes from vat.dbf: Clear first, then one trimmed code and account per row.
        /// Two rows whose codes are equal after trimming make Add throw ArgumentException.
        /// </summary>
        private void GetVatCodes()
        {

            string folder = location;

            using (System.Data.Odbc.OdbcConnection connection = new System.Data.Odbc.OdbcConnection(ConnectionString(folder)))
            {
                connection.Open();

                _vatCodes.Clear();
                using (System.Data.Odbc.OdbcCommand cmd1 = connection.CreateCommand())
                {
                    cmd1.CommandTimeout = 1200;
                    cmd1.CommandText =  
                                  @"SELECT 
                                                vat_code    AS Id, 
                                                vat_acct    AS Account 
                                            FROM 
                                                vat.dbf";

                    using (OdbcDataReader rdr = cmd1.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            this._vatCodes.Add(Convert.ToString(rdr["Id"]).Trim(), Convert.ToString(rdr["Account"]).Trim());

                        }
                    }                    
                }

            }
        }


        #endregion


        private List<Period> GetPeriodTable()
        {
            List<Period> perTable = new List<Period>();

            return perTable;
        }

        /// <summary>
        /// Yields each row of ADM_PER as a period of type FiscaalJaar. The year is taken from the
        /// start date, and the description is "Periode " followed by the period number, so PER_NR 3
        /// gives "Periode 3".
        /// </summary>
        public IEnumerable<DC.Period> ReadPeriods()
        {

            string folder = location;

            using (System.Data.Odbc.OdbcConnection con = new System.Data.Odbc.OdbcConnection(ConnectionString(folder)))
            {
                con.Open();

                using (System.Data.Odbc.OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText =
                                    @"SELECT PER_NR             AS PeriodID,
                                               START_DATE         AS StartDate,
                                               END_DATE           AS EndDate
                                               FROM ADM_PER";

                    using (System.Data.Odbc.OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            Period periode = new Period
                            {
                                Type = PeriodType.FiscaalJaar,
                                FinancialPeriod = GetInteger(rdr["PeriodID"]),
                                FinancialYear = GetDateTime(rdr["StartDate"]).Year,
                                Description = "Periode " + GetInteger(rdr["PeriodID"]).ToString(),
                                DateBegin = GetDateTime(rdr["StartDate"]),
                                DateEnd = GetDateTime(rdr["EndDate"])
                            };


                            yield return periode;

                        }
                    }
                }
            }
        }

        #region Private Methods

        /// <summary>
        /// DBNull maps to DateTime.MinValue. Any other value goes through Convert.ToDateTime, which
        /// throws for text it cannot parse.
        /// </summary>
        private static DateTime GetDateTime(object aV)
        {
            if (System.Convert.IsDBNull(aV) == false)
            {
                return Convert.ToDateTime(aV);
            }
            else
            {
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Builds an ODBC date escape {d'yyyy-mm-dd'} for inlining into SQL text. Month and day are
        /// padded to two digits, so month 4 and day 9 become "-04-09". The year is not padded.
        /// </summary>
        private static string GetDateString(System.DateTime aDate)
        {
            return "{d'" + aDate.Year + "-" + aDate.Month.ToString().PadLeft(2, '0') + "-" + aDate.Day.ToString().PadLeft(2, '0') + "'}";
        }


        /// <summary>
        /// DBNull maps to 0, and other values go through Convert.ToDecimal.
        /// </summary>
        private static decimal GetDecimal(object aV)
        {
            if (System.Convert.IsDBNull(aV) == false)
            {
                return Convert.ToDecimal(aV);
            }
            else
            {
                return 0;
            }
        }

        private static double GetDouble(object aV)
        {
            if (System.Convert.IsDBNull(aV) == false)
            {
                return Convert.ToDouble(aV);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// DBNull maps to "". Other values are converted as they stand, without trimming, so FoxPro
        /// padding survives unless the caller trims.
        /// </summary>
        private static string GetString(object aV)
        {
            if (System.Convert.IsDBNull(aV) == false)
            {
              return Convert.ToString(aV);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// DBNull maps to 0. Convert.ToInt32 rounds a fractional value to the nearest even integer
        /// and throws OverflowException outside the Int32 range.
        /// </summary>
        private static int GetInteger(object aV)
        {
            if (Convert.IsDBNull(aV) == false)
            {
                return Convert.ToInt32(aV);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Wraps the text in double quotes; quotes inside the text are left as they are.
        /// </summary>
        private static string DoubleQuotes(string aS)
        {
            return "\"" + aS + "\"";
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~AccountviewCompanyReader()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }

        /// <summary>
        /// Calls Dispose(true) and then stops the finalizer from running later.
        /// </summary>
        public void Dispose()
        {

            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Has an empty body here. Derived classes can override it, and disposing tells them
        /// whether managed objects may still be touched.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {

        }

        /// <summary>
        /// Builds a Visual FoxPro ODBC connection string for a folder. Non-exclusive access lets
        /// other programs keep the tables open while they are read.
        /// </summary>
        private string ConnectionString(string folder)
        {
            // DBC is chosen only when the folder's parent directory name ends in ".dbc". For
            // example, "c:\av\data.dbc\comp" gives DBC, while "c:\av\comp.dbc" does not, because
            // its parent is "c:\av". A root path makes GetDirectoryName return null, and ToLower
            // then throws.
            string SourceType = "DBF";
            // 20150311 toegevoegd om database te kunnen uitlezen waarvan de directory eindigd met .dbc
            if (System.IO.Path.GetDirectoryName(folder).ToLower().EndsWith(".dbc")) SourceType = "DBC";


            // SourceDB is the folder itself. With DBF the driver treats each .dbf file in it as a
            // table.
            OdbcConnectionStringBuilder csb = new OdbcConnectionStringBuilder
            {
                Driver = "Microsoft Visual FoxPro Driver",
                ["SourceType"] = SourceType,
                ["SourceDB"] = folder,
                ["Exclusive"] = "No"
            };

            return csb.ConnectionString;
        }

        /// <summary>
        /// Finds the system data folder from the local install. It reads the program folder from
        /// the registry open command, optionally redirects it through system.ini, then reads
        /// sys_vfp_dir from av.ini. The result is empty when the registry lookup fails or av.ini is
        /// missing.
        /// </summary>
        private string FindDataFolder()
        {
            string AccountviewProgDir = string.Empty;
            string AccountviewDataDir = string.Empty;
            try
            {
                // Any failure, such as a missing key or a missing default value, is caught and
                // leaves the program folder empty.
                AccountviewProgDir = Path.GetDirectoryName(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\AccountView.Script.1\shell\open\command").GetValue("").ToString());
            }
            catch
            {
                AccountviewProgDir = string.Empty;
            }

            if (AccountviewProgDir != string.Empty)
            {
                // When system.ini exists, its [System] system_tables_loc replaces the program
                // folder. A missing key returns the default ".", which is relative to the
                // process's current directory.
                if (File.Exists(Path.Combine(AccountviewProgDir, "system.ini")))
                {
                    // A 1000-character buffer that the native call writes into. Text longer than
                    // the buffer is cut.
                    string returnString = new string(' ', 1000);
                    GetPrivateProfileString("System", "system_tables_loc", ".", returnString, 1000, Path.Combine(AccountviewProgDir, "system.ini"));
                    // Keeps the text up to the first NUL that ends the value written into the
                    // buffer.
                    AccountviewProgDir = returnString.Split('\0')[0];
                }


                // av.ini is looked up in the folder chosen above, which may now be the
                // system_tables_loc value.
                string ini_file = Path.Combine(AccountviewProgDir, "av.ini");
                if (!File.Exists(ini_file))
                {
                    AccountviewDataDir = string.Empty;
                }
                else
                {
                    string returnString = new string(' ', 100);
                    // Reads [Data Entry] sys_vfp_dir into a 100-character buffer, so longer paths
                    // are cut. A missing key returns ".", not an empty string.
                    GetPrivateProfileString("Data Entry", "sys_vfp_dir", ".", returnString, 100, ini_file);
                    returnString = returnString.Split('\0')[0];

                    // Only a key that is present but empty falls back to the program folder.
                    if (returnString == string.Empty)
                    {
                        AccountviewDataDir = AccountviewProgDir;
                    }
                    else
                    {
                        AccountviewDataDir = returnString;
                    }
                }
            }

            return AccountviewDataDir;
        }

        #endregion
    }
}
