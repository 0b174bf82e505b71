/*
 * Describes a SQL Server connector: its metadata, the entity kinds it supports and the parameters
 * a user fills in before connecting. The parameter list comes from an iterator, so each
 * enumeration builds fresh Parameter objects with dates taken from the clock at that moment.
 * Connect and Select pass the filled-in parameters to a new iMuisConnection or Selection. The
 * connection keeps a reference to this connector, and its type name then steers the SQL branches
 * in iMuisConnection, DatabaseReader, DateFormat and QueryResourceReader.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Other classes compare type names as strings, so renaming or moving this class breaks the
    /// match on "TALDAVIA.DC.iMuisConnectorMSSQL".
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "AV1702:ContainingTypeNameShouldntBeRepeatedInIdentifierName", Justification = "Consistent with Tactics and Server.")]
    public class iMuisConnectorMSSQL : Connector
    {
        #region Overriding
        public override bool PreRequirementsAreMet
        {
            get
            {
                // No check is made; this connector always reports its prerequisites as met.
                return true;
            }
        }
        /// <summary>
        /// Hides a base member of the same name with new, so only code referring to this class sees
        /// this list; the constructor assigns it to _parameters.
        /// </summary>
        protected static new IEnumerable<IParameter> _iMuisParameters 
        {
            get
            {
                // Defaults point to the year before the current one: when run in year Y, yearfirst
                // is Y-1, dateopenbal is 1 January of Y-1 and dateapar is 31 December of Y-1.
                int currentyear = DateTime.Now.Year - 1;

                yield return new Parameter
                {
                    Name = "server",
                    Value = "(local)",
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.ComputerName,
                    Optional = false,
                    DisplayName = "SQL server",
                    Group = "Database"
                };

                yield return new Parameter
                {
                    Name = "integratedsecurity",
                    Value = true,
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.Bool,
                    Optional = false,
                    Default = false,
                    DisplayName = "Integrated Security",
                    Group = "Database",
                    Tag = "~username;~password"
                };

                yield return new Parameter
                {
                    Name = "username",
                    Value = string.Empty,
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.String,
                    Optional = false,
                    DisplayName = "Username",
                    Group = "Database"
                };

                yield return new Parameter
                {
                    Name = "password",
                    Value = string.Empty,
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.Password,
                    Optional = false,
                    DisplayName = "Password",
                    Group = "Database"
                };

                // The company choice is an object of its own list type rather than a plain
                // Parameter, and it has company scope.
                yield return new iMuisCompanyList
                {
                    Name = "company",
                    Scope = ParameterScope.Company,
                    Type = ParameterType.ObjectList,
                    DisplayName = "Company",
                    Description = "List of companies",
                    Group = "Company"
                };

                yield return new Parameter
                {
                    Name = "yearfirst",
                    Value = currentyear,
                    Scope = ParameterScope.Company,
                    Type = ParameterType.Int,
                    Default = new ParameterNumberDefault(currentyear, MinYear, MaxYear),
                    DisplayName = "Financial year",
                    Group = "Parameters"
                };

                yield return new Parameter
                {
                    Name = "periodfirst",
                    Value = 0,
                    Scope = ParameterScope.Company,
                    Type = ParameterType.Int,
                    Default = new ParameterNumberDefault(0, 0, 14),
                    Optional = false,
                    DisplayName = "First period",
                    Group = "Parameters"
                };

                yield return new Parameter
                {
                    Name = "periodlast",
                    Value = 999,
                    Scope = ParameterScope.Company,
                    Type = ParameterType.Int,
                    Default = new ParameterNumberDefault(14, 0, 14),
                    Optional = false,
                    DisplayName = "Last period",
                    Group = "Parameters"
                };

                // December always has 31 days, so this is the last day of the default year.
                DateTime lastDefaultDate = new DateTime(currentyear, 12, DateTime.DaysInMonth(currentyear, 12));

                yield return new Parameter
                {
                    Name = "dateapar",
                    Value = lastDefaultDate,
                    Scope = ParameterScope.Company,
                    Type = ParameterType.Date,
                    Default = lastDefaultDate,
                    Optional = false,
                    DisplayName = "Reference date AP/AR",
                    Description = "Reference date for Accounts Payable and Accounts Receivable",
                    Group = "Parameters"
                };

                DateTime firstDefaultDate = new DateTime(currentyear, 1, 1);

                yield return new Parameter
                {
                    Name = "dateopenbal",
                    Value = firstDefaultDate,
                    Scope = ParameterScope.Company,
                    Type = ParameterType.Date,
                    Default = firstDefaultDate,
                    Optional = false,
                    DisplayName = "Opening balance date",
                    Description = "Date assigned to opening balance entries",
                    Group = "Parameters"
                };
            }
        }
        #endregion

        #region Constructor
        public iMuisConnectorMSSQL()
        {
            this._id = new Guid("{883EA183-8FEE-4D5C-8AD4-F5FA45218BA7}");
            this._database = "Microsoft SQL Server";
            this._description = "iMUIS 3.5.1";
            this._package = "iMUIS";
            this._released = new DateTime(2011, 4, 21);
            // The reported version is the executing assembly's four-part version, for example
            // 1.2.3.4.
            this._version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            this._parameters = _iMuisParameters;
            this._helpName = "iMUIS MSSQL";
            // Twelve entity kinds are combined into one flag mask with bitwise or.
            this._supportedEntities = EntitySelectionFlags.Accounts 
                | EntitySelectionFlags.Budgets 
                | EntitySelectionFlags.Journals 
                | EntitySelectionFlags.JournalEntries
                | EntitySelectionFlags.Project
                | EntitySelectionFlags.Dimensions
                | EntitySelectionFlags.Customers
                | EntitySelectionFlags.Suppliers
                | EntitySelectionFlags.Invoices
                | EntitySelectionFlags.Currencies
                | EntitySelectionFlags.Items
                | EntitySelectionFlags.ItemTransactions;
        }
        #endregion

        #region Public Override Functions
        /// <summary>
        /// The new connection holds this connector, so its ConnectionString takes the SQL Server
        /// branch; the parameters are applied before the connection is returned, and nothing is
        /// opened here.
        /// </summary>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            iMuisConnection connection = new iMuisConnection(this);
            connection.SetParameters(parameters);

            return connection;
        }

        /// <summary>
        /// Builds a plain Selection from the parameter list; the connector itself plays no part in
        /// it.
        /// </summary>
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            Selection selection = new Selection();
            selection.SetParameters(parameters);

            return selection;
        }
        #endregion
    }
}
