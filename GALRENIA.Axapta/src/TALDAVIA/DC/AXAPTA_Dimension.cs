/*
 * Obsolete dimension enum keeping the 0 to 10 range, with three named codes.
 */
using System;

namespace TALDAVIA.DC
{
    [Obsolete("Use AxaptaDimension")]
  public enum AXAPTA_Dimension
  {
    MinimumValue = 0,
    Undefined = 0,
    Kostenplaats = 1,
    Kostensoort = 2,
    Kostendrager = 3,
    MaximumValue = 10,
  }
}
