/*
 * Holds a VAT code, its description and the ledger accounts for VAT to pay and VAT to claim; a new
 * instance has all four empty.
 */
namespace TALDAVIA.DC
{
	public class AF1_VATCode
	{
		public AF1_VATCode()
		{
			this.VatID = string.Empty;
			this.Desc = string.Empty;
			this.VatToPayAccID = string.Empty;
			this.VatToClaimAccID = string.Empty;
		}

		#region Properties

		public string VatID { get; set; }

		public string Desc { get; set; }

		public string VatToPayAccID { get; set; }

		public string VatToClaimAccID { get; set; }

		#endregion
	}
}
