/*
 * Plant ID and description pair whose ToString shows only the ID.
 */
namespace TALDAVIA.DC
{
    public class SAPPlant
    {
        public string ID { get; set; }
        public string Description { get; set; }
        public override string ToString()
        {
            return ID;
        }
    }
}
