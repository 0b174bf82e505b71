/*
 * Describes a SnelStart data connector for the Microsoft Access format. It declares the parameters
 * a user fills in, with the companies folder read from the registry and dates defaulting to the
 * previous calendar year. It creates connections and selections from those parameter values, and
 * loads bundled query text from embedded resources. The constructor stores the lazily built
 * parameter sequence. Connect and Select each apply a given parameter set to a new object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TALDAVIA.DC
{
    /// <summary>
    /// SnelStart connector (MSAccess version)
    /// </summary>
    public class SnelStartConnectorMSAccess : Connector
    {
        /// <summary>
        /// Available values for the paramater that are dynamically gathered from SnelStart when needed.
        /// </summary>
        static IEnumerable<IParameter> _snelStartParametersMSAccess
        {
            // Because this getter is an iterator, none of its body runs until the sequence is
            // enumerated. Each enumeration reads the registry again and recomputes the year from
            // the current clock.
            get
            {
                // For example, with a clock in 2024 this is 2023, and every date default below
                // falls within 2023.
                int PreviousYear = DateTime.Now.Year - 1;
                DateTime PreviousYearLastDay = new DateTime(PreviousYear, 1, 1);

                // Stays empty when the registry lookup fails, so the hostname parameter then
                // starts with no folder.
                string Folder = string.Empty;

                // OpenSubKey returns null when the key is absent, and GetValue returns null when
                // the value is missing. Either case throws on the next call, and the empty catch
                // swallows it so that enumeration still yields every parameter.
                try
                {
                    Microsoft.Win32.RegistryKey RegKey =
                        Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Snelstart\V7\Administraties");

                    Folder = RegKey.GetValue("JETFolder").ToString();

                    RegKey.Close();
                }
                catch
                {
                }

                // Connection-scoped parameters come first, followed by job-scoped company and date
                // parameters. Their Group values place them under Database, Company and Date
                // selection.
                yield return new Parameter()
                {
                    Name = "filename",
                    Value = @"",
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.FileName,
                    Default = new ParameterFileName() { Filter = "SnelStart mdw file (SnelStart.mdw)|SnelStart.mdw;SnelStart.mdw", Title = "Location SnelStart .mdw file" },
                    Optional = false,
                    DisplayName = "Location SnelStart .mdw file",
                    Group = "Database"
                };

                yield return new Parameter()
                {
                    Name = "hostname",
                    Value = Folder,
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.Folder,
                    Default = new ParameterFileName() { Title = "Location SnelStart companies", InitialDirectory = Folder },
                    Optional = false,
                    DisplayName = "Location SnelStart companies",
                    Group = "Database"
                };

                // Its Dynamic type matches the property summary, which says the company values are
                // gathered from SnelStart when needed rather than fixed here.
                yield return new SnelStartCompanyList()
                {
                    Name = "company",
                    Scope = ParameterScope.Job,
                    Type = ParameterType.Dynamic,
                    DisplayName = "Company",
                    Description = "List of companies",
                    Group = "Company"
                };

                // The financial year and the two periods are hidden. Select derives year and
                // period from the start and end dates instead.
                yield return new Parameter()
                {
                    Name = "yearfirst",
                    Value = PreviousYear,
                    Scope = ParameterScope.Job,
                    Type = ParameterType.Number,
                    Default = new ParameterNumberDefault(PreviousYear, MinYear, MaxYear),
                    Optional = false,
                    DisplayName = "Financial year",
                    Group = "Date selection",
                    IsVisible = false
                };

                // Period 0 through 999 spans every possible period, so a hidden period filter
                // excludes nothing.
                yield return new Parameter()
                {
                    Name = "periodfirst",
                    Value = 0,
                    Scope = ParameterScope.Job,
                    Type = ParameterType.Number,
                    Default = new ParameterNumberDefault(0, 0, 0), // these will never get shown
                    Optional = false,
                    DisplayName = "First period",
                    Group = "Date selection",
                    IsVisible = false
                };

                yield return new Parameter()
                {
                    Name = "periodlast",
                    Value = 999,
                    Scope = ParameterScope.Job,
                    Type = ParameterType.Number,
                    Default = new ParameterNumberDefault(999, 0, 999), // these will never get shown
                    Optional = false,
                    DisplayName = "Last period",
                    Group = "Date selection",
                    IsVisible = false
                };

                // Defaults to a full calendar year, 1 January to 31 December of the previous year.
                yield return new Parameter()
                {
                    Name = "datefirst",
                    Value = new DateTime(PreviousYear, 1, 1),
                    Scope = ParameterScope.Job,
                    Type = ParameterType.Date,
                    Default = new DateTime(PreviousYear, 1, 1),
                    DisplayName = "Start date",
                    Group = "Date selection"
                };

                yield return new Parameter()
                {
                    Name = "datelast",
                    Value = new DateTime(PreviousYear, 12, 31),
                    Scope = ParameterScope.Job,
                    Type = ParameterType.Date,
                    Default = new DateTime(PreviousYear, 12, 31),
                    DisplayName = "End date",
                    Group = "Date selection"
                };

                // DaysInMonth for December is always 31, so this is 31 December of the previous
                // year, for example 2023-12-31.
                PreviousYearLastDay = new DateTime(PreviousYear, 12, DateTime.DaysInMonth(PreviousYear, 12));
                yield return new Parameter()
                {
                    Name = "dateapar",
                    Value = PreviousYearLastDay,
                    Selection = SelectionFlags.Sales | SelectionFlags.Purchase,
                    Scope = ParameterScope.Job,
                    Type = ParameterType.Date,
                    Default = PreviousYearLastDay,
                    Optional = false,
                    DisplayName = "Reference date AP/AR",
                    Description = "Reference date for Accounts Payable and Accounts Receivable",
                    Group = "Date selection"
                };

                // The variable is reused here and now holds 1 January of the previous year, for
                // example 2023-01-01.
                PreviousYearLastDay = new DateTime(PreviousYear, 1, 1);
                yield return new Parameter()
                {
                    Name = "dateopenbal",
                    Value = PreviousYearLastDay,
                    Selection = SelectionFlags.Opening,
                    Scope = ParameterScope.Job,
                    Type = ParameterType.Date,
                    Default = PreviousYearLastDay,
                    Optional = false,
                    DisplayName = "Opening balance date",
                    Description = "Date assigned to opening balance entries",
                    Group = "Date selection"
                };
            }
        }
        /// <summary>
        /// Constructor for the SnelStart connector (MSAccess version)
        /// </summary>
        public SnelStartConnectorMSAccess()
        {
            // The fixed GUID gives this connector the same identity on every run and every
            // installation.
            _id = new Guid("{88F4710A-2225-47f1-90DF-A1291B35BB96}"); // static ID for the SnelStart connector for MSAccess format
            _database = @"Microsoft Access";
            _description = @"SnelStart";
            _package = "SnelStart";
            _released = new DateTime(2010, 10, 11); // day of connector release
            // Reports the executing assembly's four-part version, such as 1.2.0.0.
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4); // get actual version from file
            // Assigns the iterator itself without running it, so the registry read happens only
            // when the base class enumerates _parameters.
            _parameters = _snelStartParametersMSAccess;
            _helpName = "SnelStart MSAccess";
            _supportedEntities = EntitySelectionFlags.All;
        }

        /// <summary>
        /// Creates a connection object with passed parameters
        /// </summary>
        /// <param name="parameters">Parameters to use for creation of this connection</param>
        /// <returns>Connection just created</returns>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            // Passes this connector to the new connection before the parameter values are applied
            // to it.
            var result = new SnelStartConnection( this);
            result.SetParameters(parameters);
            return result;
        }

        /// <summary>
        /// Creates a selection based on the main connection and passed parameters
        /// </summary>
        /// <param name="parameters">Parameters to use for creation of this selection</param>
        /// <returns>Selection just created</returns>
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            // After the parameter values are applied, the year/period bounds are copied from the
            // start and end dates. Those bounds do not come from the hidden yearfirst, periodfirst
            // and periodlast values.
            var result = new Selection();
            result.SetParameters(parameters);
            // Months serve as periods. For example, DateFirst 2023-01-01 and DateLast 2023-12-31
            // give a first bound of 2023 period 1 and a last bound of 2023 period 12.
            result.General.YearPeriodFirst.Year = result.General.DateFirst.Year;
            result.General.YearPeriodFirst.Period = result.General.DateFirst.Month;
            result.General.YearPeriodLast.Year = result.General.DateLast.Year;
            result.General.YearPeriodLast.Period = result.General.DateLast.Month;
            return result;
        }

        /// <summary>
        /// sets the code from the embedded resource for GetDataWithCode method
        /// </summary>
        /// <param name="fileName">File containing the query to return</param>
        /// <returns>string containing the query</returns>
        public static string GetQueryResource(string fileName)
        {
            string result = string.Empty;

            // The resource name is the prefix plus fileName. A name that matches no embedded
            // resource makes the stream null.
            using (Stream stream = Assembly.GetExecutingAssembly().
                       GetManifestResourceStream(string.Format("GALRENIA.SnelStart.Queries.MSAccess.{0}", fileName)))
            {
                if (stream == null)
                {
                    // Unknown query names fail here with an ArgumentException that carries no
                    // message.
                    throw new ArgumentException();
                }

                using (StreamReader reader = new StreamReader(stream))
                {
                    result = reader.ReadToEnd();
                }

                // Removes every square bracket from the whole text, including any inside literals.
                // For example, "SELECT [Code] FROM [Grootboek]" becomes "SELECT Code FROM
                // Grootboek".
                return result.Replace("[", string.Empty).Replace("]", string.Empty);
            }
        }
    }
}
