/*
 * Holds one customerSupplier record as filled by AF2Reader.ReadCreditor: contact and registration
 * strings, any number of bank account numbers, and a street and a postal address. The constructor
 * sets every string to empty and creates an empty list and two new Address objects. So a field
 * whose element is absent from the file reads as empty rather than null. ReadCreditor never
 * assigns RelationShipID, so it stays empty.
 */
using System.Collections.Generic;

namespace TALDAVIA.DC
{
    public class AF2_Creditor
    {
        public string             ID                  { get; set; }               // 16-R 
        public string             Name                { get; set; }               // 17-R
        public string             Contact             { get; set; }               // 18-R
        public string             Telephone           { get; set; }               // 19-R
        public string             Fax                 { get; set; }               // 20-R
        public string             EMail               { get; set; }               // 21-R
        public string             Website             { get; set; }               // 22-R
        public string             CommerceNumber      { get; set; }               // 23-R
        public string             VATNumber           { get; set; }               // 24-R
        public string             RelationShipID      { get; set; }               // 25-R
        /// <summary>
        /// ReadCreditor appends one entry per bankAccount element, in document order. A bankAccount
        /// without a bankAccNr child adds an empty string.
        /// </summary>
        public IList<string>      BankAccountNumber   { get; set; }               // 26-R
        public Address            StreetAddress       { get; set; }               // 27-R
        public Address            PostalAddress       { get; set; }               // 28-R

        public AF2_Creditor()
        {
            ID = string.Empty;
            Name = string.Empty;
            Contact = string.Empty;
            Telephone = string.Empty;
            Fax = string.Empty;
            EMail = string.Empty;
            Website = string.Empty;
            CommerceNumber = string.Empty;
            VATNumber = string.Empty;
            RelationShipID = string.Empty;
            BankAccountNumber = new List<string>();
            StreetAddress = new Address();
            PostalAddress = new Address();
        }
    }
}
