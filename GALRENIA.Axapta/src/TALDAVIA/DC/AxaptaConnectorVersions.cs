/*
 * Internal numeric tags for the two connector classes, numbered from 1.
 */
namespace TALDAVIA.DC
{
  internal enum AxaptaConnectorVersions
  {
    AxaptaConnector = 1,
    Axapta2012Connector = 2,
  }
}
