/*
 * Declares this connector's identity and parameter set, turns parameter values into
 * Oracle12Connection objects, and builds selections whose company comes from the chosen ledger,
 * segment and organization. The parameters fall into three groups: global connection settings,
 * entity-scoped ledger and segment lists that load their choices from the database, and default
 * date values derived from one base year. GetQueryResource serves SQL text embedded in the
 * assembly; the connection and list classes load their queries through it by file name.
 */
using System;
using System.Collections.Generic;
using System.Data.OracleClient;
using System.IO;
using System.Linq;
using System.Reflection;
using TALDAVIA.DC;

namespace TALDAVIA.DC
{
    public class Oracle12Connector: Connector
    {
        /// <summary>
        /// An iterator property, so each enumeration runs the body again and creates new parameter
        /// objects.
        /// </summary>
        protected static IEnumerable<IParameter> _oracle12Parameters {
            get
            {
                // When data is fetched from en entity that has no value set on specific parameters
                // the base year and periods are used to create a financial year, start- and end date

                const int year  = 2010;
                // December always has 31 days, so dt is the last day of that year; it is assigned
                // the same value again before dateapar uses it.
                DateTime dt = new DateTime(year, 12, DateTime.DaysInMonth(year, 12));

                // Parameter values are read by name, for example by GetParameter in the
                // connection, so these names must stay in step with those lookups.
                yield return new Parameter { Name = "server", Value = string.Empty, Scope = ParameterScope.Global, Type = ParameterType.String, Optional = false, DisplayName = "Server", Group = "Connection" };
                yield return new Parameter { Name = "protocol", Value = "tcp", Scope = ParameterScope.Global, Type = ParameterType.String, Optional = false, DisplayName = "Protocol", Group = "Connection" };
                // The bounds 0 to 65535 cover the whole TCP port number range.
                yield return new Parameter { Name = "port", Value = 0, Default = new ParameterNumberDefault(0, 0, 65535), Scope = ParameterScope.Global, Type = ParameterType.Integer, Optional = false, DisplayName = "Port", Group = "Connection" };
                yield return new Parameter { Name = "servicename", Value = string.Empty, Scope = ParameterScope.Global, Type = ParameterType.String, Optional = false, DisplayName = "Service name", Group = "Connection" };
                // Matches the "US" set by the Oracle12Connection constructor; SetParameter
                // upper-cases any value given.
                yield return new Parameter { Name = "language", Value = "US", Scope = ParameterScope.Global, Type = ParameterType.String, DisplayName = "Language", Group = "Connection" };
                yield return new Parameter { Name = "username", Value = string.Empty, Scope = ParameterScope.Global, Type = ParameterType.String, DisplayName = "Username", Group = "Connection" };
                yield return new Parameter { Name = "password", Value = string.Empty, Scope = ParameterScope.Global, Type = ParameterType.Password, DisplayName = "Password", Group = "Connection" };

                // The value of this list drives the segment list below. That list reads the chosen
                // ledger's value set, so a ledger has to be chosen first.
                yield return new Oracle12LedgerList { Name = "ledger_id", Scope = ParameterScope.Entity, Type = ParameterType.ObjectList, DisplayName = "Ledger ID List", Description = "List of ledger identifiers", Group = "Ledger Selection" };
                yield return new Oracle12SegmentList { Name = "balancing_segment", Scope = ParameterScope.Entity, Type = ParameterType.ObjectList, DisplayName = "Segment List", Description = "List of balancing segment identifiers", Group = "Balancing Segment Selection (GL/AP/AR)" };
                yield return new Parameter { Name = "Entities", Scope = ParameterScope.Entity, Type = ParameterType.Object };

                // The default and bounds come from the base class's MinYear and MaxYear.
                yield return new Parameter { Name = "yearfirst", Value = year, Scope = ParameterScope.Entity, Type = ParameterType.Integer, Default = new ParameterNumberDefault(year, MinYear, MaxYear), DisplayName = "Financial year", Group = "Default date values" };
                // Periods range from 0 to 54; the defaults of 0 for first and 54 for last span
                // that whole range.
                yield return new Parameter { Name = "periodfirst", Value = 0, Scope = ParameterScope.Entity, Type = ParameterType.Integer, Default = new ParameterNumberDefault(0, 0, 54), Optional = false, DisplayName = "First period", Group = "Default date values" };
                yield return new Parameter { Name = "periodlast", Value = 54, Scope = ParameterScope.Entity, Type = ParameterType.Integer, Default = new ParameterNumberDefault(54, 0, 54), Optional = false, DisplayName = "Last period", Group = "Default date values" };

                dt = new DateTime(year, 12, DateTime.DaysInMonth(year, 12));
                // Tag names the three year and period parameters, separated by semicolons.
                yield return new Parameter { Name = "dateapar", Value = dt, Scope = ParameterScope.Entity, Type = ParameterType.Date, Default = dt, Optional = false, DisplayName = "Reference date AP/AR", Description = "Reference date for Accounts Payable and Accounts Receivable", Tag = "yearfirst;periodfirst;periodlast", Group = "Default date values" };

                dt = new DateTime(year, 1, 1);
                // The first of January of the base year.
                yield return new Parameter { Name = "dateopenbal", Value = dt, Scope = ParameterScope.Entity, Type = ParameterType.Date, Default = dt, Optional = false, DisplayName = "Opening balance date", Description = "Date assigned to opening balance entries", Group = "Default date values" };
            }
        }
        /// <summary>
        /// Always true; no checks are done before this connector can be used.
        /// </summary>
        public override bool PreRequirementsAreMet
        {
            get { return true; }
        }
        public Oracle12Connector()
        {
            // Fixed identifier for this connector type.
            _id = new Guid("{EAF3C082-DB67-4bcc-8753-B22A895F0E36}");
            _database = "Oracle database";
            _description = "Oracle Financials 12.0";
            _package = "Oracle";
            _released = new DateTime(2010, 8, 10);
            // All four version components of the executing assembly, joined by dots.
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            _parameters = _oracle12Parameters;
            _helpName = "Oracle R12";
            // The supported entity kinds are combined into one flags value with bitwise OR.
            _supportedEntities = EntitySelectionFlags.AAAJournals |
                 EntitySelectionFlags.APAR |
                 EntitySelectionFlags.Exchangerates |
                 EntitySelectionFlags.GLJournals |
                 EntitySelectionFlags.Transactions |
                 EntitySelectionFlags.Custom;
        }

