/*
 * Holds a company's identity, tax region, street and postal addresses and a list of periods; the
 * constructor fills every reference-typed member, so callers can read them or add periods without
 * null checks.
 */
using System;
using System.Collections.Generic;

namespace TALDAVIA.DC
{
    public class AF3_Company
    {
        public String CompanyID { get; set; }
        public String CompanyName { get; set; }
        public String TaxRegionId { get; set; }
        public Address StreetAddress { get; set; }
        public Address PostalAddress { get; set; }
        public List<Af3Period> Periods { get; set; }
        public bool hasOpenBalance { get; set; }
        public AF3_Company()
        {
            // CompanyID starts as the string "0" rather than empty; hasOpenBalance is not set here
            // and so starts at the bool default, false.
            CompanyID = "0";
            CompanyName = String.Empty;
            TaxRegionId = String.Empty;
            StreetAddress = new Address();
            PostalAddress = new Address();
            Periods = new List<Af3Period>();
        }
    }
}
