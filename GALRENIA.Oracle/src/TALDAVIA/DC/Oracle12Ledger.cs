/*
 * Holds one ledger's ID, description, and segment column and value set names; ToString returns the
 * ID.
 */
namespace TALDAVIA.DC 
{
    public class Oracle12Ledger 
    {
        public string ID { get; set; }

        public string Description { get; set; }

        public string AccountIDSegment;

        public string BalancingSegment;

        public string SegmentValueSet;

        public override string ToString()
        {
            return ID;
        }
    }
}
