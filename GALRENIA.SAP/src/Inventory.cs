namespace TALDAVIA.DC
{
    /// <summary>
    /// Inventory dimensions; the movement set below adds the two price fields.
    /// </summary>
    public enum SAP_IV_Dimension
	{
		Undefined = 0,
		BaseUnitOfMeasure,
		MaterialNumber,
		MaterialType,
	}

	public enum SAP_IVM_Dimension
	{
		Undefined = 0,
		BaseUnitOfMeasure,
		MaterialNumber,
		MaterialType,
		PriceControl,
		PriceUnit,
	}
}
