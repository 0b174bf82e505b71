using System.Collections.Generic;

namespace TALDAVIA.DC
{
    /// <summary>
    /// One AccountView company (administration); Location is its data folder as the system tables
    /// store it, absolute or relative to the AccountView folder, and the reader resolves it.
    /// </summary>
    public class AccountviewCompany : Company
    {
        /// <summary>
        /// Indexed by ACCOUNTVIEW_Dimension, so index 0 (Undefined) is a placeholder and 1
        /// (Kostenplaats) and 2 (Kostensoort) are the TRANSACT columns of the two dimensions.
        /// </summary>
        public static string[] _DimensionFieldName = new string[] { "<undefined>", "TRN.COST_CODE", "TRN.PC_CODE" };

        /// <summary>
        /// The names of dimensions 1 and 2 that the reader fills, in the order of _DimensionFieldName.
        /// </summary>
        private readonly List<string> _dimensionsNames = new List<string> { "Kostenplaats", "Kostensoort" };

        public override IList<string> DimensionNames => _dimensionsNames.AsReadOnly();

        public AccountviewCompany(IConnection connection, string id)
        {
            ID = id;
            Connection = connection;
            Periods = new List<Period>();
        }

        public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback)
        {
            return new AccountviewCompanyReader(selection, progressCallback);
        }
    }
}
