/*
 * Mutable holder for a document number together with its document and due dates.
 */
using System;

namespace GALRENIA.Winbooks
{
    public class InvoiceInfo
    {
        public string DocNumber { get; set; }

        public DateTime DocDate { get; set; }

        public DateTime DueDate { get; set; }
    }
}
