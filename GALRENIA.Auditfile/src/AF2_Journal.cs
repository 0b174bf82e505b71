/*
 * Holds one journal element as read by AF2Reader.ReadJournal. Type defaults to "M" and the other
 * strings to empty when their elements are absent.
 */
using System;

namespace TALDAVIA.DC
{
    public class AF2_Journal
    {
        public string  ID { get; set; }             // 62-R
        public string  Description { get; set; }    // 63-R
        public string  Type { get; set; }           // 64-R
        public string  OffsetAccount { get; set; }  // 65-R optional

        public AF2_Journal()
        {
            ID = string.Empty;
            Description = string.Empty;
            Type = "M";
            OffsetAccount = string.Empty;
        }
    }
}