        #region IConnector

        /// <summary>
        /// Each call makes a new, unopened connection object; the database is contacted only when a
        /// query runs.
        /// </summary>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            var connection = new Oracle12Connection(this);
            connection.SetParameters(parameters);

            return connection;
        }


        /// <summary>
        /// Create a selection from the parameters. The company of the selection is built from the ledger,
        /// the balancing segment and the organization in the parameters, with an empty list of periods.
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            // Create empty selection...
            var selection = new Selection();

            // ...and fill it with the parameter values
            selection.SetParameters(parameters);

            // A direct cast: a value that is not an Oracle12Ledger throws InvalidCastException,
            // and a null value fails later at ToString. The two casts below yield null instead.
            var currentLedger = (Oracle12Ledger)Parameter.Find(parameters, "ledger_id").Value;
            var currentSegment = Parameter.Find(parameters, "balancing_segment").Value as Oracle12Segment;
            var organization = Parameter.Find(parameters, "organization_id").Value as Oracle12Organization;
            
            // Set Company
            selection.Company = new Oracle12Company(Connect(parameters), currentLedger.ToString())
            {
                Description = currentLedger.Description,
                Ledger = currentLedger,
                Segment = currentSegment,
                Organization = organization,
                Periods = new List<Period>()
            };
            // The company is keyed by the ledger's ID through Oracle12Ledger.ToString, uses its
            // own connection from Connect, and starts with no periods.
            return selection;
        }
        #endregion

        #region methodes

        /// <summary>
        /// Get specific query named <c>fileName</c> from the resources.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetQueryResource(string fileName)
        {
            // The resource name is the fixed "GALRENIA.Oracle.V12.Queries." prefix plus fileName,
            // matched case-sensitively.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GALRENIA.Oracle.V12.Queries." + fileName))
            {
                // Thrown without a message when no resource has that exact name; the callers wrap
                // it as a command-creation error.
                if (stream == null) throw new ArgumentException();

                // The reader detects the encoding from a byte order mark, defaulting to UTF-8.
                // Both usings dispose the reader and the stream even when reading fails.
                using (StreamReader reader = new StreamReader(stream))
                    return reader.ReadToEnd();
            }
        }
        #endregion
    }
}
