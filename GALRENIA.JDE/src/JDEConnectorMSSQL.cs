/*
 * Defines the Microsoft SQL Server version of the JD Edwards connector. The constructor sets its
 * identity metadata, a lazily built parameter list and its supported entities, and the class also
 * creates connections and selections. Connect returns a JDEConnection bound to this instance.
 * JDEConnection and the helpers in Helper.cs switch on this class's full type name to choose
 * SqlClient, so that name must not change. Query text is loaded unchanged from embedded resources
 * in the MSSQL query folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Unified <see cref="IConnector"/> class declaration for JD Edwards EnterpriseOne v9.2 and older.
    /// </summary>
    public class JDEConnectorMSSQL : Connector
    {
        /// <summary>
        /// Choices for the account structure parameter, built from GLMCU (business unit), GLOBJ
        /// (account number) and GLSUB (subsidiary account). The parameter gets its own List copy of
        /// these entries, so changing that list leaves this array untouched.
        /// </summary>
        protected static readonly string[] AccountStructure = { "GLOBJ+GLSUB", "GLMCU+GLOBJ+GLSUB", "GLMCU+GLOBJ", "GLOBJ" };

        /// <summary>
        /// This is an iterator property, so its body runs only when the sequence is enumerated.
        /// Each enumeration runs it again, creating new Parameter objects and reading the clock
        /// again. Connection settings come first, then the company, ledger, entity and date
        /// selections.
        /// </summary>
        private static IEnumerable<IParameter> _jdeParametersMSSQL
        {
            // The integrated security entry defaults to true. Its Tag lists the username and
            // password parameter names, each prefixed with '~' and separated by ';'. Here the
            // server uses the SqlServer parameter type, while the Oracle connector uses a plain
            // string.
            get
            {
                // Defaults point at the previous calendar year. If the clock reads year Y, the
                // financial year defaults to Y-1, the opening balance date to the first of January
                // of Y-1, and the AP/AR reference date to the thirty-first of December of Y-1.
                int currYear = DateTime.Now.Year - 1;

                // parameter: server
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.server),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.SqlServer,
                    DisplayName = "SQL server",
                    Group = "Database"
                };

                // parameter: database
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.database),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.StringEditable,
                    DisplayName = "SQL database",
                    Group = "Database"
                };

                // parameter: integrated security
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.integratedsecurity),
                    Value = true,
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.Boolean,
                    Default = true,
                    DisplayName = "Integrated Security",
                    Group = "Database",
                    Tag = $"~{nameof(SupplementaryParameters.username)};~{nameof(SupplementaryParameters.password)}"
                };

                // parameter: username
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.username),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.String,
                    DisplayName = "Username",
                    Group = "Database"
                };

                // parameter: password
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.password),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.Password,
                    DisplayName = "Password",
                    Group = "Database"
                };

                // parameter: table prefix
                yield return new Parameter()
                {
                    Name = nameof(SupplementaryParameters.tableprefix),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.String,
                    DisplayName = "Table prefix",
                    Group = "Database"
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

                // The entity selection entry has no display name, group or default. The set this
                // connector can deliver is the _supportedEntities mask built in the constructor.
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
                // DaysInMonth(currYear, 12) is always 31, so the reference date is the last day of
                // the chosen year. The account structure entry that follows has Value 0 and the
                // four-entry list as its Default.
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
        /// Fills the metadata fields inherited from Connector. _version takes all four parts of the
        /// executing assembly's version, so it follows the build instead of a literal.
        /// </summary>
        public JDEConnectorMSSQL()
        {
            // Fixed identifier for this connector; the Oracle connector has a different one.
            _id = new Guid("{D00E3407-0CB6-468c-8ED4-9790A515C01C}");
            _database = "Microsoft SQL Server";
            _description = "JD Edwards EnterpriseOne 8.X";
            _package = "JDE";
            _released = new DateTime(2010, 9, 2);
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            // Stores the iterator itself, not a materialised list, so each enumeration of
            // _parameters produces new Parameter instances.
            _parameters = _jdeParametersMSSQL;
            _helpName = "JD Edwards EnterpriseOne 8.X MSSQL";

            // Combines thirteen EntitySelectionFlags with bitwise OR; the Oracle connector sets
            // the same mask.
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
        /// The connection is bound to this instance before any parameters are applied.
        /// JDEConnection.ConnectionString checks this connector's type name to build a
        /// SqlConnectionStringBuilder string, and returns an empty string when the host name is
        /// empty.
        /// </summary>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            JDEConnection jde = new JDEConnection(this);
            jde.SetParameters(parameters);

            return jde;
        }

        /// <summary>
        /// Selection-scoped values such as company, year, periods and dates are held in a plain
        /// Selection that keeps no reference to this connector.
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
            // GetManifestResourceStream returns null when no resource matches. fileName must
            // exactly match the rest of the embedded name, including any extension.
            using (Stream resource = Assembly.GetExecutingAssembly().GetManifestResourceStream($"GALRENIA.JDE.Queries.MSSQL.{fileName}"))
            {
                if (resource == null)
                {
                    // A missing resource raises JDEdwardsException. Errors while reading are not
                    // wrapped here, unlike in QueryResourceReader.GetQueryResource, which wraps
                    // them together with the file name.
                    throw new JDEdwardsException("Resource stream (query) is empty");
                }

                using (StreamReader reader = new StreamReader(resource))
                {
                    // Disposing the reader also closes the resource stream; the text is returned
                    // as stored, with any square-bracket identifiers kept.
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
