/*
 * Describes the Exact Globe connector for a SQL Server database, with the same structure as
 * Compact2003Connector. Its parameter list has the same names, groups and order, except that
 * dateapar carries no Tag. The static property is an iterator, so each enumeration of the stored
 * _parameters reruns it and recomputes the year-based defaults. Connect builds a
 * Globe2003Connection tied to this connector and applies the caller's values, and Select applies
 * them to a new Selection.
 */
using System.Collections.Generic;

namespace TALDAVIA.DC
{
    /// <summary/>
    public class Globe2003Connector : Connector
    {
        /// <summary/>
        public override bool PreRequirementsAreMet
        {
            get
            {
                // This is a constant result; nothing is checked before connecting.
                return true;
            }
        }

        /// <summary/>
        protected static IEnumerable<IParameter> _globe2003Parameters
        {
            get
            {
                // year is taken from the clock each time the sequence is enumerated, not once.
                // With the clock in year N, every date default and the financial year fall in N-1.
                int year = System.DateTime.Now.Year - 1;
                System.DateTime date = new System.DateTime(year, 1, 1);

                yield return new Parameter
                {
                    Name = "server",
                    Value = "(local)",
                    Scope = ParameterScope.Database,
                    Type = ParameterType.SqlServer,
                    Optional = false,
                	DisplayName = "SQL server",
                    Group = "Database"
                };

                yield return new Parameter
                {
                    Name = "database",
                    Value = string.Empty,
                    Scope = ParameterScope.Database,
                    Type = ParameterType.SqlDatabase,
                    Optional = false,
                    DisplayName = "SQL database",
                    Group = "Database"
                };

                // The initial Value is true but Default is false. The Tag names the username and
                // password entries below, each with a tilde prefix.
                yield return new Parameter
                {
                    Name = "integratedsecurity",
                    Value = true,
                    Scope = ParameterScope.Database,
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
                    Scope = ParameterScope.Database,
                    Type = ParameterType.Text,
                    Optional = false,
                    DisplayName = "Username",
                    Group = "Database"
                };

                yield return new Parameter
                {
                    Name = "password",
                    Value = string.Empty,
                    Scope = ParameterScope.Database,
                    Type = ParameterType.Password,
                    Optional = false,
                    DisplayName = "Password",
                    Group = "Database"
                };

                // The company entry uses the Globe2003CompanyList type and starts without a Value.
                yield return new Globe2003CompanyList
                {
                    Name = "company",
                    Scope = ParameterScope.Company,
                    Type = ParameterType.UnspecifiedList,
                    DisplayName = "Company",
                    Description = "List of companies",
                    Group = "Company",
                };

                // ParameterNumberDefault receives the same year as Value, then Connector.MinYear
                // and Connector.MaxYear.
                yield return new Parameter
                {
                    Name = "yearfirst",
                    Value = year,
                    Scope = ParameterScope.Company,
                    Type = ParameterType.Number,
                    Default = new ParameterNumberDefault(year, Connector.MinYear, Connector.MaxYear),
                    DisplayName = "Financial year",
                    Group = "Parameters"
                };

                // The two labels become this entry's Default, and Value starts at 0. No other
                // entry in the list sets Optional to true.
                var items = new List<string>();
                items.Add("Date");
                items.Add("Reporting Date");
                yield return new Parameter
                {
                    Name = "extractiondatetype",
                    Value = 0,
                    Scope = ParameterScope.Company,
                    Type = ParameterType.List,
                    Default = items,
                    Optional = true,
                    DisplayName = "Extraction date type",
                    Group = "Parameters"
                };

                // Subtracting Filter from All removes that flag only when All already includes its
                // bit. The end date entry repeats the same expression.
                yield return new Parameter
                {
                    Name = "datefirst",
                    Value = new System.DateTime(year, 1, 1),
                    Scope = ParameterScope.Company,
                    Selection = (SelectionFlags)(SelectionFlags.All - SelectionFlags.Filter),
                    Type = ParameterType.Date,
                    Default = new System.DateTime(year, 1, 1),
                    DisplayName = "Start date",
                    Group = "Parameters"

                };
                yield return new Parameter
                {
                    Name = "datelast",
                    Value = new System.DateTime(year, 12, 31),
                    Scope = ParameterScope.Company,
                    Selection = (SelectionFlags)(SelectionFlags.All - SelectionFlags.Filter),
                    Type = ParameterType.Date,
                    Default = new System.DateTime(year, 12, 31),
                    DisplayName = "End date",
                    Group = "Parameters"
                };

                // DaysInMonth for December is always 31, so this equals the datelast default.
                date = new System.DateTime(year, 12, System.DateTime.DaysInMonth(year, 12));
                // This reference date has no Tag, which is the only way this list differs from the
                // Compact connector's.
                yield return new Parameter
                {
                    Name = "dateapar",
                    Value = date,
				    Scope = ParameterScope.Company,
                    Type = ParameterType.Date,
                    Default = date,
                    Optional = false,
                    DisplayName = "Reference date AP/AR",
				    Description = "Reference date for Accounts Payable and Accounts Receivable",
				    Group = "Parameters"
                };

                // The date goes back to January 1 of year, so the opening balance default equals
                // the start date default.
                date = new System.DateTime(year, 1, 1);
                yield return new Parameter
                {
                    Name = "dateopenbal",
                    Value = date,
                    Scope = ParameterScope.Company,
                    Type = ParameterType.Date,
                    Default = date,
                    Optional = false,
                    DisplayName = "Opening balance date",
                    Description = "Date assigned to opening balance entries",
                    Group = "Parameters"
                };

                yield return new Parameter
                {
                    Name = "includeOpeningBalance",
                    Value = true,
                    Scope = ParameterScope.Company,
                    Type = ParameterType.Bool,
                    Optional = false,
                    Default = false,
                    DisplayName = "Include opening balance",
                    Group = "Parameters"
                };

                // Both period entries are hidden. periodfirst defaults to 0 within 0 to 54, and
                // periodlast to 999 within 0 to 999.
                yield return new Parameter
                {
                    Name = "periodfirst",
                    Value = 0,
                    Scope = ParameterScope.Company,
                    Type = ParameterType.Number,
                    Default = new ParameterNumberDefault(0, 0, 54),
                    Optional = false,
                    DisplayName = "First period",
                    Group = "Parameters",
                    IsVisible = false
                };

                yield return new Parameter
                {
                    Name = "periodlast",
                    Value = 999,
                    Scope = ParameterScope.Company,
                    Type = ParameterType.Number,
                    Default = new ParameterNumberDefault(999, 0, 999),
                    Optional = false,
                    DisplayName = "Last period",
                    Group = "Parameters",
                    IsVisible = false
                };
            }
        }

        /// <summary/>
        public Globe2003Connector()
        {
            // This Guid differs from the one Compact2003Connector sets, so the two connectors can
            // be told apart.
            _id = new System.Guid("{E513BFDE-55BD-472d-A17D-BE4A9E997E28}");
            _database = "Microsoft SQL Server";
            _description = "Exact Globe";
            _package = "Exact";
            _released = new System.DateTime(2010, 7, 28);
            // The executing assembly is the one containing this class, so the version has four
            // parts and is shared with every connector compiled alongside it.
            _version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            // This stores the iterator rather than a list, so defaults are computed when the
            // parameters are read, not at construction.
            _parameters = _globe2003Parameters;
            _helpName = "Exact Globe";
            _supportedEntities = EntitySelectionFlags.ExtractAllEntities;
        }

        /// <inheritdoc/>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            // The connection keeps this connector and then takes the supplied values.
            var connection = new Globe2003Connection(this);
            connection.SetParameters(parameters);
            return connection;
        }

        /// <inheritdoc/>
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            // Only the parameters reach the selection; the connector is not passed in.
            var selection = new Selection();
            selection.SetParameters(parameters);
            return selection;
        }
    }
}
