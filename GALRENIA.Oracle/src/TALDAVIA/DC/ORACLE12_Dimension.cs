/*
 * Declares segment dimensions in TALDAVIA.DC, with Undefined at 0 and Segment1 through Segment10
 * counting up implicitly from 1 to 10.
 */
namespace TALDAVIA.DC {
    public enum ORACLE12_Dimension {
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
        /// <summary>
        /// Equals 10, sharing Segment10's value.
        /// </summary>
        MaximumValue = Segment10
        #endregion
    }
}
