/*
 * Holds one ledger account's ID, description and type code; the constructor sets Type to "B" and
 * empties the other two strings.
 */
using System;

namespace TALDAVIA.DC
{
    public class AF3_LedgerAccount
    {
        public String ID { get; set; }
        public String Description { get; set; }
        public String Type { get; set; }

        public AF3_LedgerAccount()
        {
            ID = String.Empty;
            Description = String.Empty;
            Type = "B";
        }
    }
}
