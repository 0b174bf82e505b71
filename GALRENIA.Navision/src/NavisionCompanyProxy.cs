namespace TALDAVIA.DC
{
    /// <summary>
    /// Navision company proxy for <see cref="NavisionCompanyList"/>.
    /// </summary>
    public class NavisionCompanyProxy : ICompanyProxy
    {
        /// <summary>
        /// The proxy holds the company itself, and ToCompany returns this same instance.
        /// </summary>
        internal readonly ICompany _company;

        /// <summary>
        /// Unique ID of this company.
        /// See <see cref="ICompanyProxy.ID"/>.
        /// </summary>
        public string ID
        {
            // ID, Description and Location are read from the company on every access, so later
            // changes to the company show through the proxy.
            get
            {
                return _company.ID;
            }
        }

        /// <summary>
        /// See <see cref="ICompany.Description"/>.
        /// </summary>
        public string Description
        {
            get
            {
                return _company.Description;
            }
        }

        /// <summary>
        /// See <see cref="ICompany.Location"/>.
        /// </summary>
        public string Location
        {
            get
            {
                return _company.Location;
            }
        }

        /// <summary>
        /// Constructs a Navision Company proxy object.
        /// </summary>
        /// <param name="company">Instance of company.</param>
        public NavisionCompanyProxy(ICompany company)
        {
            this._company = company;
        }

        /// <summary>
        /// See <see cref="ICompanyProxy.ToCompany()"/>.
        /// </summary>
        /// <returns>Company instance.</returns>
        public ICompany ToCompany()
        {
            return _company;
        }

        /// <summary>
        /// Returns the string representation of the company.
        /// </summary>
        public override string ToString()
        {
            // The display text comes from the company's own ToString.
            return _company.ToString();
        }
    }
}
