namespace TALDAVIA.DC
{
    /// <summary>
    /// A period of a company's fiscal year, as SAPCompany keeps them in its Period list.
    /// </summary>
    public interface IPeriod
    {
    }
}
