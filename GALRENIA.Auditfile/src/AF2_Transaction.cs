/*
 * Holds one transaction with its lines, as built by AF2Reader.ReadTransaction. JournalID is not
 * read from the transaction element itself; it is stamped with the jrnID of the enclosing journal,
 * or empty if the transaction comes before that jrnID. Lines keeps the trLine elements in document
 * order.
 */
using System;
using System.Collections.Generic;

namespace TALDAVIA.DC
{
    public class AF2_Transaction
    {
        public string                        JournalID        { get; set; }             // 5-G
        public string                        ID               { get; set; }             // 91-G
        public string                        Description      { get; set; }             // 92-G
        public string                        Period           { get; set; }             // 93-G
        public DateTime                      TransactionDate  { get; set; }             // 94-G
        /// <summary>
        /// Not set in the constructor, so it holds the decimal default of 0 until an amnt element
        /// is read.
        /// </summary>
        public decimal                       Amount           { get; set; }             // 95-G
        public string                        AmountType       { get; set; }             // 96-G
        public string                        SourceID         { get; set; }             // 97-G
        public IList<AF2_TransactionLine>    Lines            { get; set; }             // 98-G
        
        public AF2_Transaction()
        {
            JournalID = string.Empty;
            ID = string.Empty;
            Description = string.Empty;
            this.Period = string.Empty;
            TransactionDate = DateTime.MinValue;
            AmountType = string.Empty;
            SourceID = string.Empty;
            Lines = new List<AF2_TransactionLine>();
        }
    }
}
