namespace GALRENIA.Venice
{
    /// <summary>
    /// Info about invoices
    /// </summary>
    public class InvoiceNumbers
    {
        /// <summary>
        /// Sysnum and Account go with the document number to identify one invoice.
        /// </summary>
        public string DocNum { get; set; }
        public int Sysnum { get; set; }
        public string Account { get; set; }
    }
}
