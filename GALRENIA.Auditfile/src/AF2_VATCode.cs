/*
 * Holds one vatCode element as read by AF2Reader.ReadVatCode: an ID, a description and two account
 * IDs, each empty until its element is read.
 */
namespace TALDAVIA.DC
{
    public class AF2_VATCode
    {
        public string VatID            { get; set; }
        public string Desc             { get; set; }
        public string VatToPayAccID    { get; set; }
        public string VatToClaimAccID  { get; set; }
        
        public AF2_VATCode()
        {
            VatID            = string.Empty;
            Desc             = string.Empty;
            VatToPayAccID    = string.Empty;
            VatToClaimAccID  = string.Empty;
        }
    }
}
