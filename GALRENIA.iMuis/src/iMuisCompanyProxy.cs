using System;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Thin wrapper that shows a company in the selection list and passes every member through to
    /// it.
    /// </summary>
    public class iMuisCompanyProxy : ICompanyProxy
	{
	    internal readonly ICompany _company;

        /// <summary>
        /// ID of the company
        /// </summary>
        public string ID
        {
            get { return _company.ID; }
        }

        /// <summary>
        /// Description of the company
        /// </summary>
        public string Description
        {
            get { return _company.Description; }
        }

        /// <summary>
        /// Location (ID) of the company
        /// </summary>
        public string Location
        {
            get { return _company.Location; }
        }

        /// <summary>
        /// Constructor of proxy
        /// </summary>
        /// <param name="company">the source company</param>
        public iMuisCompanyProxy(ICompany company)
		{
	        _company = company;
		}

        /// <summary>
        /// Convert to company
        /// </summary>
        /// <returns>the corresponding company</returns>
        public ICompany ToCompany()
        {
            return _company;
        }

        /// <summary>
        /// Convert company to string
        /// </summary>
        /// <returns>the description</returns>
        public override string ToString()
        {
            // Display text comes from the wrapped company's ToString, not from Description.
            return _company.ToString();
        }
    }
}
