/*
 * Holds a ledger account's ID, description and type; Type starts as "B" and the other strings
 * empty.
 */
namespace TALDAVIA.DC
{
	public class AF1_LedgerAccount
	{
		public AF1_LedgerAccount()
		{
			this.ID = string.Empty;
			this.Description = string.Empty;
			this.Type = "B";
		}

		#region Properties

		public string ID { get; set; }

		public string Description { get; set; }

		public string Type { get; set; }

		#endregion
	}
}
