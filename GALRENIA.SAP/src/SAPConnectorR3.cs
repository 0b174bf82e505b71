/*
 * Connector variant for the classic general ledger. It builds the shared parameter list without
 * the new-GL entries, and because it is not SAPConnectorECC, the server settings skip the ledger
 * tables.
 */
using ERPConnect;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    public class SAPConnectorR3 : SAPConnector
    {
        public SAPConnectorR3()
            : base()
        {
            _id = new global::System.Guid("{92AD22F5-4AF9-4db9-8762-EA59FF5934DC}");
            _description = "SAP Classic GL";
            _released = new global::System.DateTime(2008, 5, 1);
            _parameters = Common.ConnectorParameters(false);
            
            _helpName = "SAP Classic GL";

            _supportedEntities = EntitySelectionFlags.ALL;
        }
    }
}
