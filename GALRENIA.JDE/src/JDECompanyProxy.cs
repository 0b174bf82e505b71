namespace TALDAVIA.DC
{
    /// <summary>
    /// This class is a simple proxy object to represent an <see cref="JDECompany"/> instance. Used for parameter lists.
    /// </summary>
    public class JDECompanyProxy : ICompanyProxy
    {
        /// <summary>
        /// Every member forwards to this instance. Nothing is checked in the constructor, so a null
        /// company fails only when a member is first read.
        /// </summary>
        internal readonly ICompany _company;

        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        public string ID
        {
            get
            {
                return _company.ID;
            }
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <value>The description.</value>
        public string Description
        {
            get
            {
                return _company.Description;
            }
        }


        public string Location
        {
            get
            {
                return _company.Location;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="JDECompanyProxy"/> class.
        /// </summary>
        /// <param name="company">The company.</param>
        public JDECompanyProxy(ICompany company)
        {
            _company = company;
        }

        /// <summary>
        /// Returns the encapsulated <see cref="JDECompany"/> instance.
        /// </summary>
        /// <returns>The company.</returns>
        public ICompany ToCompany()
        {
            // Returns the wrapped instance itself, not a copy.
            return _company;
        }

        /// <summary>
        /// List displays show the company's own text.
        /// </summary>
        public override string ToString()
        {
            return _company.ToString();
        }
    }
}
