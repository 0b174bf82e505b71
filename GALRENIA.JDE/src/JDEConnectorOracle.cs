/*
 * Defines the Oracle version of the JD Edwards connector, which matches the SQL Server one apart
 * from its connection parameters and its query handling. Connect returns a JDEConnection bound to
 * this instance. Because that class and the helpers in Helper.cs switch on this type's full name,
 * they build an Oracle description-style data source and create an OracleClient connection. The
 * parameter list is an iterator and is rebuilt on every enumeration. Query text is read from
 * embedded resources, and all square brackets are removed from it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Unified <see cref="IConnector"/> class declaration for JD Edwards EnterpriseOne v9.2 and older.
    /// </summary>
    public class JDEConnectorOracle : Connector
    {
        /// <summary>
        /// Account structure choices made from business unit, account number and subsidiary
        /// account. The parameter receives a List copy, so this array is never handed out.
        /// </summary>
        protected static readonly string[] AccountStructure = { "GLOBJ+GLSUB", "GLMCU+GLOBJ+GLSUB", "GLMCU+GLOBJ", "GLOBJ" };

        /// <summary>
        /// Internal rather than private, so other types in this assembly can enumerate it. The
        /// first seven entries are connection-scoped: server, protocol, port, service name,
        /// username, password and table prefix.
        /// </summary>
        internal static IEnumerable<IParameter> _jdeParametersOracle
        {
            // JDEConnection.ConnectionString looks up protocol and servicename by name and places
            // them, together with the host and port, into the description DataSource. Protocol
            // starts as "tcp", and port starts at 0 with a range of 0 to 65535, the span of a TCP
            // port number.
            get
            {
                // Taken from the clock on each enumeration. If the current year is Y, the
                // financial year defaults to Y-1, the opening balance to the first of January of
                // Y-1, and the AP/AR reference date to the thirty-first of December of Y-1.
                int currYear = DateTime.Now.Year - 1;

                // parameter: server
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.server),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.String,
                    DisplayName = "Server",
                    Group = "Connection"
                };

                // parameter: protocol
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.protocol),
                    Value = "tcp",
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.String,
                    DisplayName = "Protocol",
                    Group = "Connection"
                };
                
                // parameter: port
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.port),
                    Value = 0,
                    Default = new ParameterNumberDefault(0, 0, 65535),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.Integer,
                    DisplayName = "Port",
                    Group = "Connection"
                };

                // parameter: service name
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.servicename),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.String,
                    DisplayName = "Service name",
                    Group = "Connection"
                };

                // parameter: username
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.username),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.String,
                    DisplayName = "Username",
                    Group = "Connection"
                };

                // parameter: password
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.password),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.Password,
                    DisplayName = "Password",
                    Group = "Connection"
                };

                // parameter: table prefix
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

                // The entity flags entry has no display name or group. The constructor's
                // _supportedEntities mask lists what this connector can deliver.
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
                // DaysInMonth for December is always 31, so this default is the last day of the
                // previous year. Like the opening balance date, it is not optional.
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

        /// <summary>
        /// Fills the metadata fields inherited from Connector. Only the identifier, database name,
        /// help name and parameter list differ from the SQL Server connector.
        /// </summary>
        public JDEConnectorOracle()
        {
            // Fixed identifier that sets this connector apart from the SQL Server one.
            _id = new Guid("{52F8CF18-3C27-4f3a-A6CE-B56A9596473A}");
            _database = "Oracle database";
            _description = "JD Edwards EnterpriseOne 8.X";
            _package = "JDE";
            _released = new DateTime(2010, 8, 30);
            // Four-part version of the executing assembly, so it changes with each build.
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            // Stores the lazy iterator, so every enumeration yields new Parameter objects with
            // fresh date defaults.
            _parameters = _jdeParametersOracle;
            _helpName = "JD Edwards EnterpriseOne 8.X Oracle";

            // Combines thirteen flags with bitwise OR, the same mask as the SQL Server connector.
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

        /// <summary>
        /// Binds the connection to this instance before applying parameters.
        /// JDEConnection.ConnectionString uses this connector's type name to choose the Oracle
        /// branch, and it returns an empty string when the host name is empty.
        /// </summary>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            JDEConnection jde = new JDEConnection(this);
            jde.SetParameters(parameters);

            return jde;
        }

        /// <summary>
        /// Selection values are kept in a plain Selection that does not refer back to this
        /// connector.
        /// </summary>
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            Selection selection = new Selection();
            selection.SetParameters(parameters);

            return selection;
        }

        /// <summary>
        /// Returns query resource
        /// </summary>
        /// <param name="fileName">Name of the file that contains the query</param>
        /// <returns>Query from the given resource</returns>
        public static string GetQueryResource(string fileName)
        {
            // The resource name is the assembly's query namespace plus fileName, which must match
            // exactly, including any extension.
            using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream($"GALRENIA.JDE.Queries.MSSQL.{fileName}"))
            {
                if (resource == null)
                {
                    // GetManifestResourceStream returns null for an unknown name, and that case
                    // becomes a JDEdwardsException. Read errors pass through unwrapped.
                    throw new JDEdwardsException("Resource stream (query) is empty");
                }

                // The whole text is read first, so the bracket removal below works on the complete
                // query.
                string query = string.Empty;
                using (StreamReader reader = new StreamReader(resource))
                {
                    query = reader.ReadToEnd();
                }

                // Every '[' and ']' is removed, including any inside string literals or comments.
                // For example, "SELECT [col] FROM [tbl]" becomes "SELECT col FROM tbl".
                return query.Replace("[", string.Empty).Replace("]", string.Empty);
            }
        }
    }
}
