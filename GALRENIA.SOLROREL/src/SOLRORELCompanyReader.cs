/*
 * Reads a company's accounting data for one fiscal year from a relational database and maps each
 * row into the import model's journals, accounts, entries, parties, tax codes, users and open
 * items. Each Read method fills the positional placeholders of a named SQL template from
 * QuerieResourceReader, opens its own connection from DatabaseReader.ConnectionFactory and
 * converts columns through small null-tolerant helpers. The constructor must run first, because it
 * stores the selection and precomputes the quoted debtor/creditor type list that several templates
 * splice in. ReadJournals, ReadLedgerAccounts and ReadJournalEntries add TALDAVIA records that
 * refer to one another.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Globalization;
using SOLRORELParameter = TALDAVIA.DC.Parameter;
using IBM.Data.DB2;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Reads one fiscal year for a company of one of three bookkeeping variants (KAM, NKF, KFM),
    /// chosen by SOLRORELCompany.KAM_NKF_KFM. Every Read method is a lazy iterator that opens its own
    /// connection.
    /// </summary>
    public class SOLRORELCompanyReader : ICompanyReader, IDisposable
    {
        /// <summary>
        /// Holds one row of an account hierarchy for FindParents and DetermineClasses. Accounts are
        /// linked by their position in the list: Level gives the depth, and MCU groups neighbouring
        /// rows that may share a parent. The string fields start empty, so comparisons on them do
        /// not meet null unless a caller assigns null.
        /// </summary>
        class SOLRORELAccount
        {
            /// <summary>
            /// Depth in the hierarchy, where a smaller value is closer to the root. FindParents
            /// treats an earlier row with a lower Level as the parent, and DetermineClasses only
            /// classifies rows at Level 3 or deeper.
            /// </summary>
            public int Level;
            /// <summary>
            /// Grouping key compared between neighbouring rows. FindParents links an account only
            /// to earlier rows while they share this value with it.
            /// </summary>
            public string MCU = string.Empty;
            public string Number = string.Empty;
            public string Name = string.Empty;
            public string Type = string.Empty;
            /// <summary>
            /// Set by DetermineClasses to the account's own Name or to its parent's Name. Rows
            /// below Level 3 keep whatever value they already had.
            /// </summary>
            public string Class = string.Empty;
            /// <summary>
            /// Filled by FindParents with the Number of the chosen parent, or with its own Name for
            /// the first row. DetermineClasses reads it back to look the parent up.
            /// </summary>
            public string Parent = string.Empty;
        }

        /// <summary>
        /// Keyed by journal ID. ReadJournals skips any row whose trimmed ID is already a key here.
        /// </summary>
        private Dictionary<string, string> journals = new Dictionary<string, string>();
        private Dictionary<string, string> users =new Dictionary<string, string>();
        private Dictionary<string, string> vatCodes=new Dictionary<string, string>();
        /// <summary>
        /// Receives progress reports. When none is given, the constructor puts in a callback that
        /// accepts every report and returns true, so after construction the field is not null.
        /// </summary>
        private ImportProgressCallback _progressCallBack;
        /// <summary>
        /// Set only from the importopeningbalance selection parameter. When true,
        /// ReadJournalEntries first runs JournalEntriesBeginBalance.sql before the period entries.
        /// </summary>
        private bool ImportOpeningBalance = false;
        /// <summary>
        /// Comma-separated, single-quoted list of debtor/creditor type codes, ready to be spliced
        /// into SQL text. It is passed as an extra placeholder to JournalEntries.sql and to the
        /// debtor, creditor, entry and open-item templates.
        /// </summary>
        private string dcTypes = string.Empty;
        /// <summary>
        /// Set once in the constructor. Every Read method takes the company, connection, year and
        /// parameters from it.
        /// </summary>
        public ISelection Selection { get; private set; }

        /// <summary>
        /// Does eager work: for NKF companies it runs a query at once, so building the reader
        /// already needs a reachable database. Selection is assigned before that query because
        /// GetDebtorCreditorTypes reads it.
        /// </summary>
        public SOLRORELCompanyReader(ISelection selection, ImportProgressCallback progressCallBack)
        {
             this.Selection = selection;

             // Parameter names are compared in lower case, so importopeningbalance matches in any
             // casing. Convert.ToBoolean accepts only true/false text, in any letter case, and
             // throws FormatException for anything else such as 1 or yes. A null string yields
             // false.
             foreach (IParameter parameter in selection.Parameters)
             {
                 switch (parameter.Name.ToLowerInvariant())
                 {
                     case "importopeningbalance":
                         ImportOpeningBalance = Convert.ToBoolean(parameter.ValueString);
                         break;
                 }
             }     


             // Both casts throw InvalidCastException if the selection holds a company or
             // connection of another kind. Every Read method repeats the same two casts.
             SOLRORELCompany c = (SOLRORELCompany)selection.Company;
             SOLRORELConnection nk = (SOLRORELConnection)c.Connection;
             // NKF reads its type codes from the database. KAM, KFM and any other value take them
             // from the connection's CreditorTypes parameter.
             if (c.KAM_NKF_KFM == "NKF")
             {
                 dcTypes = GetDebtorCreditorTypes();
             }
             else
             {
                 // The parameter text becomes a quoted list: spaces are removed, embedded quotes
                 // are doubled, and each comma becomes quote-comma-quote. For example A, B becomes
                 // A,B and then 'A','B'. An empty parameter produces two quote characters, an
                 // empty quoted string.
                 dcTypes = ((SOLRORELParameter)nk.GetParameter("CreditorTypes")).Value.ToString();
                 dcTypes = dcTypes.Replace(" ", "").Replace("'", "''");
                 dcTypes ="'"+dcTypes.Replace(",", "','")+"'";
             }            
             
            this._progressCallBack = progressCallBack ?? ((a, b, name, e, warning) => true);
        }


        /// <summary>
        /// Yields general-ledger lines for the first selected year. Nothing runs until enumeration
        /// starts. The connection for each phase stays open while the caller holds the enumerator
        /// between items, and it is disposed when the loop ends or the enumerator is disposed. Each
        /// full enumeration queries the database again.
        /// </summary>
        public IEnumerable<JournalEntry> ReadJournalEntries()
        {
            SOLRORELCompany company = (SOLRORELCompany)this.Selection.Company;
            SOLRORELConnection connection = (SOLRORELConnection)company.Connection;
            // Only the year of the first selected period matters here. The query range is always 1
            // January to 31 December of that year, whatever periods the selection names. For a
            // first period in 2024 the template receives '20240101' and '20241231'.
            int fYear = this.Selection.General.YearPeriodFirst.Year;
            DateTime dateFirst = new DateTime(fYear, 1, 1);
            DateTime dateLast = new DateTime(fYear, 12, 31);
            string dateF = SingleQuotes(dateFirst.ToString("yyyyMMdd"));
            string dateL = SingleQuotes(dateLast.ToString("yyyyMMdd"));
            // The client value comes from the connection parameter and goes through SingleQuotes,
            // which doubles embedded quotes before the text is formatted into SQL.
            string mandant = SingleQuotes(((SOLRORELParameter)connection.GetParameter("client")).Value.ToString());

            // When enabled, opening-balance lines from a separate query are yielded ahead of the
            // period entries. They use period 0, 1 January, and the TALDAVIA journal yielded by
            // ReadJournals.
            if (ImportOpeningBalance)
            {
                using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
                {
                    con.Open();
                    using (IDbCommand cmd = con.CreateCommand())
                    {
                        // CommandTimeout is in seconds, so a slow query may run for a long time
                        // before the command fails.
                        cmd.CommandTimeout = 10000;
                        // Placeholders for the opening-balance template are {0} table prefix, {1}
                        // client, {2} company ID, {3} and {4} first and last day, and {5} special
                        // company. This order must match the template text.
                        cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "JournalEntriesBeginBalance.sql", Selection), connection.TablePrefix,mandant,
                                  SingleQuotes(this.Selection.Company.ID), dateF, dateL,SingleQuotes(company.SpecialCompany));
                        using (IDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                // Each row carries one account with separate debit and credit
                                // totals. It becomes a single line in period 0, dated 1 January.
                                string ledgerAccount = GetString(rdr["LedgerAccountCode"]).Trim();
                                decimal creditAmount = GetDecimal(rdr["CreditAmount"]);
                                decimal debitAmount = GetDecimal(rdr["DebitAmount"]);

                                JournalEntry je = new JournalEntry();
                                je.LedgerAccountID = ledgerAccount;
                                // The description embeds the year, for example Reconstructed
                                // opening balance (2024).
                                je.Description = "Reconstructed opening balance (" + fYear + ")";
                                je.FinancialPeriod = 0;
                                je.FinancialYear = fYear;
                                je.DebitAmount = debitAmount;
                                je.CreditAmount = creditAmount;
                                je.JournalID = "TALDAVIA";
                                je.EntryDate = new DateTime(fYear, 1, 1);
                                je.EffectiveDate = new DateTime(fYear, 1, 1);
                                // Lines with both amounts zero are dropped, so accounts without an
                                // opening balance add nothing.
                                if (debitAmount != 0 || creditAmount != 0)
                                {
                                    yield return je;
                                }

                            }
                        }

                        con.Close();
                    }
                }
            }

            

            // Period entries use a second, separate connection. It is opened only after the
            // opening-balance reader above has been fully consumed and disposed.
            using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
            {
                con.Open();

                // For NKF the dimension columns are not fixed in the template. Each configured
                // debit and credit field name is added to the select list under a positional
                // alias. With debit fields X and Y this gives ,X AS DIMD1 and ,Y AS DIMD2, each
                // followed by a newline. Other variants pass an empty string.
                string dimColumns = string.Empty;
                if (company.KAM_NKF_KFM == "NKF")
                {
                    foreach (string s in company.DimensionFieldnamesNkfDebit)
                    {
                        // The alias number is the field's first index in its list plus one, so two
                        // equal field names would both take the first one's number. The NKF
                        // reading loop looks columns up by the same DIMD and DIMC numbers, so both
                        // parts must use the same lists in the same order.
                        dimColumns += "," + s + " AS " + "DIMD" + (company.DimensionFieldnamesNkfDebit.IndexOf(s) + 1) + "\n";
                    }
                    foreach (string s in company.DimensionFieldnamesNkfCredit)
                    {
                        dimColumns += "," + s + " AS " + "DIMC" + (company.DimensionFieldnamesNkfCredit.IndexOf(s) + 1) + "\n";
                    }
                }

                using (IDbCommand cmd = con.CreateCommand())
                {
                    // Placeholders {0} to {4} are as in the opening-balance query, then {5}
                    // dimension columns, {6} special company, {7} type list and {8} quoted year.
                    // The same template name serves all three variants, and which columns the
                    // reader below expects depends on the variant.
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "JournalEntries.sql", Selection), connection.TablePrefix,mandant,
                                  SingleQuotes(this.Selection.Company.ID), dateF, dateL, dimColumns,SingleQuotes(company.SpecialCompany),dcTypes,SingleQuotes(fYear));

                    cmd.CommandTimeout = 10000;
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        // The three variant blocks are independent ifs over one reader, and only
                        // the block that matches KAM_NKF_KFM reads rows. For any other value the
                        // reader is left unread and no period lines are yielded.
                        if (company.KAM_NKF_KFM == "KFM")
                        {
                            // Each KFM row is one posting with a single Amount and two account
                            // codes. It is split into a debit line and a credit line that share
                            // the same EntryNo.
                            while (rdr.Read())
                            {
                                // YearPeriod is yyyyMMdd text, and its year and month become the
                                // financial year and period. For example 20240315 gives year 2024,
                                // period 3. A blank value gives DateTime.MinValue, which means
                                // year 1 and period 1.
                                DateTime date = GetDateTime2(rdr["YearPeriod"]);
                                DateTime documentDate = GetDateTime2(rdr["DocumentDate"]);

                                JournalEntry jeD = new JournalEntry();
                                
                                jeD.ID = GetString(rdr["EntryNo"]).Trim();
                                jeD.LedgerAccountID = GetString(rdr["LedgerAccountCode_Debit"]);
                                jeD.Description = GetString(rdr["Description"]);
                                jeD.FinancialYear = date.Year;
                                jeD.FinancialPeriod = date.Month;
                                jeD.DebitAmount = GetDecimal(rdr["Amount"]);
                                jeD.CreditAmount = 0.0M;
                                jeD.DebtorID = GetString(rdr["DebtorCode"]);
                                jeD.CreditorID = GetString(rdr["CreditorCode"]);
                                jeD.JournalID = GetString(rdr["JournalCode"]).Trim();
                                jeD.EntryDate = GetDateTime2(rdr["EntryDate"]);
                                jeD.DocumentDate = documentDate;
                                jeD.UserID = GetString(rdr["UserCode"]).Trim();
                                // The debit line takes both DocumentDate and EffectiveDate from
                                // the DocumentDate column. The credit line below takes them from
                                // YearPeriod instead.
                                jeD.EffectiveDate = documentDate;
                                jeD.InvoiceNumber = GetString(rdr["InvoiceNumber"]).Trim();

                                // There is one dimension per configured dimension name, read from
                                // columns Dimension1, Dimension2 and so on. Only dimension 4 has
                                // separate _Debit and _Credit columns, and the suffix matching the
                                // line's side is chosen.
                                for (int i = 1; i <= company.DimensionNames.Count; i++)
                                {

                                    // The dimension ID is the name of the SOLROREL_Dimension_KFM
                                    // member with value i. If no member has that value, the enum's
                                    // ToString returns the number as text.
                                    string id = ((SOLROREL_Dimension_KFM)i).ToString();
                                    string dim = "Dimension" + i;
                                    if (i == 4)
                                         dim +="_Debit";

                                    string d = GetString(rdr[dim]);
                                    // A value of exactly eight zero characters is stored as empty.
                                    jeD.Dimensions.Add(new JournalEntryDimension
                                    {
                                        Dimension = i,
                                        Description = string.Format("Global Dimension {0} Code", i),
                                        Value = d == "00000000" ? string.Empty : d,
                                        ID = id
                                    });
                                }

                                yield return jeD;


                                JournalEntry jeC = new JournalEntry();
                                jeC.ID = GetString(rdr["EntryNo"]).Trim();
                                jeC.LedgerAccountID = GetString(rdr["LedgerAccountCode_Credit"]);
                                jeC.Description = GetString(rdr["Description"]);
                                jeC.FinancialYear = date.Year;
                                jeC.FinancialPeriod = date.Month;
                                jeC.DebitAmount = 0.0M;
                                jeC.CreditAmount = GetDecimal(rdr["Amount"]);
                                jeC.DebtorID = GetString(rdr["DebtorCode"]);
                                jeC.CreditorID = GetString(rdr["CreditorCode"]);
                                jeC.JournalID = GetString(rdr["JournalCode"]).Trim();
                                jeC.EntryDate = GetDateTime2(rdr["EntryDate"]);
                                jeC.DocumentDate = date;
                                jeC.UserID = GetString(rdr["UserCode"]).Trim();
                                jeC.EffectiveDate = date;
                                jeC.InvoiceNumber = GetString(rdr["InvoiceNumber"]).Trim();

                                // Same dimension mapping as the debit line, except that dimension
                                // 4 is read from Dimension4_Credit.
                                for (int i = 1; i <= company.DimensionNames.Count; i++)
                                {
                                    string id = ((SOLROREL_Dimension_KFM)i).ToString();
                                    string dim = "Dimension" + i;
                                    if (i == 4)
                                        dim += "_Credit";
                                    string d = GetString(rdr[dim]);
                                    jeC.Dimensions.Add(new JournalEntryDimension
                                    {
                                        Dimension = i,
                                        Description = string.Format("Global Dimension {0} Code", i),
                                        Value = d == "00000000" ? string.Empty : d,
                                        ID = id
                                    });
                                }
                                yield return jeC;
                            }
                        }

                        if (company.KAM_NKF_KFM == "NKF")
                        {
                            // Each NKF row is split into a debit line on LedgerAccountCode_Debit
                            // and a credit line on LedgerAccountCode_Credit. Both carry GLAmount,
                            // so every row adds equal debits and credits.
                            while (rdr.Read())
                            {
                                string ledgerAccountDebit = GetString(rdr["LedgerAccountCode_Debit"]).Trim();
                                string ledgerAccountCredit = GetString(rdr["LedgerAccountCode_Credit"]).Trim();
                                string description = GetString(rdr["DescriptionGL"]).Trim();
                                DateTime date = GetDateTime2(rdr["YearPeriod"]);
                                DateTime documentDate = GetDateTime2(rdr["DocumentDate"]);
                                int yr = date.Year;
                                int per = date.Month;
                                int fiscalYear = yr;
                                int fiscalPeriod = per;
                                decimal debitAmount = GetDecimal(rdr["GLAmount"]);
                                decimal vatAmount = GetDecimal(rdr["VATAmount"]);
                                decimal creditAmount = debitAmount;
                                string supplierNumber = string.Empty;
                                string customerNumber = string.Empty;

                                // VAT is attached to at most one of the two lines, and only when
                                // VatYesNo is N. It goes to the debit line if VatDC is A and to
                                // the credit line otherwise. With any other VatYesNo value,
                                // neither line carries VAT.
                                string VatDC = GetString(rdr["VatDC"]).Trim();
                                string VatYesNo = GetString(rdr["VatYesNo"]).Trim();
                                string dcType = GetString(rdr["DCType"]).Trim();
                                string debCred = GetString(rdr["DebKredType"]).Trim();
                                bool vatEntry = VatYesNo == "N";
                                bool vatIsDebit = VatDC == "A";

                                customerNumber = string.Empty;
                                supplierNumber = string.Empty;

                                // DCType P puts CreditorCode into CreditorID. Any other value,
                                // including empty, puts DebtorCode into DebtorID. The other ID
                                // stays empty on both lines.
                                if (dcType == "P")
                                {
                                    supplierNumber = GetString(rdr["CreditorCode"]).Trim();
                                }
                                else
                                {
                                    customerNumber = GetString(rdr["DebtorCode"]).Trim();
                                }

                                // The line ID depends on Kasjahr. When it parses as an integer
                                // from 1902 to 2099, the EntryNoAll column is used and OPOSNUM is
                                // kept. Otherwise EntryNo is used and OPOSNUM is cleared. For
                                // example 2023 selects EntryNoAll, while 0 or a blank value
                                // selects EntryNo.
                                string entryNo = GetString(rdr["EntryNo"]).Trim();
                                string entryNoAll = GetString(rdr["EntryNoAll"]).Trim();
                                string year = GetString(rdr["Kasjahr"]).Trim();
                                string oposnum = GetString(rdr["OPOSNUM"]).Trim();
                                string entryNumber = string.Empty;
                                int kasjahr = 0;

                                try
                                {
                                    if (!int.TryParse(year, out kasjahr))
                                    {
                                        entryNumber = entryNo;
                                        oposnum = string.Empty;
                                    }
                                    else
                                    {
                                        if (kasjahr > 1901 && kasjahr < 2100 )
                                        {
                                            entryNumber = entryNoAll;
                                        }
                                        else
                                        {
                                            entryNumber = entryNo;
                                            oposnum = string.Empty;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // ignored
                                    entryNumber = entryNo;
                                }

                                JournalEntry je = new JournalEntry();
                                je.ID = entryNumber;
                                je.LedgerAccountID = ledgerAccountDebit;
                                je.Description = description;
                                je.FinancialYear = fiscalYear;
                                je.FinancialPeriod = fiscalPeriod;
                                je.DebitAmount = debitAmount;
                                je.CreditAmount = 0.0M;
                                je.CreditorID = supplierNumber;
                                je.DebtorID = customerNumber;
                                je.JournalID = GetString(rdr["JournalCode"]).Trim();
                                je.EntryDate = GetDateTime2(rdr["EntryDate"]);
                                je.DocumentDate = documentDate;
                                je.UserID = GetString(rdr["UserCode"]).Trim();
                                je.EffectiveDate = documentDate;
                                je.InvoiceNumber = GetString(rdr["InvoiceNumber"]).Trim();
                                // The debit side gets the VAT code and amount only for VatDC A
                                // together with VatYesNo N.
                                if (vatIsDebit && vatEntry)
                                {
                                    je.VATCode = GetString(rdr["VATCode"]).Trim();
                                    je.VATAmount = vatAmount;
                                }
                                // Values come from the DIMD aliases added to the query earlier,
                                // numbered by position in DimensionFieldnamesNkfDebit.
                                foreach (string dim in company.DimensionFieldnamesNkfDebit)
                                {
                                    int i = company.DimensionFieldnamesNkfDebit.IndexOf(dim) + 1;
                                    string id = ((SOLROREL_Dimension_NKF)i).ToString();
                                    string d = GetString(rdr["DIMD" + i]);
                                    // For the dimension whose enum name is BELNUM, the kept
                                    // OPOSNUM is appended to the value; 1000 and 5 give 10005. The
                                    // append happens before the eight-zero test, so a zero code
                                    // followed by a non-empty OPOSNUM is not cleared.
                                    if (id == "BELNUM")
                                        d += oposnum;
                                    je.Dimensions.Add(new JournalEntryDimension
                                    {
                                        Dimension = i,
                                        Description = "Global Dimension " + i + " Code",
                                        Value = d == "00000000" ? string.Empty : d,
                                        ID = id
                                    });
                                }

                                yield return je;

                                JournalEntry je2 = new JournalEntry();
                                je2.ID = entryNumber;
                                je2.LedgerAccountID = ledgerAccountCredit;
                                je2.Description = description;
                                je2.FinancialPeriod = fiscalPeriod;
                                je2.FinancialYear = fiscalYear;
                                je2.DebitAmount = 0.0M;
                                je2.CreditAmount = creditAmount;
                                je2.CreditorID = supplierNumber;
                                je2.DebtorID = customerNumber;
                                je2.JournalID = GetString(rdr["JournalCode"]).Trim();
                                je2.EntryDate = GetDateTime2(rdr["EntryDate"]);
                                // The credit line takes its document and effective date from
                                // YearPeriod, while the debit line used DocumentDate.
                                je2.DocumentDate = date;
                                je2.UserID = GetString(rdr["UserCode"]).Trim();
                                je2.EffectiveDate = date;
                                je2.InvoiceNumber = GetString(rdr["InvoiceNumber"]).Trim();
                                // The credit side gets VAT for VatYesNo N whenever VatDC is not A.
                                if (!vatIsDebit && vatEntry)
                                {
                                    je2.VATCode = GetString(rdr["VATCode"]).Trim();
                                    je2.VATAmount = vatAmount;
                                }
                                // Credit dimensions read the DIMC aliases, numbered by position in
                                // DimensionFieldnamesNkfCredit.
                                foreach (string dim in company.DimensionFieldnamesNkfCredit)
                                {
                                    int i = company.DimensionFieldnamesNkfCredit.IndexOf(dim) + 1;
                                    string id = ((SOLROREL_Dimension_NKF)i).ToString();
                                    string d = GetString(rdr["DIMC" + i]);
                                    if (id == "BELNUM")
                                        d += oposnum;
                                    je2.Dimensions.Add(new JournalEntryDimension
                                    {
                                        Dimension = i,
                                        Description = "Global Dimension " + i + " Code",
                                        Value = d == "00000000" ? string.Empty : d,
                                        ID = id
                                    });

                                }
                                yield return je2;
                            }

                        }

                        if (company.KAM_NKF_KFM == "KAM")
                        {
                            // Running sum of the signed row amounts after reversal. It feeds the
                            // single balancing line yielded after the last row.
                            decimal totalAmount=0.0M;
                            while (rdr.Read())
                            {
                                DateTime documentDate = GetDateTime2(rdr["DocumentDate"]);
                                decimal amount = GetDecimal(rdr["Amount"]);
                                decimal creditAmount = 0.0M;
                                decimal debitAmount = 0.0M;
                                decimal vatamount = GetDecimal(rdr["VatAmount"]);

                                // Amounts above zero become debit. Zero and below become credit
                                // with the sign flipped, so -150 gives credit 150 and 0 gives
                                // credit 0.
                                if (amount > 0)
                                {
                                    debitAmount = amount;
                                }
                                else
                                {
                                    creditAmount = amount * -1;
                                }
                                // StorNo J negates everything, including the amount added to the
                                // total. Amount -150 first becomes credit 150, then credit -150,
                                // and the total grows by 150.
                                if (GetString(rdr["StorNo"]).Trim() == "J")
                                {
                                    amount = amount * -1;
                                    debitAmount = debitAmount * -1;
                                    creditAmount = creditAmount * -1;
                                    vatamount = vatamount * -1;
                                }


                                JournalEntry je = new JournalEntry();
                                je.ID = GetString(rdr["EntryNumber"]).Trim();
                                je.JournalID = GetString(rdr["JournalCode"]).Trim();
                                // The financial year is the selection's first year, not a column
                                // value. The period comes from the Period column, or -1 when that
                                // column is null.
                                je.FinancialYear = fYear;
                                je.FinancialPeriod = GetInteger(rdr["Period"]);
                                je.EntryDate = GetDateTime2(rdr["EntryDate"]);
                                je.DocumentDate = documentDate;
                                je.EffectiveDate = documentDate;

                                je.LedgerAccountID = GetString(rdr["LedgerAccountCode"]).Trim();
                                je.Description = GetString(rdr["DescriptionLedger"]).Trim();
                                je.InvoiceNumber = GetString(rdr["InvoiceNumber"]).Trim();
                                je.DebtorID = GetString(rdr["DebtorCode"]).Trim();
                                je.CreditorID = GetString(rdr["CreditorCode"]).Trim();
                                je.VATCode = GetString(rdr["VATCode"]).Trim();
                                je.UserID = GetString(rdr["UserCode"]).Trim();
                                je.CreditAmount = creditAmount;
                                je.DebitAmount = debitAmount;
                                je.VATAmount = vatamount;
                                for (int i = 1; i <= company.DimensionNames.Count; i++)
                                {

                                    // Dimension IDs come from SOLROREL_Dimension_KAM. Values equal
                                    // to a seven-zero string are stored as empty.
                                    string id = ((SOLROREL_Dimension_KAM)i).ToString();
                                    string dim = "Dimension" + i;
                                    string d = GetString(rdr[dim]);
                                    je.Dimensions.Add(new JournalEntryDimension
                                    {
                                        Dimension = i,
                                        Description = string.Format("Global Dimension {0} Code", i),
                                        Value = d == "0000000" ? string.Empty : d,
                                        ID = id
                                    });
                                }
                               yield return je;

                               // The total is updated only when the caller asks for the next item,
                               // so a caller that stops early never reaches the balancing line
                               // below.
                               totalAmount += amount;
                            }

                            // Balancing entry against the TALDAVIA account and journal. Those are
                            // yielded by ReadLedgerAccounts (KAM only) and ReadJournals, so they
                            // must be kept in step. It is dated 31 Dec of the selection's last
                            // year.
                            JournalEntry je2 = new JournalEntry();
                            je2.JournalID = "TALDAVIA";
                            je2.LedgerAccountID = "TALDAVIA";
                            // Year and period come from the last selected period, while the rows
                            // above use the first year. Rows of +100 and -40 give a total of 60,
                            // so this line credits 60. A total of -25 debits 25, and a zero total
                            // yields a line with both amounts zero.
                            je2.FinancialYear = this.Selection.General.YearPeriodLast.Year;
                            je2.FinancialPeriod = this.Selection.General.YearPeriodLast.Period;
                            je2.EntryDate = new DateTime(this.Selection.General.YearPeriodLast.Year, 12,31);
                            je2.DocumentDate = je2.EntryDate;
                            je2.EffectiveDate = je2.EntryDate;
                            je2.Description = "TALDAVIA closing balance";

                            if (totalAmount > 0)
                            {
                                je2.CreditAmount = totalAmount;
                            }
                            else
                            {
                                je2.DebitAmount = totalAmount*-1;
                            }

                            // The balancing line carries one dimension per configured name, with
                            // null value and null ID.
                            for (int i = 1; i <= company.DimensionNames.Count; i++)
                            {

                                je2.Dimensions.Add(new JournalEntryDimension
                                {
                                    Dimension = i,
                                    Description = string.Format("Global Dimension {0} Code", i),
                                    Value =  null,
                                    ID = null
                                });
                            }

                            yield return je2;

                        }


                    }
                }
                con.Close();
            }
        }


        /// <summary>
        /// Yields VAT codes from Vatcodes.sql, which uses only placeholders {0} to {4}. The ledger
        /// account fields get no extra Trim call, but GetString already trims every value.
        /// </summary>
        public IEnumerable<TaxCode> ReadTaxCodes()
        {
            SOLRORELCompany company = (SOLRORELCompany)this.Selection.Company;
            SOLRORELConnection connection = (SOLRORELConnection)company.Connection;
            int fYear = this.Selection.General.YearPeriodFirst.Year;
            DateTime dateFirst = new DateTime(fYear, 1, 1);
            DateTime dateLast = new DateTime(fYear, 12, 31);
            string dateF = SingleQuotes(dateFirst.ToString("yyyyMMdd"));
            string dateL = SingleQuotes(dateLast.ToString("yyyyMMdd"));
            string mandant = SingleQuotes(((SOLRORELParameter)connection.GetParameter("client")).Value.ToString());
            using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
            {
                con.Open();
                using (IDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "Vatcodes.sql", Selection), connection.TablePrefix,mandant,
                                SingleQuotes(this.Selection.Company.ID.ToString()), dateF, dateL);
                    cmd.CommandTimeout = 10000;
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            TaxCode vc = new TaxCode();

                            vc.ID = GetString(rdr["ID"]).Trim();
                            vc.Description = GetString(rdr["DESCRIPTION"]).Trim();
                            // PERCENTAGE is read as a double, and a null percentage becomes 0.
                            vc.Percentage = GetDouble(rdr["PERCENTAGE"]);
                            vc.LedgerAccountReceivable = GetString(rdr["ACCOUNTNUMBER_RECEIVABLE"]);
                            vc.LedgerAccountPayable = GetString(rdr["ACCOUNTNUMBER_PAYABLE"]);
                            yield return vc;
                        }
                    }
                }
                con.Close();
            }
        }

        /// <summary>
        /// Yields the possible values of each dimension, one query per dimension index from 1 to
        /// the number of dimension names. Each index in turn opens its own connection and loads its
        /// own template: Dimensions1.sql, Dimensions2.sql and so on.
        /// </summary>
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions()
        {
            SOLRORELCompany company = (SOLRORELCompany)this.Selection.Company;
            SOLRORELConnection connection = (SOLRORELConnection)company.Connection;

            IParameter ledger = Parameter.Find(this.Selection.Parameters, "gl.leadingledger");
            string leadingLedger = ledger.Value.ToString();

            int fYear = this.Selection.General.YearPeriodFirst.Year;
            DateTime dateFirst = new DateTime(fYear, 1, 1);
            DateTime dateLast = new DateTime(fYear, 12, 31);
            string dateF = SingleQuotes(dateFirst.ToString("yyyyMMdd"));
            string dateL = SingleQuotes(dateLast.ToString("yyyyMMdd"));
            string mandant = SingleQuotes(((SOLRORELParameter)connection.GetParameter("client")).Value.ToString());

            for (int x = 1; x <= company.DimensionNames.Count; x++)
             {
                 using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
                 {
                    con.Open();
                    using (IDbCommand cmd = con.CreateCommand())
                    {
                       // Placeholders run from {0} to {5}, the last being the special company.
                       cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "Dimensions" + x.ToString() + ".sql", Selection), connection.TablePrefix,mandant,
                                SingleQuotes(this.Selection.Company.ID), dateF, dateL,SingleQuotes(company.SpecialCompany));
                        // When the formatted command is empty because the template is empty, one
                        // placeholder entry with ID Code and Description Name is yielded for that
                        // dimension and no query runs.
                        if (cmd.CommandText == string.Empty)
                        {
                            yield return new JournalEntryDimension
                                    {
                                        Dimension = x,
                                        ID = "Code",
                                        Description = "Name",
                                    };
                        }
                        else
                        {
                            cmd.CommandTimeout = 10000;
                            using (IDataReader rdr = cmd.ExecuteReader())
                            {
                                    while (rdr.Read())
                                    {
                                        // Code is converted with ToString before GetString, so a
                                        // DBNull code becomes an empty string.
                                        yield return new JournalEntryDimension
                                        {
                                            Dimension = x,
                                            ID = GetString(rdr["Code"].ToString().Trim()),
                                            Description = GetString(rdr["Name"]).Trim(),
                                        };
                                    }
                            }
                        }
                       
                    }
                    con.Close();
                 }
             }
        }

        /// <summary>
        /// The TALDAVIA journal is yielded first and unconditionally, because the opening-balance
        /// and KAM closing entries point to it.
        /// </summary>
        public IEnumerable<Journal> ReadJournals()
        {
            SOLRORELCompany company = (SOLRORELCompany)this.Selection.Company;
            SOLRORELConnection connection = (SOLRORELConnection)company.Connection;
            int fYear = this.Selection.General.YearPeriodFirst.Year;
            DateTime dateFirst = new DateTime(fYear, 1, 1);
            DateTime dateLast = new DateTime(fYear, 12, 31);
            string dateF = SingleQuotes(dateFirst.ToString("yyyyMMdd"));
            string dateL = SingleQuotes(dateLast.ToString("yyyyMMdd"));
            string mandant = SingleQuotes(((SOLRORELParameter)connection.GetParameter("client")).Value.ToString());

            // Uses type value -1, the same value the non-KAM journals below receive.
            yield return new Journal()
            {
                ID = "TALDAVIA",
                Description = "Starting balance",
                Type = (JournalType)(-1)
            };

           

            using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
            {
                con.Open();
                using (IDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "Journals.sql",Selection), connection.TablePrefix,mandant,
                                SingleQuotes(this.Selection.Company.ID), dateF, dateL);
                    cmd.CommandTimeout = 10000;
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {

                            // Skips IDs that are already keys in the journals dictionary.
                            if (!journals.ContainsKey(GetString(rdr["ID"]).Trim()))
                            {
                                // Only KAM journals are typed General. NKF, KFM and other variants
                                // keep type -1, as the TALDAVIA journal does.
                                JournalType type = (JournalType)(-1);
                                if (company.KAM_NKF_KFM == "KAM")
                                {
                                    type = JournalType.General;
                                }
                                yield return new Journal()
                                {
                                    ID = GetString(rdr["ID"]).Trim(),
                                    Description = GetString(rdr["DESCRIPTION"]).Trim(),
                                    Type = type
                                };
                            }


                        }
                    }
                }
                con.Close();
            }
        }

        /// <summary>
        /// Yields ledger accounts from LedgerAccounts.sql, with the balance or profit type chosen
        /// per variant.
        /// </summary>
        public IEnumerable<LedgerAccount> ReadLedgerAccounts()
        {
            SOLRORELCompany company = (SOLRORELCompany)this.Selection.Company;
            SOLRORELConnection connection = (SOLRORELConnection)company.Connection;

            IParameter ledger = Parameter.Find(this.Selection.Parameters, "gl.leadingledger");
            string leadingLedger = ledger.Value.ToString();

            int fYear = this.Selection.General.YearPeriodFirst.Year;
            DateTime dateFirst = new DateTime(fYear, 1, 1);
            DateTime dateLast = new DateTime(fYear, 12, 31);
            string dateF = SingleQuotes(dateFirst.ToString("yyyyMMdd"));
            string dateL = SingleQuotes(dateLast.ToString("yyyyMMdd"));
            string mandant = SingleQuotes(((SOLRORELParameter)connection.GetParameter("client")).Value.ToString());

            using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
            {
                con.Open();
                using (IDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "LedgerAccounts.sql", Selection), connection.TablePrefix,mandant,
                                SingleQuotes(company.ID), dateF, dateL);
                    cmd.CommandTimeout = 10000;
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            LedgerAccountType type=(LedgerAccountType)(-1);
                            // NKF: Type_U4 B means Balance, anything else Profit. KAM: every
                            // account is Profit. KFM: A or P means Balance, anything else Profit.
                            // Any other variant keeps type -1.
                            if (company.KAM_NKF_KFM == "NKF")
                                type = GetString(rdr["Type_U4"]) == "B" ? LedgerAccountType.Balance : LedgerAccountType.Profit;
                            else if (company.KAM_NKF_KFM == "KAM")
                            {
                                type =  LedgerAccountType.Profit;
                            }
                            else if (company.KAM_NKF_KFM == "KFM")
                                type = (GetString(rdr["Type_U4"]) == "A" || GetString(rdr["Type_U4"]) == "P") ? LedgerAccountType.Balance : LedgerAccountType.Profit;

                            yield return new LedgerAccount
                            {
                                ID = GetString(rdr["ID"]).Trim(),
                                Description = GetString(rdr["DESCRIPTION"]).Trim(),
                                Type = type
                            };
                        }
                    }
                }
                con.Close();

                // KAM needs the TALDAVIA account as the target of the closing balance entry
                // yielded by ReadJournalEntries. It is yielded after the database rows.
                if (company.KAM_NKF_KFM == "KAM")
                {
                    yield return new LedgerAccount
                    {
                        ID = "TALDAVIA",
                        Description = "Closing balance ledger account",
                        Type = LedgerAccountType.Profit
                    };

                }
            }
        }

        /// <summary>
        /// Yields debtors from Debtors.sql, whose placeholders add {5} special company and {6} the
        /// type list after the usual five.
        /// </summary>
        public IEnumerable<Debtor> ReadDebtors()
        {
            SOLRORELCompany company = (SOLRORELCompany)this.Selection.Company;
            SOLRORELConnection connection = (SOLRORELConnection)company.Connection;
            int fYear = this.Selection.General.YearPeriodFirst.Year;
            DateTime dateFirst = new DateTime(fYear, 1, 1);
            DateTime dateLast = new DateTime(fYear, 12, 31);
            string dateF = SingleQuotes(dateFirst.ToString("yyyyMMdd"));
            string dateL = SingleQuotes(dateLast.ToString("yyyyMMdd"));
            string mandant = SingleQuotes(((SOLRORELParameter)connection.GetParameter("client")).Value.ToString());
            string telephone = string.Empty;


            using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
            {
                con.Open();
                using (IDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "Debtors.sql", Selection), connection.TablePrefix,mandant,
                                SingleQuotes(company.ID.ToString()), dateF, dateL, SingleQuotes(company.SpecialCompany),dcTypes);
                    cmd.CommandTimeout = 10000;
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Only the first telephone column is read, and its trimmed value
                            // becomes Telephone.
                            string t1 = GetString(rdr["TELEPHONE1"]).Trim();

                            telephone = t1;
                            // ADDRESS1 is turned into text before GetString, so a DBNull address
                            // becomes an empty street.
                            Debtor d = new Debtor()
                            {
                                ID = GetString(rdr["ID"]).Trim(),
                                CompanyName = GetString(rdr["NAME1"]).Trim(),
                                StreetAddress = new Address()
                                {
                                    Street = GetString(rdr["ADDRESS1"].ToString().Trim()),
                                    PostalCode = GetString(rdr["ZIPCODE1"]).Trim(),
                                    City = GetString(rdr["CITY1"]).Trim(),
                                    Country = GetString(rdr["COUNTRY"]).Trim()
                                },
                                Telephone = telephone,
                                Fax = GetString(rdr["TELEFAX1"]).Trim(),
                                Email = GetString(rdr["EMAIL"]).Trim(),
                                VATNumber = GetString(rdr["TAX_REGISTRATION_NUMBER"]).Trim(),
                            };
                            yield return d;
                          
                        }
                    }
                }
                con.Close();
            }
        }

        /// <summary>
        /// Yields debtor ledger entries. The field mapping differs per variant, and as in
        /// ReadJournalEntries only the block that matches KAM_NKF_KFM reads rows.
        /// </summary>
        public IEnumerable<DebtorEntry> ReadDebtorEntries()
        {
            SOLRORELCompany company = (SOLRORELCompany)this.Selection.Company;
            SOLRORELConnection connection = (SOLRORELConnection)company.Connection;
            int fYear = this.Selection.General.YearPeriodFirst.Year;
            DateTime dateFirst = new DateTime(fYear, 1, 1);
            DateTime dateLast = new DateTime(fYear, 12, 31);
            string dateF = SingleQuotes(dateFirst.ToString("yyyyMMdd"));
            string dateL = SingleQuotes(dateLast.ToString("yyyyMMdd"));
            string mandant = SingleQuotes(((SOLRORELParameter)connection.GetParameter("client")).Value.ToString());

            using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
            {
                con.Open();
                using (IDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "DebtorEntries.sql", Selection), connection.TablePrefix,mandant,
                                SingleQuotes(this.Selection.Company.ID), dateF, dateL, SingleQuotes(company.SpecialCompany), dcTypes, SingleQuotes(fYear));
                    cmd.CommandTimeout = 10000;
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        if (company.KAM_NKF_KFM == "KAM")
                        {
                            while (rdr.Read())
                            {
                                // KAM uses the entry date as the invoice date and the selection's
                                // first year as the financial year. It also reads ReductionAmount,
                                // which the other variants leave unset.
                                DebtorEntry d = new DebtorEntry()
                                {
                                    DebtorID = GetString(rdr["DebtorCode"]),
                                    JournalID = GetString(rdr["JournalCode"]),
                                    Description = GetString(rdr["Description"]),
                                    InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                                    EntryDate = GetDateTime2(rdr["EntryDate"]),
                                    DueDate = GetDateTime2(rdr["DueDate"]),
                                    InvoiceDate = GetDateTime2(rdr["EntryDate"]),
                                    FinancialYear = fYear,
                                    FinancialPeriod = GetInteger(rdr["Period"]),
                                    Reference = GetString(rdr["Reference"]),
                                    UserID = GetString(rdr["UserCode"]),
                                };
                                // BookingType 1 is a receipt, 2 a transaction, and anything else
                                // an invoice. This includes a null column, which GetInteger turns
                                // into -1.
                                int type = GetInteger(rdr["BookingType"]);
                                switch (type)
                                { 
                                    case 1:
                                        d.Type = CreditorDebtorEntryType.Receipt ;
                                        break;
                                    case 2:
                                        d.Type = CreditorDebtorEntryType.Transaction;
                                        break;
                                    default:
                                        d.Type = CreditorDebtorEntryType.Invoice;
                                        break;
                                }


                                d.NettAmount = GetDecimal(rdr["NettAmount"]);
                                d.VatAmount = GetDecimal(rdr["VatAmount"]);
                                d.TotalAmount = GetDecimal(rdr["TotalAmount"]);
                                d.ReductionAmount = GetDecimal(rdr["ReductionAmount"]);
                                yield return d;
                            }
                        }

                        if (company.KAM_NKF_KFM == "NKF")
                        {
                            while (rdr.Read())
                            {
                                // NKF reads the invoice date and the financial year from their own
                                // columns.
                                DebtorEntry d = new DebtorEntry()
                                {
                                    DebtorID = GetString(rdr["DebtorCode"]),
                                    JournalID = GetString(rdr["JournalCode"]),
                                    Description = GetString(rdr["Description"]),
                                    InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                                    EntryDate = GetDateTime2(rdr["EntryDate"]),
                                    DueDate = GetDateTime2(rdr["DueDate"]),
                                    InvoiceDate = GetDateTime2(rdr["InvoiceDate"]),
                                    FinancialYear = GetInteger(rdr["FinancialYear"]),
                                    FinancialPeriod = GetInteger(rdr["Period"]),
                                    Reference = GetString(rdr["Reference"]),
                                    UserID = GetString(rdr["UserCode"]),

                                };
                                
                                int type = GetInteger(rdr["BookingType"]);
                                switch (type)
                                {
                                    case 1:
                                        d.Type = CreditorDebtorEntryType.Receipt;
                                        break;
                                    case 2:
                                        d.Type = CreditorDebtorEntryType.Transaction;
                                        break;
                                    default:
                                        d.Type = CreditorDebtorEntryType.Invoice;
                                        break;
                                }

                                d.NettAmount = GetDecimal(rdr["NettAmount"]);
                                d.TotalAmount = GetDecimal(rdr["TotalAmount"]);
                                d.VatAmount = GetDecimal(rdr["VatAmount"]);
                               
                                yield return d;
                            }
                        }

                        if (company.KAM_NKF_KFM == "KFM")
                        {
                            while (rdr.Read())
                            {
                                // KFM has no booking type or VAT columns here. Type keeps its
                                // default, year and period come from the YearPeriod text, and the
                                // net amount is set equal to the total.
                                DebtorEntry d = new DebtorEntry()
                                {
                                    DebtorID = GetString(rdr["DebtorCode"]),
                                    JournalID = GetString(rdr["JournalCode"]),
                                    Description = GetString(rdr["Description"]),
                                    InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                                    EntryDate = GetDateTime2(rdr["EntryDate"]),
                                    DueDate = GetDateTime2(rdr["DueDate"]),
                                    InvoiceDate = GetDateTime2(rdr["InvoiceDate"]),
                                    FinancialYear = GetDateTime2(rdr["YearPeriod"]).Year,
                                    FinancialPeriod = GetDateTime2(rdr["YearPeriod"]).Month,
                                    Reference = GetString(rdr["Reference"]),
                                    UserID = GetString(rdr["UserCode"]),
                                    TotalAmount = GetDecimal(rdr["TotalAmount"]),
                                };
                                d.NettAmount = d.TotalAmount;
                                yield return d;
                            }
                        }
                    }
                }
                con.Close();
            }
        }

        /// <summary>
        /// Returns an empty sequence, so no periods are read.
        /// </summary>
        public IEnumerable<Period> ReadPeriods()
        {
            yield break;
        }

        /// <summary>
        /// Yields users from Users.sql and then a fixed BATCH user, which is appended even when the
        /// query returns no rows.
        /// </summary>
        public IEnumerable<User> ReadUsers()
        {
            SOLRORELCompany company = (SOLRORELCompany)this.Selection.Company;
            SOLRORELConnection connection = (SOLRORELConnection)company.Connection;

            int fYear = this.Selection.General.YearPeriodFirst.Year;
            DateTime dateFirst = new DateTime(fYear, 1, 1);
            DateTime dateLast = new DateTime(fYear, 12, 31);
            string dateF = SingleQuotes(dateFirst.ToString("yyyyMMdd"));
            string dateL = SingleQuotes(dateLast.ToString("yyyyMMdd"));
            string mandant = SingleQuotes(((SOLRORELParameter)connection.GetParameter("client")).Value.ToString());

            using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
            {
                con.Open();
                using (IDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandTimeout = 10000;
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "Users.sql", Selection), connection.TablePrefix,mandant,
                               SingleQuotes(this.Selection.Company.ID), dateF, dateL);
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {

                            User u = new User();
                            u.ID = GetString(rdr["UserCode"]).Trim();
                            u.Name = GetString(rdr["UserName"]).Trim();
                            yield return u;

                        }
                    }

                    yield return new User
                    {
                       ID = "BATCH",
                       Name = "System user TALDAVIA"
                    }; 
                    
                }
                con.Close();
            }
        }

        /// <summary>
        /// Returns an empty sequence, so no user groups are read.
        /// </summary>
        public IEnumerable<UserGroup> ReadUserGroups()
        {
            yield break;
        }

        /// <summary>
        /// Yields creditors from Creditors.sql with the same placeholders and column mapping as
        /// ReadDebtors.
        /// </summary>
        public IEnumerable<Creditor> ReadCreditors()
        {
            SOLRORELCompany company = (SOLRORELCompany)this.Selection.Company;
            SOLRORELConnection connection = (SOLRORELConnection)company.Connection;

            int fYear = this.Selection.General.YearPeriodFirst.Year;
            DateTime dateFirst = new DateTime(fYear, 1, 1);
            DateTime dateLast = new DateTime(fYear, 12, 31);
            string dateF = SingleQuotes(dateFirst.ToString("yyyyMMdd"));
            string dateL = SingleQuotes(dateLast.ToString("yyyyMMdd"));
            string mandant = SingleQuotes(((SOLRORELParameter)connection.GetParameter("client")).Value.ToString());
            string telephone = string.Empty;

            using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
            {
                con.Open();
                using (IDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "Creditors.sql", Selection), connection.TablePrefix,mandant,
                                SingleQuotes(company.ID), dateF, dateL, SingleQuotes(company.SpecialCompany),dcTypes);
                    cmd.CommandTimeout = 10000;
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            string t1 = GetString(rdr["TELEPHONE1"]).Trim();

                            telephone = t1;
                            Creditor d = new Creditor()
                            {
                                ID = GetString(rdr["ID"]).Trim(),
                                CompanyName = GetString(rdr["NAME1"]).Trim(),
                                StreetAddress = new Address()
                                {
                                    Street = GetString(rdr["ADDRESS1"].ToString().Trim()),
                                    PostalCode = GetString(rdr["ZIPCODE1"]).Trim(),
                                    City = GetString(rdr["CITY1"]).Trim(),
                                    Country = GetString(rdr["COUNTRY"]).Trim()
                                },
                                Telephone = telephone,
                                Fax = GetString(rdr["TELEFAX1"]).Trim(),
                                Email = GetString(rdr["EMAIL"]).Trim(),
                                VATNumber = GetString(rdr["TAX_REGISTRATION_NUMBER"]).Trim(),
                            };
                            yield return d;

                        }
                    }
                }
                con.Close();
            }


        }

        /// <summary>
        /// Yields creditor ledger entries, matching ReadDebtorEntries column for column with
        /// CreditorCode in place of DebtorCode.
        /// </summary>
        public IEnumerable<CreditorEntry> ReadCreditorEntries()
        {
            SOLRORELCompany company = (SOLRORELCompany)this.Selection.Company;
            SOLRORELConnection connection = (SOLRORELConnection)company.Connection;

            int fYear = this.Selection.General.YearPeriodFirst.Year;
            DateTime dateFirst = new DateTime(fYear, 1, 1);
            DateTime dateLast = new DateTime(fYear, 12, 31);
            string dateF = SingleQuotes(dateFirst.ToString("yyyyMMdd"));
            string dateL = SingleQuotes(dateLast.ToString("yyyyMMdd"));
            string mandant = SingleQuotes(((SOLRORELParameter)connection.GetParameter("client")).Value.ToString());

            using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
            {
                con.Open();
                using (IDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "CreditorEntries.sql", Selection), connection.TablePrefix,mandant,
                                SingleQuotes(this.Selection.Company.ID), dateF, dateL, SingleQuotes(company.SpecialCompany), dcTypes, SingleQuotes(fYear));
                    cmd.CommandTimeout = 10000;
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        if (company.KAM_NKF_KFM == "KAM")
                        {
                            while (rdr.Read())
                            {
                                // KAM: the invoice date comes from EntryDate, the financial year
                                // from the selection, and ReductionAmount is filled.
                                CreditorEntry c = new CreditorEntry()
                                {
                                    CreditorID = GetString(rdr["CreditorCode"]),
                                    JournalID = GetString(rdr["JournalCode"]),
                                    Description = GetString(rdr["Description"]),
                                    InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                                    EntryDate = GetDateTime2(rdr["EntryDate"]),
                                    DueDate = GetDateTime2(rdr["DueDate"]),
                                    InvoiceDate = GetDateTime2(rdr["EntryDate"]),
                                    FinancialYear = fYear,
                                    FinancialPeriod = GetInteger(rdr["Period"]),
                                    Reference = GetString(rdr["Reference"]),
                                    UserID = GetString(rdr["UserCode"]),
                                };
                                
                                // Same booking-type mapping as debtor entries: 1 is a receipt, 2 a
                                // transaction, anything else an invoice.
                                int type = GetInteger(rdr["BookingType"]);
                                switch (type)
                                {
                                    case 1:
                                        c.Type = CreditorDebtorEntryType.Receipt;
                                        break;
                                    case 2:
                                        c.Type = CreditorDebtorEntryType.Transaction;
                                        break;
                                    default:
                                        c.Type = CreditorDebtorEntryType.Invoice;
                                        break;
                                }

                                c.NettAmount = GetDecimal(rdr["NettAmount"]);
                                c.VatAmount = GetDecimal(rdr["VatAmount"]);
                                c.TotalAmount = GetDecimal(rdr["TotalAmount"]);
                                c.ReductionAmount = GetDecimal(rdr["ReductionAmount"]);
                                yield return c;

                            }
                        }

                        if (company.KAM_NKF_KFM == "NKF")
                        {
                            while (rdr.Read())
                            {
                                CreditorEntry c = new CreditorEntry()
                                {
                                    CreditorID = GetString(rdr["CreditorCode"]),
                                    JournalID = GetString(rdr["JournalCode"]),
                                    Description = GetString(rdr["Description"]),
                                    InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                                    EntryDate = GetDateTime2(rdr["EntryDate"]),
                                    DueDate = GetDateTime2(rdr["DueDate"]),
                                    InvoiceDate = GetDateTime2(rdr["InvoiceDate"]),
                                    FinancialYear = GetInteger(rdr["FinancialYear"]),
                                    FinancialPeriod = GetInteger(rdr["Period"]),
                                    Reference = GetString(rdr["Reference"]), 
                                    UserID = GetString(rdr["UserCode"]),

                                };
                                int type = GetInteger(rdr["BookingType"]);
                                switch (type)
                                {
                                    case 1:
                                        c.Type = CreditorDebtorEntryType.Receipt;
                                        break;
                                    case 2:
                                        c.Type = CreditorDebtorEntryType.Transaction;
                                        break;
                                    default:
                                        c.Type = CreditorDebtorEntryType.Invoice;
                                        break;
                                }

                                

                                c.NettAmount = GetDecimal(rdr["NettAmount"]);
                                c.TotalAmount = GetDecimal(rdr["TotalAmount"]);
                                c.VatAmount = GetDecimal(rdr["VatAmount"]);
                                
                                

                                yield return c;
                            }
                        }

                        if (company.KAM_NKF_KFM == "KFM")
                        {
                            while (rdr.Read())
                            {
                                // KFM: there is no booking type, year and period come from
                                // YearPeriod, and the net amount is copied from the total.
                                CreditorEntry c = new CreditorEntry()
                                {
                                    CreditorID = GetString(rdr["CreditorCode"]),
                                    JournalID = GetString(rdr["JournalCode"]),
                                    Description = GetString(rdr["Description"]),
                                    InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                                    EntryDate = GetDateTime2(rdr["EntryDate"]),
                                    DueDate = GetDateTime2(rdr["DueDate"]),
                                    InvoiceDate = GetDateTime2(rdr["InvoiceDate"]),
                                    FinancialYear = GetDateTime2(rdr["YearPeriod"]).Year,
                                    FinancialPeriod = GetDateTime2(rdr["YearPeriod"]).Month,
                                    Reference = GetString(rdr["Reference"]),
                                    UserID = GetString(rdr["UserCode"]),
                                    TotalAmount = GetDecimal(rdr["TotalAmount"]),
                                    
                                };
                                c.NettAmount = c.TotalAmount;
                                yield return c;

                            }
                        }
                    }
                }
                con.Close();
            }
        }

        /// <summary>
        /// Yields open debtor items as at the selection's DateAPAR. Placeholders {7} and {8} carry
        /// that date and a ready-made SQL condition.
        /// </summary>
        public IEnumerable<AccountReceivable> ReadAccountsReceivable()
        {
            SOLRORELCompany company = (SOLRORELCompany)this.Selection.Company;
            SOLRORELConnection connection = (SOLRORELConnection)company.Connection;
            int fYear = this.Selection.General.YearPeriodFirst.Year;
            DateTime dateFirst = new DateTime(fYear, 1, 1);
            DateTime dateLast = new DateTime(fYear, 12, 31);
            string dateF = SingleQuotes(dateFirst.ToString("yyyyMMdd"));
            string dateL = SingleQuotes(dateLast.ToString("yyyyMMdd"));

            // The cut-off condition depends on the date. On 31 December it compares O_KSJAHR with
            // the first selected year, and on any other day it compares D_BUCDAT with DateAPAR.
            // For 30 June 2024 the text is D_BUCDAT <= '20240630'. The year test uses the first
            // selected year, not the year of DateAPAR.
            DateTime dateAPAR = this.Selection.General.DateAPAR;
            string dateFilter = "";
            if (dateAPAR.Day==31 && dateAPAR.Month==12)
                dateFilter ="O_KSJAHR <= " + SingleQuotes(fYear);
            else
                dateFilter = "D_BUCDAT <= " + SingleQuotes(dateAPAR.ToString("yyyyMMdd"));            

            string mandant = SingleQuotes(((SOLRORELParameter)connection.GetParameter("client")).Value.ToString());

            using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
            {
                con.Open();
                using (IDbCommand cmd = con.CreateCommand())
                {
                    // The condition in {8} goes in as raw SQL, while DateAPAR in {7} is quoted as
                    // yyyyMMdd.
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "AccountsReceivable.sql", Selection), connection.TablePrefix,mandant,
                                SingleQuotes(this.Selection.Company.ID), dateF, dateL, SingleQuotes(company.SpecialCompany), dcTypes,SingleQuotes(this.Selection.General.DateAPAR.ToString("yyyyMMdd")),dateFilter);
                    cmd.CommandTimeout = 10000;
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // Year and period come from the invoice date, except that KAM replaces
                            // the period with its Period column. Currency amounts are read from
                            // the same columns as the base amounts, so both are equal.
                            AccountReceivable d = new AccountReceivable()
                            {
                                DebtorID = GetString(rdr["DebtorCode"]).Trim(),
                                Description = GetString(rdr["Description"]),
                                InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                                InvoiceDate = GetDateTime2(rdr["InvoiceDate"]),
                                InvoiceDueDate = GetDateTime2(rdr["DueDate"]),
                                FinancialYear = GetDateTime2(rdr["InvoiceDate"]).Year,
                                FinancialPeriod = GetDateTime2(rdr["InvoiceDate"]).Month,
                                UserID = GetString(rdr["UserCode"]),
                                InvoiceAmount = GetDecimal(rdr["InvoiceAmount"]),
                                InvoiceOpenAmount = GetDecimal(rdr["OpenAmount"]),
                                CurrencyCode = GetString(rdr["CurrencyCode"]),
                                CurrencyInvoiceAmount = GetDecimal(rdr["InvoiceAmount"]),
                                CurrencyInvoiceOpenAmount = GetDecimal(rdr["OpenAmount"]),
                            };
                            if (company.KAM_NKF_KFM == "KAM")
                            {
                                d.FinancialPeriod = GetInteger(rdr["Period"]);
                            }
                            yield return d;
                        }
                    }
                }
                con.Close();
            }
        }

        /// <summary>
        /// Yields open creditor items like ReadAccountsReceivable, but builds the cut-off condition
        /// only for KAM and NKF. KFM receives an empty string in placeholder {8}.
        /// </summary>
        public IEnumerable<AccountPayable> ReadAccountsPayable()
        {
            SOLRORELCompany company = (SOLRORELCompany)this.Selection.Company;
            SOLRORELConnection connection = (SOLRORELConnection)company.Connection;
            int fYear = this.Selection.General.YearPeriodFirst.Year;
            DateTime dateFirst = new DateTime(fYear, 1, 1);
            DateTime dateLast = new DateTime(fYear, 12, 31);
            string dateF = SingleQuotes(dateFirst.ToString("yyyyMMdd"));
            string dateL = SingleQuotes(dateLast.ToString("yyyyMMdd"));
            DateTime dateAPAR = this.Selection.General.DateAPAR;
            string dateFilter ="";
            if (company.KAM_NKF_KFM == "KAM" || company.KAM_NKF_KFM == "NKF")
            {
                if (dateAPAR.Day == 31 && dateAPAR.Month == 12)
                    dateFilter = "O_KSJAHR <= " + SingleQuotes(fYear);
                else
                    dateFilter = "D_BUCDAT <= " + SingleQuotes(dateAPAR.ToString("yyyyMMdd"));
            }
            
            string mandant = SingleQuotes(((SOLRORELParameter)connection.GetParameter("client")).Value.ToString());

            using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
            {
                con.Open();
                using (IDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "AccountsPayable.sql", Selection), connection.TablePrefix, mandant,
                                SingleQuotes(this.Selection.Company.ID), dateF, dateL, SingleQuotes(company.SpecialCompany), dcTypes, SingleQuotes(dateAPAR.ToString("yyyyMMdd")),dateFilter);
                    cmd.CommandTimeout = 10000;
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {

                            // Same year, period and currency mapping as the receivable items.
                            AccountPayable d = new AccountPayable()
                            {
                                CreditorID = GetString(rdr["CreditorCode"]).Trim(),
                                Description = GetString(rdr["Description"]),
                                InvoiceNumber = GetString(rdr["InvoiceNumber"]),
                                InvoiceDate = GetDateTime2(rdr["InvoiceDate"]),
                                InvoiceDueDate = GetDateTime2(rdr["DueDate"]),
                                FinancialYear = GetDateTime2(rdr["InvoiceDate"]).Year,
                                FinancialPeriod = GetDateTime2(rdr["InvoiceDate"]).Month,                              

                                UserID = GetString(rdr["UserCode"]),
                                InvoiceAmount = GetDecimal(rdr["InvoiceAmount"]),
                                InvoiceOpenAmount = GetDecimal(rdr["OpenAmount"]),
                                CurrencyCode = GetString(rdr["CurrencyCode"]),
                                CurrencyInvoiceAmount = GetDecimal(rdr["InvoiceAmount"]),
                                CurrencyInvoiceOpenAmount = GetDecimal(rdr["OpenAmount"]),
                            };
                            if (company.KAM_NKF_KFM == "KAM")
                            {
                                d.FinancialPeriod = GetInteger(rdr["Period"]);
                            }
                            yield return d;
                        }
                    }
                }
                con.Close();
            }
        }

        /// <summary>
        /// Builds the quoted type list from GetDebtorCreditorTypes.sql, with placeholders {0} table
        /// prefix, {1} client and {2} special company. Rows D and K give 'D','K', and no rows give
        /// an empty string. It runs eagerly, with its own connection, when called from the
        /// constructor.
        /// </summary>
        public string GetDebtorCreditorTypes()
        {
            SOLRORELCompany company = (SOLRORELCompany)this.Selection.Company;
            SOLRORELConnection connection = (SOLRORELConnection)company.Connection;
            string mandant = SingleQuotes(((SOLRORELParameter)connection.GetParameter("client")).Value.ToString());
            string result = string.Empty;
            using (IDbConnection con = DatabaseReader.ConnectionFactory(connection.Connector, connection.ConnectionString))
            {
                con.Open();
                using (IDbCommand cmd = con.CreateCommand())
                {
                    cmd.CommandText = string.Format(QuerieResourceReader.GetQueryResource(connection.Connector, "GetDebtorCreditorTypes.sql", Selection), connection.TablePrefix,mandant,SingleQuotes(company.SpecialCompany));
                    cmd.CommandTimeout = 10000;
                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            if (result == string.Empty)
                            {
                                result = SingleQuotes(GetString(rdr["DCType"]));
                            }
                            else
                            {
                                result = result + "," + SingleQuotes(GetString(rdr["DCType"]));
                            }
                        }
                    }
                }
                con.Close();
            }
            return result;
        }

        /// <summary>
        /// Builds an SQL condition on GLFY, set to the year minus 2000, and on GLPN, the period.
        /// From 2023 period 3 to 2023 period 9 it gives (GLFY = 23 AND GLPN &gt;= 3 AND GLPN &lt;=
        /// 9).
        /// </summary>
        private static string CreatePeriodFilter(ISelection selection)
        {
            int startYear = selection.General.YearPeriodFirst.Year;
            int endYear = selection.General.YearPeriodLast.Year;
            int startPeriod = selection.General.YearPeriodFirst.Period;
            int endPeriod = selection.General.YearPeriodLast.Period;

            if (startYear == endYear)
            {
                return string.Format("(GLFY = {0} AND GLPN >= {1} AND GLPN <= {2})", startYear - 2000, startPeriod, endPeriod);
            }

            // Across years it ORs the tail of the first year, the head of the last year and any
            // whole years in between. For 2023 period 10 to 2024 period 3 the third part is GLFY >
            // 23 AND GLFY < 24, which matches nothing, so only the first two parts count.
            return string.Format("(GLFY = {0} AND GLPN >= {1}) OR (GLFY = {2} AND GLPN <= {3}) OR (GLFY > {0} AND GLFY < {2})", startYear - 2000, startPeriod, endYear - 2000, endPeriod);
        }

        /// <summary>
        /// Fills Class for accounts at Level 3 or deeper, after FindParents has set Parent. An
        /// account takes its parent's Name when that parent is also at Level 3 or deeper, and its
        /// own Name otherwise.
        /// </summary>
        private static void DetermineClasses(List<SOLRORELCompanyReader.SOLRORELAccount> account)
        {
            FindParents(account);

            for (int x = 0; x < account.Count; x++)
            {
                if (account[x].Level < 3)
                {
                    continue;
                }

                string @class = account[x].Name;
                if (account[x].Level >= 3)
                {
                    string number = account[x].Parent;
                    if (!string.IsNullOrEmpty(number))
                    {
                        // A non-empty Parent must match some account's Number, ignoring case. Find
                        // returns null when nothing matches, and reading Level would then throw
                        // NullReferenceException.
                        var parentAccount =
                            account.Find(a => a.Number.Equals(number, StringComparison.OrdinalIgnoreCase));

                        if (parentAccount.Level >= 3)
                        {
                            @class = parentAccount.Name;
                        }
                    }
                }
                account[x].Class = @class;
            }
        }

        /// <summary>
        /// Sets Parent by list position, so the list must place each parent before its children.
        /// </summary>
        private static void FindParents(IList<SOLRORELCompanyReader.SOLRORELAccount> account)
        {
            // Work backwards to assign first parent.
            for (int x = account.Count - 1; x >= 0; x--)
            {
                // Starting from the row just before x, the loop skips back over rows with the same
                // MCU and a Level at least as deep. The first row that breaks either condition
                // becomes the parent. With levels 1, 2, 3, 3 in one MCU, rows 2 and 3 both get row
                // 1, and row 1 gets row 0.
                int y = x - 1;
                // A row whose predecessor has a different MCU keeps its Parent unchanged. When the
                // skip stops at a row of another MCU, that row becomes the parent. If the skip
                // runs past the start, y becomes -1 and indexing throws
                // ArgumentOutOfRangeException, so the first row of each run must be shallower than
                // the rows after it.
                if (y >= 0 && account[y].MCU == account[x].MCU)
                {
                    while (y >= 0 && account[y].MCU == account[x].MCU && account[y].Level >= account[x].Level)
                    {
                        y--;
                    }
                    account[x].Parent = account[y].Number;
                }
            }

            if (account.Count > 0)
            {
                // The first row becomes its own parent by name rather than by number.
                account[0].Parent = account[0].Name;
            }
        }

        /// <summary>
        /// DBNull becomes DateTime.MinValue, and anything else goes through Convert.ToDateTime.
        /// </summary>
        private static DateTime GetDateTime(object value)
        {
            return Convert.IsDBNull(value) ? DateTime.MinValue : Convert.ToDateTime(value);
        }

        /// <summary>
        /// Dates here are yyyyMMdd text. DBNull or blank text gives DateTime.MinValue, and any
        /// other shape, such as 2024-03-15, makes ParseExact throw FormatException.
        /// </summary>
        public static DateTime GetDateTime2(object value)
        {
            if (Convert.IsDBNull(value)||string.IsNullOrEmpty(value.ToString().Trim()))
            {
                return DateTime.MinValue;
            }
            return DateTime.ParseExact(GetString(value), "yyyyMMdd", CultureInfo.InvariantCulture);
            
        }

        /// <summary>
        /// DBNull becomes 0, so a null amount adds nothing to sums such as the KAM balance.
        /// </summary>
        private static decimal GetDecimal(object value)
        {
            return Convert.IsDBNull(value) ? 0M : Convert.ToDecimal(value);
        }

        private static double GetDouble(object value)
        {
            return Convert.IsDBNull(value) ? 0D : Convert.ToDouble(value);
        }

        /// <summary>
        /// DBNull becomes -1. The booking-type switches treat that as an invoice, and it becomes
        /// the period of KAM rows that have none.
        /// </summary>
        private static int GetInteger(object value)
        {
            return Convert.IsDBNull(value) ? -1 : Convert.ToInt32(value);
        }

        /// <summary>
        /// DBNull becomes an empty string. Other values are converted and trimmed, so every caller
        /// receives trimmed text.
        /// </summary>
        private static string GetString(object value)
        {
            return Convert.IsDBNull(value) ? string.Empty : Convert.ToString(value).Trim();
        }

        /// <summary>
        /// Formats a value as text: decimals with two places, so 12.5 becomes 12.50; dates as
        /// yyyy-MM-dd; anything else through Convert.ToString. The invariant culture keeps the
        /// decimal separator a dot.
        /// </summary>
        private static string GetUDF(object value)
        {
            if (Convert.IsDBNull(value))
            {
                return string.Empty;
            }
            else if (value is decimal)
            {
                return Convert.ToDecimal(value).ToString("F2", CultureInfo.InvariantCulture);
            }
            else if (value is DateTime)
            {
                return Convert.ToDateTime(value).ToString(@"yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value);
        }

        /// <summary>
        /// Wraps a value in single quotes and doubles any embedded ones, so it's becomes 'it''s'
        /// and the year 2024 becomes '2024'. A null value converts to an empty string and gives two
        /// quote characters.
        /// </summary>
        private static string SingleQuotes<T>(T value)
        {
            return "'" + Convert.ToString(value).Replace("'", "''") + "'";
        }

        /// <summary>
        /// Adds 1900000 and splits the decimal digits: the first four give the year and the rest
        /// give the day of that year. For 124032 this gives 2024032, year 2024, day 32, which is 1
        /// February 2024. Inputs whose sum has a different digit count shift the split.
        /// </summary>
        public static DateTime JulianToDateTime(int julianDate)
        {
            int date = julianDate + 1900000;
            int year = Convert.ToInt32(date.ToString().Substring(0, 4));
            int day = Convert.ToInt32(date.ToString().Substring(4));
            DateTime result = new DateTime(year, 1, 1);
            return result.AddDays(day - 1);
        }

        #region Implementation of IDisposable
        /// <summary>
        /// The finalizer calls Dispose(false), so only the unmanaged branch applies.
        /// </summary>
        ~SOLRORELCompanyReader()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Runs the managed clean-up branch, then suppresses the finalizer so the object is not
        /// finalized after an explicit Dispose.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Both branches are empty. The reader keeps no connection in its fields, since each Read
        /// method disposes its own.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // get rid of managed resources
            }

            // get rid of unmanaged resources
        }
        #endregion

    }
}
