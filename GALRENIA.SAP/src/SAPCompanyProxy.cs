/*
 * Read-only view of a company for selection lists. ID, Description, Location and ToString all
 * forward to the wrapped ICompany, and ToCompany returns that same instance rather than a copy.
 */
using ERPConnect;

namespace TALDAVIA.DC
{
    // SAPCompanyProxy
    public class SAPCompanyProxy : ICompanyProxy
    {
        /// <summary>
        /// The wrapped company; the properties read its current values on each access.
        /// </summary>
        internal readonly ICompany _company;

        #region ICompanyProxy members

        public string ID
        {
            get { return _company.ID; }
        }

        public string Description
        {
            get { return _company.Description; }
        }

        public string Location
        {
            get { return _company.Location; }
        }

        #endregion ICompanyProxy members

        public SAPCompanyProxy(ICompany company)
        {
            _company = company;
        }

        #region ICompanyProxy members

        public ICompany ToCompany()
        {
            return _company;
        }

        #endregion ICompanyProxy members

        public override string ToString()
        {
            return _company.ToString();
        }
    }
}
