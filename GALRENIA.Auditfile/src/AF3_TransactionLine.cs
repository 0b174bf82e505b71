/*
 * Holds one line of a transaction: account, reference, effective date, amount, and the customer or
 * supplier, invoice, cost, product, project, article group and quantity it refers to. The
 * constructor sets each string to empty, the date to DateTime.MinValue and the amount to zero, so
 * a new line has no null member.
 */
using System;

namespace TALDAVIA.DC
{
    public class AF3_TransactionLine
    {
        public String ID { get; set; }
        public String Account { get; set; }
        public String Reference { get; set; }
        public DateTime EffectiveDate { get; set; }
        public String Description { get; set; }
        public Decimal Amount { get; set; }
        public String AmountType { get; set; }
        public String CustSuplID { get; set; }
        public String InvoiceReference { get; set; }
        public String CostID { get; set; }
        public String ProductID { get; set; }
        public String ProjectID { get; set; }
        public String ArticleGroupID { get; set; }
        public String QuantityID { get; set; }
        /// <summary>
        /// Quantity is kept as a string, not a number, so no parsing or range check happens here.
        /// </summary>
        public String Quantity { get; set; }

        public AF3_TransactionLine()
        {
            ID = String.Empty;
            Account = String.Empty;
            Reference = String.Empty;
            EffectiveDate = DateTime.MinValue;
            Description = String.Empty;
            Amount = Decimal.Zero;
            AmountType = String.Empty;
            CustSuplID = String.Empty;
            InvoiceReference = String.Empty;
            CostID = String.Empty;
            ProductID = String.Empty;
            ProjectID = String.Empty;
            ArticleGroupID = String.Empty;
            QuantityID = String.Empty;
            Quantity = String.Empty;
        }
    }
}
