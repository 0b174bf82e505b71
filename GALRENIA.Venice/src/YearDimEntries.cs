namespace GALRENIA.Venice
{
    /// <summary>
    /// Registration of the year for analytical accounts
    /// </summary>
    public class YearDimEntries
    {
        /// <summary>
        /// Each analytical account line links to its entry through EntSysNum.
        /// </summary>
        public string AnaAccount { get; set; }

        public int EntSysNum { get; set; }

        public decimal AmountDosC { get; set; }
    }
}
