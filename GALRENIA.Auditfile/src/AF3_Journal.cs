/*
 * Holds one journal's ID, description, type code and offset account; the constructor empties each
 * string and sets Type to "M".
 */
using System;

namespace TALDAVIA.DC
{
    public class AF3_Journal
    {
        public String ID { get; set; }
        public String Description { get; set; }
        public String Type { get; set; }
        public String OffsetAccount { get; set; }

        public AF3_Journal()
        {
            ID = String.Empty;
            Description = String.Empty;
            Type = "M";
            OffsetAccount = String.Empty;
        }
    }
}
