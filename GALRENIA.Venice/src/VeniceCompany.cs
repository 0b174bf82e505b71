using System.Collections.Generic;
using Pervasive.Data.SqlClient;

namespace GALRENIA.Venice
{
    /// <summary>
    /// Class VeniceCompany extends Company
    /// </summary>
    public class VeniceCompany : TALDAVIA.DC.Company
    {
        public string ConnectString;

        /// <summary>
        /// Dimension min
        /// </summary>
        public const int DimensionMinValue = 0;
        /// <summary>
        /// Dimension max
        /// </summary>
        public const int DimensionMaxValue = 2;

        /// <summary>
        /// Index 0 is a placeholder so dimension numbers 1 and 2 map straight to their field names,
        /// matching DimensionMinValue and DimensionMaxValue.
        /// </summary>
        public static readonly string[] DimensionFieldName = { "<undefined>", "DimensionCode1", "DimensionCode2" };
        /// <summary>
        /// Holds only the two real dimensions, so this list is offset by one from
        /// DimensionFieldName.
        /// </summary>
        private readonly List<string> _dimensionsNames = new List<string>{ "Kostenplaats", "Kostendrager" };

        /// <summary>
        /// Dimension names
        /// </summary>
        public override IList<string> DimensionNames => _dimensionsNames.AsReadOnly();

        /// <summary>
        /// Initializes a new instance of the <see cref="VeniceCompany" /> class.
        /// </summary>
        /// <param name="connection">Connection</param>
        /// <param name="id">use id </param>
        public VeniceCompany(TALDAVIA.DC.IConnection connection, string id)
        {
            // Callers may overwrite ID afterwards with an object initializer, as the company list
            // does with the folder name.
            ID = id;
            Connection = connection;
            // Starts empty so callers can add periods without a null check.
            Periods = new List<TALDAVIA.DC.Period>();
      }

        /// <summary>
        /// Import
        /// </summary>
        /// <param name="selection">Selection</param>
        /// <param name="progressCallback">Callback function for progress bar </param>
        /// <returns>return a company reader</returns>
        public override TALDAVIA.DC.ICompanyReader Import(TALDAVIA.DC.ISelection selection, TALDAVIA.DC.ImportProgressCallback progressCallback)
        {
            // Each import builds a new reader from the given selection and callback; the company
            // itself keeps no reader state.
            return VeniceCompanyReader(selection, progressCallback);
        }

        private TALDAVIA.DC.ICompanyReader VeniceCompanyReader(TALDAVIA.DC.ISelection selection, TALDAVIA.DC.ImportProgressCallback progressCallback)
        {
            return new VeniceCompanyReader(selection, progressCallback);
        }
  }

    /// <summary>
    /// Class VeniceCompanyProxy implements ICompanyProxy
    /// </summary>
    public class VeniceCompanyProxy : TALDAVIA.DC.ICompanyProxy
    {
        /// <summary>
        /// The proxy only forwards to this company, so Id, Description and Location always reflect
        /// its current values.
        /// </summary>
        internal readonly TALDAVIA.DC.ICompany Company;

        /// <summary>
        /// Property to get Company id
        /// </summary>
        public string Id => Company.ID;

        /// <summary>
        /// Property to get Company description
        /// </summary>
        public string Description => Company.Description;

        /// <summary>
        /// Property to get Company location
        /// </summary>
        public string Location => Company.Location;



        /// <summary>
        /// Initializes a new instance of the <see cref="VeniceCompanyProxy" /> class.
        /// </summary>
        /// <param name="company">Internal company object</param>
        public VeniceCompanyProxy(TALDAVIA.DC.ICompany company)
        {
            Company = company;
        }

        /// <summary>
        /// Return internal company object
        /// </summary>
        /// <returns>Return "internal" company object</returns>
        public TALDAVIA.DC.ICompany ToCompany()
        {
            return Company;
        }

        /// <summary>
        /// Return string representation of a company
        /// </summary>
        /// <returns>Return string representation of a company</returns>
        public override string ToString()
        {
            return Company.ToString();
        }

    }
}
