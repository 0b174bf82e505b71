namespace TALDAVIA.DC
{
    /// <summary>
    /// Entry of the company list: shows a company's ID, description and location and hands the
    /// company itself to the selection.
    /// </summary>
    public class AccountviewCompanyProxy : ICompanyProxy
    {
        internal readonly ICompany _company;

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

        public AccountviewCompanyProxy(ICompany company)
        {
            _company = company;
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
