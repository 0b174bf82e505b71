namespace TALDAVIA.DC
{
    /// <summary>
    /// Stores information about the selected company.
    /// </summary>
    public class SnelStartCompanyProxy : ICompanyProxy
    {
        /// <summary>
        /// Every property and ToCompany pass straight through to this company; the proxy adds no
        /// state of its own.
        /// </summary>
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

        /// <summary>
        /// Using the constructor, the selected company is put in memory.
        /// </summary>
        /// <param name="company">An implementation of the company property.</param>
        public SnelStartCompanyProxy(ICompany company)
        {
            _company = company;
        }

        /// <summary>
        /// Converts previously stored company to a 'real' object.
        /// </summary>
        /// <returns>A 'real' object from the interface ICompany.</returns>
        public ICompany ToCompany()
        {
            return _company;
        }

        /// <summary>
        /// The string representation of the company is used as the overwritten value.
        /// </summary>
        /// <returns>The string representation of the company.</returns>
        public override string ToString()
        {
            // The text shown for the proxy is whatever the wrapped company returns from ToString.
            return _company.ToString();
        }
    }
}
