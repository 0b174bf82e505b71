/*
 * Holds one debtor's contact, registration and bank details and its street and postal addresses,
 * with the same members as the creditor type. The constructor gives each string an empty value and
 * creates the account list and both addresses, so none starts as null.
 */
using System;
using System.Collections.Generic;

namespace TALDAVIA.DC
{
    public class AF3_Debtor
    {
        public String ID { get; set; }
        public String Name { get; set; }
        public String Contact { get; set; }
        public String Telephone { get; set; }
        public String Fax { get; set; }
        public String EMail { get; set; }
        public String Website { get; set; }
        public String CommerceNumber { get; set; }
        public String VATNumber { get; set; }
        public String RelationShipID { get; set; }
        public IList<String> BankAccountNumber { get; set; }
        public Address StreetAddress { get; set; }
        public Address PostalAddress { get; set; }

        public AF3_Debtor()
        {
            ID = String.Empty;
            Name = String.Empty;
            Contact = String.Empty;
            Telephone = String.Empty;
            Fax = String.Empty;
            EMail = String.Empty;
            Website = String.Empty;
            CommerceNumber = String.Empty;
            VATNumber = String.Empty;
            RelationShipID = String.Empty;
            // The account list starts empty and holds account numbers as plain strings, unchecked
            // here.
            BankAccountNumber = new List<String>();
            StreetAddress = new Address();
            PostalAddress = new Address();
        }
    }
}
