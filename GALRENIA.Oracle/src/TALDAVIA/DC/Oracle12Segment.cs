/*
 * Holds one balancing segment's ID and description; ToString returns the ID.
 */
namespace TALDAVIA.DC 
{
    public class Oracle12Segment
    {
        public string ID { get; set; }

        public string Description { get; set; }

        public override string ToString()
        {
            return ID;
        }
    }
}
