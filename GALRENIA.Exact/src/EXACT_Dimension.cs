/*
 * Dimension codes from 0 to 4. MinimumValue shares 0 with Undefined and MaximumValue shares 4 with
 * SysModified, marking the ends of the range.
 */
namespace TALDAVIA.DC
{
      public enum EXACT_Dimension
      {
        /// <summary/>
          MinimumValue = 0,
        /// <summary/>
            Undefined = 0,
        /// <summary/>
            Kostenplaats = 1,
        /// <summary/>
            Kostendrager = 2,
        /// <summary/>
            SysModifier = 3,
        /// <summary/>
            SysModified = 4,
        /// <summary/>
          MaximumValue = 4,
      }
}
