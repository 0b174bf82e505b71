namespace TALDAVIA
{
    /// <summary>
    /// Plain pair of a language code and its display name; neither is checked or filled by default.
    /// </summary>
    public class Language
    {
        public string Code { get; set; }
        public string Name { get; set; }
    }
}
