/*
 * Plain data holder pairing an entry system number with two decimal amounts.
 */
namespace GALRENIA.Venice
{
    /// <summary>
    /// Registrations.
    /// </summary>
    public class OpenPayments
    {
        public int EntSysNum { get; set; }

        public decimal AmountDosC { get; set; }

        public decimal AmountDocC { get; set; }
    }
}
