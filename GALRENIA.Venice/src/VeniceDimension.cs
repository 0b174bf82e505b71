namespace GALRENIA.Venice
{
    /// <summary>
    /// Codes of analytical registration.
    /// </summary>
    public enum VeniceDimension
    {
        /// <summary>
        /// These bounds must follow the first and last members when values are added.
        /// </summary>
        MinimumValue = Undefined,
        Undefined = 0,
        /// <summary>
        /// The numeric values must match the codes used by Venice, so they cannot be renumbered.
        /// </summary>
        Kostenplaats = 1,   //Moet overeenkomen met Venice
        Dossier = 2,    //Moet overeenkomen met Venice
        MaximumValue = Dossier,
    }
}
