using System;

namespace TALDAVIA.DC
{
    public class AF2_LedgerAccount
    {
        public string  ID { get; set; }             // 05-R
        public string  Description { get; set; }    // 06-R
        public string  Type { get; set; }           // 08-R   normally 'B' (balans), 'W' (winst/verlies) or 'S' (sommenbalans)
        
        public AF2_LedgerAccount()
        {
            ID = string.Empty;
            Description = string.Empty;
            // Stays "B" when the ledgerAccount has no accTp element.
            Type = "B";
        }
    }
}
