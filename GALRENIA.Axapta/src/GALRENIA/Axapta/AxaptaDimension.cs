namespace GALRENIA.Axapta
{
    /// <summary>
    /// Fields to hold dimension values.
    /// </summary>
  public enum AxaptaDimension
  {
    /// <summary>
    /// Minimum value of the enum representing a dimension.
    /// </summary>
    MinimumValue = 0,
    /// <summary>
    ///  Undefined dimension.
    /// </summary>
    Undefined = 0,
    /// <summary>
    /// The values 1 through 10 serve as indexes into the dimension choice list, where 0 means not
    /// selected.
    /// </summary>
    DimensionCode1 = 1,
    DimensionCode2 = 2,
    DimensionCode3 = 3,
    DimensionCode4 = 4,
    DimensionCode5 = 5,
    DimensionCode6 = 6,
    DimensionCode7 = 7,
    DimensionCode8 = 8,
    DimensionCode9 = 9,
    DimensionCode10 = 10,
    /// <summary>
    ///  Maximum value of the enum representing a dimension.
    /// </summary>
    MaximumValue = 10,
  }
}
