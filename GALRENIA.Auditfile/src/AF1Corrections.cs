/*
 * Identifies which bookkeeping package produced an audit file and applies that package's rules
 * when turning its rows into journal entries. The caller gets an enmSoftwareType once from
 * GetAuditfileIdentification, using the file's description and financial year. It then passes that
 * value to GetDebtorCreditorType, GetGeneralLedgerType and LedgerMutationsCorrections, which each
 * switch on it. LedgerMutationsCorrections reads the current row of a DbDataReader that the caller
 * has already positioned, and it asks AF1DB to classify the customer or supplier ID. Every method
 * that does work is static and reads only its arguments, and the private helpers turn DBNull or
 * blank values into empty strings or zeros.
 */
using System;
using System.Data.Common;
using System.Globalization;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Holds static mapping and correction routines keyed by package type; nothing here needs an
    /// instance.
    /// </summary>
    public class AF1Corrections
    {
        System.Globalization.NumberFormatInfo _numberFormatInfo = new System.Globalization.NumberFormatInfo();

        /// <summary>
        /// Only NotSet has an explicit number (-1) after Unknown's 0; every later member is
        /// numbered by declaration order, so inserting a member in the middle shifts the numbers of
        /// all the members after it.
        /// </summary>
        public enum enmSoftwareType : int
        {
            /// <summary>
            /// Returned by GetAuditfileIdentification when no known description prefix matches.
            /// </summary>
            NotSet = -1,
            Unknown = 0,
            AccountView,
            Multivers,
            ExactWindows,
            Navision,
            Cash,
            MultiversCB,
            SnelstartDOS,
            MINOX,
            FreePack,
            Syntess,
            CompAny,
            SnelStart653,
            SnelStart744,
            DataFin9810,
            MultiversExtended33,
            AccisKluwer,
            iMuis,
            KS_Software,
            Fortuna707,
            Finalist,
            Navision360,
            AfasDos,
            PlusIntTrans,
            ADMEPLUS,
            Sera,
            BaanERP,
            VERSIE2006I,
            SUPWIN,
            KOMAS70,
            FINAS54,
            CASHANDPAY,
            INTRAMED445,
            Accept,
            Twinfield,
            Reeleezee,
            ADP,
            WinBoekhouden,
            WinBoekhoudenOnline
        }

        /// <summary>
        /// Get the name of the software.
        /// </summary>
        /// <param name="desc"></param>
        /// <param name="version"></param>
        /// <param name="financialYear"></param>
        /// <returns></returns>
        public static enmSoftwareType GetAuditfileIdentification(string desc, string version, string financialYear)
        {
            // Both inputs are lowered with the invariant culture, so every prefix below is written
            // in lower case; a null desc or version throws here before any check runs.
            string softwareDescription = desc.ToLowerInvariant();
            string softwareVersion = version.ToLowerInvariant();

            // This is a substring match rather than a prefix match, and it runs before every other
            // check, so any description containing "multivers" anywhere returns Multivers, except
            // the Multivers CB and Multivers Extended descriptions handled further down.
            if (softwareDescription.IndexOf("multivers") != -1
                && !softwareDescription.StartsWith("unit 4 / multivers cb")
                && !softwareDescription.StartsWith("unit 4 multivers extended"))
            {
                return enmSoftwareType.Multivers;
            }

            // Checks run in order and the first match returns, so when one prefix is the start of
            // another, the longer one must be tested earlier, as "cash&pay" is before "cash".
            if (softwareDescription.StartsWith("accountview"))
            {
                // version is always 0.0
                // we can't identify the actual version
                return enmSoftwareType.AccountView;
            }
            // Fix for Exact for Windows
            if (softwareDescription.StartsWith("exact voor windows") || softwareDescription.StartsWith("exact globe"))
            {
                // version is always 0.0
                // we can't identify the actual version
                return enmSoftwareType.ExactWindows;

            }
            // Fix for Navision            
            if (softwareDescription.StartsWith("nl 2.60.e"))
            {
                return enmSoftwareType.Navision;
            }

            // Fix for CASH
            if (softwareDescription.StartsWith("cash&pay"))
            {
                return enmSoftwareType.CASHANDPAY;
            }

            // Reached only when the description does not begin with "cash&pay", which has already
            // returned; any other description beginning with "cash", such as "cash2000", gives
            // Cash.
            if (softwareDescription.StartsWith("cash2000") || softwareDescription.StartsWith("cash.l07") || softwareDescription.StartsWith("cash"))
            {
                if (!softwareDescription.StartsWith("cash&pay"))
                    return enmSoftwareType.Cash;
            }

            // Only this exact prefix reaches here, because the first check exempts it from the
            // Multivers match.
            if (softwareDescription.StartsWith("unit 4 / multivers cb"))
            {
                return enmSoftwareType.MultiversCB;
            }

            if (softwareDescription.StartsWith("sneldagboek"))
            {
                return enmSoftwareType.SnelstartDOS;
            }

            if (softwareDescription.StartsWith("minox"))
            {
                return enmSoftwareType.MINOX;
            }

            if (softwareDescription.StartsWith("freepack"))
            {
                return enmSoftwareType.FreePack;
            }

            if (softwareDescription.StartsWith("syntess"))
            {
                return enmSoftwareType.Syntess;
            }

            if (softwareDescription.StartsWith("company"))
            {
                return enmSoftwareType.CompAny;
            }

            if (softwareDescription.StartsWith("snelstart!boek"))
            {
                // The "boek" check also matches longer descriptions; the version is read from
                // characters 16 to 21, so a description shorter than 22 characters is treated
                // as 653.
                enmSoftwareType snelstart = enmSoftwareType.SnelStart653;
                // Check version 744 or 653
                if (softwareDescription.Length >= 22 && String.Compare(softwareDescription.Substring(16, 6), "v7.44.") == 0)
                {
                    snelstart = enmSoftwareType.SnelStart744;
                }
                return snelstart;

            }

            // Matches only with no space around the slash, unlike the Multivers CB prefix above.
            if (softwareDescription.StartsWith("ijsselsoftware/datafin"))
            {
                // ijsselsoftware / datafin   2e generatie logpakket komend uit une650 pakket versie v981      
                return enmSoftwareType.DataFin9810;

            }

            // Reached only because the first check exempts this prefix from the general Multivers
            // match.
            if (softwareDescription.StartsWith("unit 4 multivers extended"))
            {
                // logpakket komend uit mx650      
                return enmSoftwareType.MultiversExtended33;

            }

            if (softwareDescription.StartsWith("accis"))
            {
                return enmSoftwareType.AccisKluwer;
            }

            if (softwareDescription.StartsWith("imuis"))
            {
                return enmSoftwareType.iMuis;
            }

            if (softwareDescription.StartsWith("k&s software bv"))
            {
                return enmSoftwareType.KS_Software;
            }


            // fortuna 7.07      fortuna        2e generatie logpakket komend uit une650 pakket versie v981      
            if (softwareDescription.StartsWith("fortuna"))
            {
                return enmSoftwareType.Fortuna707;
            }


            // Kept apart from "nl 2.60.e" above, which maps to the older Navision member.
            if (softwareDescription.StartsWith("nl 3.60"))
            {
                return enmSoftwareType.Navision360;
            }

            // AFAS DOS Financieel Beheer
            if (softwareDescription.StartsWith("afas dos financieel") || softwareDescription.StartsWith("afas dos financieel"))
            {
                return enmSoftwareType.AfasDos;
            }

            // PLUS-INTegration  	verticole jaarrekening en fiscale aangiftes 	opgemaakt in het boekhoudpakket PLUS-Integration en geld 	zowel voor Integration NT als voor   	Integration GAMMA 3000
            if (softwareDescription.StartsWith("plus integration"))
            {
                return enmSoftwareType.PlusIntTrans;
            }

            // A blank description matches none of the earlier prefixes, so this is decided by
            // financialYear alone: it must contain ".." after its first character, so "..x" (index
            // 0) does not qualify and a null financialYear throws here.
            if (softwareDescription.ToString().Trim() == "" && financialYear.IndexOf("..") > 0)
            {
                return enmSoftwareType.Finalist;
            }

            // ADME PLUS
            if (softwareDescription.StartsWith("adme-plus"))
            {
                return enmSoftwareType.ADMEPLUS;
            }

            // Sera
            if (softwareDescription.StartsWith("sera"))
            {
                return enmSoftwareType.Sera;
            }

            // BaanERP
            if (softwareDescription.StartsWith("baanerp 5.0c"))
            {
                return enmSoftwareType.BaanERP;
            }

            // VERSIE2006 
            // versie 2006i

            if (softwareDescription.StartsWith("versie 2006i") || softwareDescription.StartsWith("versie 2005i"))
            {
                // Both the 2006i and 2005i prefixes map to the same member.
                return enmSoftwareType.VERSIE2006I;
            }

            // SUPportWIN
            if (softwareDescription.StartsWith("supportwin"))
            {
                return enmSoftwareType.SUPWIN;
            }

            // KOMAS7.0
            if (softwareDescription.StartsWith("komas 7.0"))
            {
                return enmSoftwareType.KOMAS70;
            }

            // Finas5.4
            if (softwareDescription.StartsWith("finas 54"))
            {
                return enmSoftwareType.FINAS54;
            }

            // Intramed
            if (softwareDescription.StartsWith("intramed 4"))
            {
                return enmSoftwareType.INTRAMED445;
            }

            // Accept (has a hiden char at the end of the string which can't be trimmed.
            if (softwareDescription.StartsWith("accept f"))
            {
                return enmSoftwareType.Accept;
            }

            // TWIN field
            if (softwareDescription.StartsWith("twinfield "))
            {
                // The trailing space is part of the prefix, so "twinfield" alone or "twinfieldx"
                // does not match.
                return enmSoftwareType.Twinfield;
            }

            // Reeleezee
            if (softwareDescription.StartsWith("reeleezee"))
            {
                return enmSoftwareType.Reeleezee;
            }

            // AD Personeelsadministratie
            if (softwareDescription.StartsWith("versie 2009"))
            {
                return enmSoftwareType.ADP;
            }

            // The fall-through result; this method never returns Unknown, WinBoekhouden or
            // WinBoekhoudenOnline.
            return enmSoftwareType.NotSet;
        }

        /// <summary>
        /// Check if the type of organisation is debtor or creditor.
        /// </summary>
        /// <param name="softwareName">Software name to determine the type of check.</param>
        /// <param name="custSupNr">The customer og supplier nr</param>
        /// <param name="cstp">The customer or supplier type</param>
        /// <returns></returns>
        public static string GetDebtorCreditorType(enmSoftwareType softwareName, string custSupNr, string cstp)
        {
            // The starting result is the first character of cstp in upper case, and the
            // lower-cased full value is kept for the package-specific comparisons below.
            string result = cstp.ToUpperInvariant();
            string cstp_Orig = cstp.ToLowerInvariant();

            // An empty cstp becomes a single space so that the Substring(0, 1) calls further down
            // always have a character to read.
            if (result == string.Empty)
            {
                result = " ";
            }
            else
            {
                result = result.Substring(0, 1);
            }

            // Check to identify software type by comparing software name    
            switch (softwareName)
            {
                // For SnelStart 7.44 both "cblid" and "cred" mean creditor; any other value keeps
                // the upper-cased first letter, so "deb" still ends as "D".
                case enmSoftwareType.SnelStart744:
                    if (cstp_Orig == "cblid")
                    {
                        result = "c";
                    }
                    if (cstp_Orig == "cred")
                    {
                        result = "c";
                    }
                    break;
                // Intramed's type field is ignored entirely, which forces the custSupNr fallback
                // below.
                case enmSoftwareType.INTRAMED445:
                    result = " ";
                    break;

                case enmSoftwareType.SnelStart653:
                    if (cstp_Orig == "cred")
                    {
                        result = "c";
                    }
                    if (cstp_Orig == "deb")
                    {
                        result = "d";
                    }
                    break;

                // KOMAS uses "i" for creditor and "v" for debtor; without this mapping the initial
                // "I" or "V" would fall through to the custSupNr test.
                case enmSoftwareType.KOMAS70:
                    if (cstp_Orig == "i")
                    {
                        result = "c";
                    }
                    if (cstp_Orig == "v")
                    {
                        result = "d";
                    }
                    break;

                // These packages use "k" for creditor; for example cstp "K" becomes "c" and is
                // then normalised to "C".
                case enmSoftwareType.DataFin9810:
                case enmSoftwareType.PlusIntTrans:
                case enmSoftwareType.CASHANDPAY:
                    if (cstp_Orig == "k")
                    {
                        result = "c";
                    }
                    if (cstp_Orig == "d")
                    {
                        result = "d";
                    }
                    break;

                // Other packages are read by first letter, so "Crediteur" gives "C" and "Debiteur"
                // gives "D".
                default:
                    // Check if it starts with word d or word c
                    if (cstp_Orig.StartsWith("c"))
                    {
                        result = "c";
                    }
                    if (cstp_Orig.StartsWith("d"))
                    {
                        result = "d";
                    }
                    break;
            }

            // Lower-case markers from the switch and upper-case first letters are both normalised
            // here to "D" or "C".
            if (result.Substring(0, 1).ToLowerInvariant() == "d")
            {
                result = "D";
            }

            if (result.Substring(0, 1).ToLowerInvariant() == "c")
            {
                result = "C";
            }

            // When cstp did not resolve, the first letter of custSupNr decides, so custSupNr must
            // then be non-empty or Substring throws; a number such as "D1001" gives "D".
            if (((result != "D") && (result != "C")))
            {
                if (custSupNr.ToUpperInvariant().Substring(0, 1) == "D")
                {
                    result = "D";
                }

                if (custSupNr.ToUpperInvariant().Substring(0, 1) == "C")
                {
                    result = "C";
                }
            }

            // The result is "D", "C", a space, or the upper-cased first letter of cstp when
            // neither cstp nor custSupNr resolved it.
            return result;
        }

        public static JournalType GetJournalType(enmSoftwareType type, string journalType)
        {
            JournalType jt = JournalType.O;
            return jt;
        }

        /// <summary>
        /// Get the general ledger type.
        /// The auditfile uses a numeric value by default (you can overwrite any value).
        /// 1: Balance
        /// 2: Profit / Loss
        /// </summary>
        /// <param name="softwareType"></param>
        /// <param name="generalLedgerType"></param>
        /// <returns></returns>
        public static string GetGeneralLedgerType(enmSoftwareType softwareType, string generalLedgerType)
        {
            // Trimming and lower-casing let "Balans" and " b " match the same way; an empty value
            // matches no prefix and yields "2".
            generalLedgerType = generalLedgerType.Trim().ToLower();
            string result = string.Empty;

            switch (softwareType)
            {
                // DataFin and iMuis treat both "a" and "p" prefixes as balance ("1"), so "Activa"
                // and "Passiva" give "1" and anything else gives "2".
                case enmSoftwareType.DataFin9810:
                    if (generalLedgerType.StartsWith("a") || generalLedgerType.StartsWith("p"))
                    {
                        result = "1";
                    }
                    else
                    {
                        result = "2";
                    }
                    break;
                // Multivers Extended counts "a" and "b" prefixes as balance.
                case enmSoftwareType.MultiversExtended33:
                    if (generalLedgerType.StartsWith("a") || generalLedgerType.StartsWith("b"))
                    {
                        result = "1";
                    }
                    else
                    {
                        result = "2";
                    }
                    break;
                case enmSoftwareType.iMuis:
                    if (generalLedgerType.StartsWith("a") || generalLedgerType.StartsWith("p"))
                    {
                        result = "1";
                    }
                    else
                    {
                        result = "2";
                    }
                    break;
                // Every other package is balance only when the value starts with "b"; for example
                // "winst" gives "2".
                default:
                    if (generalLedgerType.StartsWith("b"))
                    {
                        result = "1";
                    }
                    else
                    {
                        result = "2";
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Do some specific  software corrections for ledgermutations module
        /// </summary>
        /// <param name="softwareType"></param>
        /// <param name="rdr"></param>
        /// <returns></returns>
        public static JournalEntry LedgerMutationsCorrections(enmSoftwareType softwareType, DbDataReader rdr, AF1DB _db, int financialyear)
        {
            // Builds one entry from the reader's current row; the reader must already be
            // positioned on a row that has every column named below.
            JournalEntry je = new JournalEntry();

            string debtorCreditorID = GetString(rdr["custSupID"]);
            int financialPeriod = 0;
            string effDT_STR = string.Empty;
            string transDT_STR = string.Empty;
            DateTime effDT = DateTime.MinValue;
            DateTime transDT = DateTime.MinValue;
            string postPer = string.Empty;

            // DBNull columns come back as empty strings through GetString, so the fallbacks below
            // see them as blank.
            effDT_STR = GetString(rdr["effDate"]);
            transDT_STR = GetString(rdr["transDt"]);
            postPer = GetString(rdr["transPer"]);

            // If only one of the two dates is filled, it is copied into the other, so only both
            // being blank leaves them empty.
            if (effDT_STR.Trim() == string.Empty)
                effDT_STR = transDT_STR;

            if (transDT_STR.Trim() == string.Empty)
                transDT_STR = effDT_STR;

            // All exact parses below use this culture; any string that does not fit its format
            // raises FormatException, which this method does not catch.
            IFormatProvider n = new System.Globalization.CultureInfo("nl-NL", true);

            switch (softwareType)
            {
                // Sera is the only branch with a default for two blank dates: both become 1
                // January of the given financial year.
                case enmSoftwareType.Sera:
                    if (transDT_STR.Trim() == string.Empty && effDT_STR.Trim() == string.Empty)
                    {
                        effDT = new DateTime(financialyear, 01, 01);
                        transDT = new DateTime(financialyear, 01, 01);
                    }
                    else
                    {
                        if (effDT_STR.Trim() == string.Empty)
                            effDT_STR = transDT_STR;

                        if (transDT_STR.Trim() == string.Empty)
                            transDT_STR = effDT_STR;

                        // ddMMyyyy                        
                        effDT = DateTime.ParseExact(effDT_STR, "ddMMyyyy", n);
                        transDT = DateTime.ParseExact(transDT_STR, "ddMMyyyy", n);
                    }
                    break;
                // Each date is trimmed and its format is chosen by length alone, so two blank
                // strings reach the ddMMyy parse and throw.
                case enmSoftwareType.Cash:
                    {
                        string transDT_STRLength = transDT_STR.Trim();
                        // Eight characters are read as ddMMyyyy and any other length as ddMMyy.
                        // For example, "310108" becomes 31 January 2008, with the century chosen
                        // by the culture's two-digit-year rule.
                        if (transDT_STRLength.Length == 8)
                        {
                            transDT = DateTime.ParseExact(transDT_STRLength, "ddMMyyyy", n);
                        }
                        else
                        {
                            transDT = DateTime.ParseExact(transDT_STRLength, "ddMMyy", n);
                        }
                        string effDT_STRLength = effDT_STR.Trim();
                        if (effDT_STRLength.Length == 8)
                        {
                            effDT = DateTime.ParseExact(effDT_STRLength, "ddMMyyyy", n);
                        }
                        else
                        {
                            effDT = DateTime.ParseExact(effDT_STRLength, "ddMMyy", n);
                        }
                    }
                    break;
                // FreePack takes only the first eight characters of the transaction date and uses
                // them for both dates, so effDate is used only when transDt is blank; the string
                // needs at least eight characters.
                case enmSoftwareType.FreePack:
                    transDT_STR = transDT_STR.Substring(0, 8);
                    effDT = DateTime.ParseExact(transDT_STR.Substring(0, 8), "ddMMyyyy", n);
                    transDT = DateTime.ParseExact(transDT_STR, "ddMMyyyy", n);
                    break;

                default:
                    // We never know which date is being filled in the auditfile, so we need to check that.
                    if (effDT_STR.Substring(2, 1) == "-")
                    {
                        // A dash at index 2 marks the dashed form, for example "31-01-2008";
                        // otherwise eight plain digits such as "31012008" are expected.
                        effDT = DateTime.ParseExact(effDT_STR, "dd-MM-yyyy", n);
                    }
                    else
                    {
                        effDT = DateTime.ParseExact(effDT_STR, "ddMMyyyy", n);
                    }

                    // Each date string needs at least three characters for this test, so a row
                    // with both dates blank throws here.
                    if (transDT_STR.Substring(2, 1) == "-")
                    {
                        transDT = DateTime.ParseExact(transDT_STR, "dd-MM-yyyy", n);
                    }
                    else
                    {
                        transDT = DateTime.ParseExact(transDT_STR, "ddMMyyyy", n);
                    }
                    break;
            }

            // The financial period comes from transPer at a fixed offset for some packages, from
            // the effective date's month for others, and with a fallback for the rest.
            switch (softwareType)
            {
                case enmSoftwareType.PlusIntTrans:
                case enmSoftwareType.CASHANDPAY:
                case enmSoftwareType.Cash:
                    // Reads characters 2 and 3, so "0805" gives 5; a shorter or non-numeric
                    // transPer throws and is not caught.
                    financialPeriod = System.Convert.ToInt16(postPer.Substring(2, 2));
                    break;
                case enmSoftwareType.Syntess:
                    try
                    {
                        // Same offset as the Cash group, but any failure from a short or
                        // non-numeric value falls back to period 1.
                        financialPeriod = System.Convert.ToInt16(postPer.Substring(2, 2));
                    }
                    catch (Exception)
                    {
                        financialPeriod = 1;
                    }
                    break;
                case enmSoftwareType.ADP:
                case enmSoftwareType.VERSIE2006I:
                    // For these packages the period sits at offset 3, as in the Adp period of the
                    // XML audit file: "xxx03..." gives 3.
                    financialPeriod = System.Convert.ToInt16(postPer.Substring(3, 2));
                    break;
                case enmSoftwareType.KOMAS70:
                    // KOMAS reads the first two characters, so "03xx" gives 3.
                    financialPeriod = System.Convert.ToInt16(postPer.Substring(0, 2));
                    break;
                case enmSoftwareType.FINAS54:
                    financialPeriod = System.Convert.ToInt16(postPer.Substring(0, 2));
                    break;
                case enmSoftwareType.CompAny:
                case enmSoftwareType.Finalist:
                case enmSoftwareType.Navision:
                case enmSoftwareType.SnelStart653:
                case enmSoftwareType.SnelStart744:
                case enmSoftwareType.INTRAMED445:
                    // These packages ignore transPer and use the month of the parsed effective
                    // date, for example 31-01-2008 gives 1.
                    financialPeriod = effDT.Month;
                    break;
                default:
                    try
                    {
                        // Blank, non-numeric or out-of-range Int16 values throw and drop to the
                        // effective date's month.
                        financialPeriod = System.Convert.ToInt16(GetString(rdr["transPer"]));
                    }
                    catch (Exception)
                    {
                        financialPeriod = effDT.Month;
                    }
                    break;
            }

            // Plain columns are copied as strings, with DBNull becoming empty, and the parsed
            // dates and period from above are used.
            je.ID = GetString(rdr["nr"]);
            je.LedgerAccountID = GetString(rdr["accID"]);
            je.JournalID = GetString(rdr["jrnID"]);
            je.EntryDate = transDT;
            je.EffectiveDate = effDT;
            je.Description = GetString(rdr["desc"]);
            je.FinancialYear = financialyear;
            je.FinancialPeriod = financialPeriod;
            je.InvoiceNumber = GetString(rdr["invRef"]);
            je.VATCode = GetString(rdr["vatID"]);
            // Amounts are converted by GetDecimal, which removes the separators and divides by
            // 100.
            je.CreditAmount = GetDecimal(rdr["creditAmnt"]);
            je.DebitAmount = GetDecimal(rdr["debitAmnt"]);

            // Fill in the customer and/or supplier ID
            // We need to distinguish customers and supplier, so we must check the grmutation.supplierID

            if (debtorCreditorID != string.Empty)
            {
                // The tests run in order, so the combined branch is reached only when both
                // IsDebtor and IsCreditor return false; an ID for which none returns true leaves
                // both IDs unset.
                if (_db.IsDebtor(debtorCreditorID))
                {
                    je.DebtorID = debtorCreditorID;
                }
                else if (_db.IsCreditor(debtorCreditorID))
                {
                    je.CreditorID = debtorCreditorID;
                }
                else if (_db.IsDebtorAndIsCreditor(debtorCreditorID))
                {
                    je.DebtorID = debtorCreditorID;
                    je.CreditorID = debtorCreditorID;
                }
            }

            // When either a cost or a project ID is present, all three dimensions are added in the
            // order 0, 1, 2, even if some of their values are empty.
            if (GetString(rdr["costID"]) != string.Empty || GetString(rdr["projID"]) != string.Empty)
            {
                // Dimension 0 carries the project ID under the CostCenterCode identifier.
                je.Dimensions.Add
                (
                    (new JournalEntryDimension()
                    {
                        Dimension = 0,
                        ID = "CostCenterCode",
                        Description = "Global Dimension 1 Code",
                        Value = GetString(rdr["projID"])
                    })
                );

                // Dimension 1 carries the cost ID under CostTypeCode.
                je.Dimensions.Add
                (
                    new JournalEntryDimension()
                    {
                        Dimension = 1,
                        ID = "CostTypeCode",
                        Description = "Global Dimension 2 Code",
                        Value = GetString(rdr["costID"])
                    }
                );

                // Dimension 2 carries the product ID, which is read only inside this block, so a
                // product ID with no cost or project ID is not recorded.
                je.Dimensions.Add
                (
                    new JournalEntryDimension()
                    {
                        Dimension = 2,
                        ID = "ProductCode",
                        Description = "Global Dimension 3 Code",
                        Value = GetString(rdr["prodID"])
                    }
                );
            }

            // Fields not set above keep whatever JournalEntry's constructor gave them.
            return je;
        }

        /// <summary>
        /// Blank text and DBNull both give DateTime.MinValue; any other value goes through
        /// Convert.ToDateTime and throws if it cannot be read as a date.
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
        /// Converteer dataobject naar decimal waarde
        /// </summary>
        /// <param name="aV"></param>
        /// <returns></returns>
        private static decimal GetDecimal(object aV)
        {
            // DBNull converts to an empty string, so null-like and blank values both return zero
            // here.
            if (Convert.ToString(aV).Trim() == string.Empty)
            {
                return decimal.Zero;
            }

            // Both '.' and ',' are removed and the digits are taken as hundredths: "1.234,56"
            // becomes "123456", then 1234.56, and "12" becomes 0.12.
            string strValue = aV.ToString().Trim().Replace(".", "");
            strValue = strValue.Replace(",", "");
            decimal t;
            t = 0;
            try
            {
                // Any conversion failure, for example letters left in the text, returns zero
                // instead of throwing.
                t = Convert.ToDecimal(strValue);
                t = Math.Round(t, 2) / 100;
            }
            catch (Exception)
            {
                return decimal.Zero;
            }
            return t;
        }

        private static double GetDouble(object aV)
        {
            if (!Convert.IsDBNull(aV))
            {
                return Convert.ToDouble(aV);
            }
            return 0;
        }

        private static int GetInteger(object aV)
        {
            // Blank text and DBNull give 0; non-numeric text throws from Convert.ToInt32.
            if (Convert.ToString(aV) == string.Empty)
                return 0;

            if (!Convert.IsDBNull(aV))
                return Convert.ToInt32(aV);
            return 0;
        }

        private static string GetString(object aV)
        {
            // DBNull becomes an empty string, which the callers above treat as "not filled in".
            if (!Convert.IsDBNull(aV))
                return Convert.ToString(aV);
            return string.Empty;
        }
    }
}
