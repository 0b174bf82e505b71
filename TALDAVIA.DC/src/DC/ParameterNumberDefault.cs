/*
 * Stores an integer default with minimum and maximum bounds; nothing checks their order or that
 * the default lies between them.
 */
using System.Data.SqlTypes;

namespace TALDAVIA.DC {
  public class ParameterNumberDefault : IParameterNumberDefault {
    public int Default { get; set; }
    public int Maximum { get; set; }
    public int Minimum { get; set; }

    /// <summary>
    /// Omitted bounds become SqlInt32's limits, which span the full int range.
    /// </summary>
    public ParameterNumberDefault(int defaultValue) : 
      this(defaultValue, SqlInt32.MinValue.Value, SqlInt32.MaxValue.Value) {
    }
    public ParameterNumberDefault(int defaultValue, int minimumValue, int maximumValue) {
      Default = defaultValue;
      Maximum = maximumValue;
      Minimum = minimumValue;
    }
  }
}
