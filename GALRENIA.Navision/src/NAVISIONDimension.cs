using System;

namespace TALDAVIA.DC
{
	/// <summary>
	/// Enum containing the possible dimensions of Navision
	/// </summary>
	public enum NAVISIONDimension
	{
		/// <summary>
		/// Minimum value that the enum can take
		/// </summary>
		MinimumValue = 0,
		/// <summary>
		/// Undefined value
		/// </summary>
		Undefined = 0,
		/// <summary>
		/// First NAVISION dimension
		/// </summary>
		DimensionsName1 = 1,
		/// <summary>
		/// Second NAVISION dimension
		/// </summary>
		DimensionsName2 = 2,
		/// <summary>
		/// Third NAVISION dimension
		/// </summary>
		DimensionsName3 = 3,
		/// <summary>
		/// Fourth NAVISION dimension
		/// </summary>
		DimensionsName4 = 4,
		/// <summary>
		/// Fifth NAVISION dimension
		/// </summary>
		DimensionsName5 = 5,
		/// <summary>
		/// Sixth NAVISION dimension
		/// </summary>
		DimensionsName6 = 6,
		/// <summary>
		/// Seventh NAVISION dimension
		/// </summary>
		DimensionsName7 = 7,
		/// <summary>
		/// Eighth NAVISION dimension
		/// </summary>
		DimensionsName8 = 8,
		/// <summary>
		/// Maximum value that the enum can take
		/// </summary>
		MaximumValue = 8
	}
}
