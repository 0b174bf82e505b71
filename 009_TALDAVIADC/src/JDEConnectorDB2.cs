using System;
using System.Collections.Generic;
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
        /// Same ordered list as the MSSQL and Oracle connectors.
        /// </summary>
        protected static readonly string[] AccountStructure = { "GLOBJ+GLSUB", "GLMCU+GLOBJ+GLSUB", "GLMCU+GLOBJ", "GLOBJ" };

        private static IEnumerable<IParameter> _jdeParametersDB2
        {
            get
            {
                int currYear = DateTime.Now.Year - 1;

                // The data source name is fixed; the connection string takes only the user name and password.
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.username),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.String,
                    DisplayName = "Username",
                    Group = "Connection"
                };

                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.password),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.Password,
                    DisplayName = "Password",
                    Group = "Connection"
                };

                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.tableprefix),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.String,
                    DisplayName = "Table prefix",
                    Group = "Connection"
                };

                // parameter: JDE company(ies)
                yield return new JDECompanyList()
                {
                    Name = nameof(SupplementaryParameters.company),
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.JDE_Companies,
                    DisplayName = "Company",
                    Description = "List of companies",
                    Group = "Company"
                };

                // parameter: leading ledger
                yield return new JDELeadingLedgerList()
                {
                    Name = "gl.leadingLedger",
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.JDE_LeadingLedger,
                    DisplayName = "LeadingLedger",
                    Description = "List of ledgers",
                    Group = "Ledger Selection (GL)"
                };

                // This unnamed-in-UI parameter carries the entity selection flags, as in the MSSQL
                // connector.
                yield return new Parameter()
                {
                    Name = "Entities",
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.EntityFlags
                };

                // parameter: first year
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.yearfirst),
                    Value = currYear,
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Integer,
                    Default = new ParameterNumberDefault(currYear, MinYear, MaxYear),
                    DisplayName = "Financial year",
                    Group = "Date selection (GL)"
                };

                // parameter: first period
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.periodfirst),
                    Value = 0,
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Integer,
                    Default = new ParameterNumberDefault(0, 0, 14),
                    DisplayName = "First period",
                    Group = "Date selection (GL)"
                };

                // parameter: last period
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.periodlast),
                    Value = 14,
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Integer,
                    Default = new ParameterNumberDefault(14, 1, 14),
                    DisplayName = "Last period",
                    Group = "Date selection (GL)"
                };

                // parameter: opening balance date
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.dateopenbal),
                    Value = new DateTime(currYear, 1, 1),
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Date,
                    Default = new DateTime(currYear, 1, 1),
                    Optional = false,
                    DisplayName = "Opening balance date",
                    Description = "Date assigned to opening balance entries",
                    Group = "Date selection (GL)"
                };

                // parameter: Accounts Payable/Accounts Receivable time snapshot
                DateTime APARDate = new DateTime(currYear, 12, DateTime.DaysInMonth(currYear, 12));
                // The default is 31 December of the previous calendar year.
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.dateapar),
                    Value = APARDate,
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Date,
                    Default = APARDate,
                    Optional = false,
                    DisplayName = "Reference date AP/AR",
                    Description = "Reference date for Accounts Payable and Accounts Receivable",
                    Group = "Date selection (GL)"
                };

                // parameter: Account structure
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.accountStructure),
                    Value = 0,
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.List,
                    Default = new List<string>(AccountStructure),
                    Optional = false,
                    DisplayName = "Account number structure",
                    Description = "GLMCU = Business Unit, GLOBJ = Account Number, GLSUB = Subsidiary Account",
                    Group = "Date selection (GL)"
                };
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
                | EntitySelectionFlags.PaymentTerm | EntitySelectionFlags.Journals | EntitySelectionFlags.UserNames;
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
