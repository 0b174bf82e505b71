/*
 * Describes a WinBooks company for the TALDAVIA.DC framework: it fixes two dimension names with
 * their field names, and its Import hands the selection and progress callback to a new
 * WinBooksCompanyReader on every call.
 */
using System.Collections.Generic;
using TALDAVIA.DC;

namespace GALRENIA.Winbooks
{
    public class WinBooksCompany : Company
    {
        public const int DimensionMinValue = 0;
        public const int DimensionMaxValue = 2;

        /// <summary>
        /// Indexed by dimension number from DimensionMinValue to DimensionMaxValue; index 0 is only
        /// a placeholder entry.
        /// </summary>
        public static readonly string[] DimensionFieldName =
        {
            "<undefined>",
            "DimensionCode1",
            "DimensionCode2"
        };

        private readonly List<string> _dimensionsNames = new List<string> {"Kostenplaats", "Kostendrager"};

        public string ConnectString;

        public WinBooksCompany(IConnection connection, string id)
        {
            ID         = id;
            Connection = connection;

            Periods = new List<Period>();
        }

        /// <summary>
        /// Returns a read-only wrapper, so callers cannot add or remove dimension names.
        /// </summary>
        public override IList<string> DimensionNames => _dimensionsNames.AsReadOnly();
        public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback) =>
            WinBooksCompanyReader(selection, progressCallback);

        private ICompanyReader WinBooksCompanyReader(ISelection selection, ImportProgressCallback progressCallback) =>
            new WinBooksCompanyReader(selection, progressCallback);
    }
}
