/*
 * Wraps an ICompany for list display, passing Id, Description, Location and ToString through to
 * it; ToCompany returns the same wrapped instance.
 */
using TALDAVIA.DC;

namespace GALRENIA.Winbooks
{
    public class WinBooksCompanyProxy : ICompanyProxy
    {
        internal readonly ICompany Company;

        public string Id => Company.ID;
        public string Description => Company.Description;
        public string Location => Company.Location;

        public WinBooksCompanyProxy(ICompany company)
        {
            Company = company;
        }

        public ICompany ToCompany()
        {
            return Company;
        }

        public override string ToString()
        {
            return Company.ToString();
        }
    }
}
