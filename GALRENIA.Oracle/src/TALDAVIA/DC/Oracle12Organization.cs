/*
 * Plain holder for an organization's ID, description and code; ToString returns the ID.
 */
namespace TALDAVIA.DC
{
    public class Oracle12Organization
    {
        public string ID { get; set; }

        public string Description { get; set; }

        public string Code { get; set; }

        public override string ToString()
        {
            return ID;
        }
    }
}
