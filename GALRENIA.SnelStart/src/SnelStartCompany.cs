using System.Collections.Generic;
using System.Data.SqlClient;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Provides information about the withdrawn company and the periods.
    /// </summary>
	public class SnelStartCompany : Company
	{
        /// <summary>
        /// The id passed in is kept as ID, but callers may overwrite ID afterwards; the company
        /// list does so for both database types.
        /// </summary>
        public SnelStartCompany(IConnection connection, string id)
            : base()
        {
            ID = id;
            Connection = connection;
            Periods = new List<Period>();
        }

        /// <summary>
        /// Import is called by U4Audit once for each company being imported
        /// </summary>
        /// <param name="selection">The selection used for this import.</param>
        /// <param name="progressCallback">The progress reporting callback. If null, no progress will be reported. Always use a null check.</param>
        /// <returns>An implemented ICompanyReader that handles import of each object.</returns>
        public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback)
        {
            return new SnelStartCompanyReader(selection, progressCallback);  
        }

       public override IList<string> DimensionNames
        {
            get { return _DimensionsNames.AsReadOnly(); }
        }

        public const int DimensionMinValue = 0;

        public const int DimensionMaxValue = 1;

        /// <summary>
        /// Indexed by SNELSTART_Dimension: index 0 is the undefined slot, index 1 holds the cost
        /// centre column used in queries.
        /// </summary>
        public static readonly string[] _DimensionFieldName = new string[] {
            "<undefined>",
            "kp.fldNummer"};

        /// <summary>
        /// Holds one name per real dimension, so index 0 here matches index 1 of
        /// _DimensionFieldName.
        /// </summary>
        private readonly List<string> _DimensionsNames = new List<string> {
            "Kostenplaats"};
	}
}
