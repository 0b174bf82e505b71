/*
 * Describes the Dynamics AX 2012 connector: the settings a user fills in, fixed identity and
 * capability data, and two factory methods that turn filled-in settings into a connection or a
 * selection. The settings come from a lazy sequence of database, credential, company, year,
 * period, reference-date and ten dimension parameters. Connect passes them to an AxaptaConnection,
 * whose connection string and version lookup are then built from the connection's host, database
 * and credential properties. Other code tells this connector apart from the 4/2009 one by its
 * runtime type name, not by its Guid.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GALRENIA.Axapta;

namespace TALDAVIA.DC
{

    public class Axapta2012Connector : Connector
    {

        public override bool PreRequirementsAreMet { get { return true; } }

        /// <summary>
        /// Iterator property: each enumeration builds new Parameter objects and reads the clock
        /// again, so the year-based defaults follow the date of enumeration, not the date the
        /// connector was constructed.
        /// </summary>
        protected static IEnumerable<IParameter> _axapta2012Parameters
        {
            get
            {
                // Defaults target the previous calendar year, e.g. enumerated in 2024 this gives
                // 2023; dateBegin starts as 1 January of that year.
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
                // The checkbox's Value is true while its Default is false, so the two must be
                // changed separately.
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
                yield return new AxaptaCompanyList
                {
                    Name = "company",
                    Scope = ParameterScope.Entity,
                    Type = ParameterType.MultipleCheckList,
                    DisplayName = "Company",
                    Description = "List of companies",
                    Group = "Company"
                };
                // The financial year defaults to the previous year and its range is bounded by the
                // base class's MinYear and MaxYear.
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
                // Together with periodlast this defaults to the full span 0 through 54, so all
                // periods are selected unless the user narrows it.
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
                // dateBegin is reused for the AP/AR reference date, now 31 December of the same
                // year; DaysInMonth for December always yields 31.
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


                var list = new List<string> { "<not selected>" };
                for (var i = 1; i < AxaptaCompany._DimensionFieldName.Length; i++)
                {
                    list.Add(((AxaptaDimension)i).ToString());
                }
                var _dimensionParameters = new List<Parameter>();
                // Ten parameters, Dimension1 to Dimension10, each start at "<not selected>", meaning
                // no dimension is mapped.
                for (int i = 1; i <= 10; i++)
                {
                    var n = string.Format("Dimension{0}", i);
                    Axapta2012DimensionList dimensionList = new Axapta2012DimensionList
                        {
                            Name = n,
                            Description = n,
                            DisplayName = n,
                            Value = "<not selected>",
                            Scope = ParameterScope.Entity,
                            Selection = SelectionFlags.CodesTitles,
                            Type = ParameterType.ObjectList,
                            Optional = true,
                            Group = "Dimensions"
                        };
                    _dimensionParameters.Add(dimensionList);
                }

                // The ten dimension parameters are emitted last, after every fixed parameter, so
                // they follow the Parameters group in the sequence.
                foreach (var p in _dimensionParameters)
                {
                    yield return p;
                }
            }
        }


        /// <summary>
        /// Sets the identity and capability data that the base Connector exposes.
        /// </summary>
        public Axapta2012Connector()
        {
            // Fixed identifier, distinct from the 4/2009 connector's, so both can be registered
            // side by side.
            _id = new Guid("{EB6C17E5-BEF6-46DE-ADB7-D99ADEA4E82E}");

            _database = "Microsoft SQL Server";
            _description = "Microsoft Dynamics AX\r2012";
            _package = "Microsoft Dynamics AX";

            _released = new DateTime(2010, 8, 11);
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);

            // Assigns the iterator itself; none of its body runs here, so parameters are produced
            // only when _parameters is enumerated.
            _parameters = _axapta2012Parameters;
            _helpName = "Microsoft Dynamics AX 2012";
            // Flags combined with bitwise OR declare which entity kinds this connector can
            // deliver.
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
        /// The new connection keeps a reference to this connector, which DatabaseReader and
        /// QueryResourceReader later inspect by type name.
        /// </summary>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            var axaptaConnection = new AxaptaConnection(this);
            axaptaConnection.SetParameters(parameters);
            return axaptaConnection;
        }

        /// <summary>
        /// Builds a Selection from the same parameter sequence without opening any connection.
        /// </summary>
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            var result = new Selection();
            result.SetParameters(parameters);
            return result;
        }
    }
}
