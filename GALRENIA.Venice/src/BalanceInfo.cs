namespace GALRENIA.Venice
{
    /// <summary>
    /// Structure with balance information
    /// </summary>
    public class BalanceInfo
    {
        /// <summary>
        /// Book, transaction type and document number together describe one balance entry.
        /// </summary>
        public string Book { get; set; }

        public int TrnType { get; set; }

        public string DocNum { get; set; }
    }
}
