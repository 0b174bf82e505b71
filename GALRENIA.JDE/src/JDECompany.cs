/*
 * Describes a JD Edwards company and maps numeric dimension indexes to column names for the GL,
 * AP, AR, master and inventory areas. Each name table keeps a placeholder at index 0. The matching
 * GetUDFName method returns the column for indexes 1 to Length-1 and the text '' (two single
 * quotes) for anything else. Import hands back a fresh JDECompanyReader for a given selection.
 */
using System.Collections.Generic;


namespace TALDAVIA.DC
{
	/// <summary>
	/// This class represents a JD Edwards Company.
	/// </summary>
	public class JDECompany : Company
	{
		/// <summary>
		/// Together with DimensionMaxValue this bounds the index range of _DimensionFieldName,
		/// whose slot 0 is the placeholder and slots 1 to 8 hold columns.
		/// </summary>
		public const int DimensionMinValue = 0;

		public const int DimensionMaxValue = 8;

		public static readonly string[] _DimensionFieldName =
		    new string[]
			{
		        "<undefined>",
				"GLICU", "GLICUT", "GLGLC", "GLDCT", "GLLT", "GLSBL", "GLSBLT", "GLVINV"
			};

		/// <summary>
		/// Holds eight names, as many as the non-placeholder entries of _DimensionFieldName.
		/// </summary>
		List<string> _DimensionsNames = new List<string>() { "BatchNumber", "BatchType", "GL_Offset", "Source", "LedgerType", "SubLedger", "SubLedgerType", "SupplierInvoiceNumber" };

		/// <summary>
		/// Gets the dimension names.
		/// </summary>
		/// <value>The names.</value>
		public override IList<string> DimensionNames
		{
			get
			{
				// AsReadOnly wraps the list, so callers cannot add or remove names through this
				// property.
				return _DimensionsNames.AsReadOnly();
			}
		}

        /// <summary>
        /// Gets the Fiscal periods.
        /// </summary>
        /// <value>The periods.</value>
        public IList<JDEPeriod> Period { get; private set; }

        /// <summary>
        /// Twelve entries with the placeholder at index 0, so valid GL indexes run from 1 to 11.
        /// </summary>
        public readonly static string[] _GL_DimensionFieldName = new string[] {
            "<undefined>",
            "GLICU", "GLICUT", "GLMCU", "GLGLC", "GLDCT", "GLLT", "GLOBJ", "GLSBL", "GLSBLT", "GLSUB", "GLVINV" };

        /// <summary>
        /// Eight entries, so valid indexes run from 1 to 7.
        /// </summary>
        public readonly static string[] _AP_DimensionFieldName = new string[] {
                "<undefined>",
                "RPICU", "RPDOC", "RPDCT", "RPSFX", "RPRMK", "RPVINV", "RPUSER " };

        /// <summary>
        /// Seven entries, so valid indexes run from 1 to 6.
        /// </summary>
        public readonly static string[] _AR_DimensionFieldName = new string[] {
                "<undefined>",
                "RPICU", "RPDOC", "RPDCT", "RPSFX", "RPRMK", "RPUSER " };

        public readonly static string[] _APM_DimensionFieldName = new string[]
            {
                "<Undefined>",
                "ABMCU", "ABALKY", "ABTAX"
            };

        public readonly static string[] _ARM_DimensionFieldName = new string[]
            {
                "<undefined>", "ABMCU", "CL.AICO", "ABALKY", "ABTAX"
            };


        public readonly static string[] _IVM_DimensionFieldName = new string[]
            {
                "<undefined>", "IMUOM1", "IMAITM", "IMDSC2", "IBGLPT", "IMLITM", "IMSRTX", "IBVEND"
            };

        public readonly static string[] _IV_DimensionFieldName = new string[]
            {
                "<undefined>", "IMUOM1", "IMAITM", "IMDSC2", "IBGLPT", "IMLITM", "IMSRTX", "IBVEND"
            };

        /// <summary>
        /// Initializes a new instance of the <see cref="JDECompany"/> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        /// <param name="id">The id.</param>
        public JDECompany(IConnection connection, string id)
        {
            this.ID = id;
            this.Connection = connection;
            this.Periods = new List<Period>();
        }

        /// <summary>
        /// Creates a <see cref="ICompanyReader"/> to walk through the content of the company.
        /// </summary>
        /// <param name="selection">The selection a specific set of needed in the informational model in order to skip queries that are not selected.</param>
        /// <returns>A company reader.</returns>
        public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback)
        {
            // Each call returns a new reader; nothing is cached on the company.
            return new JDECompanyReader(selection, progressCallback);
        }

        public static string GetUDFNameAP(int index)
        {
            // Index 0 (the placeholder) and anything past the end both fall back to ''. For
            // example, 1 gives "RPICU", while 0 and 8 give ''.
            if (index <= 0 || index >= _AP_DimensionFieldName.Length)
            {
                // In SQL, '' reads as an empty string literal rather than a column name.
                return "''";
            }

            return _AP_DimensionFieldName[index];
        }

        public static string GetUDFNameAPM(int index)
        {
            if (index <= 0 || index >= _APM_DimensionFieldName.Length)
            {
                return "''";
            }

            return _APM_DimensionFieldName[index];
        }

        public static string GetUDFNameAR(int index)
        {
            if (index <= 0 || index >= _AR_DimensionFieldName.Length)
            {
                return "''";
            }

            return _AR_DimensionFieldName[index];
        }

        public static string GetUDFNameARM(int index)
        {
            if (index <= 0 || index >= _ARM_DimensionFieldName.Length)
            {
                return "''";
            }

            return _ARM_DimensionFieldName[index];
        }

        public static string GetUDFNameGL(int index)
        {
            // Example: 3 gives "GLMCU", 11 gives "GLVINV" and 12 gives ''.
            if (index <= 0 || index >= _GL_DimensionFieldName.Length)
            {
                return "''";
            }

            return _GL_DimensionFieldName[index];
        }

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
            // Same rule as the other lookups. The IVM and IV tables hold identical entries, so
            // both methods return the same name for any index.
            if (index <= 0 || index >= _IVM_DimensionFieldName.Length)
            {
                return "''";
            }

            return _IVM_DimensionFieldName[index];
        }
    }
}
