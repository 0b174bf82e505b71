/*
 * Holds one company (budget unit) read from the SOLROREL database, together with its budget type,
 * which may be KAM, NKF or KFM. The budget type decides which list of dimension names the company
 * reports. The company also supplies SQL column expressions for the NKF debit and credit
 * dimensions, and it returns a new reader when an import starts. The constructor sets both string
 * properties to empty, so a new company reports the KAM dimension names until its budget type is
 * set.
 */
using System.Collections.Generic;

namespace TALDAVIA.DC {
    public class SOLRORELCompany : Company {
        public IList<SOLRORELPeriod> Period { get; private set; }

        public string SpecialCompany {
            get; set;
        }

        public string KAM_NKF_KFM {
            get; set;
        }

        /// <summary>
        /// The comparison is exact and case-sensitive: "NKF" and "KFM" pick their own lists, and
        /// any other value, including "nkf" or the empty default, falls back to the KAM list.
        /// AsReadOnly wraps the instance's list, so callers cannot change the shared names.
        /// </summary>
        public override IList<string> DimensionNames {
            get {
                if (KAM_NKF_KFM == "NKF") {
                    return _dimensionsNamesNkf.AsReadOnly();
                }
                if (KAM_NKF_KFM == "KFM")
                {
                    return _dimensionsNamesKfm.AsReadOnly();
                }
                return _dimensionsNamesKam.AsReadOnly();
            }
        }

        /// <summary>
        /// Each entry is one SQL expression that joins columns with ||, in order DIM1 to DIM5,
        /// matching the five NKF dimension names by position. A new list is built on every access.
        /// </summary>
        public List<string> DimensionFieldnamesNkfDebit
        {
            get
            {
                return new List<string>()
                {              // DIM1            DIM2              DIM3  DIM4	DIM5
                  "A.D_PROST1S||A.D_PROST2S||A.D_PROST3S||A.D_PROST4S||A.D_PROST5S",
                  "A.D_ASLS||A.D_AUFNUMS",
                  "A.O_BELKRE||A.O_NUMKRE",
                  "A.O_HAUHAL||' '||A.O_BELKRE||' '||A.O_NUMKRE||' '||A.O_BELNUM||' '||A.O_POSNUM||' '||A.O_LAUNUM",
                  "A.O_BELNUM"
                };
            }
        }

        /// <summary>
        /// Mirrors the debit list, but the first two positions use the H-suffixed columns instead
        /// of the S-suffixed ones.
        /// </summary>
        public List<string> DimensionFieldnamesNkfCredit
        {
            get
            {
                return new List<string>()
                {              // DIM1        DIM2           DIM3                        DIM4	                                                         DIM5
                  "A.D_PROST1H||A.D_PROST2H||A.D_PROST3H||A.D_PROST4H||A.D_PROST5H",
                  "A.D_ASLH||A.D_AUFNUMH",
                  "A.O_BELKRE||A.O_NUMKRE||''",
                  "A.O_HAUHAL||' '||A.O_BELKRE||' '||A.O_NUMKRE||' '||A.O_BELNUM||' '||A.O_POSNUM||' '||A.O_LAUNUM||''",
                  "A.O_BELNUM||''"
                 };
            }
        }

        /// <summary>
        /// The lists hold 5 (NKF), 7 (KAM) and 9 (KFM) names, and all three end with the same three
        /// names: MissingPost, SOLROREL-Key and BELNUM.
        /// </summary>
        private readonly List<string> _dimensionsNamesNkf = new List<string>{ "Produkt", "Auftrag", "MissingPost", "SOLROREL-Key", "BELNUM" };
        private readonly List<string> _dimensionsNamesKam = new List<string> { "Gliederung", "Haushaltsstelle", "Maßnahme - Einzelansicht", "Verwahr- und Vorschuss-Unterkonten", "MissingPost", "SOLROREL-Key", "BELNUM" };
        private readonly List<string> _dimensionsNamesKfm = new List<string> { "Offene Post", "Produkt", "Auftrag", "Kostenstelle", "Materialkonto", "Anlagegut", "MissingPost", "SOLROREL-Key", "BELNUM" };
        public SOLRORELCompany(IConnection connection, string id) {
            ID = id;
            Connection = connection;

            Periods = new List<Period>();

            SpecialCompany = string.Empty;
            KAM_NKF_KFM = string.Empty;
        }

        /// <summary>
        /// Returns a new reader on each call, built only from the selection and the callback.
        /// </summary>
        public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback) {
            return new SOLRORELCompanyReader(selection, progressCallback);
        }

        public static string FinancialYearParam = string.Empty;

    }
}
