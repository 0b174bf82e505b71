/*
 * Connector variant for the new general ledger. It builds the parameter list with newGL set, which
 * adds the ledger selection and FAGLFLEXA options, and SAPServerSettings checks for this type
 * before it reads the extra ledger and statement-version tables. Validate adds a bounds check for
 * classlevel before the shared checks.
 */
using ERPConnect;
using System.Collections.Generic;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    public class SAPConnectorECC : SAPConnector
    {
        public SAPConnectorECC()
            : base()
        {
            _id = new global::System.Guid("{09B9CBB7-A7B4-4C90-8B0D-01164524E107}");
            _description = "SAP ECC New GL";
            _released = new global::System.DateTime(2009, 12, 24);
            _parameters = Common.ConnectorParameters(true);
            
            _helpName = "SAP ECC New GL";

            _supportedEntities = EntitySelectionFlags.ALL;
        }

        public override bool Validate(IEnumerable<IParameter> parameters, string name, object value, ref string error)
        {
            if (parameters == null)
            {
                throw new global::System.ArgumentNullException("parameters");
            }
            if (name == null)
            {
                throw new global::System.ArgumentNullException("name");
            }

            if (name == "classlevel")
            {
                // The value is converted before the parameter is looked up, so non-numeric input
                // throws even when no classlevel parameter exists.
                int i = global::System.Convert.ToInt32(value);
                var param = Parameter.Find(parameters, name);
                if (param != null)
                {
                    // The bounds come from the parameter's own number default; with no parameter
                    // or no number default, no range check is done. For example, with bounds 1 and
                    // 5 a value of 7 returns the too-large message.
                    var nDef = param.Default as ParameterNumberDefault;
                    if (nDef != null)
                    {
                        if (i < nDef.Minimum)
                        {
                            error = "Value too small. Minimum allowed value is " + nDef.Minimum;
                            return false;
                        }
                        if (i > nDef.Maximum)
                        {
                            error = "Value too large. Maximum allowed value is " + nDef.Maximum;
                            return false;
                        }
                    }
                }
            }

            return base.Validate(parameters, name, value, ref error);
        }
    }
}
