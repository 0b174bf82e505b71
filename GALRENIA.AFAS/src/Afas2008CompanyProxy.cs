/*
 * Wraps a company for listing; ID, Description and Location are read from it on each access rather
 * than copied, and ToCompany hands back the same instance.
 */
using System;

namespace TALDAVIA.DC
{
  public class Afas2008CompanyProxy : ICompanyProxy
  {
    internal readonly ICompany _company;

    #region Properties
    public string ID
    {
      get { return _company.ID; }
    }

    public string Description
    {
      get { return _company.Description; }
    }

    public string Location
    {
      get { return _company.Location; }
    }
    #endregion

    #region Constructors
    public Afas2008CompanyProxy(ICompany company)
    {
      _company = company;
    }
    #endregion

    #region Public methods
    public ICompany ToCompany()
    {
      return _company;
    }

    public override String ToString()
    {
      return _company.ToString();
    }
    #endregion
  }
}
