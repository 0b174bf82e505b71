/*
 * Business unit with an ID and a description; its text form is the ID alone.
 */
namespace TALDAVIA.DC
{
    public class FIS2000BusinessUnit
    {
        #region Properties
        public string ID { get; set; }
        public string Description { get; set; }

        #endregion

        public override string ToString()
        {
            return this.ID;
        }
    }
}
