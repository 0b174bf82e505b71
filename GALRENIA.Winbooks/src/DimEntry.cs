/*
 * Plain data holder pairing a dimension number string with a decimal amount.
 */
namespace GALRENIA.Winbooks
{
    public class DimEntry
    {
        public string DimNumber { get; set; }
        public decimal DimAmount { get; set; }
    }
}
