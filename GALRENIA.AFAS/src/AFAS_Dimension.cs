/*
 * Names five dimension slots; MinimumValue and Undefined share 0.
 */
namespace TALDAVIA.DC
{
	public enum AFAS_Dimension
	{
		MinimumValue,
		Undefined = 0x00,
		//0 is undefined
		DimensionsName1,
		DimensionsName2,
		DimensionsName3,
		DimensionsName4,
		DimensiosNamen5,
		MaximumValue = 5

	}
}
