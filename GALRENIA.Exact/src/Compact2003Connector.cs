/*
 * Describes the Exact Compact connector for a SQL Server database. It reports fixed descriptive
 * fields and publishes a lazily generated list of parameters: a Database group for the server
 * login, and Company and Parameters groups scoped per company. The constructor stores the
 * parameter iterator rather than a list, so the defaults that come from the clock are worked out
 * each time the list is enumerated. Connect passes the parameters to a Globe2003Connection that
 * keeps a reference back to this connector, and Select applies them to a fresh Selection.
 */
using System.Collections.Generic;

namespace TALDAVIA.DC
{
    /// <summary/>
    public class Compact2003Connector : Connector
    {
        /// <summary/>
        public override bool PreRequirementsAreMet
        {
            get
            {
                // No checks are made; the connector reports its prerequisites as satisfied.
                return true;
            }
        }

        /// <summary/>
        protected static IEnumerable<IParameter> _globe2003Parameters
        {
            get
            {
                // This iterator body runs again on every enumeration, so year is recomputed as the
                // previous calendar year at that moment and each pass yields new Parameter
                // objects. For example, with the clock in year N, the start and end date defaults
                // cover January 1 to December 31 of N-1.
                int year = System.DateTime.Now.Year - 1;
                System.DateTime date = new System.DateTime(year, 1, 1);

                // The order of the yield statements is the order in which the parameters are
                // enumerated; the Database-scoped entries come first.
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

                // Value starts as true while Default is false, so the initial value and the
                // recorded default differ. The Tag names the username and password entries that
                // follow, each with a leading tilde.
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

                // The company entry is a Globe2003CompanyList rather than a plain Parameter, and
                // no Value is set here.
                yield return new Globe2003CompanyList
                {
                    Name = "company",
                    Scope = ParameterScope.Company,
                    Type = ParameterType.UnspecifiedList,
                    DisplayName = "Company",
                    Description = "List of companies",
                    Group = "Company",
                };

                // The first argument to ParameterNumberDefault matches Value, as it does for
                // periodfirst and periodlast, followed by Connector.MinYear and Connector.MaxYear.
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

                // Default here holds the two choice labels instead of a single value, and Value
                // starts at 0. This is the only entry in the list that sets Optional to true.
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

                // The Selection expression subtracts the numeric value of Filter from All. That
                // clears Filter only if All has that bit set, because subtraction does not mask
                // flags. The datelast entry uses the same expression.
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

                // December always has 31 days, so this gives December 31 of year, the same date as
                // the datelast default.
                date = new System.DateTime(year, 12, System.DateTime.DaysInMonth(year, 12));
                // The Tag lists yearfirst, periodfirst and periodlast, all of which are declared
                // in this same list.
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
                    Tag = "yearfirst;periodfirst;periodlast",
                    Group = "Parameters"
                };

                // The date is reset to January 1 of year, so the opening balance default matches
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

                // As with integratedsecurity, Value is true while Default is false.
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

                // Both period entries are hidden with IsVisible false. Their defaults are 0 within
                // 0 to 54 and 999 within 0 to 999.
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
        public Compact2003Connector()
        {
            // This fixed identifier is distinct from the Guid that Globe2003Connector sets.
            _id = new System.Guid("{64BDC169-6A69-4d9a-8864-C2F6446BF582}");
            _database = "Microsoft SQL Server";
            _description = "Exact Compact";
            _package = "Exact";
            _released = new System.DateTime(2010, 7, 28);
            // GetExecutingAssembly returns the assembly holding this code, and ToString(4) gives
            // its major, minor, build and revision numbers. Every connector compiled into that
            // assembly therefore reports the same version string.
            _version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            // This assigns the iterator itself, not a materialized list, so the clock-based
            // defaults are evaluated when _parameters is enumerated rather than when the
            // constructor runs.
            _parameters = _globe2003Parameters;
            _helpName = "Exact Compact";
            _supportedEntities = EntitySelectionFlags.ExtractAllEntities;
        }

        /// <inheritdoc/>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            // The connection is given this connector before the parameters are applied. It is a
            // Globe2003Connection, the same type that the Globe connector returns.
            var connection = new Globe2003Connection(this);
            connection.SetParameters(parameters);
            return connection;
        }

        /// <inheritdoc/>
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            // The selection gets no reference to the connector; only the supplied parameters are
            // applied to it.
            var selection = new Selection();
            selection.SetParameters(parameters);
            return selection;
        }
    }
}
