/*
 * Holds a journal's ID, description, type and offset account; a new instance has type "M" and
 * every other string empty.
 */
namespace TALDAVIA.DC
{
	public class AF1_Journal
	{
		public AF1_Journal()
		{
			this.ID = string.Empty;
			this.Description = string.Empty;
			this.Type = "M";
			this.OffsetAccount = string.Empty;
		}

		#region Properties

		public string ID { get; set; }

		public string Description { get; set; }

		public string Type { get; set; }

		public string OffsetAccount { get; set; }

		#endregion
	}
}
