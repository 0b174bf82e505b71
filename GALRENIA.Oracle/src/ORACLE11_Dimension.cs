/// <summary>
/// Enumerates ten segments valued 1 through 10 after Undefined at 0; MinimumValue and MaximumValue
/// alias the bounds 0 and 10.
/// </summary>
public enum ORACLE11_Dimension {
    #region Dummy
    MinimumValue = 0,
    #endregion

    /// <summary>
    /// Undefined segment.
    /// </summary>
    Undefined = 0,

    Segment1,

    Segment2,

    Segment3,

    Segment4,

    Segment5,

    Segment6,

    Segment7,

    Segment8,

    Segment9,

    Segment10,

    #region Dummy
    MaximumValue = Segment10
    #endregion
}
