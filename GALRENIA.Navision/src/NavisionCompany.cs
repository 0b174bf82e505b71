using System.Collections.Generic;
using System.Data.SqlClient;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Navision company object. Inherits from <see cref="Company"/>.
    /// </summary>
    public class NavisionCompany : Company
    {
        /// <summary>
        /// Minimum value of dimension index.
        /// </summary>
        public const int DimensionMinValue = 0;

        /// <summary>
        /// Maximum value of dimension index.
        /// </summary>
        public const int DimensionMaxValue = 8;

        /// <summary>
        /// Gets the names of the dimensions. Used in GUI.
        /// </summary>
        public override IList<string> DimensionNames
        {
            get
            {
                // Returns the live list, not a copy, so adding to it changes this company's
                // dimension names.
                return _DimensionsNamesList;
            }
        }
        /// <summary>
        /// Dimension names of this company.
        /// </summary>
        public List<string> _DimensionsNamesList = new List<string>() {
            "DimensionsName1",
            "DimensionsName2",
            "DimensionsName3",
            "DimensionsName4",
            "DimensionsName5",
            "DimensionsName6",
            "DimensionsName7",
            "DimensionsName8",
        };

        /// <summary>
        /// Default dimension names.
        /// </summary>
        public static List<string> _DimensionsNames = new List<string>() {
            "DimensionsName1",
            "DimensionsName2",
            "DimensionsName3",
            "DimensionsName4",
            "DimensionsName5",
            "DimensionsName6",
            "DimensionsName7",
            "DimensionsName8",
        };


        /// <summary>
        /// Internal fields.
        /// </summary>
        public static readonly string[] _DimensionFieldName = new string[] { "<undefined>", "[Shortcut Dimension 1 Code]", "[Shortcut Dimension 2 Code]", "[Shortcut Dimension 3 Code]", "[Shortcut Dimension 4 Code]", "[Shortcut Dimension 5 Code]", "[Shortcut Dimension 6 Code]", "[Shortcut Dimension 7 Code]", "[Shortcut Dimension 8 Code]" };

        /// <summary>
        /// Dimensions.
        /// </summary>
        public static Dictionary<int, List<string>> DimensionSets = new Dictionary<int, List<string>>();

        /// <summary>
        /// NavisionCompany Constructor.
        /// </summary>
        /// <param name="connection">Navision connection.</param>
        /// <param name="id">Company ID.</param>
        public NavisionCompany(
            IConnection connection,
            string id)
        {
            // The ID is the company name read from the Company table. After character replacement
            // it also serves as the prefix of this company's table names.
            this.ID = id;
            this.Connection = connection;
            this.Periods = new List<Period>();
            // This replaces the eight placeholder names set by the field initializer with an empty
            // list. DimensionNames then holds only the names added during the company list
            // refresh.
            this._DimensionsNamesList = new List<string>();
        }

        /// <summary>
        /// See <see cref="ICompany.Import(ISelection, ImportProgressCallback)"/>.
        /// </summary>
        /// <param name="selection">See <see cref="ICompany.Import(ISelection, ImportProgressCallback)"/>.</param>
        /// <param name="progressCallback">See <see cref="ICompany.Import(ISelection, ImportProgressCallback)"/>.</param>
        /// <returns>See <see cref="ICompany.Import(ISelection, ImportProgressCallback)"/>.</returns>
        public override ICompanyReader Import(
            ISelection selection,
            ImportProgressCallback progressCallback)
        {
            // Each call creates a new reader, so the company keeps no import state between calls.
            return new NavisionCompanyReader(selection, progressCallback);
        }
    }
}
