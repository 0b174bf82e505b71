using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TALDAVIA.DC
{
    /// <summary>
    /// <see cref="IConnector"/> for JD Edwards EnterpriseOne on IBM DB2, reached through the ODBC data
    /// source TALDAVIA_JDE_DB2 (see <see cref="JDEConnection"/>); it shares the company list, ledger
    /// list and reader of the MSSQL and Oracle connectors and reads the IBMDB2 queries.
    /// </summary>
    public class JDEConnectorDB2 : Connector
    {
        /// <summary>
        /// The Oracle connector's parameters without those that only an Oracle connection string
        /// reads: the data source name is fixed, so the connection takes only the user name,
        /// password and table prefix. The list is made anew on every pass, as the Oracle one is.
        /// </summary>
        private static IEnumerable<IParameter> _jdeParametersDB2
        {
            get
            {
                var oracleOnly = new[] { nameof(SupplementaryParameters.server), nameof(SupplementaryParameters.protocol), nameof(SupplementaryParameters.port), nameof(SupplementaryParameters.servicename) };
                return JDEConnectorOracle._jdeParametersOracle.Where(parameter => Array.IndexOf(oracleOnly, parameter.Name) < 0);
            }
        }

        public JDEConnectorDB2()
        {
            _id = new Guid("{3C6B0D52-8E1A-4F57-B2C4-5D0F27A9E613}");
            _database = "IBM DB2 (ODBC)";
            _description = "JD Edwards EnterpriseOne 8.X";
            _package = "JDE";
            _released = new DateTime(2010, 8, 30);
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            _parameters = _jdeParametersDB2;
            _helpName = "JD Edwards EnterpriseOne 8.X DB2";

            _supportedEntities = EntitySelectionFlags.Account
                | EntitySelectionFlags.Dimension
                | EntitySelectionFlags.JournalRecord
                | EntitySelectionFlags.AccountingPeriod
                | EntitySelectionFlags.CustomerBalance
                | EntitySelectionFlags.SupplierBalance
                | EntitySelectionFlags.InventoryBalance
                | EntitySelectionFlags.InventoryItem
                | EntitySelectionFlags.Address
                | EntitySelectionFlags.PaymentTerm | EntitySelectionFlags.Journals | EntitySelectionFlags.UserNames | EntitySelectionFlags.TaxCodes;
        }

        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            // JDEConnection chooses the DB2 branch from this connector's type name.
            JDEConnection jde = new JDEConnection(this);
            jde.SetParameters(parameters);

            return jde;
        }

        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            Selection selection = new Selection();
            selection.SetParameters(parameters);

            return selection;
        }
    }
}
