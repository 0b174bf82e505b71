/*
 * Holds one VAT code with its description and the ledger account IDs for VAT to pay and to claim,
 * all starting as empty strings.
 */
using System;

namespace TALDAVIA.DC
{
    public class AF3_VATCode
    {
        public String VatID { get; set; }
        public String Desc { get; set; }
        public String VatToPayAccID { get; set; }
        public String VatToClaimAccID { get; set; }
        public AF3_VATCode()
        {
            VatID = String.Empty;
            Desc = String.Empty;
            VatToPayAccID = String.Empty;
            VatToClaimAccID = String.Empty;
        }
    }
}
