/*
 * Turns rows from SQL queries on one company's ledger database into import objects: journal
 * entries, ledger accounts, tax codes, journals, dimension values, debtors, creditors, their
 * entries, open items and users. Each query text is loaded per connector from a resource and
 * filled in through String.Format with the table prefix, company ID and period or date bounds.
 * Static helpers map DBNull to defaults and turn packed year-and-day integers into dates through
 * JulianToDateTime. AccountID builds every account ID from business unit, object and subsidiary,
 * so entry lines and ledger accounts agree. Failures are wrapped in the component's own exception
 * type with a resource message and the command text or connection string.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using Properties = GALRENIA.JDE.Properties;

namespace TALDAVIA.DC {
    /// <summary>
    /// Reads one company through ICompanyReader. Each Read method is a lazy iterator that opens its
    /// own connection on the first MoveNext, so casting and connection errors show up during
    /// enumeration, not at the call. The journals, users, dimensionsArray and vatCodes fields carry
    /// data between calls. ReadJournalEntries must run before ReadJournals,
    /// ReadJournalEntryDimensions and ReadTaxCodes, and all entry readers before ReadUsers. The
    /// dictionaries are not synchronized.
    /// </summary>
    public class JDECompanyReader : ICompanyReader, IDisposable {
        /// <summary>
        /// One row of the account outline. MCU, Number, Name, Type, Level and Class come from the
        /// query; Parent is filled later by FindParents, and Class may be replaced by
        /// DetermineClasses.
        /// </summary>
        private class JDEAccount {
            /// <summary>
            /// A null level column becomes -1 through GetInteger. In FindParents such a row skips
            /// every earlier row of its unit, since each real level is at least -1, so it gets no
            /// parent.
            /// </summary>
            public int Level = 0;
            public string MCU = string.Empty;
            public string Number = string.Empty;
            public string Name = string.Empty;
            public string Type = string.Empty;
            public string Class = string.Empty;
            public string Parent = string.Empty;
        }

        /// <summary>
        /// The boolean the callback returns is not read by any call in this class.
        /// </summary>
        private ImportProgressCallback _progressCallBack;
        public ISelection Selection { get; private set; }
        /// <summary>
        /// Column names for the entry query, filled by ReadJournalEntries. Slot k holds the name
        /// for dimension k+1, and slots past the filled count stay null.
        /// </summary>
        readonly string[] _dimensions = new string[20];
        /// <summary>
        /// One value per udf1, udf2 and udf3 parameter, in that order. A slot with no matching
        /// parameter stays null.
        /// </summary>
        private readonly string[] _udf = new string[3];
        private bool accountWarningGiven = false;

        /// <summary>
        /// Distinct journal codes used by entry lines, stored as key and value alike.
        /// ReadJournalEntries fills it, and ReadJournals uses it to filter the journal table.
        /// </summary>
        private Dictionary<string, string> journals = new Dictionary<string, string>();
        /// <summary>
        /// Distinct trimmed user codes, each with an empty value. They are collected from entry
        /// preparers and from the employee codes of debtor, creditor and open-item rows.
        /// </summary>
        private Dictionary<string, string> users = new Dictionary<string, string>();
        /// <summary>
        /// One set of distinct trimmed values per dimension, indexed by dimension number minus one.
        /// ReadJournalEntries creates the slots; until it runs, every slot is null.
        /// </summary>
        private Dictionary<string, string>[] dimensionsArray = new Dictionary<string, string>[8];
        /// <summary>
        /// Tax code keys made of PT or RT plus the VAT code of an entry line. Only the keys are
        /// used, and every value is empty.
        /// </summary>
        private Dictionary<string, string> vatCodes = new Dictionary<string, string>();

        /// <summary>
        /// Resolves the udf parameters into text and keeps the selection and callback. No
        /// connection is opened here.
        /// </summary>
        public JDECompanyReader(ISelection selection, ImportProgressCallback progressCallBack) {
            string[] parameterNames = new string[3] { "udf1", "udf2", "udf3" };

            foreach (IParameter parameter in selection.Parameters) {
                // Only parameters named exactly udf1, udf2 or udf3 are used. The name's position
                // in parameterNames picks the _udf slot, so udf2 fills _udf[1].
                int index = Array.IndexOf(parameterNames, parameter.Name);
                if (index >= 0) {
                    // Kept when no choice is made: a value of 0 or below, or a Default that is not
                    // a list of strings.
                    string udfValue = "''";

                    // The value is an index into the Default list. With value 2 and Default
                    // {"a","b","c"}, the slot gets "c". Index 0 is never read, because the check
                    // needs a value above 0, and an index past the end of the list throws
                    // ArgumentOutOfRangeException.
                    int selectedValue = Convert.ToInt32(parameter.Value);
                    if (parameter.Default is IList<string> candidates && selectedValue > 0)
                        udfValue = candidates[selectedValue];

                    _udf[index] = udfValue;
                }
            }

            this.Selection = selection;
            // A null callback is replaced with one that always returns true, so later Invoke calls
            // need no null check.
            _progressCallBack = progressCallBack ?? ((a, c, s, ex, d) => { return true; });
        }

        /// <summary>
        /// These converters read reader columns safely: DBNull maps to 0 here, to an empty string
        /// in GetString, to DateTime.MinValue in GetDateTime, to -1 in GetInteger and to 0.0 in
        /// GetDouble. Any other value goes through Convert, which throws if the value cannot be
        /// converted.
        /// </summary>
        static decimal GetDecimal(object value) {
            return (Convert.IsDBNull(value) ? 0 : Convert.ToDecimal(value));
        }

        /// <summary>
        /// Formats a column as text. Decimals get two fixed places in invariant culture, so 12.5
        /// gives "12.50". Dates become yyyy-MM-dd, so the time part is dropped. Other values go
        /// through Convert.ToString, and DBNull gives an empty string.
        /// </summary>
        static string GetUDF(object value) {
            string str = string.Empty;

            if (!Convert.IsDBNull(value)) {
                if (value is decimal) str = Convert.ToDecimal(value).ToString("F2", CultureInfo.InvariantCulture);
                else if (value is DateTime) str = Convert.ToDateTime(value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                else str = Convert.ToString(value);
            }

            return str;
        }

        /// <summary>
        /// The result is already trimmed, so the extra Trim calls made by callers do not change it.
        /// </summary>
        static string GetString(object value) {
            return (Convert.IsDBNull(value) ? string.Empty : Convert.ToString(value).Trim());
        }

        static DateTime GetDateTime(object value) {
            return (Convert.IsDBNull(value) ? DateTime.MinValue : Convert.ToDateTime(value));
        }

        /// <summary>
        /// The -1 for DBNull matters downstream: JulianToDateTime maps it to 1 January of year 1,
        /// and fiscal period or year fields receive -1 directly.
        /// </summary>
        static int GetInteger(object value) {
            return (Convert.IsDBNull(value) ? -1 : Convert.ToInt32(value));
        }

        static double GetDouble(object value) {
            return (Convert.IsDBNull(value) ? 0.0 : Convert.ToDouble(value));
        }

        /// <summary>
        /// Wraps the string form of any value in single quotes, so 5 gives '5' and null gives ''.
        /// </summary>
        static string SingleQuotes<T>(T value) {
            return "'" + value + "'";
        }

        /// <summary>
        /// Builds the account ID from MCU, object and subsidiary, as the accountStructure parameter
        /// chooses. Take mcu "100", obj "1110", sub "X". Structure "0" gives "1110.X", "1" gives
        /// "100.1110.X", "2" gives "100.1110", and "3" gives "1110". Any other value keeps obj
        /// alone. The entries and the ledger accounts both use it, so their IDs match.
        /// </summary>
        static string AccountID(string accountStructure, string mcu, string obj, string sub) {
            // Starting from obj means any unrecognised structure value falls through the switch
            // with obj alone.
            var account = obj;
            switch (accountStructure) {
                case "0":
                    // An empty subsidiary adds no trailing dot, so obj "1110" with sub "" gives
                    // "1110".
                    account = (sub.Length == 0 ? obj : obj + '.' + sub);
                    break;
                case "1":
                    account = (sub.Length == 0 ? mcu + '.' + obj : mcu + '.' + obj + '.' + sub);
                    break;
                case "2":
                    // This structure drops the subsidiary even when it is set, so accounts that
                    // differ only in subsidiary share one ID. An empty object leaves the bare
                    // business unit.
                    account = (obj.Length == 0 ? mcu : mcu + '.' + obj);
                    break;
                case "3":
                    account = obj;
                    break;
            }
            return account;
        }

        /// <summary>
        /// Yields the opening-balance lines first when the selection asks for them, then every
        /// posted line in the selected period range. Along the way it records journals, preparers,
        /// dimension values and tax code keys for the readers that follow.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntries() {
            // The direct cast throws InvalidCastException when the company is of another type;
            // only a wrong connection type gets the component's own error.
            var c = (JDECompany)Selection.Company;

            var cnn = c.Connection as JDEConnection;
            if (cnn == null) {
                throw new JDEdwardsException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION, Properties.Resources.EXCEPTION_ID_COMPANY_READER, c.Connection.ToString());
            }

            // The leading-ledger value goes into both the opening-balance query and the entry
            // query.
            IParameter ledgerParameter = Parameter.Find(Selection.Parameters, "gl.leadingledger");
            var leadingLedger = ledgerParameter.Value.ToString();

            // The connection's accountStructure parameter decides how AccountID joins business
            // unit, object and subsidiary for every line read below.
            var accountStructure = Parameter.Find(cnn.Parameters, "accountStructure").Value.ToString();

            // Copies the dimension field names found at positions 1 to SupplierInvoiceNumber of
            // _DimensionFieldName into _dimensions, starting at slot 0; position 0 is skipped.
            // Array.IndexOf returns the first match, so a name listed twice is placed by its first
            // position.
            int dim = 0;
            foreach (string d in JDECompany._DimensionFieldName) {
                int index = Array.IndexOf(JDECompany._DimensionFieldName, d);
                if (index > 0 && index <= Convert.ToInt32(JDE_Dimension.SupplierInvoiceNumber)) {
                    _dimensions[dim] = d;
                    dim++;
                }
            }

            if (Selection.General.ImportOpeningBalance) {
                // Opening balances use their own connection, which closes when this using block
                // ends and before the connection for the posted lines opens.
                using (var con = DatabaseReader.ConnectionFactory(cnn.Connector, cnn.ConnectionString)) {
                    try {
                        con.Open();
                    } catch (Exception ex) {
                        throw new JDEdwardsException(Properties.Resources.MSG_SQL_CONNECT_ERROR, ex, cnn.ConnectionString);
                    }

                    // The begin-balance query gets only the prior-year column, with "0" as its
                    // names counterpart.
                    string objectAccountPlanningYear = "T1.GBAPYC";
                    string obectAccountPlanningYearNames = "0";

                    string objectAccountAmountsBefore = "T1.GBAPYC";
                    string objectAccountAmountsBeforeNames = "0";
                    DbCommand cmd;
                    DbDataReader rdr;
                    try {
                        cmd = con.CreateCommand();
                        cmd.CommandTimeout = 10000;
                        // The scalar from GetKGOBJ.sql is passed as currentPeriodNames into each
                        // of the three queries built below.
                        cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(cnn.Connector, "GetKGOBJ.sql"), cnn.TablePrefix);
                    } catch (Exception ex) {
                        throw new JDEdwardsException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, ex, con.ToString());
                    }

                    string currentPeriodNames;
                    try {
                        // Convert.ToString turns a null or DBNull result into an empty string
                        // rather than throwing.
                        currentPeriodNames = Convert.ToString(cmd.ExecuteScalar());
                    } catch (Exception ex) {
                        throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.ToString());
                    }

                    // Adds one monthly column for each period before the first selected period.
                    // With period 4 the sum becomes T1.GBAPYC+T1.GBAN01+T1.GBAN02+T1.GBAN03, and
                    // the names version becomes 0+T1.GBAN01+T1.GBAN02+T1.GBAN03. Period 1 adds
                    // nothing.
                    for (int p = 1; p < Selection.General.YearPeriodFirst.Period; p++) {
                        objectAccountAmountsBefore += string.Format("+T1.GBAN{0:D02}", p);
                        objectAccountAmountsBeforeNames += string.Format("+T1.GBAN{0:D02}", p);
                    }

                    // Years enter the queries as two digits, so 2024 gives 24. The begin query
                    // uses the last selected year, and the ending query uses the first.
                    string cmdText1 = string.Format(QueryResourceReader.GetQueryResource(cnn.Connector, "BeginBalance.sql"),
                    objectAccountPlanningYear, obectAccountPlanningYearNames, cnn.TablePrefix, Selection.Company.ID, leadingLedger, Selection.General.YearPeriodLast.Year - 2000, currentPeriodNames);

                    string cmdText2 = string.Format(QueryResourceReader.GetQueryResource(cnn.Connector, "EndingBalance.sql"),
                        objectAccountAmountsBefore, objectAccountAmountsBeforeNames, cnn.TablePrefix, Selection.Company.ID, leadingLedger, Selection.General.YearPeriodFirst.Year - 2000, currentPeriodNames);

                    cmd.CommandTimeout = 0;
                    // The two query texts are embedded as arguments {1} and {2} of the outer
                    // query. A timeout of 0, set just above, lets the command run without a time
                    // limit.
                    cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(cnn.Connector, "JournalEntriesBeginBalance.sql"), cnn.TablePrefix, cmdText1, cmdText2, Selection.Company.ID, currentPeriodNames);

                    try {
                        rdr = cmd.ExecuteReader();
                    } catch (Exception ex) {
                        throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.ToString());
                    }

                    while (rdr.Read()) {
                        decimal debitAmount = 0;
                        decimal creditAmount = 0;
                        string account = string.Empty;

                        try {
                            var mcu = GetString(rdr["GMMCU"]).Trim();
                            var obj = GetString(rdr["GMOBJ"]).Trim();
                            var sub = GetString(rdr["GMSUB"]).Trim();
                            account = AccountID(accountStructure, mcu, obj, sub);

                            // BeginAmount is divided by 100 and split by sign, so 12345 gives a
                            // debit of 123.45 and -12345 gives a credit of 123.45.
                            if (GetDecimal(rdr["BeginAmount"]) / 100L < 0) {
                                creditAmount = GetDecimal(rdr["BeginAmount"]) / 100L * -1;
                            } else {
                                debitAmount = (GetDecimal(rdr["BeginAmount"]) / 100L);
                            }
                        } catch (JDEdwardsException) {
                            throw;
                        } catch (Exception ex) {
                            throw new JDEdwardsException(Properties.Resources.MSG_GET_FIELD_ERROR, ex, cmd.ToString());
                        }

                        // Each balance line becomes a period 0 entry in the first selected year,
                        // dated on the opening-balance date. It goes into the TALDAVIA journal
                        // that ReadJournals yields first.
                        var entry = new JournalEntry();
                        entry.LedgerAccountID = account;
                        entry.Description = string.Format("Reconstructed opening balance ({0})", Selection.General.YearPeriodFirst.Year);
                        entry.FinancialPeriod = 0;
                        entry.FinancialYear = Selection.General.YearPeriodFirst.Year;
                        entry.DebitAmount = (debitAmount);
                        entry.CreditAmount = (creditAmount);
                        entry.JournalID = "TALDAVIA";
                        entry.EntryDate = Selection.General.DateOpeningBalance.Date;
                        entry.EffectiveDate = Selection.General.DateOpeningBalance.Date;
                        entry.DocumentDate = Selection.General.DateOpeningBalance.Date;

                        // An account whose balance is exactly zero produces no entry.
                        if (debitAmount != 0M || creditAmount != 0)
                            yield return entry;
                    }

                    rdr.Dispose();
                    cmd.Dispose();
                }
            }

            // The posted lines use a fresh connection, whether or not the opening balances ran.
            using (var con = DatabaseReader.ConnectionFactory(cnn.Connector, cnn.ConnectionString)) {
                try {
                    con.Open();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_SQL_CONNECT_ERROR, ex, cnn.ConnectionString);
                }

                // journal carries the last non-empty journal code within one document, and
                // previousID holds the document number that code belongs to.
                string journal = null, previousID = null;
                var dimensionField = string.Empty;
                string dimensionFilter = string.Empty;
                string supplierTaxCode = string.Empty;
                string customerTaxCode = string.Empty;

                DbCommand cmd;
                DbDataReader rdr;
                try {
                    // CreatePeriodFilter supplies the fiscal-year and period condition, inserted
                    // as argument {2} of JournalEntries.sql.
                    dimensionFilter = CreatePeriodFilter(this.Selection);

                    // Builds one select-list item per dimension, such as ",<name> AS DIM1"
                    // followed by a newline, so each row exposes DIM1 to DIMn. Each matching
                    // dimensionsArray slot is reset to an empty set. The enum value n must not
                    // exceed 8, the array's length.
                    for (int i = 1; i <= Convert.ToInt32(JDE_Dimension.SupplierInvoiceNumber); i++) {
                        dimensionField += "," + _dimensions[i - 1] + " AS DIM" + i + "\n";
                        dimensionsArray[(i - 1)] = new Dictionary<string, string>();
                    }

                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 10000;
                    cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(cnn.Connector, "JournalEntries.sql"),
                        cnn.TablePrefix, Selection.Company.ID, dimensionFilter, dimensionField, leadingLedger);
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, ex, con.ToString());
                }

                try {
                    rdr = cmd.ExecuteReader();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.ToString());
                }

                while (rdr.Read()) {
                    var entry = new JournalEntry();
                    try {
                        int fiscalPeriod = 0, fiscalYear = 0;
                        decimal debitAmount = 0, creditAmount = 0;
                        string creditorID = string.Empty, debtorID = string.Empty;

                        // The business unit, object and subsidiary columns of the line feed
                        // AccountID exactly as the ledger account rows do, so line and account IDs
                        // match under the same structure.
                        var mcu = GetString(rdr["GLMCU"]).Trim();
                        var obj = GetString(rdr["GLOBJ"]).Trim();
                        var sub = GetString(rdr["GLSUB"]).Trim();

                        var account = AccountID(accountStructure, mcu, obj, sub);

                        // Structures 1 and 2 include the business unit, so IDs can grow long. An
                        // ID over 25 characters is reported through the callback as a warning, and
                        // the entry is still yielded.
                        if (!accountWarningGiven && account.Length > 25)
                            _progressCallBack.Invoke(0, 0, "Warning : " + account + " exceeds 25 positions ! - action required!", null, false);

                        // The remark column GLEXR is preferred; when it is empty, the description
                        // falls back to GLEXA.
                        var description = GetString(rdr["GLEXR"]).Trim();
                        if (string.IsNullOrEmpty(description)) {
                            description = GetString(rdr["GLEXA"]).Trim();
                        }

                        // Fiscal years are stored as two digits, so 24 becomes 2024. A null column
                        // gives -1 and therefore 1999.
                        fiscalYear = 2000 + GetInteger(rdr["FiscalYear"]);
                        fiscalPeriod = GetInteger(rdr["FiscalPeriod"]);

                        // Uses the same division by 100 and sign split as the opening balances;
                        // the amount column is read again for each use.
                        if (GetDecimal(rdr["Amount"]) / 100L < 0) {
                            creditAmount = (GetDecimal(rdr["Amount"]) / 100L) * -1;
                        } else {
                            debitAmount = (GetDecimal(rdr["Amount"]) / 100L);
                        }

                        // "V" sets the creditor and "C" the debtor; any other non-empty type sets
                        // neither. Their tax code keys are recorded once each for ReadTaxCodes.
                        if (!string.IsNullOrEmpty(GetString(rdr["CustSupType"]).Trim())) {
                            if (GetString(rdr["CustSupType"]).Trim() == "V") {
                                creditorID = GetString(rdr["CustSupNumber"]).Trim();
                                // The key is PT plus the line's VAT code, so a code of 5 gives
                                // PT5. The same key from many lines is stored once, because the
                                // indexer overwrites.
                                supplierTaxCode = "PT" + GetString(rdr["VATCode"]).Trim();
                                vatCodes[supplierTaxCode] = string.Empty;
                            } else if (GetString(rdr["CustSupType"]).Trim() == "C") {
                                debtorID = GetString(rdr["CustSupNumber"]).Trim();
                                customerTaxCode = "RT" + GetString(rdr["VATCode"]).Trim();
                                vatCodes[customerTaxCode] = string.Empty;
                            }
                        }

                        // Number1 is the document number. Consecutive lines with the same number
                        // form one document for the journal carry-over below.
                        entry.ID = GetString(rdr["Number1"]).Trim();
                        entry.LedgerAccountID = account;
                        entry.Description = description;
                        entry.FinancialPeriod = fiscalPeriod;
                        entry.FinancialYear = fiscalYear;
                        entry.DebitAmount = debitAmount;
                        entry.CreditAmount = creditAmount;
                        entry.CreditorID = creditorID;
                        entry.DebtorID = debtorID;
                        entry.JournalID = GetString(rdr["Source"]).Trim();
                        // Dates arrive as packed year and day-of-year integers and are converted
                        // by JulianToDateTime. A null column gives 1 January of year 1.
                        entry.EntryDate = JulianToDateTime(GetInteger(rdr["EntryDate"]));
                        entry.UserID = GetString(rdr["Preparer"]).Trim();
                        entry.EffectiveDate = JulianToDateTime(GetInteger(rdr["EffectiveDate"]));
                        // The document date falls back to the effective date when the invoice date
                        // is 0, negative or null.
                        entry.DocumentDate = JulianToDateTime((GetInteger(rdr["InvoiceDate"]) < 1 ? GetInteger(rdr["EffectiveDate"]) : GetInteger(rdr["invoiceDate"])));

                        // The first row seeds the carried journal and document number, even when
                        // its own journal code is empty.
                        if (journal == null) {
                            journal = entry.JournalID;
                            previousID = entry.ID;
                        }

                        // A new document number resets the carried journal to "AE", so a document
                        // whose lines all lack a code lands in AE. Example: document 1 with codes
                        // GJ and then empty, followed by document 2 with an empty code, gives the
                        // lines GJ, GJ and AE.
                        if (previousID != entry.ID) {
                            journal = "AE";
                            previousID = entry.ID;
                        }

                        if (!string.IsNullOrEmpty(entry.JournalID)) {
                            journal = entry.JournalID;
                        } else {
                            entry.JournalID = journal;
                        }

                        // Every distinct journal code seen, including AE, is kept so that
                        // ReadJournals can filter the journal table.
                        if (!string.IsNullOrEmpty(entry.JournalID) && !journals.ContainsKey(entry.JournalID))
                            journals.Add(entry.JournalID, entry.JournalID);

                        // Every distinct non-empty preparer becomes a user for ReadUsers.
                        if (!string.IsNullOrEmpty(GetString(rdr["Preparer"]).Trim()) && !users.ContainsKey(GetString(rdr["Preparer"]).Trim()))
                            users.Add(GetString(rdr["Preparer"]).Trim(), string.Empty);

                        // Walks _dimensions by position; the position plus one is the dimension
                        // number. Only numbers up to SupplierInvoiceNumber are read from the DIMn
                        // columns, and the dimension's ID is the enum name for that number.
                        foreach (string dm in this._dimensions) {
                            var dimension = Array.IndexOf(this._dimensions, dm) + 1;
                            if (dimension <= Convert.ToInt32(JDE_Dimension.SupplierInvoiceNumber)) {
                                var id = ((JDE_Dimension)dimension).ToString();
                                // A value of eight zeros is stored on the entry as empty. The set
                                // in dimensionsArray gets the trimmed value whenever the column is
                                // non-empty.
                                var value = GetString(rdr["DIM" + dimension]);
                                entry.Dimensions.Add(new JournalEntryDimension {
                                    Dimension = dimension,
                                    Description = "Global Dimension " + dimension + " Code",
                                    Value = (value == "00000000" ? string.Empty : value),
                                    ID = id
                                });

                                if (!string.IsNullOrEmpty(value) && !dimensionsArray[dimension - 1].ContainsKey(value.Trim()))
                                    dimensionsArray[dimension - 1].Add(value.Trim(), string.Empty);
                            }
                        }

                    } catch (JDEdwardsException) {
                        // Errors already of the component's own type pass through unchanged; any
                        // other failure while reading the row is wrapped once, with the command's
                        // details.
                        throw;
                    } catch (Exception ex) {
                        throw new JDEdwardsException(Properties.Resources.MSG_GET_FIELD_ERROR, ex, cmd.ToString());
                    }

                    // The entry is yielded only after the shared dictionaries have been updated
                    // for its row. A consumer that stops early therefore leaves them holding only
                    // the rows read so far.
                    yield return entry;
                }

                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Looks up each collected tax code key by running Vatcodes.sql once per key on one command
        /// and connection, and yields a tax code for each row returned.
        /// </summary>
        public IEnumerable<TaxCode> ReadTaxCodes() {
            var c = (JDECompany)Selection.Company;
            var cnn = c.Connection as JDEConnection;
            if (cnn == null) {
                throw new JDEdwardsException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION, Properties.Resources.EXCEPTION_ID_COMPANY_READER, c.Description);
            }

            var accountStructure = Parameter.Find(cnn.Parameters, "accountStructure").Value.ToString();

            using (var con = DatabaseReader.ConnectionFactory(cnn.Connector, cnn.ConnectionString)) {
                try {
                    con.Open();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_SQL_CONNECT_ERROR, ex, cnn.ConnectionString);
                }

                DbCommand cmd;
                try {
                    cmd = con.CreateCommand();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, ex, con.ConnectionString);
                }

                // vatCodes must not change during this loop. Adding keys from a ReadJournalEntries
                // enumeration running at the same time would make this enumeration throw
                // InvalidOperationException.
                foreach (var item in vatCodes) {
                    if (item.Key.Trim() != "PT" || item.Key.Trim() != "RT") {
                        cmd.CommandTimeout = 10000;
                        // The format gets the full key and the key without its two-letter prefix,
                        // so "PT5" also passes "5". A key shorter than two characters throws
                        // ArgumentOutOfRangeException. The keys are those of the entry lines, so
                        // ReadJournalEntries must run first.
                        cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(cnn.Connector, "Vatcodes.sql"), cnn.TablePrefix, item.Key, item.Key.Substring(2), Selection.Company.ID);

                        DbDataReader rdr;
                        try {
                            // The same command runs again with new text for each key; the previous
                            // key's reader is disposed at the end of its loop, before the next
                            // ExecuteReader.
                            rdr = cmd.ExecuteReader();
                        } catch (Exception ex) {
                            throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                        }

                        while (rdr.Read()) {
                            var taxCode = new TaxCode();
                            try {
                                taxCode.ID = GetString(rdr["Number1"]).Trim();
                                taxCode.Description = GetString(rdr["Name1"]).Trim();
                                taxCode.Percentage = GetDouble(rdr["Percentage"]);

                                // The AAI's account is built as the ledger accounts are; without an AAI it stays empty.
                                var obj = GetString(rdr["AccountNumber"]).Trim();
                                var account = obj.Length == 0 ? obj : AccountID(accountStructure, GetString(rdr["KGMCU"]).Trim(), obj, GetString(rdr["KGSUB"]).Trim());
                                // The two-letter prefix picks the side. PT keys, recorded for
                                // vendor lines, set LedgerAccountReceivable; every other key, such
                                // as the RT keys of customer lines, sets LedgerAccountPayable.
                                string err = item.Key.Substring(0, 2);
                                switch (err) {
                                    case "PT":
                                        taxCode.LedgerAccountReceivable = account;
                                        break;

                                    default:
                                        taxCode.LedgerAccountPayable = account;
                                        break;
                                }
                            } catch (JDEdwardsException) {
                                throw;
                            } catch (Exception ex) {
                                throw new JDEdwardsException(Properties.Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                            }

                            // One key yields as many tax codes as its query returns rows, so a key
                            // can give none or several.
                            yield return taxCode;
                        }

                        rdr.Dispose();
                    }
                }
                // The command serves every key, so it is disposed only after the last one.
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields each distinct value recorded for dimensions 1 to SupplierInvoiceNumber, dimension
        /// by dimension, using the value as ID, description and value. Before ReadJournalEntries
        /// has created the slots, slot 0 is null and the foreach throws NullReferenceException.
        /// </summary>
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions() {
            for (int i = 0; i <= Convert.ToInt32(JDE_Dimension.SupplierInvoiceNumber) - 1; i++) {
                foreach (var item in dimensionsArray[i]) {
                    yield return new JournalEntryDimension {
                        Description = item.Key,
                        Dimension = (i + 1),
                        ID = item.Key,
                        Value = item.Key
                    };
                }
            }
        }

        /// <summary>
        /// Yields a fixed journal for the reconstructed opening balance, then those rows of
        /// Journals.sql whose code appears in journals.
        /// </summary>
        public IEnumerable<Journal> ReadJournals() {
            var c = (JDECompany)Selection.Company;
            var cnn = c.Connection as JDEConnection;
            if (cnn == null) {
                throw new JDEdwardsException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION, Properties.Resources.EXCEPTION_ID_COMPANY_READER, c.Description);
            }

            // This journal is yielded before any connection opens, so it comes out even if the
            // query fails later. Its ID matches the opening-balance entries.
            yield return new Journal {
                Description = string.Format("Reconstructed opening balance ({0})", Selection.General.YearPeriodFirst.Year),
                ID = "TALDAVIA",
                Type = JournalType.General
            };

            using (var con = DatabaseReader.ConnectionFactory(cnn.Connector, cnn.ConnectionString)) {
                try {
                    con.Open();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_SQL_CONNECT_ERROR, ex, cnn.ConnectionString);
                }

                DbCommand cmd;
                try {
                    cmd = con.CreateCommand();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, ex, con.ConnectionString);
                }

                cmd.CommandTimeout = 10000;
                // Journals.sql receives only the table prefix and no company ID; the filter below
                // keeps the journals that entry lines used.
                cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(cnn.Connector, "Journals.sql"), cnn.TablePrefix);

                DbDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                }

                while (rdr.Read()) {
                    var journal = new Journal();
                    try {
                        journal.ID = GetString(rdr["drky"]).Trim();
                        // Codes are compared after trimming, and a journal that no entry line used
                        // is skipped. The fixed TALDAVIA journal is not in journals and comes out
                        // only through the yield above.
                        if (!journals.ContainsKey(journal.ID.Trim()))
                            continue;
                        journal.Description = GetString(rdr["drdl01"]).Trim();
                        journal.Type = JournalType.General;
                    } catch (JDEdwardsException) {
                        throw;
                    } catch (Exception ex) {
                        throw new JDEdwardsException(Properties.Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }

                    yield return journal;
                }

                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields one ledger account per distinct ID built by AccountID from the rows of
        /// LedgerAccounts.sql.
        /// </summary>
        public IEnumerable<LedgerAccount> ReadLedgerAccounts() {
            var c = (JDECompany)Selection.Company;
            var cnn = c.Connection as JDEConnection;
            if (cnn == null) {
                throw new JDEdwardsException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION, Properties.Resources.EXCEPTION_ID_COMPANY_READER, c.Description);
            }

            IParameter ledgerParameter = Parameter.Find(Selection.Parameters, "gl.leadingledger");
            var leadingLedger = ledgerParameter.Value.ToString();

            var accountStructure = Parameter.Find(cnn.Parameters, "accountStructure").Value.ToString();

            using (var con = DatabaseReader.ConnectionFactory(cnn.Connector, cnn.ConnectionString)) {
                try {
                    con.Open();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_SQL_CONNECT_ERROR, ex, cnn.ConnectionString);
                }

                // The account outline is read first on the same connection. Its reader and command
                // are disposed inside GetAccountClassList before this method creates its own
                // command.
                List<JDEAccount> acc = GetAccountClassList(con, cnn.TablePrefix, Selection);
                // Under structures 0, 2 and 3 rows of other business units or subsidiaries can give
                // the same code; only the first row of each code is yielded.
                var numbers = new HashSet<string>();

                DbCommand cmd;
                try {
                    cmd = con.CreateCommand();

                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, ex, con.ConnectionString);
                }
                string currentPeriodNames = string.Empty;
                try {
                    cmd.CommandTimeout = 10000;
                    // The same GetKGOBJ.sql scalar as in the opening balances feeds argument {4}
                    // of LedgerAccounts.sql; arguments {1} and {2} are passed empty.
                    cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(cnn.Connector, "GetKGOBJ.sql"), cnn.TablePrefix);
                    currentPeriodNames = Convert.ToString(cmd.ExecuteScalar());
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                }

                cmd.CommandTimeout = 0;
                cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(cnn.Connector, "LedgerAccounts.sql"), cnn.TablePrefix, "", "", Selection.Company.ID, currentPeriodNames);
               
                DbDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                }

                while (rdr.Read()) {
                    var a = new LedgerAccount();
                    string number = string.Empty;
                    try {

                        
                        var mcu = GetString(rdr["GMMCU"]).Trim();
                        var obj = GetString(rdr["GMOBJ"]).Trim();
                        // Rows without an object account are skipped before any ID is built, so
                        // they never enter numbers.
                        if (obj.Length == 0)
                            continue;
                        var sub = GetString(rdr["GMSUB"]).Trim();

                        number = AccountID(accountStructure, mcu, obj, sub);
                        if (!numbers.Add(number))
                            continue;

                        JDEAccount ac = acc.Find(
                                a2 => a2.Number.Equals(number, StringComparison.OrdinalIgnoreCase)
                            );

                        // Type "B" marks a balance sheet account; every other value, including
                        // empty, gives an income statement account.
                        LedgerAccountType type = (GetString(rdr["Type"]) == "B" ?
                                                    LedgerAccountType.BalanceSheet
                                                    : LedgerAccountType.IncomeStatement);

                       
                        // The same 25-character warning as for entry lines, raised for each long
                        // account ID.
                        if (!accountWarningGiven && number.Length > 25)
                           _progressCallBack.Invoke(0, 0, "Warning : " + number + " exceeds 25 positions ! - action required!", null, false);

                        a.ID = number;
                        a.Description = GetString(rdr["Name"]).Trim();
                        a.Type = (type == LedgerAccountType.BalanceSheet ?
                                    LedgerAccountType.BalanceSheet
                                    : LedgerAccountType.IncomeStatement);
                    } catch (JDEdwardsException) {
                        throw;
                    } catch (Exception ex) {
                        throw new JDEdwardsException(Properties.Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return a;
                }

                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields one debtor per Debtors.sql row, joining address and telephone from two columns
        /// each.
        /// </summary>
        public IEnumerable<Debtor> ReadDebtors() {
            string telephoneNumber = string.Empty;

            var c = (JDECompany)Selection.Company;
            var cnn = c.Connection as JDEConnection;
            if (cnn == null) {
                throw new JDEdwardsException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION, Properties.Resources.EXCEPTION_ID_COMPANY_READER, c.Description);
            }

            using (var con = DatabaseReader.ConnectionFactory(cnn.Connector, cnn.ConnectionString)) {
                try {
                    con.Open();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_SQL_CONNECT_ERROR, ex, cnn.ConnectionString);
                }

                DbCommand cmd;
                try {
                    cmd = con.CreateCommand();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, ex, con.ConnectionString);
                }
                cmd.CommandTimeout = 10000;
                cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(cnn.Connector, "Debtors.sql"), cnn.TablePrefix, Selection.Company.ID, "");

                DbDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                }

                while (rdr.Read()) {
                    var debtor = new Debtor();
                    try {
                        string telephoneNr1 = GetString(rdr["Telephone1"]).Trim();
                        string telephoneNr2 = GetString(rdr["Telephone2"]).Trim();
                        // Two numbers are joined with a hyphen, so "123" and "456" give "123-456";
                        // an empty first number leaves just the second.
                        telephoneNumber = (telephoneNr1.Length != 0 ? telephoneNr1 + '-' + telephoneNr2 : telephoneNr2 + "");

                        // The second address line is appended after a comma only when it is
                        // non-empty, so "Main St 1" and "Unit 4" give "Main St 1, Unit 4".
                        string address = (GetString(rdr["Addr2"]).Trim().Length != 0 ? GetString(rdr["Addr1"]).Trim() + ", " + GetString(rdr["Addr2"]).Trim() : GetString(rdr["Addr1"]).Trim() + "");

                        debtor.ID = GetString(rdr["Number1"]).Trim();
                        debtor.CompanyName = GetString(rdr["Name1"]).Trim();
                        debtor.StreetAddress = new Address() {
                            Street = address,
                            PostalCode = GetString(rdr["PostalCode"]).Trim(),
                            City = GetString(rdr["City"]).Trim(),
                            Country = GetString(rdr["Country"]).Trim()
                        };
                        debtor.Telephone = telephoneNumber;
                        debtor.Email = GetString(rdr["EMail"]).Trim();
                        debtor.VATNumber = GetString(rdr["VATNumber"]).Trim();
                        debtor.TermsOfPayment = GetString(rdr["PaymentTerms"]).Trim();
                    } catch (JDEdwardsException) {
                        throw;
                    } catch (Exception ex) {
                        throw new JDEdwardsException(Properties.Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return debtor;
                }

                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields customer ledger entries for the whole calendar year of the first selected period,
        /// not just the selected periods, and collects their employee codes as users.
        /// </summary>
        public IEnumerable<DebtorEntry> ReadDebtorEntries() {
            int year = Selection.General.YearPeriodFirst.Year;
            DateTime startDate = new DateTime(year, 1, 1);
            // Both bounds are formatted for the connector by DateFormat.CorrectDateFormat before
            // they go into the query.
            DateTime endDate = new DateTime(year, 12, 31);

            var c = (JDECompany)Selection.Company;
            var cnn = c.Connection as JDEConnection;
            if (cnn == null) {
                throw new JDEdwardsException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION, Properties.Resources.EXCEPTION_ID_COMPANY_READER, c.Description);
            }

            using (var con = DatabaseReader.ConnectionFactory(cnn.Connector, cnn.ConnectionString)) {
                try {
                    con.Open();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_SQL_CONNECT_ERROR, ex, cnn.ConnectionString);
                }

                DbCommand cmd;
                try {
                    cmd = con.CreateCommand();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, ex, con.ConnectionString);
                }
                cmd.CommandTimeout = 10000;
                cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(this.Selection.Company.Connection.Connector, "Debtor entries.sql"), cnn.TablePrefix, Selection.Company.ID, DateFormat.CorrectDateFormat(cnn.Connector, startDate), DateFormat.CorrectDateFormat(cnn.Connector, endDate));

                DbDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                }

                while (rdr.Read()) {
                    var entry = new DebtorEntry();
                    try {
                        // Only "I" is an invoice; every other entry type, including empty, becomes
                        // a credit note.
                        CreditorDebtorEntryType type = (GetString(rdr["EntryType"]) == "I" ?
                                                            CreditorDebtorEntryType.Invoice
                                                            : CreditorDebtorEntryType.CreditNote);

                        // These text columns are taken untrimmed; only the user key collected
                        // below is trimmed.
                        entry.DebtorID = GetString(rdr["CustomerCode"]);
                        entry.Description = GetString(rdr["TextDescription"]);
                        entry.DueDate = JulianToDateTime(GetInteger(rdr["DueDate"]));
                        entry.EntryDate = JulianToDateTime(GetInteger(rdr["EntryDate"]));
                        entry.FinancialPeriod = GetInteger(rdr["FinancialPeriod"]);
                        entry.FinancialYear = GetInteger(rdr["FinancialYear"]);
                        entry.InvoiceDate = JulianToDateTime(GetInteger(rdr["InvoiceDate"]));
                        entry.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
                        entry.JournalID = GetString(rdr["JournalCode"]);
                        // Amounts are divided by 100 as the ledger lines are, so 10000 gives
                        // 100.00.
                        entry.NettAmount = GetDecimal(rdr["NettAmount"]) / 100L;
                        entry.ReductionAmount = GetDecimal(rdr["ReductionAmount"]) / 100L;
                        entry.Reference = GetString(rdr["Reference"]);
                        entry.TotalAmount = GetDecimal(rdr["TotalAmount"]) / 100L;
                        entry.Type = type;
                        entry.UserID = GetString(rdr["EmployeeCode"]);
                        entry.VatAmount = GetDecimal(rdr["VATamount"]) / 100L;

                        string UserID = GetString(rdr["EmployeeCode"]).Trim();
                        // The trimmed employee code is added once for ReadUsers, while the entry's
                        // UserID keeps the untrimmed value.
                        if (!string.IsNullOrEmpty(UserID) && !users.ContainsKey(UserID))
                            users.Add(UserID, string.Empty);
                    } catch (JDEdwardsException) {
                        throw;
                    } catch (Exception ex) {
                        throw new JDEdwardsException(Properties.Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return entry;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// No periods are read, so the iterator yields nothing; ReadUserGroups below behaves the
        /// same way.
        /// </summary>
        public IEnumerable<Period> ReadPeriods() {
            yield break;
        }

        /// <summary>
        /// Yields each collected user code as both ID and name, since no name lookup is made. The
        /// result depends on which entry and open-item readers have been enumerated, and how far.
        /// </summary>
        public IEnumerable<User> ReadUsers() {
            foreach (var item in users) {
                yield return new User { ID = item.Key, Name = item.Key };
            }
        }

        public IEnumerable<UserGroup> ReadUserGroups() {
            yield break;
        }

        /// <summary>
        /// Applies the same telephone, address and field mapping as ReadDebtors to the rows of
        /// Creditors.sql.
        /// </summary>
        public IEnumerable<Creditor> ReadCreditors() {
            string telephoneNumber = string.Empty;
            var c = (JDECompany)Selection.Company;
            var cnn = c.Connection as JDEConnection;
            if (cnn == null) {
                throw new JDEdwardsException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION, Properties.Resources.EXCEPTION_ID_COMPANY_READER, c.Description);
            }

            using (var con = DatabaseReader.ConnectionFactory(cnn.Connector, cnn.ConnectionString)) {
                try {
                    con.Open();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_SQL_CONNECT_ERROR, ex, cnn.ConnectionString);
                }

                DbCommand cmd;
                try {
                    cmd = con.CreateCommand();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, ex, con.ConnectionString);
                }
                cmd.CommandTimeout = 10000;
                cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(cnn.Connector, "Creditors.sql"), cnn.TablePrefix, Selection.Company.ID, "");

                DbDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                }

                while (rdr.Read()) {
                    var creditor = new Creditor();
                    try {
                        string field1Value = GetString(rdr["Telephone1"]).Trim();
                        string field2Value = GetString(rdr["Telephone2"]).Trim();
                        telephoneNumber = (field1Value.Length != 0 ? field1Value + '-' + field2Value : field2Value + "");
                        string address = (GetString(rdr["Addr2"]).Trim().Length != 0 ? GetString(rdr["Addr1"]).Trim() + ", " + GetString(rdr["Addr2"]).Trim() : GetString(rdr["Addr1"]).Trim() + "");

                        creditor.ID = GetString(rdr["Number1"]).Trim();
                        creditor.CompanyName = GetString(rdr["Name1"]).Trim();
                        creditor.StreetAddress = new Address() {
                            Street = address,
                            PostalCode = GetString(rdr["PostalCode"]).Trim(),
                            City = GetString(rdr["City"]).Trim(),
                            Country = GetString(rdr["Country"]).Trim()

                        };
                        creditor.Telephone = telephoneNumber;
                        creditor.Email = GetString(rdr["EMail"]).Trim();
                        creditor.VATNumber = GetString(rdr["VATNumber"]).Trim();
                        creditor.TermsOfPayment = GetString(rdr["PaymentTerms"]).Trim();

                    } catch (JDEdwardsException) {
                        throw;
                    } catch (Exception ex) {
                        throw new JDEdwardsException(Properties.Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return creditor;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Mirrors ReadDebtorEntries for supplier entries, with the same calendar-year bounds,
        /// entry type rule, scaling and user collection. The creditor ID comes from the
        /// CustomerCode column.
        /// </summary>
        public IEnumerable<CreditorEntry> ReadCreditorEntries() {
            int year = Selection.General.YearPeriodFirst.Year;
            DateTime startDate = new DateTime(year, 1, 1);
            DateTime endDate = new DateTime(year, 12, 31);

            var c = (JDECompany)Selection.Company;
            var cnn = c.Connection as JDEConnection;
            if (cnn == null) {
                throw new JDEdwardsException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION, Properties.Resources.EXCEPTION_ID_COMPANY_READER, c.Description);
            }

            using (var con = DatabaseReader.ConnectionFactory(cnn.Connector, cnn.ConnectionString)) {
                try {
                    con.Open();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_SQL_CONNECT_ERROR, ex, cnn.ConnectionString);
                }

                DbCommand cmd;
                try {
                    cmd = con.CreateCommand();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, ex, con.ConnectionString);
                }
                cmd.CommandTimeout = 10000;
                cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(this.Selection.Company.Connection.Connector, "Creditor entries.sql"), cnn.TablePrefix, Selection.Company.ID, DateFormat.CorrectDateFormat(cnn.Connector, startDate), DateFormat.CorrectDateFormat(cnn.Connector, endDate));

                DbDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                }

                while (rdr.Read()) {
                    var entry = new CreditorEntry();
                    try {
                        CreditorDebtorEntryType type = (GetString(rdr["EntryType"]) == "I" ?
                                                            CreditorDebtorEntryType.Invoice
                                                            : CreditorDebtorEntryType.CreditNote);

                        entry.CreditorID = GetString(rdr["CustomerCode"]);
                        entry.Description = GetString(rdr["TextDescription"]);
                        entry.DueDate = JulianToDateTime(GetInteger(rdr["DueDate"]));
                        entry.EntryDate = JulianToDateTime(GetInteger(rdr["EntryDate"]));
                        entry.FinancialPeriod = GetInteger(rdr["FinancialPeriod"]);
                        entry.FinancialYear = GetInteger(rdr["FinancialYear"]);
                        entry.InvoiceDate = JulianToDateTime(GetInteger(rdr["InvoiceDate"]));
                        entry.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
                        entry.JournalID = GetString(rdr["JournalCode"]);
                        entry.NettAmount = GetDecimal(rdr["NettAmount"]) / 100L;
                        entry.ReductionAmount = GetDecimal(rdr["ReductionAmount"]) / 100L;
                        entry.Reference = GetString(rdr["Reference"]);
                        entry.TotalAmount = GetDecimal(rdr["TotalAmount"]) / 100L;
                        entry.Type = type;
                        entry.UserID = GetString(rdr["EmployeeCode"]);
                        entry.VatAmount = GetDecimal(rdr["VATamount"]) / 100L;

                        string UserID = GetString(rdr["EmployeeCode"]).Trim();
                        if (!string.IsNullOrEmpty(UserID) && !users.ContainsKey(UserID))
                            users.Add(UserID, string.Empty);
                    } catch (JDEdwardsException) {
                        throw;
                    } catch (Exception ex) {
                        throw new JDEdwardsException(Properties.Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return entry;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Yields open customer items as of DateAPAR from AccountsReceivable.sql and collects their
        /// employee codes as users.
        /// </summary>
        public IEnumerable<AccountReceivable> ReadAccountsReceivable() {
            var c = (JDECompany)Selection.Company;
            var cnn = (JDEConnection)c.Connection;

            string telephoneNumber = string.Empty;
            var cn = c.Connection as JDEConnection;
            if (cn == null) {
                throw new JDEdwardsException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION, Properties.Resources.EXCEPTION_ID_COMPANY_READER, c.Description);
            }

            using (var con = DatabaseReader.ConnectionFactory(cn.Connector, cn.ConnectionString)) {
                try {
                    con.Open();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_SQL_CONNECT_ERROR, ex, cn.ConnectionString);
                }

                DbCommand cmd;
                try {
                    cmd = con.CreateCommand();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, ex, con.ConnectionString);
                }
                cmd.CommandTimeout = 10000;
                // DateAPAR is formatted for the connector and passed as argument {2}; the fourth
                // argument is passed empty.
                cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(cnn.Connector, "AccountsReceivable.sql"), cnn.TablePrefix, Selection.Company.ID, DateFormat.CorrectDateFormat(cnn.Connector,Selection.General.DateAPAR), "");

                DbDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                }

                while (rdr.Read()) {
                    var pR = new AccountReceivable();
                    try {
                        pR.DebtorID = GetString(rdr["AccountNumber"]);
                        pR.Description = GetString(rdr["Reference"]);
                        pR.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
                        pR.InvoiceDate = JulianToDateTime(GetInteger(rdr["DocumentDate"]));
                        pR.InvoiceDueDate = JulianToDateTime(GetInteger(rdr["DueDate"]));
                        // Amounts are used as the query returns them, without the division by 100
                        // applied in the entry readers. The currency VAT amount is set to zero.
                        pR.InvoiceAmount = GetDecimal(rdr["InvoiceAmount"]);
                        pR.InvoiceOpenAmount = GetDecimal(rdr["InvoiceOpenAmount"]);
                        pR.CurrencyCode = GetString(rdr["CurrencyCode"]);
                        pR.CurrencyInvoiceAmount = GetDecimal(rdr["InvoiceAmountCurrency"]);
                        pR.CurrencyInvoiceOpenAmount = GetDecimal(rdr["InvoiceOpenAmountCurrency"]);
                        pR.CurrencyInvoiceVatAmount = decimal.Zero;
                        pR.FinancialPeriod = GetInteger(rdr["FinancialPeriod"]);
                        pR.FinancialYear = GetInteger(rdr["FinancialYear"]);
                        pR.UserID = GetString(rdr["EmployeeCode"]);

                        string UserID = GetString(rdr["EmployeeCode"]).Trim();
                        if (!string.IsNullOrEmpty(UserID) && !users.ContainsKey(UserID))
                            users.Add(UserID, string.Empty);
                    } catch (JDEdwardsException) {
                        throw;
                    } catch (Exception ex) {
                        throw new JDEdwardsException(Properties.Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return pR;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Counterpart of ReadAccountsReceivable for supplier open items from AccountsPayable.sql;
        /// both VAT amounts are set to zero.
        /// </summary>
        public IEnumerable<AccountPayable> ReadAccountsPayable() {
            var c = (JDECompany)Selection.Company;
            var cnn = (JDEConnection)c.Connection;

            string telephoneNumber = string.Empty;
            var cn = c.Connection as JDEConnection;
            if (cn == null) {
                throw new JDEdwardsException(Properties.Resources.MSG_ERROR_CASTING_CONNECTION, Properties.Resources.EXCEPTION_ID_COMPANY_READER, c.Description);
            }

            using (var con = DatabaseReader.ConnectionFactory(cn.Connector, cn.ConnectionString)) {
                try {
                    con.Open();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_SQL_CONNECT_ERROR, ex, cn.ConnectionString);
                }

                DbCommand cmd;
                try {
                    cmd = con.CreateCommand();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, ex, con.ConnectionString);
                }
                cmd.CommandTimeout = 10000;
                cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(cnn.Connector, "AccountsPayable.sql"), cnn.TablePrefix, Selection.Company.ID, DateFormat.CorrectDateFormat(cnn.Connector,Selection.General.DateAPAR), "");

                DbDataReader rdr;
                try {
                    rdr = cmd.ExecuteReader();
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                }

                while (rdr.Read()) {
                    var pP = new AccountPayable();
                    try {
                        pP.CreditorID = GetString(rdr["AccountNumber"]);
                        pP.CurrencyCode = GetString(rdr["CurrencyCode"]);
                        pP.InvoiceAmount = GetDecimal(rdr["InvoiceAmount"]);
                        pP.CurrencyInvoiceAmount = GetDecimal(rdr["InvoiceAmountCurrency"]);
                        pP.InvoiceOpenAmount = GetDecimal(rdr["InvoiceOpenAmount"]);
                        pP.CurrencyInvoiceOpenAmount = GetDecimal(rdr["InvoiceOpenAmountCurrency"]);
                        pP.InvoiceVatAmount = decimal.Zero;
                        pP.CurrencyInvoiceVatAmount = decimal.Zero;
                        pP.Description = GetString(rdr["Reference"]);
                        pP.FinancialPeriod = GetInteger(rdr["FinancialPeriod"]);
                        pP.FinancialYear = GetInteger(rdr["FinancialYear"]);
                        pP.InvoiceDate = JulianToDateTime(GetInteger(rdr["DocumentDate"]));
                        pP.InvoiceDueDate = JulianToDateTime(GetInteger(rdr["DueDate"]));
                        pP.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
                        pP.UserID = GetString(rdr["EmployeeCode"]);

                        string UserID = GetString(rdr["EmployeeCode"]).Trim();
                        if (!string.IsNullOrEmpty(UserID) && !users.ContainsKey(UserID))
                            users.Add(UserID, string.Empty);
                    } catch (JDEdwardsException) {
                        throw;
                    } catch (Exception ex) {
                        throw new JDEdwardsException(Properties.Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    yield return pP;
                }
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        /// <summary>
        /// Reads the company's account outline from AccountClassList.sql on the caller's open
        /// connection, then fills Parent and Class through DetermineClasses. The list keeps the
        /// query's row order, which FindParents depends on.
        /// </summary>
        private List<JDEAccount> GetAccountClassList(DbConnection connection, string tablePrefix, ISelection selection) {
            var acc = new List<JDEAccount>();
            DbCommand cmd;
            try {
                cmd = connection.CreateCommand();
            } catch (Exception ex) {
                throw new JDEdwardsException(Properties.Resources.MSG_CREATE_COMMAND_ERROR, ex, connection.ConnectionString);
            }

            cmd.CommandTimeout = 10000;
            // The query resource is chosen by the connector of the selection parameter, but the
            // company ID comes from this reader's own Selection.
            cmd.CommandText = String.Format(QueryResourceReader.GetQueryResource(selection.Company.Connection.Connector , "AccountClassList.sql"), tablePrefix, this.Selection.Company.ID);


            DbDataReader rdr;
            try {
                rdr = cmd.ExecuteReader();
            } catch (Exception ex) {
                throw new JDEdwardsException(Properties.Resources.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
            }

            while (rdr.Read()) {
                try {
                    var mcu = GetString(rdr["GMMCU"]).Trim();
                    var obj = GetString(rdr["GMOBJ"]).Trim();
                    var sub = GetString(rdr["GMSUB"]).Trim();
                    // Numbers here are always business unit and object, plus the subsidiary when
                    // set, whatever the accountStructure parameter says.
                    var nbr = (sub.Length == 0 ?
                                mcu + '.' + obj
                                : mcu + '.' + obj + '.' + sub);

                    acc.Add(new JDEAccount {
                        MCU = mcu,
                        Number = nbr,
                        Name = GetString(rdr["Name"]).Trim(),
                        Type = GetString(rdr["Type"]).Trim(),
                        Level = GetInteger(rdr["Level1"]),
                        Class = GetString(rdr["Class"]).Trim()
                    });
                } catch (JDEdwardsException) {
                    throw;
                } catch (Exception ex) {
                    throw new JDEdwardsException(Properties.Resources.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                }
            }

            rdr.Dispose();
            cmd.Dispose();
            DetermineClasses(acc);
            return acc;
        }

        /// Month filter for transactions, needs to cater for year transition
        private static string CreatePeriodFilter(ISelection selection) {
            // Example: 2023 period 4 to 2024 period 3 gives (GLFY = 23 AND GLPN >= 4) OR (GLFY =
            // 24 AND GLPN <= 3) OR (GLFY > 23 AND GLFY < 24). The third part matches only years in
            // between, as in a 2023 to 2025 range. Within one year, 2024 periods 1 to 6 gives
            // (GLFY = 24 AND GLPN >= 1 AND GLPN <= 6).
            int startYear = selection.General.YearPeriodFirst.Year;
            int endYear = selection.General.YearPeriodLast.Year;
            int startMonth = selection.General.YearPeriodFirst.Period;
            int endMonth = selection.General.YearPeriodLast.Period;

            if (startYear == endYear) {
                return string.Format("(GLFY = {0} AND GLPN >= {1} AND GLPN <= {2})", startYear - 2000, startMonth, endMonth);
            }

            return string.Format("(GLFY = {0} AND GLPN >= {1}) OR (GLFY = {2} AND GLPN <= {3}) OR (GLFY > {0} AND GLFY < {2})"
                , startYear - 2000, startMonth, endYear - 2000, endMonth);
        }

        #region   " ExportAccounts functions "

        /// <summary>
        /// For accounts at level 3 or deeper, the class becomes the direct parent's name when that
        /// parent is also at level 3 or deeper, and otherwise the account's own name. Example: a
        /// level 4 account under a level 3 account named Cash gets class Cash, while that level 3
        /// account, under a level 2 parent, keeps its own name. Shallower accounts keep the Class
        /// from the query.
        /// </summary>
        static void DetermineClasses(List<JDEAccount> account) {
            FindParents(account);
            for (int n = 0; n < account.Count; n++) {
                //Note: ignore 1 and 2 level (category)
                if (account[n].Level >= 3) {
                    var c = account[n].Name;
                    if (account[n].Level >= 3) {
                        string nbr = account[n].Parent;
                        if (!string.IsNullOrEmpty(nbr)) {
                            // The parent is looked up by number, ignoring case. A parent number
                            // not found in the list leaves the account's own name as its class.
                            JDEAccount acc = account.Find(a => a.Number.Equals(nbr, StringComparison.OrdinalIgnoreCase));
                            if (acc != null && acc.Level >= 3) {
                                c = acc.Name;
                            }
                        }
                    }
                    account[n].Class = c;
                }
            }
        }

        /// Find the number of the direct parent
        static void FindParents(IList<JDEAccount> account) {
            // Each account's parent is the nearest earlier row of the same business unit with a
            // lower level. Rows are walked from the end, and the inner loop skips earlier rows of
            // the same unit at an equal or deeper level. Example for levels 3, 4, 5, 4 in one
            // unit: the last row skips 5 and 4 and takes the level 3 row, and the level 5 row
            // takes the first level 4 row.
            for (int i1 = account.Count - 1; i1 >= 0; i1--) {
                int i2 = i1 - 1;
                // The first row of a unit, or a row whose same-unit predecessors are all at its
                // level or deeper, keeps an empty Parent.
                if (i2 < 0 || account[i2].MCU != account[i1].MCU)
                    continue;
                while (i2 >= 0 && account[i2].MCU == account[i1].MCU && account[i2].Level >= account[i1].Level) {
                    i2--;
                }
                if (i2 >= 0)
                    account[i1].Parent = account[i2].Number;
            }

            //Assign root
            if (account.Count > 0) {
                account[0].Parent = account[0].Name;
            }
        }

        #endregion

        #region Julian Date Calculations

        /// <summary>
        /// Converts E1 Julian date to .Net datetime
        /// E1 dates are 3+2+3 : Century+Year+DayOfYear (xxyyzzz) and zero based
        /// </summary>
        /// <param name="julianDate">Julian date value to convert</param>
        /// <returns>Equivalent .Net DateTime</returns>
        public static DateTime JulianToDateTime(Int32 julianDate) {
            // Adding 1900000 turns the century digit into a four-digit year prefix. 124032 becomes
            // 2024032, year 2024 and day 32, which is 1 February 2024; 99001 becomes 1999001,
            // which is 1 January 1999. Zero or negative input, including -1 from a null column,
            // returns 1 January of year 1, and day 0 is treated as day 1.
            DateTime dt = new DateTime(1, 1, 1);
            if (julianDate > 0) {
                Int32 d = julianDate + 1900000;
                Int32 y = Convert.ToInt32(d.ToString().Substring(0, 4));
                Int32 dy = Convert.ToInt32(d.ToString().Substring(4));
                dt = new DateTime(y, 1, 1);
                if (dy > 0)
                    dt = dt.AddDays(dy - 1);
            }
            return dt;
        }

        /// <summary>
        /// Converts .Net DateTime to E1 Julian date
        /// </summary>
        /// <param name="Date">Date value to convert</param>
        /// <returns>Equivalent E1 Julian date as int</returns>
        public static Int32 DateTimeToJulian(DateTime Date) {
            // Inverse of JulianToDateTime: 1 February 2024 gives 2024*1000 + 32 - 1900000 =
            // 124032. Years before 1900 give negative numbers.
            Int32 d = Date.DayOfYear;
            return (Date.Year * 1000 + d - 1900000);
        }

        #endregion

        /// <summary>
        /// The finalizer and the public Dispose follow the standard dispose pattern.
        /// GC.SuppressFinalize stops the finalizer from running after an explicit Dispose.
        /// </summary>
        ~JDECompanyReader() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Nothing is held between calls, because every reader opens and closes its own connection,
        /// so the base does nothing for either value of disposing. Subclasses can override it to
        /// release their own resources.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
        }
    }
}
