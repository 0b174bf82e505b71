/*
 * Mutable record of a match number with invoiced and open amounts, each in euro and currency.
 */
namespace GALRENIA.Winbooks
{
    public class MatchedDocument
    {
        public string Matchno { get; set; }

        public decimal FactAmountEur { get; set; }

        public decimal FactCurrAmount { get; set; }

        public decimal OpenAmountEur { get; set; }

        public decimal OpenCurrAmount { get; set; }
    }
}
