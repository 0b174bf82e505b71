/*
 * Describes the Dynamics AX 4/2009 connector: identity data, supported entity kinds, and the
 * parameters a user fills in, namely SQL server, database, credentials, companies, financial year,
 * period range and AP/AR reference date. Connect and Select turn a filled-in parameter set into an
 * AxaptaConnection or a Selection. Unlike the 2012 connector it offers no dimension parameters,
 * and DatabaseReader treats its connection string differently by substituting the database name.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TALDAVIA.DC

{
    public class AxaptaConnector : Connector
    {

        public override bool PreRequirementsAreMet { get { return true; } }

        /// <summary>
        /// Lazy iterator: the getter body runs on each enumeration, yielding new Parameter objects
        /// and recomputing the default year from the current date.
        /// </summary>
        protected static IEnumerable<IParameter> _axaptaParameters
        {
            get
            {
                // The previous calendar year is the default, e.g. 2023 when run in 2024.
                var year = DateTime.Now.Year - 1;
                var dateBegin = new DateTime(year, 1, 1);

                yield return new Parameter
                {
                    Name = "server",
                    Value = "(local)",
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.ServerComboBox,
                    Optional = false,
                    DisplayName = "SQL server",
                    Group = "Database"
                };
                yield return new Parameter
                {
                    Name = "database",
                    Value = string.Empty,
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.DatabaseComboBox,
                    Optional = false,
                    DisplayName = "SQL database",
                    Group = "Database",
                };
                // Value and Default of this checkbox differ (true and false), so changing one does
                // not change the other.
                yield return new Parameter
                {
                    Name = "integratedsecurity",
                    Value = true,
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.MasterCheckBox,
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
                    Type = ParameterType.Text,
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
                // Company choices come from AxaptaCompanyList as a multiple checklist at entity
                // scope, rather than from a fixed value.
                yield return new AxaptaCompanyList
                {
                    Name = "company",
                    Scope = ParameterScope.Entity,
                    Type = ParameterType.MultipleCheckList,
                    DisplayName = "Company",
                    Description = "List of companies",
                    Group = "Company"
                };
                yield return new Parameter
                {
                    Name = "yearfirst",
                    Value = year,
                    Scope = ParameterScope.Entity,
                    Type = ParameterType.Int32,
                    Default = new ParameterNumberDefault(year, MinYear, MaxYear),
                    DisplayName = "Financial year",
                    Group = "Parameters",
                };
                // The first and last period default to 0 and 54, so the whole span is selected by
                // default.
                yield return new Parameter
                {
                    Name = "periodfirst",
                    Value = 0,
                    Scope = ParameterScope.Entity,
                    Type = ParameterType.Int32,
                    Default = new ParameterNumberDefault(0, 0, 54),
                    Optional = false,
                    DisplayName = "First period",
                    Group = "Parameters"
                };
                yield return new Parameter
                {
                    Name = "periodlast",
                    Value = 54,
                    Scope = ParameterScope.Entity,
                    Type = ParameterType.Int32,
                    Default = new ParameterNumberDefault(54, 0, 54),
                    Optional = false,
                    DisplayName = "Last period",
                    Group = "Parameters"
                };
                // The reference date becomes 31 December of the default year; the 1 January value
                // set earlier is not yielded.
                dateBegin = new DateTime(year, 12, DateTime.DaysInMonth(year, 12));
                yield return new Parameter
                {
                    Name = "dateapar",
                    Value = dateBegin,
                    Scope = ParameterScope.Entity,
                    Type = ParameterType.SimpleDate,
                    Default = dateBegin,
                    Optional = false,
                    DisplayName = "Reference date AP/AR",
                    Description = "Reference date for Accounts Payable and Accounts Receivable",
                    Group = "Parameters"
                };
            }
        }


        /// <summary>
        /// Fills the fields the base Connector exposes; a fixed Guid and a description naming both
        /// supported releases.
        /// </summary>
        public AxaptaConnector()
        {
            // Fixed Guid distinct from the 2012 connector's, so the two can be told apart.
            _id = new Guid("{3AF86E89-A2D3-417a-8E42-AE19A3FD316E}");
            _database = "Microsoft SQL Server";
            _description = "Microsoft Dynamics AX 4/2009";
            _package = "Microsoft Dynamics AX";
            _released = new DateTime(2010, 8, 11);
            // Taken from the executing assembly as four parts, so it matches the build that holds
            // this class.
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            // Only the iterator is stored; parameters are produced each time the sequence is
            // enumerated.
            _parameters = _axaptaParameters;
            _helpName = "Microsoft Dynamics AX 4/2009";
            // Same entity flags as the 2012 connector, combined with bitwise OR.
            _supportedEntities =
                  EntitySelectionFlags.Administration
                | EntitySelectionFlags.Debtors
                | EntitySelectionFlags.Creditors
                | EntitySelectionFlags.GeneralLedger
                | EntitySelectionFlags.JournalEntries
                | EntitySelectionFlags.Orders
                | EntitySelectionFlags.Modules
            ;
        }

        /// <summary>
        /// Parameters are applied right after construction, so the returned connection already
        /// carries host, database and credentials.
        /// </summary>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            var axaptaConnection = new AxaptaConnection(this);
            axaptaConnection.SetParameters(parameters);
            return axaptaConnection;
        }

        /// <summary>
        /// Only records the parameters in a Selection; no database is contacted.
        /// </summary>
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            var result = new Selection();
            result.SetParameters(parameters);
            return result;
        }
    }
}
