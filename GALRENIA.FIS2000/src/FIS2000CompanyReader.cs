/*
 * Reads one company's bookkeeping data over ODBC and yields it as journal entries, tax codes,
 * dimensions, journals, ledger accounts, debtors, creditors, their entries, open receivables and
 * payables, and users. The constructor has to finish first: it detects the software version, loads
 * the company, central and debtor/creditor keys into static fields, builds the description column
 * expression, and fills the debtor and creditor maps that the journal, receivable and payable
 * readers consult. Each Read method opens its own connection, fills a resource SQL text through
 * string.Format with the table prefix and those stored keys, and yields rows lazily, so the
 * connection stays open until enumeration ends or is disposed. Static helpers turn the integer
 * dates with two-digit years into DateTime values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data.Odbc;
using System.Windows.Forms;
using Entities = TALDAVIA.DC.EntitySelectionFlags;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Implementation of a FIS2000CompanyReader
    /// </summary>
    public class FIS2000CompanyReader : ICompanyReader, IDisposable
    {
        /// <summary>
        /// Two-digit year text built in the constructor from the "yearfirst" parameter, for example
        /// 2014 gives "14" and 1998 gives "98". It is not zero-padded, so 2005 gives "5". Being
        /// static, every instance shares it.
        /// </summary>
        static string financialYear = string.Empty;
        /// <summary>
        /// SQL column expression placed into the entry queries. The constructor resets it to
        /// "A1.BBOMS" and appends " || A1.BBOMS2" when the check query finds that column. The
        /// receivable and payable readers strip the "A1." prefix before use.
        /// </summary>
        static string description = string.Empty;
        /// <summary>
        /// Call back function for the progress of the import. 
        /// </summary>
        private ImportProgressCallback _progressCallBack;

        /// <summary>
        /// Assigned only at the end of the constructor, after every setup query has succeeded. All
        /// Read methods take the company, connection, parameters and dates from it.
        /// </summary>
        public ISelection Selection { get; private set; }

        /// <summary>
        /// One slot per parameter named udf1, udf2 or udf3, in that order. Each slot holds the
        /// chosen item text, or the SQL empty literal when nothing was picked.
        /// </summary>
        readonly string[] _udf = new string[3];

        /// <summary>
        /// Maps a debtor number to its ledger account ID, filled only when debtors, creditors or
        /// ledger accounts are selected. ReadJournalEntries uses it to set DebtorID and the
        /// account. ReadAccountsReceivable yields only rows whose code is a key here, so it yields
        /// nothing while the map is empty.
        /// </summary>
        private Dictionary<int, string> _debDict = new Dictionary<int, string>();
        /// <summary>
        /// Creditor counterpart of the debtor map, used by ReadJournalEntries for CreditorID and by
        /// ReadAccountsPayable as its row filter. A debtor number that is also listed here is still
        /// treated as a debtor, because the journal reader checks the debtor map first.
        /// </summary>
        private Dictionary<int, string> _credDict = new Dictionary<int, string>();

        /// <summary>
        /// The company's own keys, set by the constructor from the central-data query. They are
        /// static, so a second reader's constructor replaces the values that an earlier reader's
        /// later queries use. They stay 0 if that query returns no rows and no earlier instance set
        /// them.
        /// </summary>
        private static int Bedrijf; // A1.MAMCU - 'bedrijf'
        private static int Vestiging; // A1.MASBA - 'vestiging'
        private static int Boekjaar; // A1.MAFY - numeriek 6

        /// <summary>
        /// Central keys used for shared lookups: the chart of ledger accounts, journals, dimension
        /// lists and the opening-balance account filter.
        /// </summary>
        private static int CBedrijf; // A1.BBAN8 - bedrijf centraal
        private static int CVestiging; // A1.BBSBA - vestiging centraal
        private static int CBoekjaar; // A1.BBFY - boekjaar centraal

        /// <summary>
        /// Keys passed to the debtor and creditor master-data queries and to every entry,
        /// receivable and payable query.
        /// </summary>
        private static int DebCred_CBedrijf; // A1.CRAN8 - bedrijf centraal
        private static int DebCred_CVestiging; // A1.CRSBA - vestiging centraal

        /// <summary>
        /// Both come from the selection's first and last year-period. A first period of 0 asks for
        /// the opening balance, and a last period above 0 asks for ordinary entries.
        /// ReadJournalEntries decides its passes from these two values.
        /// </summary>
        private static int FirstPeriod; //A1.BBPN - eerste periode
        private static int LastPeriod; //A1.BBPN - laatste periode

        /// <summary>
        /// Passed into several queries and used as the width to which mapped ledger account IDs are
        /// left-padded with zeros.
        /// </summary>
        private static int AccountNumberLength; //(A1.BAOBJ: numeriek 6, A1.BBOBJ: aankoopnummers alfanumerieke 8

        /// <summary>
        /// Selects between the older query files and the "_2014" variants. Any value other than
        /// OlderThan2014, including NotSet, leads to the newer variants.
        /// </summary>
        private SoftwareVersie _workingOnSoftwareVersion = SoftwareVersie.NotSet;

        /// <summary>
        /// Twenty slots filled by ReadJournalEntries with dimension column names. Only the first
        /// Statistieknummers3 slots are turned into select columns and dimension records. The field
        /// keeps its contents between calls, and each call overwrites the leading slots.
        /// </summary>
        private readonly string[] _dimensions = new string[20];

        /// <summary>
        /// Runs all setup queries on one connection in a fixed order: version detection, central
        /// keys, the BBOMS2 check, then the debtor/creditor map. Later steps format their SQL with
        /// the keys that the central-data step stored. Errors from the central-data query or later
        /// steps propagate, and then no reader is created.
        /// </summary>
        public FIS2000CompanyReader(ISelection selection, ImportProgressCallback progressCallBack)
        {
            string[] dimArray = new string[] {"udf1", "udf2", "udf3"};
            // int.Parse throws a FormatException when the parameter text is not a whole number.
            int year = int.Parse(Parameter.Find(selection.Parameters, "yearfirst").ValueString);
            financialYear = (year >= 2000) ? (year - 2000).ToString() : (year - 1900).ToString();
            foreach (IParameter logicalDimension in selection.Parameters)
            {
                // Array.IndexOf gives 0, 1 or 2 for the three udf names and -1 for every other
                // parameter, which is skipped.
                int idx = Array.IndexOf(dimArray, logicalDimension.Name);
                if (idx >= 0)
                {
                    string value = "''";
                    // The value is an index into the parameter's Default list. Index 0 means
                    // nothing chosen and keeps the empty literal. For example, a value of 2 takes
                    // items[2].
                    int select = Convert.ToInt32(logicalDimension.Value);
                    IList<string> items = logicalDimension.Default as IList<string>;
                    if (items != null && select > 0)
                    {
                        value = items[select];
                    }
                    _udf[idx] = value;
                }
            }

            // The cast throws an InvalidCastException when the company's connection is another
            // connection type.
            var fis2000Connection = (FIS2000Connection)selection.Company.Connection;

            using (OdbcConnection connection = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
            {
                connection.Open();
                FirstPeriod = selection.General.YearPeriodFirst.Period;
                LastPeriod = selection.General.YearPeriodLast.Period;

                string CompanyID = selection.Company.ID;

                // Company IDs without a dot get ".0" added, so "12" becomes "12.0", while "12.3"
                // is kept as is. This is the ID form that the central-data query receives.
                if (CompanyID.IndexOf(".") == -1)
                {
                    CompanyID += ".0";
                }

                //Use a nested OdbcCommand because of Access's limitation on nested SELECT statements. Use a new OdbcCommand for each subsequent query
                using (OdbcCommand command = connection.CreateCommand())
                {
                    // CommandTimeout is in seconds, so each query may run for up to 10000 seconds.
                    command.CommandTimeout = 10000;
                    command.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "~GetSoftwareVerison.sql"),
                        fis2000Connection.TablePrefix);

                    // Any exception raised while detecting the version falls back to
                    // OlderThan2014. That covers a failing query, and also a version text shorter
                    // than four characters, where Substring throws.
                    try
                    {
                        using (OdbcDataReader reader = command.ExecuteReader())
                        {
                            var text = string.Empty;
                            var versionCode = string.Empty;

                            // Each row overwrites the previous one, so only the last row's text
                            // and four-character code are used.
                            while (reader.Read())
                            {
                                text = GetString(reader[0]);
                                versionCode = text.Substring(0, 4);
                            }

                            //Determine which version is active
                            foreach (SoftwareVersie enumValue in Enum.GetValues(typeof(SoftwareVersie)))
                            {
                                if (enumValue.ToString().EndsWith(versionCode))
                                {
                                    _workingOnSoftwareVersion = enumValue;
                                    break;
                                }
                            }

                            // Shows a warning that contains the raw version text and asks the
                            // application to exit. Application.Exit returns to this method, so the
                            // queries below still run, and with NotSet they use the "_2014" files.
                            if (_workingOnSoftwareVersion == SoftwareVersie.NotSet)
                            {
                                MessageBox.Show(string.Format("Deze versie van de FIS2000 software ({0}) wordt nog niet ondersteund door DataCollector.\r\nZodoende wordt de DataCollector software afgesloten.\r\n\r\nGelieve contact op te nemen met uw leverancier.", text), "Onbekende software versie", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                System.Windows.Forms.Application.Exit();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        _workingOnSoftwareVersion = SoftwareVersie.OlderThan2014;
                    }

                    // Placeholders: {0} table prefix, {1} the dotted company ID, {2} the two-digit
                    // year.
                    command.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "~GetCentralData.sql"),
                        fis2000Connection.TablePrefix, CompanyID, financialYear);

                    using (OdbcDataReader reader = command.ExecuteReader())
                    {

                        // Every row overwrites the static keys, so the last row wins. A null
                        // column becomes -1 through GetInteger.
                        while (reader.Read())
                        {
                            Bedrijf = GetInteger(reader["Bedrijf"]);
                            Vestiging = GetInteger(reader["Vestiging"]);
                            Boekjaar = GetInteger(reader["Boekjaar"]);
                            CBedrijf = GetInteger(reader["BedrijfCentraal"]);
                            CVestiging = GetInteger(reader["VestigingCentraal"]);
                            CBoekjaar = GetInteger(reader["BoekjaarCentraal"]);
                            DebCred_CBedrijf = GetInteger(reader["DebCred_BedrijfCentraal"]);
                            DebCred_CVestiging = GetInteger(reader["DebCred_VestigingCentraal"]);
                            AccountNumberLength = GetInteger(reader["AccountNumberLength"]);
                        }
                    }

                    command.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "~CheckForBBOMS2.sql"), fis2000Connection.TablePrefix);
                    using (OdbcDataReader reader = command.ExecuteReader())
                    {
                        // The expression is reset here on every construction, so an earlier
                        // instance's suffix does not carry over.
                        description = "A1.BBOMS";
                        while (reader.Read())
                        {
                            if (GetInteger(reader["NumOfFound"]) > 0)
                            {
                                description += " || A1.BBOMS2";
                            }
                        }
                    }

                    // The maps are needed by the debtor, creditor and ledger-account readers as
                    // well as by the journal readers, so any of these three flags loads them.
                    if ((selection.Entities & Entities.Debtors) == Entities.Debtors || (selection.Entities & Entities.Creditors) == Entities.Creditors || (selection.Entities & Entities.LedgerAccounts) == Entities.LedgerAccounts)
                    {
                        var extractedDebCredTmpTable = QuerieResourceReader.GetQueryResource(fis2000Connection.Connector,
                            _workingOnSoftwareVersion == SoftwareVersie.OlderThan2014 ? "~GetDebCred_TempList.sql" : "~GetDebCred_TempList_2014.sql");

                        // Placeholders {1} to {8} are, in order, the company, central and
                        // debtor/creditor keys.
                        command.CommandText = string.Format(extractedDebCredTmpTable, fis2000Connection.TablePrefix, Bedrijf, Vestiging, Boekjaar,
                            CBedrijf, CVestiging, CBoekjaar, DebCred_CBedrijf, DebCred_CVestiging);

                        using (OdbcDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // DebOrCred equal to 1 marks a debtor. Any other value, including
                                // a null read as -1, goes to the creditor map. A repeated number
                                // makes Dictionary.Add throw an ArgumentException, which ends the
                                // constructor.
                                if (GetInteger(reader["DebOrCred"]) == 1)
                                {
                                    _debDict.Add(GetInteger(reader["DebCredNr"]), GetString(reader["LedgerAccountID"]));
                                }
                                else
                                {
                                    _credDict.Add(GetInteger(reader["DebCredNr"]), GetString(reader["LedgerAccountID"]));
                                }
                            }
                        }
                    }
                }

                connection.Close();
            }

            Selection = selection;
            // A null callback is replaced by a lambda that accepts the five arguments and returns
            // true, so the field is never null.
            _progressCallBack = progressCallBack ?? ((a, c, d, b, e) => true);
        }

        /// <summary>
        /// Lazy: nothing runs until the first MoveNext. First it builds the dimension column list.
        /// Then, when FirstPeriod is 0, it builds an opening-balance account filter, and when
        /// LastPeriod is above 0, it builds an exclusion filter for entries. Finally it runs one or
        /// two passes of the entry query. Each filter and each pass opens its own connection. A
        /// pass's connection stays open while the caller consumes its rows.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntries()
        {
            var fis2000Connection = (FIS2000Connection)Selection.Company.Connection;
            // Determine if check for leading ledger is required.
            string leadingLedger = Parameter.Find(Selection.Parameters, "gl.leadingledger").Value.ToString();

            //DeterminDimensions
            var overwriteColCounter = 0;
            // Only names at positions 1 to Statistieknummers3 of the debit field list are copied,
            // in order, into slots 0 onward. Position 0 is skipped. IndexOf returns the first
            // match, so a repeated name is judged by its first position.
            foreach (string dim in FIS2000Company._DimensionFieldName_Debit)
            {
                int idx = Array.IndexOf(FIS2000Company._DimensionFieldName_Debit, dim);
                if (idx > 0 && idx <= Convert.ToInt32(FIS2000_Dimension.Statistieknummers3))
                {
                    _dimensions[overwriteColCounter] = dim;
                    overwriteColCounter++;
                }
            }

            var dim_columns = string.Empty;

            //Create list of column names with which the journal can be extracted
            for (int i = 1; i <= Convert.ToInt32(FIS2000_Dimension.Statistieknummers3); i++)
            {
                // Each step adds a line such as ",<column> AS Dimension1". The aliases Dimension1
                // to DimensionN are the names read back from each row below.
                dim_columns += "," + _dimensions[i - 1] + " AS " + "Dimension" + i + "\n";
            }

            var filterStringOB = string.Empty;

            bool extractOpeningBalance = FirstPeriod == 0;
            if (extractOpeningBalance)
            {
                //Create a filter on A1.BBRNR
                using (OdbcConnection connection = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
                {
                    connection.Open();
                    using (OdbcCommand command = connection.CreateCommand())
                    {
                        command.CommandTimeout = 10000;
                        command.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "OpeningBalance_Filter.sql"),
                        fis2000Connection.TablePrefix, CBedrijf, CVestiging, CBoekjaar);

                        using (OdbcDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The query's AccountNumber values are joined unquoted with ", ".
                                // For example, 1400 and 1600 give "AND BBRNR IN (1400, 1600)".
                                if (filterStringOB.Length > 0)
                                {
                                    filterStringOB += ", ";
                                }
                                filterStringOB += reader["AccountNumber"];
                            }

                            // With no accounts the filter becomes "AND 1 = 0", so the
                            // opening-balance pass returns no rows rather than every row.
                            filterStringOB = filterStringOB.Length > 0 ? string.Format("AND BBRNR IN ({0})", filterStringOB) : "AND 1 = 0";
                        }
                    }
                }
            }

            var filterStringJE = string.Empty;
            // Ordinary entries are read only when the selection ends in a period above 0.
            var extractJournalEntries = LastPeriod > 0;
            if (extractJournalEntries)
            {
                //Create a filter on A1.BBRNR
                using (OdbcConnection connection = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
                {
                    connection.Open();
                    using (OdbcCommand command = connection.CreateCommand())
                    {
                        command.CommandTimeout = 10000;
                        if (_workingOnSoftwareVersion == SoftwareVersie.OlderThan2014)
                        {
                            command.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "JournalEntries_Filter.sql"),
                            fis2000Connection.TablePrefix, Bedrijf, Vestiging, Boekjaar);

                            using (OdbcDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {

                                    // The older schema spreads the numbers to exclude over columns
                                    // SARSG1 to SARSG9. Values of "0" are skipped.
                                    for (int i = 1; i <= 9; i++)
                                    {
                                        string sarsg = GetString(reader[string.Format("SARSG{0}", i)]);

                                        if (sarsg != "0")
                                        {
                                            if (filterStringJE.Length > 0)
                                            {
                                                filterStringJE += ", ";
                                            }
                                            filterStringJE += sarsg;
                                        }
                                    }
                                }

                                // The collected numbers are excluded from the entry pass. With
                                // none collected the filter is empty and adds no condition.
                                filterStringJE = filterStringJE.Length > 0 ? string.Format("AND BBRNR NOT IN ({0})", filterStringJE) : string.Empty;
                            }
                        }
                        else
                        {
                            command.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "JournalEntries_Filter_2014.sql"),
                            fis2000Connection.TablePrefix, Bedrijf, Vestiging, Boekjaar);

                            using (OdbcDataReader reader = command.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    if (filterStringJE.Length > 0)
                                    {
                                        filterStringJE += ", ";
                                    }
                                    // The 2014 filter query returns one number per row in its
                                    // first column.
                                    filterStringJE += GetString(reader[0]);
                                }
                                filterStringJE = filterStringJE.Length > 0 ? string.Format("AND BBRNR NOT IN ({0})", filterStringJE) : string.Empty;
                            }
                        }

                    }
                }
            }

            // Two passes run only when both the opening balance and entries are wanted. Otherwise
            // one pass runs.
            int numOfLoops = 1;
            if (extractOpeningBalance && extractJournalEntries)
            {
                numOfLoops = 2;
            }

            for (int i = 0; i < numOfLoops; i++)
            {
                string curFilter;
                int firstPeriodToExtract;
                int lastPeriodToExtract;

                // The first pass clears the opening-balance flag, so a second pass takes the else
                // branch. For example, FirstPeriod 0 and LastPeriod 12 give pass one for period 0
                // with the account filter, and pass two for periods 1 to 12 with the exclusion
                // filter. FirstPeriod 3 and LastPeriod 12 give a single pass over periods 3 to 12.
                if (extractOpeningBalance)
                {
                    curFilter = filterStringOB;
                    firstPeriodToExtract = 0;
                    lastPeriodToExtract = 0;
                    extractOpeningBalance = false;
                }
                else
                {
                    curFilter = filterStringJE;
                    firstPeriodToExtract = (FirstPeriod == 0 ? 1 : FirstPeriod);
                    lastPeriodToExtract = LastPeriod;
                }

                using (OdbcConnection con = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
                {
                    con.Open();

                    using (OdbcCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandTimeout = 10000;
                        // The placeholder order must match the resource text: {0} prefix, {1}-{3}
                        // company keys, {4}-{6} central keys, {7} dimension columns, {8} account
                        // length, {9} description, {10}-{11} period range, {12}-{13}
                        // debtor/creditor keys, {14} filter.
                        cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "JournalEntries.sql"),
                            fis2000Connection.TablePrefix, Bedrijf, Vestiging, Boekjaar, CBedrijf, CVestiging, CBoekjaar, dim_columns,
                            AccountNumberLength, description, firstPeriodToExtract, lastPeriodToExtract, DebCred_CBedrijf, DebCred_CVestiging,
                            curFilter);

                        using (OdbcDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                var journalEntry = new JournalEntry();
                                journalEntry.JournalID = GetString(rdr["JournalCode"]);
                                journalEntry.FinancialPeriod = GetInteger(rdr["Period"]);

                                int financialYearNumber = GetInteger(rdr["Boekjaar"]);
                                // Two-digit years of 75 and up map to the 1900s, and lower ones to
                                // the 2000s: 98 gives 1998, 75 gives 1975, 14 gives 2014.
                                journalEntry.FinancialYear = ((financialYearNumber >= 75) ? (financialYearNumber + 1900) : (financialYearNumber + 2000));

                                // The BBRNR value is looked up as a debtor number first and then
                                // as a creditor number. When it is found, the entry gets the party
                                // ID and that party's ledger account.
                                int debcredNumber = GetInteger(rdr["BBRNR"]);
                                string ledgerAccID;

                                if (_debDict.TryGetValue(debcredNumber, out ledgerAccID))
                                {
                                    journalEntry.DebtorID = debcredNumber.ToString();
                                    // PadLeft only widens the value. With AccountNumberLength 6,
                                    // "400" becomes "000400", while a longer ID is kept unchanged.
                                    journalEntry.LedgerAccountID = ledgerAccID.PadLeft(AccountNumberLength, '0');
                                }
                                else
                                {
                                    if (_credDict.TryGetValue(debcredNumber, out ledgerAccID))
                                    {
                                        journalEntry.CreditorID = debcredNumber.ToString();
                                        journalEntry.LedgerAccountID = ledgerAccID.PadLeft(AccountNumberLength, '0');
                                    }
                                }

                                // When neither map supplied an account and the property still
                                // equals the empty string, the row's own LedgerAccountID column is
                                // used.
                                if (journalEntry.LedgerAccountID == string.Empty)
                                {
                                    journalEntry.LedgerAccountID = GetString(rdr["LedgerAccountID"]);
                                }

                                journalEntry.Description = GetString(rdr["Description"]);
                                journalEntry.ID = GetString(rdr["EntryNumber"]);

                                // Period 0 rows carry a fixed ID text instead of the entry number.
                                if (journalEntry.FinancialPeriod == 0)
                                {
                                    journalEntry.ID = "TALDAVIA";
                                }

                                journalEntry.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
                                journalEntry.DebitAmount = GetDecimal(rdr["DebitAmount"]);
                                journalEntry.CreditAmount = GetDecimal(rdr["CreditAmount"]);
                                journalEntry.VATAmount = GetDecimal(rdr["TaxAmount"]);
                                journalEntry.VATCode = GetString(rdr["TaxCode"]);

                                journalEntry.DocumentDate = CorrectDate(GetInteger(rdr["DocumentDate"]));

                                // For period 0 rows, each of the three dates is replaced with the
                                // selection's opening-balance date, whatever the row holds.
                                if (journalEntry.FinancialPeriod == 0)
                                {
                                    journalEntry.DocumentDate = Selection.General.DateOpeningBalance.Date;
                                }

                                journalEntry.EffectiveDate = CorrectDate(GetInteger(rdr["EffectiveDate"]));

                                if (journalEntry.FinancialPeriod == 0)
                                {
                                    journalEntry.EffectiveDate = Selection.General.DateOpeningBalance.Date;
                                }

                                journalEntry.EntryDate = CorrectDate(GetInteger(rdr["EntryDate"]));

                                if (journalEntry.FinancialPeriod == 0)
                                {
                                    journalEntry.EntryDate = Selection.General.DateOpeningBalance.Date;
                                }

                                journalEntry.UserID = GetString(rdr["UserCode"]);

                                // Walks all twenty slots. Each slot's position plus one is both
                                // the dimension number and its DimensionN column alias, and slots
                                // beyond Statistieknummers3 are skipped. The label is the enum
                                // member name for that number, or the number itself when no member
                                // has that value.
                                foreach (string dimensionName in _dimensions)
                                {
                                    int idx = Array.IndexOf(_dimensions, dimensionName) + 1;
                                    if (idx <= Convert.ToInt32(FIS2000_Dimension.Statistieknummers3))
                                    {
                                        var dimensionLabel = ((FIS2000_Dimension)idx).ToString();
                                        var dimensionValue = GetString(rdr["Dimension" + idx]);

                                        journalEntry.Dimensions.Add(
                                            new JournalEntryDimension()
                                            {
                                                Dimension = idx,
                                                Description = "Global Dimension " + idx + " Code",
                                                Value = dimensionValue,
                                                ID = dimensionLabel
                                            }
                                        );
                                    }
                                }
                                yield return journalEntry;
                            }
                        }

                        con.Close();
                    }

                }
            } //Journal loop
        }

        /// <summary>
        /// Types 1, 3 and 5 fill the payable account, types 2 and 4 fill the receivable account,
        /// and any other type leaves both unset. Every row is yielded either way.
        /// </summary>
        public IEnumerable<TaxCode> ReadTaxCodes()
        {
            var fis2000Connection = (FIS2000Connection)Selection.Company.Connection;
            using (OdbcConnection con = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
            {
                con.Open();
                using (OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 10000;
                    // Placeholders: prefix, the three company keys, then the account length.
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "Vatcodes.sql"),
                        fis2000Connection.TablePrefix, Bedrijf, Vestiging, Boekjaar, AccountNumberLength);

                    using (OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var taxCode = new TaxCode();
                            taxCode.ID = GetString(rdr["ID"]).Trim();
                            taxCode.Description = GetString(rdr["Description"]).Trim();
                            taxCode.Percentage = GetDouble(rdr["Percentage"]);

                            int Type = GetInteger(rdr["Type"]);
                            switch (Type)
                            {
                                case 1:
                                case 3:
                                case 5:
                                    taxCode.LedgerAccountPayable = GetString(rdr["AccountPayableReceivable"]).Trim();
                                    break;
                                case 2:
                                case 4:
                                    taxCode.LedgerAccountReceivable = GetString(rdr["AccountPayableReceivable"]).Trim();
                                    break;
                            }
                            yield return taxCode;
                        }
                    }
                }
                con.Close();
            }
        }

        /// <summary>
        /// Runs Dimensions1.sql to Dimensions5.sql in turn on one connection, tagging each row with
        /// its file number 1 to 5 as the dimension. The cast throws an InvalidCastException when
        /// the company is another company type.
        /// </summary>
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions()
        {
            var journal = (FIS2000Company)Selection.Company;
            var fis2000Connection = (FIS2000Connection)journal.Connection;
            using (OdbcConnection con = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
            {
                con.Open();
                for (int i = 1; i < 6; i++)
                {
                    using (OdbcCommand cmd = con.CreateCommand())
                    {
                        cmd.CommandTimeout = 10000;

                        var query = "Dimensions" + i.ToString() + ".sql";
                        cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, query),
                        fis2000Connection.TablePrefix, CBedrijf, CVestiging, CBoekjaar);

                        using (OdbcDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {

                                // rdr["ID"].ToString() turns a null into an empty string before
                                // GetString trims it again.
                                yield return new JournalEntryDimension()
                                {
                                    Dimension = i,
                                    ID = GetString(rdr["ID"].ToString().Trim()),
                                    Description = GetString(rdr["Description"]),
                                };
                            }
                        }
                    }
                }
                con.Close();
            }
        }

        public IEnumerable<Journal> ReadJournals()
        {
            var fis2000Connection = (FIS2000Connection)Selection.Company.Connection;

            using (OdbcConnection con = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
            {
                con.Open();
                using (OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 10000;
                    // Filtered on the central keys. Every journal is given the Unknown type, since
                    // the query result is not used to classify it.
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "Journals.sql"),
                        fis2000Connection.TablePrefix, CBedrijf, CVestiging, CBoekjaar, AccountNumberLength);

                    using (OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            yield return new Journal()
                            {
                                ID = GetString(rdr["ID"]).Trim(),
                                Description = GetString(rdr["Description"]).Trim(),
                                Type = JournalType.Unknown
                            };
                        }
                    }
                }
                con.Close();
            }
        }

        public IEnumerable<LedgerAccount> ReadLedgerAccounts()
        {
            var fis2000Connection = (FIS2000Connection)Selection.Company.Connection;

            using (OdbcConnection con = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
            {
                con.Open();
                using (OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 10000;
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "LedgerAccounts.sql"),
                        fis2000Connection.TablePrefix, CBedrijf, CVestiging, CBoekjaar, AccountNumberLength);

                    using (OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Only the type code "V" marks a profit-and-loss account. Every other
                            // code, including an empty one, gives Balance.
                            string type = GetString(rdr["Type"]).Trim();
                            var ledgerAccountType = LedgerAccountType.Balance;
                            if (type == "V")
                            {
                                ledgerAccountType = LedgerAccountType.Profit_and_Loss;
                            }

                            yield return new LedgerAccount()
                            {
                                ID = GetString(rdr["ID"]).Trim(),
                                Description = GetString(rdr["Description"]).Trim(),
                                Type = ledgerAccountType
                            };
                        }
                    }
                }
                con.Close();
            }
        }

        public IEnumerable<Debtor> ReadDebtors()
        {
            var fis2000Connection = (FIS2000Connection)Selection.Company.Connection;

            using (OdbcConnection con = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
            {
                con.Open();
                using (OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 10000;
                    // Debtors are selected only by the debtor/creditor central keys, not by year.
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "Debtors.sql"),
                        fis2000Connection.TablePrefix, DebCred_CBedrijf, DebCred_CVestiging);

                    using (OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var debtor = new Debtor();
                            debtor.ID = GetString(rdr["ID"]).Trim();
                            debtor.CompanyName = GetString(rdr["Name"]).Trim();

                            debtor.StreetAddress = new TALDAVIA.Address()
                            {
                                Street = GetString(rdr["Address"]).Trim(),
                                PostalCode = GetString(rdr["PostalCode"]).Trim(),
                                City = GetString(rdr["City"]).Trim(),
                                Country = GetString(rdr["Country"]).Trim()
                            };

                            debtor.Telephone = GetString(rdr["Telephone"]).Trim();
                            debtor.Fax = GetString(rdr["Fax"]).Trim();
                            debtor.Email = GetString(rdr["Email"]).Trim();
                            debtor.VATNumber = GetString(rdr["TaxRegistratioNo"]).Trim();
                            debtor.TermsOfPayment = GetString(rdr["TermsOfPayment"]).Trim();

                            // Both bank account columns are always added, so the list gains two
                            // entries even when they are empty strings.
                            debtor.BankAccount.Add(GetString(rdr["BankAccount1"]));
                            debtor.BankAccount.Add(GetString(rdr["BankAccount2"]));

                            yield return debtor;
                        }
                    }
                }
                con.Close();
            }
        }

        public IEnumerable<DebtorEntry> ReadDebtorEntries()
        {
            var fis2000Connection = (FIS2000Connection)Selection.Company.Connection;

            using (OdbcConnection con = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
            {
                con.Open();

                using (OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 10000;
                    // The period range is FirstPeriod to LastPeriod as selected, so period 0 rows
                    // fall within it when FirstPeriod is 0.
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(Selection.Company.Connection.Connector, "DebtorEntries.sql"),
                        fis2000Connection.TablePrefix, Bedrijf, Vestiging, Boekjaar, CBedrijf, CVestiging,
                        CBoekjaar, description, FirstPeriod, LastPeriod, DebCred_CBedrijf, DebCred_CVestiging);

                    using (OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // EntryType is compared as text here: "1" gives Debit, and anything
                            // else, including empty, gives Credit.
                            var entrytype = GetString(rdr["EntryType"]) == "1" ? CreditorDebtorEntryType.Debit : CreditorDebtorEntryType.Credit;

                            var debtorEntry = new DebtorEntry();
                            debtorEntry.DebtorID = GetString(rdr["DebtorCode"]);
                            debtorEntry.Description = GetString(rdr["Description"]);
                            debtorEntry.DueDate = CorrectDate(GetInteger(rdr["DueDate"]));
                            debtorEntry.EntryDate = CorrectDate(GetInteger(rdr["EntryDate"]));
                            debtorEntry.FinancialPeriod = GetInteger(rdr["FinancialPeriod"]);
                            int financialYearNumber = GetInteger(rdr["FinancialYear"]);
                            // In this reader 75 and below map to the 2000s: 75 gives 2075 and 76
                            // gives 1976.
                            debtorEntry.FinancialYear = ((financialYearNumber <= 75) ? (financialYearNumber + 2000) : (financialYearNumber + 1900));
                            debtorEntry.InvoiceDate = CorrectDate(GetInteger(rdr["InvoiceDate"]));
                            debtorEntry.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
                            debtorEntry.JournalID = GetString(rdr["JournalCode"]);
                            debtorEntry.NettAmount = GetDecimal(rdr["NettAmount"]);
                            debtorEntry.TotalAmount = GetDecimal(rdr["TotalAmount"]);
                            debtorEntry.Type = entrytype;
                            debtorEntry.UserID = GetString(rdr["UserCode"]);
                            debtorEntry.VatAmount = GetDecimal(rdr["TaxAmount"]);

                            yield return debtorEntry;
                        }
                    }
                }
            }
        }

        public IEnumerable<Period> ReadPeriods()
        {
            // Yields an empty sequence.
            yield break;
        }

        public IEnumerable<User> ReadUsers()
        {
            var fis2000Connection = (FIS2000Connection)Selection.Company.Connection;

            using (OdbcConnection con = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
            {
                con.Open();
                using (OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 10000;
                    // Only the table prefix is passed, so the user list does not depend on the
                    // selected company.
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "Users.sql"),
                        fis2000Connection.TablePrefix);

                    using (OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var user = new User()
                            {
                                ID = GetString(rdr["ID"]),
                                Name = GetString(rdr["Name"]),
                            };

                            yield return user;
                        }
                    }
                }
            }
        }

        public IEnumerable<UserGroup> ReadUserGroups()
        {
            // Yields an empty sequence.
            yield break;
        }

        public IEnumerable<Creditor> ReadCreditors()
        {
            var fis2000 = Selection.Company;
            var fis2000Connection = (FIS2000Connection)fis2000.Connection;

            using (OdbcConnection con = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
            {
                con.Open();
                using (OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 10000;
                    // Same shape as the debtor query, with the same debtor/creditor keys.
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "Creditors.sql"),
                        fis2000Connection.TablePrefix, DebCred_CBedrijf, DebCred_CVestiging);

                    using (OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            var creditor = new Creditor();
                            creditor.ID = GetString(rdr["ID"]).Trim();
                            creditor.CompanyName = GetString(rdr["Name"]).Trim();

                            creditor.StreetAddress = new TALDAVIA.Address()
                            {
                                Street = GetString(rdr["Address"]).Trim(),
                                PostalCode = GetString(rdr["PostalCode"]).Trim(),
                                City = GetString(rdr["City"]).Trim(),
                                Country = GetString(rdr["Country"]).Trim()
                            };

                            creditor.Telephone = GetString(rdr["Telephone"]).Trim();
                            creditor.Fax = GetString(rdr["Fax"]).Trim();
                            creditor.Email = GetString(rdr["Email"]).Trim();
                            creditor.VATNumber = GetString(rdr["TaxRegistratioNo"]).Trim();
                            creditor.TermsOfPayment = GetString(rdr["TermsOfPayment"]).Trim();

                            creditor.BankAccount.Add(GetString(rdr["BankAccount1"]));
                            creditor.BankAccount.Add(GetString(rdr["BankAccount2"]));

                            yield return creditor;
                        }
                    }
                }
                con.Close();
            }
        }

        public IEnumerable<CreditorEntry> ReadCreditorEntries()
        {
            var fis2000Connection = (FIS2000Connection)Selection.Company.Connection;

            using (OdbcConnection con = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
            {
                con.Open();

                using (OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 10000;
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(Selection.Company.Connection.Connector, "CreditorEntries.sql"),
                        fis2000Connection.TablePrefix, Bedrijf, Vestiging, Boekjaar, CBedrijf, CVestiging,
                        CBoekjaar, description, FirstPeriod, LastPeriod, DebCred_CBedrijf, DebCred_CVestiging);

                    using (OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // EntryType is compared as a number here, so a null read as -1 gives
                            // Credit.
                            var entrytype = GetInteger(rdr["EntryType"]) == 1 ? CreditorDebtorEntryType.Debit : CreditorDebtorEntryType.Credit;
                            var creditorEntry = new CreditorEntry();
                            creditorEntry.CreditorID = GetString(rdr["CreditorCode"]);
                            creditorEntry.Description = GetString(rdr["Description"]);
                            creditorEntry.InvoiceDate = CorrectDate(GetInteger(rdr["InvoiceDate"]));
                            creditorEntry.DueDate = CorrectDate(GetInteger(rdr["DueDate"]));
                            creditorEntry.EntryDate = CorrectDate(GetInteger(rdr["EntryDate"]));
                            creditorEntry.FinancialPeriod = GetInteger(rdr["FinancialPeriod"]);
                            int financialYearNumber = GetInteger(rdr["FinancialYear"]);
                            // 75 and below map to the 2000s, for example 75 gives 2075 and 76
                            // gives 1976.
                            creditorEntry.FinancialYear = (financialYearNumber <= 75) ? financialYearNumber + 2000 : financialYearNumber + 1900;
                            creditorEntry.InvoiceNumber = GetString(rdr["InvoiceNumber"]);
                            creditorEntry.JournalID = GetString(rdr["JournalCode"]);
                            creditorEntry.NettAmount = GetDecimal(rdr["NettAmount"]);
                            creditorEntry.TotalAmount = GetDecimal(rdr["TotalAmount"]);
                            creditorEntry.Type = entrytype;
                            creditorEntry.UserID = GetString(rdr["UserCode"]);
                            creditorEntry.VatAmount = GetDecimal(rdr["TaxAmount"]);

                            yield return creditorEntry;
                        }
                    }
                }
            }
        }

        public IEnumerable<AccountReceivable> ReadAccountsReceivable()
        {
            var fis2000Connection = ((FIS2000Connection)Selection.Company.Connection);

            using (OdbcConnection con = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
            {
                con.Open();
                using (OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 10000;

                    // The placeholder order differs from the entry queries: Boekjaar is {5}, after
                    // the central keys. {6} is the description without "A1." prefixes, so
                    // "A1.BBOMS || A1.BBOMS2" becomes "BBOMS || BBOMS2". {7} is the reference date
                    // as yyyyMMdd, for example 31-12-2015 becomes "20151231".
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "AccountsReceivable.sql"),
                        fis2000Connection.TablePrefix, Bedrijf, Vestiging, CBedrijf, CVestiging, Boekjaar,
                        description.Replace("A1.", ""), FIS2000Date(Selection.General.DateAPAR.ToString("dd-MM-yyyy")), DebCred_CBedrijf,
                        DebCred_CVestiging);

                    using (OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Only rows whose code is a key of the debtor map are yielded. All
                            // other rows are read and skipped.
                            if (_debDict.ContainsKey(GetInteger(rdr["DebCredCode"])))
                            {
                                string year_period = GetString(rdr["FinancialYearPeriod"]);
                                var ar = new AccountReceivable();
                                ar.DebtorID = GetString(rdr["DebCredCode"]);
                                ar.CurrencyCode = GetString(rdr["CurrencyCode"]);
                                ar.InvoiceAmount = GetDecimal(rdr["InvoiceAmount"]);
                                ar.CurrencyInvoiceAmount = GetDecimal(rdr["InvoiceAmountCurrency"]);
                                ar.InvoiceOpenAmount = GetDecimal(rdr["InvoiceOpenAmount"]);
                                ar.CurrencyInvoiceOpenAmount = GetDecimal(rdr["InvoiceOpenAmountCurrency"]);
                                // VAT is not read from the query. Both VAT amounts are set to 0.
                                ar.InvoiceVatAmount = 0;
                                ar.CurrencyInvoiceVatAmount = 0;
                                ar.Description = GetString(rdr["Description"]);
                                // FinancialYearPeriod is read as yyyyPP text, so "201503" gives
                                // year 2015 and period 3. A value shorter than six characters
                                // makes Substring throw.
                                ar.FinancialPeriod = int.Parse(year_period.Substring(4, 2));
                                ar.FinancialYear = int.Parse(year_period.Substring(0, 4));
                                ar.InvoiceDate = CorrectDate(GetInteger(rdr["EntryDate"]));
                                ar.InvoiceDueDate = CorrectDate(GetInteger(rdr["DueDate"]));
                                ar.InvoiceNumber = GetString(rdr["InvoiceNumber"]);

                                yield return ar;
                            }
                        }
                    }
                }
                con.Close();
            }
        }

        public IEnumerable<AccountPayable> ReadAccountsPayable()
        {

            var fis2000Connection = ((FIS2000Connection)Selection.Company.Connection);

            using (OdbcConnection con = DatabaseReader.ConnectionFactory(fis2000Connection.Connector, fis2000Connection.ConnectionString))
            {
                con.Open();
                using (OdbcCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 10000;

                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(fis2000Connection.Connector, "AccountsPayable.sql"),
                        fis2000Connection.TablePrefix, Bedrijf, Vestiging, CBedrijf, CVestiging, Boekjaar,
                        description.Replace("A1.", ""), FIS2000Date(Selection.General.DateAPAR.ToString("dd-MM-yyyy")), DebCred_CBedrijf,
                        DebCred_CVestiging);

                    using (OdbcDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Only rows whose code is a key of the creditor map are yielded.
                            if (_credDict.ContainsKey(GetInteger(rdr["DebCredCode"])))
                            {
                                string year_period = GetString(rdr["FinancialYearPeriod"]);
                                var ap = new AccountPayable();
                                ap.CreditorID = GetString(rdr["DebCredCode"]);
                                ap.CurrencyCode = GetString(rdr["CurrencyCode"]);
                                ap.InvoiceAmount = GetDecimal(rdr["InvoiceAmount"]);
                                ap.CurrencyInvoiceAmount = GetDecimal(rdr["InvoiceAmountCurrency"]);
                                ap.InvoiceOpenAmount = GetDecimal(rdr["InvoiceOpenAmount"]);
                                ap.CurrencyInvoiceOpenAmount = GetDecimal(rdr["InvoiceOpenAmountCurrency"]);
                                ap.Description = GetString(rdr["Description"]);
                                // This uses the same yyyyPP split as the receivable reader, for
                                // example "201612" gives year 2016 and period 12.
                                ap.FinancialPeriod = int.Parse(year_period.Substring(4, 2));
                                ap.FinancialYear = int.Parse(year_period.Substring(0, 4));
                                ap.InvoiceDate = CorrectDate(GetInteger(rdr["EntryDate"]));
                                ap.InvoiceDueDate = CorrectDate(GetInteger(rdr["DueDate"]));
                                ap.InvoiceNumber = GetString(rdr["InvoiceNumber"]);

                                yield return ap;
                            }
                        }
                    }
                }
                con.Close();
            }
        }

        /// <summary>
        /// Uses a connection the caller has already opened, and does not close it. It builds each
        /// account number from MCU, OBJ and SUB, joined with dots, dropping SUB when it is empty.
        /// For example, "10", "4000" and "" give "10.4000". It then sets each account's parent and
        /// class before returning the list in query order.
        /// </summary>
        private List<FIS2000Account> GetAccountClassList(OdbcConnection connection, string tablePrefix, ISelection selection)
        {
            var accountClassList = new List<FIS2000Account>();

            using (OdbcCommand command = connection.CreateCommand())
            {
                command.CommandTimeout = 10000;
                command.CommandText = string.Format(QuerieResourceReader.GetQueryResource(selection.Company.Connection.Connector, "AccountClassList.sql"),
                    tablePrefix, Selection.Company.ID);
                using (OdbcDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string mmcu = GetString(reader["GMMCU"]).Trim();
                        string gmobj = GetString(reader["GMOBJ"]).Trim();
                        string gmsub = GetString(reader["GMSUB"]).Trim();
                        string number = gmsub.Length != 0 ? mmcu + '.' + gmobj + '.' + gmsub : mmcu + '.' + gmobj;

                        accountClassList.Add(
                            new FIS2000Account()
                            {
                                MCU = mmcu,
                                Number = number,
                                Name = GetString(reader["Name"]).Trim(),
                                Type = GetString(reader["Type"]).Trim(),
                                Level = GetInteger(reader["Level1"]),
                                Class = GetString(reader["Class"]).Trim()
                            });
                    }
                }
            }

            DetermineClasses(accountClassList);
            return accountClassList;
        }

        /// <summary>
        /// "hh" is the 12-hour clock. The second field reads "Start" or "Einde", depending on the
        /// flag.
        /// </summary>
        private void ShowOutput(string item, bool start)
        {
            //Show current status
            Console.WriteLine(string.Format("{0} - {1}: {2}", DateTime.Now.ToString("hh:mm:ss"), start ? "Start" : "Einde", item));
        }

        /// <summary>
        /// Builds a WHERE fragment on two-digit fiscal year and period. The same year gives one
        /// range. Otherwise three ranges are OR'd: the tail of the first year, the head of the last
        /// year, and every whole year between. For example, 2014 period 3 to 2016 period 2 gives
        /// "(GLFY = 14 AND GLPN &gt;= 3) OR (GLFY = 16 AND GLPN &lt;= 2) OR (GLFY &gt; 14 AND GLFY
        /// &lt; 16)".
        /// </summary>
        private static string CreatePeriodFilter(ISelection selection)
        {
            int firstYear = selection.General.YearPeriodFirst.Year;
            firstYear = firstYear >= 2000 ? (firstYear - 2000) : (firstYear - 1900);

            int lastYear = selection.General.YearPeriodLast.Year;
            lastYear = lastYear >= 2000 ? (lastYear - 2000) : (lastYear - 1900);
            int firstPeriod = selection.General.YearPeriodFirst.Period;
            int lastPeriod = selection.General.YearPeriodLast.Period;

            if (firstYear == lastYear)
            {
                return string.Format("(GLFY = {0} AND GLPN >= {1} AND GLPN <= {2})",
                    firstYear, firstPeriod, lastPeriod);

            }
            return string.Format(
                "(GLFY = {0} AND GLPN >= {1}) OR (GLFY = {2} AND GLPN <= {3}) OR (GLFY > {0} AND GLFY < {2})",
                firstYear, firstPeriod, lastYear, lastPeriod);
        }

        /// <summary>
        /// Working record for the class calculation. Parent holds the Number of the nearest
        /// lower-level row above it in the same MCU block.
        /// </summary>
        private class FIS2000Account
        {
            public int Level;
            public string MCU = string.Empty;
            public string Number = string.Empty;
            public string Name = string.Empty;
            public string Type = string.Empty;
            public string Class = string.Empty;
            public string Parent = string.Empty;
        }

        /// <summary>
        /// Needs parents set first, because the class comes from the parent. Accounts at level 3 or
        /// deeper get their parent's name as class when that parent exists at level 3 or deeper,
        /// and otherwise their own name. Shallower accounts keep the class read from the query. The
        /// parent is matched on Number, ignoring case.
        /// </summary>
        private static void DetermineClasses(List<FIS2000Account> account)
        {
            // Find the parent of each account before recursive search
            FindParents(account);

            // Determine class of account
            for (int i = 0; i < account.Count; i++)
            {
                if (account[i].Level >= 3)
                {
                    string classLabel = account[i].Name;
                    if (account[i].Level >= 3)
                    {
                        // Get the uderlying class
                        string number = account[i].Parent;
                        if (!string.IsNullOrEmpty(number))
                        {
                            FIS2000Account classAccount = account.Find(
                                (FIS2000Account a) => a.Number.Equals(number, StringComparison.OrdinalIgnoreCase)
                                );

                            if (classAccount != null && classAccount.Level >= 3)
                            {
                                classLabel = classAccount.Name;
                            }
                        }
                    }

                    account[i].Class = classLabel;
                }
            }
        }

        /// <summary>
        /// Walks from the last row upward. A row whose direct predecessor has the same MCU skips
        /// back past the same-MCU rows of equal or greater level, and takes the Number of the row
        /// where it stops. For levels 1, 3, 4 in one block, the level-4 row gets the level-3 row's
        /// Number and the level-3 row gets the level-1 row's Number. A row whose predecessor has
        /// another MCU gets no parent.
        /// </summary>
        private static void FindParents(IList<FIS2000Account> account)
        {
            // The parent follows the first convention: When we find a higher number in the
            // level, a lower level or another chart of account follows, it's considered a parent.
            for (int i = account.Count - 1; i >= 0; i--)
            {
                int aboveIdx = i - 1;
                if (aboveIdx >= 0 && account[aboveIdx].MCU == account[i].MCU)
                {
                    while (aboveIdx >= 0 && account[aboveIdx].MCU == account[i].MCU && account[aboveIdx].Level >= account[i].Level)
                    {
                        aboveIdx--;
                    }

                    if (aboveIdx >= 0)
                    {
                        account[i].Parent = account[aboveIdx].Number;
                    }
                }
            }

            // The first row is always a parent, so make sure this happens
            if (account.Count > 0)
            {
                // The first row's Parent is set to its own Name, not its Number.
                account[0].Parent = account[0].Name;
            }
        }

        /// <summary>
        /// A database null becomes DateTime.MinValue.
        /// </summary>
        private static DateTime GetDateTime(object value)
        {
            if (Convert.IsDBNull(value))
            {
                return DateTime.MinValue;
            }
            return Convert.ToDateTime(value);
        }
        /// <summary>
        /// A database null becomes 0.
        /// </summary>
        private static decimal GetDecimal(object value)
        {
            if (Convert.IsDBNull(value))
            {
                return 0M;
            }
            return Convert.ToDecimal(value);
        }
        /// <summary>
        /// A database null becomes 0.0.
        /// </summary>
        private static double GetDouble(object value)
        {
            if (Convert.IsDBNull(value))
            {
                return 0.0;
            }
            return Convert.ToDouble(value);
        }
        /// <summary>
        /// A database null becomes -1, not 0. Callers that compare with 1 therefore treat it as
        /// "not 1", and CorrectDate turns it into 0001-01-01.
        /// </summary>
        private static int GetInteger(object value)
        {
            if (Convert.IsDBNull(value))
            {
                return -1;
            }
            return Convert.ToInt32(value);
        }
        /// <summary>
        /// A database null becomes the empty string. Every other value is trimmed, so callers that
        /// Trim again see no change.
        /// </summary>
        private static string GetString(object value)
        {
            if (Convert.IsDBNull(value))
            {
                return string.Empty;
            }
            return Convert.ToString(value).Trim();
        }
        /// <summary>
        /// Decimals are formatted with two invariant decimals, for example 12.5 gives "12.50".
        /// Dates are formatted as yyyy-MM-dd. A null gives an empty string.
        /// </summary>
        private static string GetUDF(object value)
        {
            if (Convert.IsDBNull(value))
            {
                return string.Empty;
            }
            if (value is decimal)
            {
                return Convert.ToDecimal(value).ToString("F2", CultureInfo.InvariantCulture);
            }
            if (value is DateTime)
            {
                return Convert.ToDateTime(value).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value);
        }
        /// <summary>
        /// Wraps the value's string form in single quotes as it is, for example 5 gives '5'.
        /// </summary>
        private static string SingleQuotes<T>(T value)
        {
            return "'" + value + "'";
        }

        /// <summary>
        /// Reads an integer in ddmmyy form. Five digits get a leading zero, so 10315 becomes
        /// "010315", which is 1 March 2015. Two-digit years of 75 and below map to the 2000s,
        /// others to the 1900s, so 311299 is 31 December 1999. Zero or negative input gives
        /// 0001-01-01. An impossible day or month makes the DateTime constructor throw.
        /// </summary>
        public static DateTime CorrectDate(int date)
        {
            DateTime returnDate = new DateTime(1, 1, 1);

            if (date > 0)
            {
                string strDate = date.ToString();
                if (strDate.Length == 5)
                {
                    strDate = "0" + strDate;
                }

                // FIS2000 is a Y2K software
                int year = Convert.ToInt32(strDate.Substring(4, 2));

                year = (year <= 75) ? (year + 2000) : (year + 1900);

                int month = Convert.ToInt32(strDate.Substring(2, 2));

                int day = Convert.ToInt32(strDate.Substring(0, 2));

                returnDate = new DateTime(year, month, day);
            }

            return returnDate;
        }

        /// <summary>
        /// Expects text in dd-MM-yyyy form and returns yyyyMMdd, for example "31-12-2015" gives
        /// "20151231". Empty input gives an empty string.
        /// </summary>
        public static string FIS2000Date(string date)
        {
            string returnString = "";

            if (date.Length > 0)
            {
                string strDate = date;
                if (strDate.Length == 5)
                {
                    strDate = "0" + strDate;
                }

                int year = Convert.ToInt32(strDate.Substring(6, 4));

                string month = strDate.Substring(3, 2);

                string day = strDate.Substring(0, 2);

                returnString = year.ToString() + month + day;
            }

            return returnString;
        }

        /// <summary>
        /// Reads a number in the form century offset, two-digit year, then day of year. Adding
        /// 1900000 yields yyyyddd: 115032 becomes 2015032, which is 1 February 2015, and 99001
        /// becomes 1 January 1999. Zero or negative input gives 0001-01-01.
        /// </summary>
        public static DateTime JulianToDateTime(int julianDate)
        {
            DateTime retDate = new DateTime(1, 1, 1);
            if (julianDate > 0)
            {
                int strdate = julianDate + 1900000;
                int year = Convert.ToInt32(strdate.ToString().Substring(0, 4));
                int day = Convert.ToInt32(strdate.ToString().Substring(4));

                retDate = new DateTime(year, 1, 1);

                if (day > 0)
                {
                    retDate = retDate.AddDays(day - 1);
                }
            }

            return retDate;
        }

        /// <summary>
        /// Inverse of JulianToDateTime: 1 February 2015 gives 2015*1000 + 32 - 1900000 = 115032.
        /// </summary>
        public static int DateTimeToJulian(DateTime Date)
        {
            int day = Date.DayOfYear;
            return (Date.Year * 1000 + day) - 1900000;
        }

        public struct DebCred
        {
            public string DebOrCred;
            public string Account;
        }

        /// <summary>
        /// The finalizer runs the same cleanup path with disposing set to false.
        /// </summary>
        ~FIS2000CompanyReader()
        {
            Dispose(false);
        }


        /// <summary>
        /// Suppresses finalization after cleanup, so the finalizer does not run again.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Empty here. It is virtual so a derived class can add cleanup, with disposing telling
        /// whether the call came from Dispose or from the finalizer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// The constructor matches member names by their ending against the first four characters
        /// of the version text, taking the first match in ascending value order. NotSet,
        /// OlderThan2014 and Unknown therefore have to stay ahead of the release members.
        /// </summary>
        public enum SoftwareVersie
        {
            NotSet = 0,
            OlderThan2014 = 1,
            Unknown = 2,
            R201401 = 3,
            R201501 = 4,
            R201601 = 5,
            R201801 = 6
        }
    }
}
