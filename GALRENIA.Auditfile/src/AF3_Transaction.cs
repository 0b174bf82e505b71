/*
 * Holds one transaction with its journal, period, date, amount and a list of lines. The
 * constructor empties the strings, sets the date to DateTime.MinValue and creates an empty line
 * list.
 */
using System;
using System.Collections.Generic;

namespace TALDAVIA.DC
{
    public class AF3_Transaction
    {
        public String JournalID { get; set; }
        public String ID { get; set; }
        public String Description { get; set; }
        public String Period { get; set; }
        public DateTime TransactionDate { get; set; }
        /// <summary>
        /// Amount is not set in the constructor and so starts at the decimal default, zero.
        /// </summary>
        public Decimal Amount { get; set; }
        public String AmountType { get; set; }
        public String SourceID { get; set; }
        public IList<AF3_TransactionLine> Lines { get; set; }

        public AF3_Transaction()
        {
            JournalID = String.Empty;
            ID = String.Empty;
            Description = String.Empty;
            Period = String.Empty;
            TransactionDate = DateTime.MinValue;
            AmountType = String.Empty;
            SourceID = String.Empty;
            Lines = new List<AF3_TransactionLine>();
        }
    }
}
