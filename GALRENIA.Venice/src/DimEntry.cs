namespace GALRENIA.Venice
{
    /// <summary>
    /// Structure to with analytical information
    /// </summary>
    public class DimEntry
    {
        /// <summary>
        /// Amount carries the decimal value booked against this dimension.
        /// </summary>
        public string Dimension { get; set; }
        public decimal Amount { get; set; }
    }
}
