/*
 * Dimension codes 0 to 2; MinimumValue and MaximumValue alias the range ends.
 */
namespace GALRENIA.Winbooks
{
    public enum WinBooksDimension
    {
        MinimumValue = 0,
        Undefined = 0,
        Kostenplaats = 1,
        Dossier = 2,
        MaximumValue = 2
    }
}
