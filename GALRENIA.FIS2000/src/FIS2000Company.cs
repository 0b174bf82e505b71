/*
 * Holds one company of the source system, along with static tables that turn a numeric dimension
 * index into an SQL column expression for each ledger area: general ledger, payables, receivables,
 * their master data and inventory. Callers pass an index to the matching GetUDFName method and
 * place the returned expression in a query. When the index has no entry, the method returns an
 * empty SQL literal instead. Import hands the selection and progress callback to a new company
 * reader, which does the loading.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data.Odbc;

namespace TALDAVIA.DC
{
    /// <summary>
    /// A FIS2000 company.
    /// </summary>
    public class FIS2000Company : Company
    {

        #region Dimensions values
        /// <summary>
        /// Bounds for the debit dimension indexes; slot 0 is the undefined placeholder, so real
        /// dimensions run 1 to 5.
        /// </summary>
        public const int DimensionMinValue = 0;
        public const int DimensionMaxValue = 5;

        /// <summary>
        /// Each expression yields the column only when it is greater than zero and NULL otherwise,
        /// so a zero value reads as no dimension.
        /// </summary>
        public static readonly string[] _DimensionFieldName_Debit = new string[]
        {
            "<undefined>",
            "CASE WHEN A1.BBPNR  > 0 THEN A1.BBPNR  END",
            "CASE WHEN A1.BBDNR  > 0 THEN A1.BBDNR  END",
            "CASE WHEN A1.BBSTN1 > 0 THEN A1.BBSTN1 END",
            "CASE WHEN A1.BBSTN2 > 0 THEN A1.BBSTN2 END",
            "CASE WHEN A1.BBSTN3 > 0 THEN A1.BBSTN3 END"
        };

        /// <summary>
        /// Credit dimensions join several columns into one string with the SQL || operator; only
        /// indexes 1 and 2 exist here.
        /// </summary>
        public static readonly string[] _DimensionFieldName_Credit = new string[]
        {
            "<undefined>",
            "A.D_PROST1H||A.D_PROST2H||A.D_PROST3H||A.D_PROST4H||A.D_PROST5H",
            "A.D_ASLH||A.D_AUFNUMH"
        };

        /// <summary>
        /// In every table slot 0 is a placeholder that the GetUDFName methods never return, so
        /// positions match the same-named dimension enum, starting at 1.
        /// </summary>
        public static readonly string[] _GL_DimensionFieldName = new string[]
        {
            "<undefined>",
            "GLICU", //batch number
            "GLICUT", //batch type
            "GLMCU", //business unit
            "GLGLC", //gl offset
            "GLDCT", //journal entry transaction type
            "GLLT", // ledger type
            "GLOBJ", //object account
            "GLSBL", //subledger
            "GLSBLT", //subledger type
            "GLSUB", //subsidiary account
            "GLVINV" //supplier invoice number
        };

        public static readonly string[] _AP_DimensionFieldName = new string[]
        {
            "<undefined>",
            "RPICU", //batch number
            "RPDOC", //document number
            "RPDCT", //document type
            "RPSFX", //line item, AP/AR
            "RPRMK", //check number or direct-pay number
            "RPVINV", //supplier invoice number
            "RPUSER " //user id
        };

        public static readonly string[] _AR_DimensionFieldName = new string[]
        {
            "<undefined>",
            "RPICU", //batch number
            "RPDOC", //document number
            "RPDCT", //document type
            "RPSFX", //line item, AP/AR
            "RPRMK", //check number or direct-pay number
            "RPUSER " //user id
        };

        public static readonly string[] _APM_DimensionFieldName = new string[]
        {
            "<Undefined>",
            "ABMCU",
            "ABALKY",
            "ABTAX"
        };

        /// <summary>
        /// Entries may carry a table alias, as CL.AICO does, so the query using them must define
        /// that alias.
        /// </summary>
        public static readonly string[] _ARM_DimensionFieldName = new string[]
        {
            "<undefined>",
            "ABMCU",
            "CL.AICO",
            "ABALKY",
            "ABTAX"
        };

        /// <summary>
        /// The IVM and IV tables hold the same entries, so both give the same column for the same
        /// index.
        /// </summary>
        public static readonly string[] _IVM_DimensionFieldName = new string[]
        {
            "<undefined>",
            "IMUOM1",
            "IMAITM",
            "IMDSC2",
            "IBGLPT",
            "IMLITM",
            "IMSRTX",
            "IBVEND"
        };

        public static readonly string[] _IV_DimensionFieldName = new string[]
        {
            "<undefined>",
            "IMUOM1",
            "IMAITM",
            "IMDSC2",
            "IBGLPT",
            "IMLITM",
            "IMSRTX",
            "IBVEND"
        };

        /// <summary>
        /// Display names for the five dimensions, in the same order as debit indexes 1 to 5.
        /// </summary>
        private List<string> _DimensionsNames = new List<string>()
            {
             "Kostenplaats",
             "Kostendrager",
             "Statistieknummer 1",
             "Statistieknummer 2",
             "Statistieknummer 3"
            };

        #endregion

        /// <summary>
        /// Gets or sets the period.
        /// </summary>
        /// <value>The period.</value>
        public IList<FIS2000Period> Period { get; private set; }

        #region ICompany implementation

        /// <summary>
        /// Gets the dimension names.
        /// </summary>
        /// <value>The dimension names.</value>
        public override IList<string> DimensionNames
        {
            // AsReadOnly wraps the private list, so callers cannot add or remove names through
            // this property.
            get { return this._DimensionsNames.AsReadOnly(); }
        }

        #endregion

        #region Constructors & Destructor
        /// <summary>
        /// Nothing is read from the database here, so Open can create a company for any id cheaply.
        /// </summary>
        public FIS2000Company(IConnection connection, string id)
        {
            this.ID = id;
            this.Connection = connection;
            Periods = new List<TALDAVIA.DC.Period>();
        }
        #endregion

        #region ICompany Members

        public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback)
        {
            return new FIS2000CompanyReader(selection, progressCallback);
        }

        /// <summary>
        /// Returns the payables column for a 1-based index, or the SQL empty-string literal '' when
        /// the index is 0, negative or past the end, so the query still gets a valid expression.
        /// Example: 2 gives RPDOC, while 8 gives '' because the table has entries 0 to 7.
        /// </summary>
        public static string GetUDFNameAP(int index)
        {
            if (index <= 0 || index >= _AP_DimensionFieldName.Length)
            {
                return "''";
            }

            return _AP_DimensionFieldName[index];
        }

        /// <summary>
        /// Same guard; valid indexes are 1 to 3.
        /// </summary>
        public static string GetUDFNameAPM(int index)
        {
            if (index <= 0 || index >= _APM_DimensionFieldName.Length)
            {
                return "''";
            }
            return _APM_DimensionFieldName[index];
        }

        /// <summary>
        /// Valid indexes are 1 to 6; 7 gives ''.
        /// </summary>
        public static string GetUDFNameAR(int index)
        {
            if (index <= 0 || index >= _AR_DimensionFieldName.Length)
            {
                return "''";
            }

            return _AR_DimensionFieldName[index];
        }

        /// <summary>
        /// Valid indexes are 1 to 4.
        /// </summary>
        public static string GetUDFNameARM(int index)
        {
            if (index <= 0 || index >= _ARM_DimensionFieldName.Length)
            {
                return "''";
            }

            return _ARM_DimensionFieldName[index];
        }

        /// <summary>
        /// Valid indexes are 1 to 11.
        /// </summary>
        public static string GetUDFNameGL(int index)
        {
            if (index <= 0 || index >= _GL_DimensionFieldName.Length)
            {
                return "''";
            }

            return _GL_DimensionFieldName[index];
        }

        /// <summary>
        /// Valid indexes are 1 to 7.
        /// </summary>
        public static string GetUDFNameIV(int index)
        {
            if (index <= 0 || index >= _IV_DimensionFieldName.Length)
            {
                return "''";
            }

            return _IV_DimensionFieldName[index];
        }

        public static string GetUDFNameIVM(int index)
        {
            if (index <= 0 || index >= _IVM_DimensionFieldName.Length)
            {
                return "''";
            }

            return _IVM_DimensionFieldName[index];
        }

        #endregion

    }
}
