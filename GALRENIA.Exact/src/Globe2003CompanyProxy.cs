/*
 * Wraps an ICompany and passes its ID, Description, Location and ToString straight through.
 * ToCompany gives back the same wrapped instance rather than a new one.
 */
namespace TALDAVIA.DC
{
    public class Globe2003CompanyProxy : ICompanyProxy
    {
        internal readonly ICompany _company;

        public Globe2003CompanyProxy(ICompany company)
        {
            _company = company;
        }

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
