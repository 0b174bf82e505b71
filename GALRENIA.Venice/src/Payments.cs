namespace GALRENIA.Venice
{
    /// <summary>
    /// Structure with payment information.
    /// </summary>
    public class Payments
    {
        /// <summary>
        /// Each payment holds two decimal amounts, one for AmountDosC and one for AmountDocC.
        /// </summary>
        public decimal AmountDosC { get; set; }

        public decimal AmountDocC { get; set; }
    }
}
