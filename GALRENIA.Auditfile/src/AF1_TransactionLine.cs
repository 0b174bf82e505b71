/*
 * Holds one booking line: account, reference, effective date, description, amount with its type,
 * relation, invoice reference, cost, product, project and article group codes, and quantity.
 */
using System;

namespace TALDAVIA.DC
{
	public class AF1_TransactionLine
	{
		/// <summary>
		/// Starting values: every string empty, Amount zero and EffectiveDate DateTime.MinValue, so
		/// no property is null.
		/// </summary>
		public AF1_TransactionLine()
		{
			this.ID = string.Empty;
			this.Account = string.Empty;
			this.Reference = string.Empty;
			this.EffectiveDate = DateTime.MinValue;
			this.Description = string.Empty;
			this.Amount = decimal.Zero;
			this.AmountType = string.Empty;
			this.CustSuplID = string.Empty;
			this.InvoiceReference = string.Empty;
			this.CostID = string.Empty;
			this.ProductID = string.Empty;
			this.ProjectID = string.Empty;
			this.ArticleGroupID = string.Empty;
			this.QuantityID = string.Empty;
			this.Quantity = string.Empty;
		}

		#region Properties

		public string ID { get; set; }

		public string Account { get; set; }

		public string Reference { get; set; }

		public DateTime EffectiveDate { get; set; }

		public string Description { get; set; }

		public decimal Amount { get; set; }

		public string AmountType { get; set; }

		public string CustSuplID { get; set; }

		public string InvoiceReference { get; set; }

		public string CostID { get; set; }

		public string ProductID { get; set; }

		public string ProjectID { get; set; }

		public string ArticleGroupID { get; set; }

		public string QuantityID { get; set; }

		/// <summary>
		/// Quantity is held as text, not as a number, and so starts as an empty string.
		/// </summary>
		public string Quantity { get; set; }

		#endregion
	}
}
