/*
 * Holds the audit file's header values as filled by AF2Reader.ReadHeader, which overwrites only
 * the fields whose elements it finds. The constructor supplies defaults for missing elements:
 * fiscal year 1900, currency EUR, company ID "1", an open date range from MinValue to MaxValue,
 * and empty strings elsewhere.
 */
using System;

namespace TALDAVIA.DC
{
    public class AF2_Header
    {
        public int       FiscalYear              { get; set; }  // 01-G
        public DateTime  StartDate               { get; set; }  // 02-G
        public DateTime  EndDate                 { get; set; }  // 03-G
        public string    CurrencyCode            { get; set; }  // 04-G
        public DateTime  Created                 { get; set; }  // 05-G
        public string    Package                 { get; set; }  // 06-G
        public string    Version                 { get; set; }  // 07-G
        public string    AuditfileVersion        { get; set; }  // 08-G
        // H_SOFTNAME  --> Package
        // H_SOFTVERSION --> Version
        public string    CompanyID               { get; set; }  // 09-G
        public string    CompanyName             { get; set; }  // 10-G
        public string    TaxRegionId             { get; set; }  // 11-G 
        public Address   StreetAddress           { get; set; }  // 12-G
        /// <summary>
        /// ReadHeader sets only StreetAddress, so PostalAddress stays the empty Address created in
        /// the constructor.
        /// </summary>
        public Address   PostalAddress           { get; set; }  // 13-G
        public bool      HasPackageBeenSeenBefore { get; set; }

        public AF2_Header()
        {
            FiscalYear       = 1900;
            StartDate        = DateTime.MinValue;
            EndDate          = DateTime.MaxValue;
            CurrencyCode     = "EUR";
            // A header without dateCreated keeps the time this object was built. An unparsable
            // dateCreated is instead set to MinValue by ReadHeader.
            Created          = DateTime.Now;
            Package          = string.Empty;
            Version          = string.Empty;
            AuditfileVersion = string.Empty;
            CompanyID        = "1";
            CompanyName      = string.Empty;
            TaxRegionId      = string.Empty;
            StreetAddress    = new Address();
            PostalAddress    = new Address();
            HasPackageBeenSeenBefore = false;
        }
    }
}
