namespace TALDAVIA.DC
{
    /// <summary>
    /// DC
    /// </summary>
    public enum SOLROREL_Dimension_KFM
    {
        /// <summary>
        /// MinimumValue and Undefined both equal 0, so Enum.ToString and parsing of 0 may give
        /// either name. Compare by value, not by name.
        /// </summary>
        MinimumValue = 0,

        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Onbekend
        /// </summary>
        Onbekend = 1,

        /// <summary>
        /// Produkt
        /// </summary>
        Produkt = 2,

        /// <summary>
        /// Auftrag
        /// </summary>
        Auftrag = 3,

        /// <summary>
        /// CostCenter
        /// </summary>
        Kostenstelle = 4,

        /// <summary>
        /// CostEntity
        /// </summary>
        Materialkonto = 5,

        /// <summary>
        /// Anlagegut
        /// </summary>
        Anlagegut = 6,

        /// <summary>
        /// MissingPosting
        /// </summary>
        MissingPost = 7,

        /// <summary>
        /// SOLRORELKey
        /// </summary>
        SOLRORELKey = 8,

        /// <summary>
        /// BELNUM
        /// </summary>
        BELNUM = 9,

        /// <summary>
        /// MaximumValue equals the last real member (BELNUM = 9), so the range 0..9 is inclusive. A
        /// member added after BELNUM needs this raised too.
        /// </summary>
        MaximumValue = 9
    }

    /// <summary>
    /// The same names carry different numbers in each budget type's enum (for example Produkt is 2
    /// in KFM and 1 in NKF), so a value must be read with the enum of its own budget type.
    /// </summary>
    public enum SOLROREL_Dimension_NKF
    {
        MinimumValue = 0,

        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Produkt
        /// </summary>
        Produkt = 1,

        /// <summary>
        /// Auftrag
        /// </summary>
        Auftrag = 2,

        /// <summary>
        /// MissingPosting
        /// </summary>
        MissingPost = 3,

        /// <summary>
        /// SOLRORELKey
        /// </summary>
        SOLRORELKey = 4,

        /// <summary>
        /// BELNUM
        /// </summary>
        BELNUM = 5,

        /// <summary>
        /// This bound equals BELNUM (5) and must move with any new last member.
        /// </summary>
        MaximumValue = 5
    }

    public enum SOLROREL_Dimension_KAM
    {
        MinimumValue = 0,

        /// <summary>
        /// Undefined
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Gliederung
        /// </summary>
        Gliederung = 1,

        /// <summary>
        /// Haushaltstelle
        /// </summary>
        Haushaltstelle = 2,

        /// <summary>
        /// Maßnahme Einzelansicht
        /// </summary>
        MaßnahmeEinzelansicht = 3,

        /// <summary>
        /// VeVo Unterkonten
        /// </summary>
        VeVoUnterkonten = 4,

        /// <summary>
        /// MissingPost
        /// </summary>
        MissingPost = 5,

        /// <summary>
        /// SOLRORELKey
        /// </summary>
        SOLRORELKey = 6,

        /// <summary>
        /// BELNUM
        /// </summary>
        BELNUM = 7,

        /// <summary>
        /// This bound equals BELNUM (7) and must move with any new last member.
        /// </summary>
        MaximumValue = 7
    }
}
