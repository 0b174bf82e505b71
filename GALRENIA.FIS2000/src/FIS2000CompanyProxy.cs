/*
 * Wraps a company so it can be shown and chosen in a list. ID, Description, Location and ToString
 * pass straight through to the wrapped company, and ToCompany returns that same instance.
 */
namespace TALDAVIA.DC
{
    public class FIS2000CompanyProxy : ICompanyProxy
    {
        internal readonly ICompany _company;

        public string ID
        {
            get
            {
                return this._company.ID;
            }
        }

        public string Description
        {
            get
            {
                return this._company.Description;
            }
        }

        public string Location
        {
            get
            {
                return this._company.Location;
            }
        }

        public FIS2000CompanyProxy(ICompany company)
        {
            this._company = company;
        }

        public ICompany ToCompany()
        {
            return this._company;
        }

        public override string ToString()
        {
            return this._company.ToString();
        }
    }
}
