/*
 * Holds one trLine entry as read by AF2Reader.ReadTransactionLine. Every string starts empty,
 * EffectiveDate starts at MinValue and Amount at 0, so absent elements leave those values rather
 * than nulls.
 */
using System;

namespace TALDAVIA.DC
{
    public class AF2_TransactionLine
    {
        public string   ID                 { get; set; }          //  99-R
        public string   Account            { get; set; }          // 100-R
        public string   Reference          { get; set; }          // 101-R
        public DateTime EffectiveDate      { get; set; }          // 102-R
        public string   Description        { get; set; }          // 103-R
        /// <summary>
        /// Stays 0 both when amnt is missing and when it is present but empty. Non-empty text is
        /// parsed with the invariant culture.
        /// </summary>
        public decimal  Amount             { get; set; }          // 104-R
        public string   AmountType         { get; set; }          // 105-R
        public string   CustSuplID         { get; set; }          // 106-R
        public string   InvoiceReference   { get; set; }          // 107-O
        public string   CostID             { get; set; }          // 108-O
        public string   ProductID          { get; set; }          // 109-O
        public string   ProjectID          { get; set; }          // 110-O
        public string   ArticleGroupID     { get; set; }          // 111-O
        public string   QuantityID         { get; set; }          // 112-O
        /// <summary>
        /// Kept as the raw element text; no numeric conversion takes place.
        /// </summary>
        public string   Quantity           { get; set; }          // 113-O
        
        public AF2_TransactionLine()
        {
            ID                 = string.Empty;
            Account            = string.Empty;
            Reference          = string.Empty;
            EffectiveDate      = DateTime.MinValue;
            Description        = string.Empty;
            Amount             = 0.0M;
            AmountType         = string.Empty;
            CustSuplID         = string.Empty;
            InvoiceReference   = string.Empty;
            CostID             = string.Empty;
            ProductID          = string.Empty;
            ProjectID          = string.Empty;
            ArticleGroupID     = string.Empty;
            QuantityID         = string.Empty;
            Quantity           = string.Empty;
        }
    }
}
