/*
 * Holds one journal transaction with its ID, description, period, date, amount, amount type and
 * source, plus its booking lines.
 */
using System;
using System.Collections.Generic;

namespace TALDAVIA.DC
{
	public class AF1_Transaction
	{
		/// <summary>
		/// Amount isn't set here and starts at 0; the date starts at DateTime.MinValue and Lines as
		/// an empty list ready for lines.
		/// </summary>
		public AF1_Transaction()
		{
			this.JournalID = string.Empty;
			this.ID = string.Empty;
			this.Description = string.Empty;
			this.Period = string.Empty;
			this.TransactionDate = DateTime.MinValue;
			this.AmountType = string.Empty;
			this.SourceID = string.Empty;
			this.Lines = new List<AF1_TransactionLine>();
		}

		#region Properties

		public string JournalID { get; set; }

		public string ID { get; set; }

		public string Description { get; set; }

		public string Period { get; set; }

		public DateTime TransactionDate { get; set; }

		public decimal Amount { get; set; }

		public string AmountType { get; set; }

		public string SourceID { get; set; }

		public IList<AF1_TransactionLine> Lines { get; set; }

		#endregion
	}
}
