namespace TALDAVIA
{
    public class Address
    {
        /// <summary>
        /// Shared instance; its properties are settable, so changing them alters every caller that
        /// holds it.
        /// </summary>
        public static readonly Address Empty = new Address();

        public string Street { get; set; }
        public string Property { get; set; }
        public string City { get; set; }
        public string PostalCode { get; set; }
        public string Region { get; set; }
        public string Country { get; set; }

        /// <summary>
        /// True for the shared Empty instance or when every field is null or empty, so a fresh or
        /// cleared address counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (object.ReferenceEquals(this, Address.Empty))
                    return true;

                if (string.IsNullOrEmpty(this.Street) &&
                    string.IsNullOrEmpty(this.Property) &&
                    string.IsNullOrEmpty(this.City) &&
                    string.IsNullOrEmpty(this.PostalCode) &&
                    string.IsNullOrEmpty(this.Region) &&
                    string.IsNullOrEmpty(this.Country)
                )
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Fields start as empty strings rather than null so callers can read them without null
        /// checks.
        /// </summary>
        public Address()
        {
            this.Street = string.Empty;
            this.Property = string.Empty;
            this.City = string.Empty;
            this.PostalCode = string.Empty;
            this.Region = string.Empty;
            this.Country = string.Empty;
        }
    }
}
