/*
 * Plain data holder for one record: CstSupNum and DocNum strings plus two decimal amounts.
 */
namespace GALRENIA.Venice
{
    /// <summary>
    /// Year payments
    /// </summary>
    public class YearPayments
    {
        public string CstSupNum { get; set; }

        public string DocNum { get; set; }
        
        public decimal AmountDosC { get; set; }

        public decimal AmountDocC { get; set; }
    }
}
