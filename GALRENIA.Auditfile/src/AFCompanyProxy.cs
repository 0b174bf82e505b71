using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    ///<summary>
    /// Implementation of ICompanyProxy for Auditfile companies;
    ///</summary>
    public class AFCompanyProxy : ICompanyProxy
    {

        #region Properties
        /// <summary>
        /// The company
        ///</summary>
        internal readonly ICompany _company;
        /// <summary>
        /// ID of the company
        ///</summary>
        public string ID
        {
            // Every member passes through to the wrapped company; a null company gives a
            // NullReferenceException on access.
            get { return _company.ID; }
        }
        /// <summary>
        /// Description of the company
        ///</summary>
        public string Description
        {
            get { return _company.Description; }
        }
        /// <summary>
        /// Location of the company;
        ///</summary>
        public string Location
        {
            get { return _company.Location; }
        }
        #endregion

        public AFCompanyProxy(ICompany company)
        {
            _company = company;
        }
        /// <summary>
        /// Gives back the same company instance, so the list entry and the selection share one
        /// object.
        /// </summary>
        public ICompany ToCompany()
        {
            return _company;
        }
        public override string ToString()
        {
           return _company.ToString(); 
        }
    }
}
