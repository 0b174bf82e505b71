/*
 * Dimension codes 0 to 2; MinimumValue and MaximumValue alias the range ends.
 */
namespace TALDAVIA.DC
{
    public enum iMuis_Dimension
    {
        MinimumValue = Undefined,
        Undefined = 0,
        Kostenplaats = 1,
        Kostendrager = 2,
        MaximumValue = Kostendrager
    }
}
