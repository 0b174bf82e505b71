/*
 * Internal version codes, e.g. 60 for 2012 and 63 for R3.
 */
namespace TALDAVIA.DC
{
  internal enum AxaptaVersion
  {
    Axapta4 = 40,
    Axapta2009 = 50,
    Axapta2012 = 60,
    Axapta2012R2 = 62,
    Axapta2012R3 = 63,
  }
}
