/*
 * Normalizes data from audit files exported by many different bookkeeping packages so they can all
 * be loaded the same way. GetAuditfileIdentification turns the software description and version in
 * a file into an enmSoftwareType. That value then selects the per-package rules in the other
 * routines: debtor/creditor flags, journal types and ledger types are mapped to fixed codes,
 * period strings are parsed, and a JournalEntry is built from a DbDataReader row in
 * LedgerMutationsCorrections. Separately, TestAndCorrAuditfile rewrites a raw XML file byte by
 * byte into a shared temp file, repairing the header, control characters, high bytes and bare
 * ampersands, and returns the path the caller should load.
 */
using System;
using System.Text;
using System.Data.Common;
using System.Globalization;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Every public routine is static, so callers use them without creating an instance.
    /// </summary>
    public class AF2Corrections
	{
        private NumberFormatInfo _numberFormatInfo = new NumberFormatInfo();
        /// <summary>
        /// One fixed path in the temp folder, shared by every call of TestAndCorrAuditfile in the
        /// process and by any other process using the same temp folder. Each call deletes and
        /// recreates the file, so the path one call returns is overwritten by the next call.
        /// </summary>
        private static string tempFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "import.tmp.dat");

        /// <summary>
        /// Values after King are implicit and count up from 1, so Multivers is 2, Muis is 3 and so
        /// on. Inserting or reordering members shifts every later numeric value, which matters
        /// wherever the number rather than the name is stored or compared.
        /// </summary>
        public enum enmSoftwareType
        {
            NotSet = -1,
            King = 1,
            Multivers,
            Muis,
            AccountView,
            CTB_BMS,
            Unknown,
            AcceptFin,
            AFAS,
            ADFAS,
            MKG,
            ExactFinancials,
            FIS2000,
            Adrecla10,
            TriaFin4,
            Reeleezee,
            AGP108,
            Tradium,
            AGP109,
            Profit2005,
            FMS7,
            Axapta30,
            VakWare,
            MicroStar,
            NavAttain,
            Cash,
            ExactGlobe2003,
            DavBus,
            ExactOnline,
            VemaSoft,
            Minox,
            NavFin,
            Mamut,
            Twinfield,
            AgroIT,
            FinSys,
            Adp,
            Syn,
            MKBoek,
            NTF,
            SyntessAtrium,
            Minipak,
            Davilex,
            iProfit,
            EntreeF,
            Informer,
            Pluriform,
            ComplBoekhouden,
            Product,
            Metacom,
            Exquise,
            SAP,
            SnelStart,
            dgeDetailhandel,
            DecadeFinancials,
            INOVA,
            AMF2008,
            AMF
        }
        #region general routines

        /// <summary>
        /// Tests the lowercased description against prefixes in a fixed order and returns the first
        /// hit. A longer prefix must therefore be tested before a shorter one it begins with:
        /// 'davilex business' reaches DavBus only because that test comes before the plain
        /// 'davilex' test, and 'amf2008' likewise comes before 'amf'. Both arguments must be
        /// non-null, because they are lowercased before any test. If nothing matches the result is
        /// NotSet; Unknown is never returned here.
        /// </summary>
        public static enmSoftwareType GetAuditfileIdentification(string desc, string version)
        {
            string l_desc = desc.ToLowerInvariant();
            string l_version = version.ToLowerInvariant();

            if (l_desc.StartsWith("king"))
            {
                return enmSoftwareType.King;
            }
            // Unlike the other tests, this one finds 'multivers' anywhere in the description, so
            // 'xyz multivers' is recognized too. Because it runs second, a description containing
            // it wins over every later prefix.
            if (l_desc.IndexOf("multivers") != -1)
            {
                return enmSoftwareType.Multivers;
            }
            if (l_desc.StartsWith("accountview"))
            {
                return enmSoftwareType.AccountView;
            }
            if (l_desc.StartsWith("ctb"))
            {
                return enmSoftwareType.CTB_BMS;
            }
            if (l_desc.StartsWith("accept"))
            {
                return enmSoftwareType.AcceptFin;
            }
            if (l_desc.StartsWith("afas"))
            {
                return enmSoftwareType.AFAS;
            }
            if (l_desc.StartsWith("adfas"))
            {
                return enmSoftwareType.ADFAS;
            }
            if (l_desc.StartsWith("mkg"))
            {
                return enmSoftwareType.MKG;
            }
            if (l_desc.StartsWith("exact financials"))
            {
                return enmSoftwareType.ExactFinancials;
            }
            if (l_desc.StartsWith("fis2000"))
            {
                return enmSoftwareType.FIS2000;
            }
            if (l_desc.StartsWith("adrecla"))
            {
                return enmSoftwareType.Adrecla10;
            }
            if (l_desc.StartsWith("triafin4"))
            {
                return enmSoftwareType.TriaFin4;
            }
            if (l_desc.StartsWith("reeleezee"))
            {
                return enmSoftwareType.Reeleezee;
            }
            // Only this package looks at the version. Exactly '1.09' after lowercasing gives
            // AGP109; any other version, including an empty one, gives AGP108.
            if (l_desc.StartsWith("agp - financieel"))
            {
                if (l_version == "1.09")
                {
                    return enmSoftwareType.AGP109;
                }
                else
                {
                    return enmSoftwareType.AGP108;
                }
            }
            if (l_desc.StartsWith("tradium"))
            {
                return enmSoftwareType.Tradium;
            }
            if (l_desc.StartsWith("profit"))
            {
                return enmSoftwareType.Profit2005;
            }
            if (l_desc.StartsWith("fms"))
            {
                return enmSoftwareType.FMS7;
            }
            if (l_desc.StartsWith("microsoft business solutions-axapta"))
            {
                return enmSoftwareType.Axapta30;
            }
            if (l_desc.StartsWith("vakware"))
            {
                return enmSoftwareType.VakWare;
            }
            if (l_desc.StartsWith("microstar"))
            {
                return enmSoftwareType.MicroStar;
            }
            if (l_desc.StartsWith("microsoft navision attain"))
            {
                return enmSoftwareType.NavAttain;
            }
            if (l_desc.StartsWith("cash"))
            {
                return enmSoftwareType.Cash;
            }
            if (l_desc.StartsWith("exact globe"))
            {
                return enmSoftwareType.ExactGlobe2003;
            }
            if (l_desc.StartsWith("davilex business"))
            {
                return enmSoftwareType.DavBus;
            }
            if (l_desc.StartsWith("davilex"))
            {
                return enmSoftwareType.Davilex;
            }
            if (l_desc.StartsWith("exact online"))
            {
                return enmSoftwareType.ExactOnline;
            }
            if (l_desc.StartsWith("vemasoft"))
            {
                return enmSoftwareType.VemaSoft;
            }
            if (l_desc.StartsWith("minox"))
            {
                return enmSoftwareType.Minox;
            }
            if (l_desc.StartsWith("navision financ"))
            {
                return enmSoftwareType.NavFin;
            }
            if (l_desc.StartsWith("mamut"))
            {
                return enmSoftwareType.Mamut;
            }
            if (l_desc.StartsWith("twinfield"))
            {
                return enmSoftwareType.Twinfield;
            }
            if (l_desc.StartsWith("agro it"))
            {
                return enmSoftwareType.AgroIT;
            }
            if (l_desc.StartsWith("lodder applicaties - finsys"))
            {
                return enmSoftwareType.FinSys;
            }
            if (l_desc.StartsWith("adp dealer"))
            {
                return enmSoftwareType.Adp;
            }
            if (l_desc.StartsWith("synergie financ"))
            {
                return enmSoftwareType.Syn;
            }
            if (l_desc.StartsWith("mkboek"))
            {
                return enmSoftwareType.MKBoek;
            }
            if (l_desc.StartsWith("ntf"))
            {
                return enmSoftwareType.NTF;
            }
            if (l_desc.StartsWith("syntess atrium"))
            {
                return enmSoftwareType.SyntessAtrium;
            }
            if (l_desc.StartsWith("minipak"))
            {
                return enmSoftwareType.Minipak;
            }
            if (l_desc.StartsWith("iprofit"))
            {
                return enmSoftwareType.iProfit;
            }
            if (l_desc.StartsWith("entree f"))
            {
                return enmSoftwareType.EntreeF;
            }
            if (l_desc.StartsWith("informer"))
            {
                return enmSoftwareType.Informer;
            }
            if (l_desc.StartsWith("pluriform"))
            {
                return enmSoftwareType.Pluriform;
            }
            if (l_desc.StartsWith("compleet bo"))
            {
                return enmSoftwareType.ComplBoekhouden;
            }
            if (l_desc.StartsWith("product"))
            {
                return enmSoftwareType.Product;
            }
            if (l_desc.StartsWith("metacom"))
            {
                return enmSoftwareType.Metacom;
            }
            if (l_desc.StartsWith("exquise"))
            {
                return enmSoftwareType.Exquise;
            }
            if (l_desc.StartsWith("sap sbo nl") || l_desc.StartsWith("sap business one nl"))
            {
                return enmSoftwareType.SAP;
            }
            if (l_desc.StartsWith("snelstart!boek"))
            {
                return enmSoftwareType.SnelStart;
            }
            if (l_desc.StartsWith("dgedetailhandel"))
            {
                return enmSoftwareType.dgeDetailhandel;
            }
            if (l_desc.StartsWith("decade financials"))
            {
                return enmSoftwareType.DecadeFinancials;
            }
            // The 'imuis' prefix is the only way to get the Muis value.
            if (l_desc.StartsWith("imuis"))
            {
                return enmSoftwareType.Muis;
            }
            if (l_desc.StartsWith("i-nova"))
            {
                return enmSoftwareType.INOVA;
            }
            if (l_desc.StartsWith("amf2008"))
            {
                return enmSoftwareType.AMF2008;
            }
            if (l_desc.StartsWith("amf"))
            {
                return enmSoftwareType.AMF;
            }

            return enmSoftwareType.NotSet;
        }

        /// <summary>
        /// Reduces the type field to its first character in uppercase, applies a package-specific
        /// translation, and then raises a lowercase 'c' or 'd' to 'C' or 'D'. Example: ExactOnline
        /// with cstp 'supplier' becomes 'S', then 'c', then 'C'. If neither letter results, the
        /// first letter of custSupNr decides. The result can still be another single character,
        /// such as ' ' when cstp is empty and custSupNr starts with neither D nor C. cstp must be
        /// non-null.
        /// </summary>
        public static string GetDebtorCreditorType(enmSoftwareType type, string custSupNr, string cstp)
        {
            string l_cstp = cstp.ToUpperInvariant();
            // An empty type becomes one space, so the Substring(0, 1) calls further down always
            // have a character to read.
            if (l_cstp == string.Empty)
            {
                l_cstp = " ";
            }
            else
            {
                l_cstp = l_cstp.Substring(0, 1);
            }

            switch (type)
            {
                case enmSoftwareType.Reeleezee:
                case enmSoftwareType.Tradium:
                case enmSoftwareType.Mamut:
                {
                    // l_cstp is already uppercase, so the lowercasing only makes the compare
                    // case-proof. These packages swap the letters: 'C' turns into 'D', and every
                    // other value, the blank included, becomes 'C'.
                    if (l_cstp.ToLowerInvariant() == "c")
                    {
                        l_cstp = "D";
                    }
                    else
                    {
                        l_cstp = "C";
                    }
                    break;
                }
                case enmSoftwareType.VakWare:
                case enmSoftwareType.DavBus:
                {
                    // Anything that is not 'd', a blank included, becomes lowercase 'c', which the
                    // checks below raise to 'C'.
                    if (l_cstp.ToLowerInvariant() != "d") //overgebleven standaard altijd C.
                    {
                        l_cstp = "c";
                    }
                    break;
                }
                // 'C' maps to 'd' and 'S' maps to 'c'. Any other letter, such as 'D', passes
                // unchanged to the checks below.
                case enmSoftwareType.ExactOnline:
                {
                    if (l_cstp.ToLowerInvariant() == "c")
                    {
                        l_cstp = "d";
                    }
                    else if (l_cstp.ToLowerInvariant() == "s")
                    {
                        l_cstp = "c";
                    }
                    break;
                }
                // 'S' becomes 'c' and everything else, blank included, becomes 'd', so SAP always
                // ends as C or D.
                case enmSoftwareType.SAP:
                    if(l_cstp.ToLowerInvariant() == "s")
                    {
                        l_cstp = "c";
                    }
                    else
                    {
                        l_cstp = "d";
                    }
                    break;
            }

            // These two checks turn the lowercase results of the switch into the uppercase 'D' and
            // 'C' that the fallback test and the callers compare against.
            if (l_cstp.Substring(0, 1).ToLowerInvariant() == "d")
            {
                l_cstp = "D";
            }
            if (l_cstp.Substring(0, 1).ToLowerInvariant() == "c")
            {
                l_cstp = "C";
            }

            if (l_cstp != "D" && l_cstp != "C")
            {
                // A blank number is replaced by a placeholder that starts with neither D nor C.
                // This gives Substring a character to read and leaves the type unchanged.
                if (custSupNr.Trim() == string.Empty)
                {
                    //crediteur-debiteurnummer geheel leeg, subgrootboek heeft hiermee afgerond.
                    custSupNr = "TALDAVIA-Unknown";
                }
                if (custSupNr.ToUpperInvariant().Substring(0, 1) == "D")
                {
                    l_cstp = "D";
                }
                if (custSupNr.ToUpperInvariant().Substring(0, 1) == "C")
                {
                    l_cstp = "C";
                }
            }

            return l_cstp;
        }

        /// <summary>
        /// Maps a journal type to a code string from '1' to '4' after lowercasing it. Packages
        /// handled by an inner switch (King, Multivers, AccountView, the CTB_BMS group, MKG,
        /// Adrecla10, AGP) return an unmatched value as the lowercased input rather than as a code.
        /// The AFAS, ExactGlobe2003 and Davilex groups and the default branch always return a code,
        /// with '4' for anything unmatched.
        /// </summary>
        public static string GetJournalType(enmSoftwareType type, string journalType)
        {
            string l_jrnType = journalType.ToLowerInvariant();

            switch (type)
            {
                // Example: 'Bankboek' gives '1'. A King value that matches no case, such as
                // 'memoriaal', comes back as 'memoriaal' rather than '4'.
                case enmSoftwareType.King:
                    {
                        switch (l_jrnType)
                        {
                            case "kasboek":
                            case "bankboek":
                                l_jrnType = "1";
                                break;
                            case "inkoop/crediteuren":
                                l_jrnType = "2";
                                break;
                            case "verkoop/debiteuren":
                                l_jrnType = "3";
                                break;
                        }
                        break;
                    }
                // Uses the same letters as the CTB_BMS group below, except that 's' also maps to
                // '4' here.
                case enmSoftwareType.Multivers:
                    {
                        switch (l_jrnType)
                        {
                            case "k":
                            case "b":
                            case "g":
                                l_jrnType = "1";
                                break;
                            case "i":
                                l_jrnType = "2";
                                break;
                            case "v":
                                l_jrnType = "3";
                                break;
                            case "m":
                            case "s":
                                l_jrnType = "4";
                                break;
                        }
                        break;
                    }
                case enmSoftwareType.AccountView:
                    {
                        switch (l_jrnType)
                        {
                            case "bank":
                                l_jrnType = "1";
                                break;
                            case "pchs":
                                l_jrnType = "2";
                                break;
                            case "sale":
                                l_jrnType = "3";
                                break;
                            case "mem":
                                l_jrnType = "4";
                                break;
                        }
                        break;
                    }
                case enmSoftwareType.CTB_BMS:
                case enmSoftwareType.AcceptFin:
                case enmSoftwareType.VemaSoft:
                case enmSoftwareType.Minox:
                    {
                        switch (l_jrnType)
                        {
                            case "k":
                            case "b":
                            case "g":
                                l_jrnType = "1";
                                break;
                            case "i":
                                l_jrnType = "2";
                                break;
                            case "v":
                                l_jrnType = "3";
                                break;
                            case "m":
                                l_jrnType = "4";
                                break;
                        }
                        break;
                    }
                // Exact words only. Anything else, a blank included, gives '4'.
                case enmSoftwareType.AFAS:
                case enmSoftwareType.Profit2005:
                    {
                        if (l_jrnType == "financieel")
                        {
                            l_jrnType = "1";
                        }
                        else if (l_jrnType == "inkoop")
                        {
                            l_jrnType = "2";
                        }
                        else if (l_jrnType == "verkoop")
                        {
                            l_jrnType = "3";
                        }
                        else
                        {
                            l_jrnType = "4";
                        }
                        break;
                    }
                case enmSoftwareType.MKG:
                    {
                        switch (l_jrnType)
                        {
                            case "f":
                                l_jrnType = "1";
                                break;
                            case "i":
                                l_jrnType = "2";
                                break;
                            case "v":
                                l_jrnType = "3";
                                break;
                            case "m":
                                l_jrnType = "4";
                                break;
                        }
                        break;
                    }
                case enmSoftwareType.Adrecla10:
                    {
                        switch (l_jrnType)
                        {
                            case "g":
                                l_jrnType = "1";
                                break;
                            case "c":
                                l_jrnType = "2";
                                break;
                            case "d":
                                l_jrnType = "3";
                                break;
                            case "j":
                                l_jrnType = "4";
                                break;
                        }
                        break;
                    }
                case enmSoftwareType.AGP108:
                case enmSoftwareType.AGP109:
                    {
                        switch (l_jrnType)
                        {
                            case "!finan":
                                l_jrnType = "1";
                                break;
                            case "!inkoop":
                                l_jrnType = "2";
                                break;
                            case "!verkoop":
                            case "_vrkfac":
                                l_jrnType = "3";
                                break;
                            case "j":
                                l_jrnType = "4";
                                break;
                        }
                        break;
                    }
                case enmSoftwareType.ExactGlobe2003:
                    {
                        if (l_jrnType == "kasboek" || l_jrnType == "bankboek" || l_jrnType == "giroboek")
                        {
                            l_jrnType = "1";
                        }
                        else if (l_jrnType == "inkoopboek")
                        {
                            l_jrnType = "2";
                        }
                        else if (l_jrnType == "verkoopboek")
                        {
                            l_jrnType = "3";
                        }
                        else
                        {
                            l_jrnType = "4";
                        }
                        break;
                    }
                // Uses prefix tests on a saved copy of the input, starting from a preset '4'.
                // 'bank 2' gives '1', and a value with none of these prefixes keeps '4'.
                case enmSoftwareType.DavBus:
                case enmSoftwareType.Davilex:
                case enmSoftwareType.Informer:
                    {
                        string l_orgType = l_jrnType;
                        l_jrnType = "4";
                        if (l_orgType.StartsWith("kas") || l_orgType.StartsWith("bank") || l_orgType.StartsWith("giro"))
                        {
                            l_jrnType = "1";
                        }
                        if (l_orgType.StartsWith("inkoop"))
                        {
                            l_jrnType = "2";
                        }
                        if (l_orgType.StartsWith("verkoop"))
                        {
                            l_jrnType = "3";
                        }
                        break;
                    }
                // Every package without its own case, NotSet included, gets '4' whatever the
                // input.
                default:
                    l_jrnType = "4";
                    break;
            }
            return l_jrnType;
        }

        /// <summary>
        /// Maps a ledger account type, after lowercasing, to '1' or '2'. For some Muis and FIS2000
        /// values it returns 'delete' instead, and callers must check for that text. Every branch
        /// assigns a result, so unlike GetJournalType no raw input is returned. Example in the
        /// default branch: 'Balans' gives '1', 'B' gives '1' and 'other' gives '2'.
        /// </summary>
        public static string GetGeneralLedgerType(enmSoftwareType type, string generalLedgerType)
        {
            string l_glType = generalLedgerType.ToLowerInvariant();

            switch (type)
            {
                case enmSoftwareType.Muis:
                    {
                        switch (l_glType)
                        {
                            case "a":
                            case "p":
                                l_glType = "1";
                                break;
                            case "b":
                            case "l":
                                l_glType = "2";
                                break;
                            // Only an empty or single-space type gives 'delete'. The input is not
                            // trimmed, so two spaces fall through to the default '2'.
                            case "":
                            case " ":
                                l_glType = "delete";
                                break;
                            default:
                                l_glType = "2";
                                break;
                        }
                        break;
                    }
                case enmSoftwareType.AccountView:
                    {
                        if (l_glType == "bal")
                        {
                            l_glType = "1";
                        }
                        else
                        {
                            l_glType = "2";
                        }
                        break;
                    }
                case enmSoftwareType.FIS2000:
                    {
                        if (l_glType.StartsWith("b"))
                        {
                            l_glType = "1";
                        }
                        else if (l_glType.StartsWith("w"))
                        {
                            l_glType = "2";
                        }
                        else if (l_glType.StartsWith("sub"))
                        {
                            // The only FIS2000 result that is not a code. Since 'b' is tested
                            // first, it is reached only by values starting with 'sub'.
                            l_glType = "delete";
                        }
                        else
                        {
                            l_glType = "2";
                        }
                        break;
                    }
                // '0' gives '1'. '1' and every other value give '2'.
                case enmSoftwareType.AGP108:
                case enmSoftwareType.AGP109:
                    {
                        if (l_glType == "0")
                        {
                            l_glType = "1";
                        }
                        else if (l_glType == "1")
                        {
                            l_glType = "2"; //niet definieerbaar
                        }
                        else
                        {
                            l_glType = "2";
                        }
                        break;
                    }
                case enmSoftwareType.NTF:
                    {
                        if (l_glType == "b" || l_glType == "s")
                        {
                            l_glType = "1";
                        }
                        else
                        {
                            l_glType = "2";
                        }
                        break;
                    }
                case enmSoftwareType.Informer:
                    {
                        if (l_glType.StartsWith("balans"))
                        {
                            l_glType = "1";
                        }
                        else
                        {
                            l_glType = "2";
                        }
                        break;
                    }
                case enmSoftwareType.Pluriform:
                    {
                        if (l_glType.StartsWith("actief") || l_glType.StartsWith("passief"))
                        {
                            l_glType = "1";
                        }
                        else
                        {
                            l_glType = "2";
                        }
                        break;
                    }
                case enmSoftwareType.Product:
                    {
                        if (l_glType.StartsWith("z"))
                        {
                            l_glType = "1";
                        }
                        else
                        {
                            l_glType = "2";
                        }
                        break;
                    }
                case enmSoftwareType.Metacom:
                case enmSoftwareType.Exquise:
                    {
                        if (l_glType.StartsWith("balans"))
                        {
                            l_glType = "1";
                        }
                        else
                        {
                            l_glType = "2";
                        }
                        break;
                    }
                case enmSoftwareType.VakWare:
                    {
                        if (l_glType == "b")
                        {
                            l_glType = "1";
                        }
                        else
                        {
                            l_glType = "2";
                        }
                        break;
                    }
                // Reads the first character, so here and in the Twinfield branch the type must be
                // non-empty; Substring(0, 1) throws ArgumentOutOfRangeException on an empty
                // string.
                case enmSoftwareType.DavBus:
                    {
                        string l_first = l_glType.Substring(0, 1);
                        if (l_first == "b")
                        {
                            l_glType = "1";
                        }
                        else
                        {
                            l_glType = "2";
                        }
                        break;
                    }
                case enmSoftwareType.Twinfield:
                    {
                        string l_first = l_glType.Substring(0, 1);
                        if (l_first == "b")
                        {
                            l_glType = "1";
                        }
                        else
                        {
                            l_glType = "2";
                        }
                        break;
                    }
                // Listed words must match exactly. Anything not listed falls back to a one-letter
                // test where only 'b' means '1', so 'balance', which is not in the list, gives
                // '2'.
                default:
                    {
                        switch (l_glType)
                        {
                            case "balans":
                            case "activa":
                            case "passiva":
                            case "debiteur":
                            case "crediteur":
                            case "bal":
                            case "balansrekening":
                            case "blns":
                            case "bezittingen":
                            case "schulden":
                            case "vermogen":
                                l_glType = "1";
                                break;
                            case "kosten":
                            case "resultaten":
                            case "opbrengsten":
                            case "vw":
                            case "verlies en winstrekening":
                            case "winst-en-verliesrekening":
                            case "winst en verlies":
                                l_glType = "2";
                                break;
                            default:
                                if (l_glType == "b")
                                {
                                    l_glType = "1";
                                }
                                else
                                {
                                    l_glType = "2";
                                }
                                break;
                        }
                        break;
                    }
            }

            return l_glType;
        }
        #endregion general routines

        #region Audit File Reader functions

        /// <summary>
        /// Builds one JournalEntry from the current row of rdr. The row must have the columns
        /// custSupID, docRef, accID, jrnID, effDate, transDt, desc, transPer, invRef, vatID,
        /// vatPerc, creditAmnt, debitAmnt, vatAmnt, costID, prodID and projID; a missing column
        /// makes the indexer throw. Values go through the private Get helpers, so DBNull becomes an
        /// empty string, and an unparsable date or amount becomes DateTime.MinValue or 0. The
        /// financial year comes from the argument, not from the row.
        /// </summary>
        public static JournalEntry LedgerMutationsCorrections(enmSoftwareType type, DbDataReader rdr, AF2DB _db, int financialyear)
        {
            JournalEntry obj = new JournalEntry();

            // Read early because some packages clear or rewrite it in the switch below, before the
            // debtor/creditor lookup.
            string tempDebCred = GetString(rdr["custSupID"]);

            obj.ID = GetString(rdr["docRef"]);
            obj.LedgerAccountID = GetString(rdr["accID"]);
            obj.JournalID = GetString(rdr["jrnID"]);

            // For MKG, a date not later than 1950 is skipped, including the DateTime.MinValue that
            // GetDateTime returns for a blank or bad value. The property then keeps its initial
            // value.
            if (type == enmSoftwareType.MKG)
            {
                DateTime dt = GetDateTime(rdr["effDate"]);
                if (dt.Year > 1950)
                {
                    obj.EffectiveDate = dt;
                }

                dt = GetDateTime(rdr["transDt"]);
                if (dt.Year > 1950)
                {
                    obj.EntryDate = dt;
                }
            }
            else
            {
                obj.EntryDate = GetDateTime(rdr["transDt"]);
                obj.EffectiveDate = GetDateTime(rdr["effDate"]);
            }
            obj.Description = GetString(rdr["desc"]);

            obj.FinancialYear = financialyear;
            // transPer goes through ToString rather than GetString. For DBNull that yields an
            // empty string, which the default branch of PeriodCorrection turns into 0.
            obj.FinancialPeriod = PeriodCorrection(type, rdr["transPer"].ToString());

            obj.InvoiceNumber = GetString(rdr["invRef"]);
            obj.VATCode = GetString(rdr["vatID"]);
            obj.VATPercentage = GetString(rdr["vatPerc"]);
            obj.CreditAmount = GetDecimal(rdr["creditAmnt"]);
            obj.DebitAmount = GetDecimal(rdr["debitAmnt"]);
            obj.VATAmount = GetDecimal(rdr["vatAmnt"]);

            // Runs after the period and both dates are set, because the AGP109 group derives the
            // period from EffectiveDate and the Minox case swaps the two dates.
            switch (type)
            {
                case enmSoftwareType.Adrecla10:
                    // Adrecla10 rows never get a debtor or creditor ID, because an empty string
                    // skips the lookup below.
                    tempDebCred = string.Empty;
                    break;
                case enmSoftwareType.AGP109:
                case enmSoftwareType.Cash:
                case enmSoftwareType.Exquise:
                case enmSoftwareType.dgeDetailhandel:
                    // A period outside 0 to 13 is replaced by the month of EffectiveDate. For
                    // example, a parsed period of 2015 becomes 3 when the effective date is in
                    // March. An unparsed EffectiveDate is DateTime.MinValue, whose month is 1.
                    if ((obj.FinancialPeriod < 0) || (obj.FinancialPeriod > 13))
                    {
                        obj.FinancialPeriod = obj.EffectiveDate.Month;
                    }
                    break;
                case enmSoftwareType.ExactGlobe2003:
                    // Rewrites the ID with whatever zero padding matches a known debtor or
                    // creditor in _db, before the lookup below.
                    tempDebCred = ConvertExactGlobe2003CusSupID(tempDebCred, _db);
                    break;
                case enmSoftwareType.Minox:
                    // After the swap, transDt is in EffectiveDate and effDate is in EntryDate.
                    DateTime l_date = obj.EffectiveDate; 
                    obj.EffectiveDate = obj.EntryDate;
                    obj.EntryDate = l_date;
                    break;
                default:
                    break;
            }

            // The debtor table is checked first, so an ID present as both debtor and creditor is
            // set only as DebtorID. An ID found in neither leaves both properties untouched.
            if (tempDebCred != string.Empty)
            {
                if (_db.IsDebtor(tempDebCred))
                {
                    obj.DebtorID = tempDebCred;
                }
                else
                {
                    if (_db.IsCreditor(tempDebCred))
                    {
                        obj.CreditorID = tempDebCred;
                    }
                }
            }

            string fieldname = string.Empty;
            // Adds exactly three dimensions, numbered 0 to 2, from costID, prodID and projID in
            // that order. Each has the same ID text and a description that counts from 1; for
            // example, i = 1 gives 'Global Dimension 2 Code' with the prodID value.
            for (int i = 0; i < 3; i++)
            {
                switch (i)
                {
                    case 0:
                        fieldname = "costID";
                        break;
                    case 1:
                        fieldname = "prodID";
                        break;
                    case 2:
                        fieldname = "projID";
                        break;
                    default:
                        break;
                }
                obj.Dimensions.Add(new JournalEntryDimension
                {
                    Dimension = i,
                    ID = "CostCenterCode",
                    Description = "Global Dimension " + (i+1).ToString() + " Code",
                    Value = GetString(rdr[fieldname])
                });
            }

            return obj;
        }

        /// <summary>
        /// Takes a per-package slice of the raw period string and parses it with Convert.ToInt16.
        /// None of these errors is caught here: non-digit text throws FormatException, a value
        /// outside the Int16 range throws OverflowException, and a string too short for its slice
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static int PeriodCorrection(enmSoftwareType type, string period)
        {
            switch (type)
            {
                // Keeps the two characters at index 3 and 4: '20107' gives '07', which is 7.
                case enmSoftwareType.Adp:
                    return Convert.ToInt16(period.Substring(3, 2));
                case enmSoftwareType.NTF:
                case enmSoftwareType.Metacom:
                case enmSoftwareType.DecadeFinancials:
                case enmSoftwareType.INOVA:
                    // A longer string keeps the characters at index 2 and 3, so '1504' gives 4. A
                    // string of up to two characters is parsed whole, so '4' gives 4.
                    if (period.Length > 2)
                        return Convert.ToInt16(period.Substring(2, 2));
                    else
                        return Convert.ToInt16(period);
                // A trimmed value shorter than five characters is parsed whole, so ' 12 ' gives
                // 12. Otherwise characters 3 and 4 of the untrimmed string are used, so '00112'
                // gives 12.
                case enmSoftwareType.SAP:
                    {
                        if (period.Trim().Length < 5)
                        {
                            return Convert.ToInt16(period.Trim());
                        }
                        else
                        {
                            return Convert.ToInt16(period.Substring(3, 2));
                        }
                    }
                // Keeps characters 4 and 5, so '201509' gives 9.
                case enmSoftwareType.AMF:
                    return Convert.ToInt16(period.Substring(4, 2));
                // Only this branch handles blank input, returning 0 for it.
                default:
                    if (period.Trim() == string.Empty)
                    {
                        return 0;
                    }
                    return Convert.ToInt16(period);
            }
        }

        /// <summary>
        /// Looks up an Exact Globe ID in _db under different zero paddings. The first character is
        /// kept, the leading zeros after it are removed, and then zero to seven zeros are tried
        /// between them. Example: 'D00042' becomes 'D42', then 'D042', 'D0042', and so on up to
        /// 'D000000042'; the first form _db knows is returned trimmed. If none matches, the input
        /// comes back unchanged.
        /// </summary>
        private static string ConvertExactGlobe2003CusSupID(string tempDebCred, AF2DB _db)
        {
            if (tempDebCred == string.Empty)
            {
                return tempDebCred;
            }
            string first = tempDebCred.Substring(0, 1);
            string rest = tempDebCred.Substring(1).TrimStart(new char[] { '0' });
            string cusSupID = first + rest;
            for (int i = 0; i < 8; i++)
            {
                if (_db.IsDebtor(cusSupID.ToString().Trim()) || _db.IsCreditor(cusSupID.ToString().Trim()))
                {
                    return cusSupID.ToString().Trim();
                }
                cusSupID = cusSupID.Substring(0, 1) + "0" + cusSupID.Substring(1);
            }
            return tempDebCred;
        }

        /// <summary>
        /// Accepts only the exact pattern yyyy-MM-dd in the invariant culture. Blank, DBNull or any
        /// other format, including one with a time part, gives DateTime.MinValue instead of an
        /// exception.
        /// </summary>
        private static DateTime GetDateTime(object aV)
        {
            DateTime retVal = DateTime.MinValue;
            if (Convert.ToString(aV).Trim() == string.Empty)
            {
                return DateTime.MinValue;
            }
            try
            {
                retVal = DateTime.ParseExact(Convert.ToString(aV), "yyyy-MM-dd", CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return DateTime.MinValue;
            }
            return retVal;
        }

        /// <summary>
        /// Every comma is turned into a dot, so either may serve as decimal separator: '12,50'
        /// gives 12.50. Blank, DBNull and 'NaN' in any case give 0. If decimal parsing fails, a
        /// double parse rounded to two places is tried, which accepts exponent forms such as
        /// '1.5E2' (150). If that fails too, the result is 0.
        /// </summary>
        private static decimal GetDecimal(object aV)
        {
            if ((Convert.ToString(aV) == string.Empty) || (aV.ToString().ToLowerInvariant() == "nan"))
            {
                return 0;
            }

            // A freshly constructed NumberFormatInfo is culture-independent, so the result does
            // not depend on the machine's current culture.
            NumberFormatInfo l_localizationInfo = new NumberFormatInfo();
            l_localizationInfo.NumberDecimalSeparator = ".";
            decimal retVal;
            try
            {
                retVal = Convert.ToDecimal(aV.ToString().Replace(",", "."), l_localizationInfo);
            }
            catch (Exception)
            {
                try
                {
                    retVal = (decimal)Convert.ToDouble(aV.ToString().Replace(",", "."), l_localizationInfo);
                    retVal = Math.Round(retVal, 2);
                }
                catch (Exception)
                {
                    return 0;
                }
            }
            return retVal;
        }

        private static double GetDouble(object aV)
        {
            if (!Convert.IsDBNull(aV))
            {
                return Convert.ToDouble(aV);
            }
            return 0;
        }

        /// <summary>
        /// Blank and DBNull both give 0, because Convert.ToString returns an empty string for
        /// either. Other values go to Convert.ToInt32.
        /// </summary>
        private static int GetInteger(object aV)
        {
            if (Convert.ToString(aV) == string.Empty)
            {
                return 0;
            }
            if (!Convert.IsDBNull(aV))
            {
                return Convert.ToInt32(aV);
            }
            return 0;
        }

        /// <summary>
        /// DBNull becomes an empty string, so callers can compare the result with string.Empty
        /// without a null check.
        /// </summary>
        private static string GetString(object aV)
        {
            if (!Convert.IsDBNull(aV))
            {
                return Convert.ToString(aV);
            }
            return string.Empty;
        }
        #endregion Audit File Reader functions

        /// <summary>
        /// Copies the XML file into tempFile block by block, correcting bytes on the way, and
        /// counts the changes in error. If anything changed, the tempFile path is returned and the
        /// caller should read that file; otherwise tempFile is deleted and xmlFileName is returned.
        /// The input file is opened read-only.
        /// </summary>
        public static string TestAndCorrAuditfile(string xmlFileName)
        {
            byte[] BOM = { 239, 187, 191 };
            // noBOM is set to true when the first block starts with a byte order mark or declares
            // UTF-8 or ISO-8859-1. While it stays false, every byte with the high bit set is
            // replaced further down.
            bool noBOM = false;

            // Removes the output of any earlier call, since every call uses the same path.
            if (System.IO.File.Exists(tempFile))
            {
                System.IO.File.Delete(tempFile);
            }
            int error = 0;

            // Both streams are disposed when this block ends, even on an exception, so the temp
            // file is closed before it is returned or deleted.
            using (System.IO.FileStream orgStream = new System.IO.FileStream(xmlFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read))
            using (System.IO.FileStream output = new System.IO.FileStream(tempFile, System.IO.FileMode.Create, System.IO.FileAccess.Write))
            {
                const int size = 100000;
                // The read buffer has 10000 spare bytes beyond the block size for the extra reads
                // below. The output buffer is larger still, to hold the inserted declaration and
                // the 'amp;' text added after bare ampersands.
                byte[] buffer = new byte[size + 10000];
                byte[] errorBuffer = new byte[size + 50000];
                int read;
                // cntrl marks that the first block has been handled, so the header checks run only
                // once.
                int cntrl = 0;
                while ((read = orgStream.Read(buffer, 0, size)) > 0)
                {
                    if (read >= 5)
                    {
                        // While an '&' sits in the last five bytes, up to five more bytes are read
                        // and the test repeats on the new end, so an entity such as '&quot;' is
                        // not split across two blocks. The loop stops at end of file.
                        while ((buffer[read - 5] == '&') || (buffer[read - 4] == '&') || (buffer[read - 3] == '&') || (buffer[read - 2] == '&') || (buffer[read - 1] == '&'))
                        {
                            int extra = orgStream.Read(buffer, read, 5);
                            if (extra == 0)
                            {
                                break;
                            }
                            read += extra;
                        }
                    }

                    int pos = 0;
                    int pose = 0;
                    if (cntrl == 0)
                    {
                        // first block of file
                        cntrl = 1;
                        // keep the byte order mark if present
                        if ((buffer[0] == BOM[0]) && (buffer[1] == BOM[1]) && (buffer[2] == BOM[2]))
                        {
                            // The three mark bytes are copied to the output unchanged, and pos is
                            // left after them so the scans below skip them.
                            noBOM = true;
                            pos = 0;
                            while (pos < BOM.GetLength(0))
                            {
                                errorBuffer[pose++] = buffer[pos++];
                            }
                        }
                        if (!noBOM)
                        {
                            // no byte order mark, test for the declared encoding
                            for (int i = 0; i < 500; i++)
                            {
                                // Checks the first 500 start positions for an encoding
                                // declaration. TestString compares from the byte after i, so a
                                // match starts at offset i+1.
                                if (TestString(buffer, i, "=\"utf-8\"", false))
                                {
                                    noBOM = true;
                                }
                                else if (TestString(buffer, i, "=\"UTF-8\"", false))
                                {
                                    noBOM = true;
                                }
                                if (TestString(buffer, i, "=\"iso-8859-1\"", false) || TestString(buffer, i, "=\"ISO-8859-1\"", false))
                                {
                                    noBOM = true;
                                }
                            }
                        }
                        // The whole buffer is decoded as ASCII only to see whether '<?xml' occurs
                        // anywhere in it.
                        if (System.Text.Encoding.ASCII.GetString(buffer).IndexOf("<?xml") != -1)
                        {
                            // skip everything before the xml starting tag
                            while ((pos < read) &&
                                !((buffer[pos] == 60) && (buffer[pos + 1] == 63) && (buffer[pos + 2] == 120) && (buffer[pos + 3] == 109) && (buffer[pos + 4] == 108)))
                            {
                                // Every byte before the declaration is dropped, and dropping them
                                // counts as a change.
                                if (error == 0)
                                {
                                    error = 1;
                                }
                                pos++;
                            }
                        }
                        else
                        {
                            // no xml starting tag, insert.

                            errorBuffer[pose++] = 60; // <
                            errorBuffer[pose++] = 63; // ?
                            errorBuffer[pose++] = 120; // x
                            errorBuffer[pose++] = 109; // m
                            errorBuffer[pose++] = 108; // l
                            errorBuffer[pose++] = 032; //
                            errorBuffer[pose++] = 118; // v
                            errorBuffer[pose++] = 101; // e
                            errorBuffer[pose++] = 114; // r
                            errorBuffer[pose++] = 115; // s
                            errorBuffer[pose++] = 105; // i
                            errorBuffer[pose++] = 111; // o
                            errorBuffer[pose++] = 110; // n
                            errorBuffer[pose++] = 061; // =
                            errorBuffer[pose++] = 034; // "
                            errorBuffer[pose++] = 049; // 1
                            errorBuffer[pose++] = 046; // .
                            errorBuffer[pose++] = 048; // 0
                            errorBuffer[pose++] = 034; // "
                            errorBuffer[pose++] = 063; // ?
                            errorBuffer[pose++] = 062; // >
                            // The inserted declaration counts as a change, so the temp file is
                            // what gets returned.
                            if (error == 0)
                            {
                                error = 1;
                            }
                        }
                    }
                    // In the first block pos starts after a copied mark or at the declaration; in
                    // later blocks it starts at 0.
                    for (; pos < read; pos++)
                    {
                        if ((buffer[pos] == 237) && (buffer[pos + 1] == 111))
                        {
                            // invalid utf-8 lead byte before 'o'
                            buffer[pos] = 105;
                        }
                        // Applies to the whole file once the first block set noBOM to false. Each
                        // such byte is written as a space, and error is set to 1.
                        if ((!noBOM) && ((buffer[pos] & 128) != 0))
                        {
                            // niet 7 bit & 8 bits
                            buffer[pos] = 032;
                            error = 1;
                        }
                        // Every byte below 32, including tab, carriage return and line feed, is
                        // written as a space and counted.
                        if (buffer[pos] < 32)
                        {
                            // non printable character
                            buffer[pos] = 032;
                            error++;
                        }

                        errorBuffer[pose++] = buffer[pos];
                        // A bare '&' not followed by a known entity name or '#' gets "amp;"
                        // written after it, so "A & B" becomes "A &amp; B". The test reads up to
                        // five bytes past pos, which the extended read above keeps inside the
                        // current block.
                        if ((buffer[pos] == 38) &&
                            (!TestString(buffer, pos, "quot;", true)) &&
                            (!TestString(buffer, pos, "apos;", true)) &&
                            (!TestString(buffer, pos, "lt;", true)) &&
                            (!TestString(buffer, pos, "gt;", true)) &&
                            (!TestString(buffer, pos, "#", true)) &&
                            (!TestString(buffer, pos, "amp;", true)))
                        {
                            errorBuffer[pose++] = 97; //a
                            errorBuffer[pose++] = 109; //m
                            errorBuffer[pose++] = 112; //p
                            errorBuffer[pose++] = 059; //;
                            error++;
                        }
                    }
                    // Writes only the bytes filled for this block; pose restarts at 0 for each
                    // block.
                    output.Write(errorBuffer, 0, pose);
                }
            }

            // error is non-zero if any byte was dropped, inserted or replaced. An unchanged file
            // is returned under its own path.
            if (error != 0)
            {
                return tempFile;
            }

            System.IO.File.Delete(tempFile);
            return xmlFileName;
        }

        /// <summary>
        /// Returns whether the bytes of p match buffer starting at pos + 1, not at pos. toLower
        /// lowercases only the pattern, not the buffer, so 'QUOT;' in the file does not match
        /// 'quot;'. Each char is cast to a byte, so only ASCII patterns compare as written. The
        /// caller must keep pos + p.Length inside the buffer, or indexing throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static bool TestString(byte[] buffer, int pos, string p, bool toLower)
        {
            string l_string = p;
            if (toLower)
            {
                l_string = p.ToLowerInvariant();
            }
            byte[] test = new byte[l_string.Length];
            int tcntr = 0;
            foreach (char c in l_string.ToCharArray())
            {
                test[tcntr] = (byte)c;
                if (test[tcntr] != buffer[1 + pos + tcntr])
                {
                    return false;
                }
                tcntr++;
            }
            return true;
        }
    }
}
