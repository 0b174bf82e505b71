/*
 * Describes the Interbase version of the iMuis connector: its identity, the entities it can export
 * and the parameters a user fills in. The static parameter iterator yields connection settings
 * (server, folder, username, password), the company list, and year, period and date defaults based
 * on the previous calendar year. Connect passes the filled parameters to a new iMuisConnection.
 * Select builds a plain Selection from them. The public InterbaseExt value also sets the file
 * extension that iMuisCompanyList uses for database paths.
 */
using System;
using System.Collections.Generic;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Class iMuis connector
    /// </summary>
    public class iMuisConnectorInterbase : TALDAVIA.DC.Connector
    {
        /// <summary>
        /// Both fields are static, so all instances share them, and they are read only as the first
        /// values of the server and filename parameters.
        /// </summary>
        private static string _folder = string.Empty;
        private static string _server = string.Empty;

        /// <summary>
        /// iMuisCompanyList appends this extension after the padded MW file name, so changing it
        /// changes every Interbase database path.
        /// </summary>
        public static string InterbaseExt = "GDB";

        /// <summary>
        /// COnstructor
        /// </summary>
        public iMuisConnectorInterbase()
        {
            // This fixed identifier sets the connector apart from other connectors and must stay
            // the same for this one.
            _id = new Guid("{520BEFF5-3E21-49EA-B7EE-605C25BD2A5A}");
            _database = "Interbase";
            _description = "iMUIS 3.5.1";
            _package = "iMUIS";
            _released = new System.DateTime(2011, 04, 21);
            // The reported version is the four-part version of the assembly that holds this class.
            _version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(4); ;
            // _parameters holds the iterator, so each new enumeration runs its body again, making
            // fresh Parameter objects and reading the clock again.
            _parameters = _iMuisParameters;

            //Help file
            _helpName = "iMUIS Interbase";

            //Supported entities
            _supportedEntities = EntitySelectionFlags.Accounts
                                 | EntitySelectionFlags.Balance
                                 | EntitySelectionFlags.Conversion
                                 | EntitySelectionFlags.Dimensions
                                 | EntitySelectionFlags.Documents
                                 | EntitySelectionFlags.DocumentsSales
                                 | EntitySelectionFlags.DocumentsPurchase
                                 | EntitySelectionFlags.Entries
                                 | EntitySelectionFlags.Journals
                                 | EntitySelectionFlags.Customers
                                 | EntitySelectionFlags.Suppliers
                                 | EntitySelectionFlags.Matching
                                 | EntitySelectionFlags.Parameters;}

        /// <summary>
        /// all prerequirements are met.
        /// </summary>
        public override bool PreRequirementsAreMet
        {
            // No check is made here, so this connector always reports its prerequisites as met.
            get { return true; }
        }

        protected static IEnumerable<IParameter> _iMuisParameters
        {
            get
            {
                // The defaults look one year back: if the current year is Y, then yearfirst is
                // Y-1, dateopenbal is January 1 of Y-1 and dateapar is December 31 of Y-1.
                int year = DateTime.Now.Year - 1;
                DateTime date = new DateTime(year, 1, 1);

                // Connection-scoped parameters feed the connection itself, while the
                // Selection-scoped ones further down feed the export selection.
                yield return new Parameter {  Name = "server",
                                              Value = _server,
                                              Scope = ParameterScope.Connection,
                                              Type = ParameterType.String,
                                              Optional = false,
                                              DisplayName = "Server",
                                              Group = "Database"};

                // The FileName type comes with dialog settings, a title and a start folder, for
                // choosing the iMuis installation folder.
                yield return new Parameter { Name = "filename",
                                             Value = _folder,
                                             Scope = ParameterScope.Connection,
                                             Type = ParameterType.FileName,
                                             Default = new ParameterFileName { Title = "Location iMuis installation", InitialDirectory = @"C:\Program Files\iMuis\"},
                                             Optional = false,
                                             DisplayName = "Folder",
                                             Group = "Database"};

                // The username starts with a preset value, and the password below uses the
                // Password type so the value can be entered masked.
                yield return new Parameter { Name = "username",
                                             Value = "SYSDBA",
                                             Scope = ParameterScope.Connection,
                                             Type = ParameterType.String,
                                             Optional = false,
                                             DisplayName = "Username",
                                             Group = "Database"};

                yield return new Parameter{  Name = "password",
                                             Value = String.Empty,
                                             Scope = ParameterScope.Connection,
                                             Type = ParameterType.Password,
                                             Optional = false,
                                             DisplayName = "Password",
                                             Group = "Database"};

                // This parameter is an iMuisCompanyList, whose Refresh fills it with companies
                // once it is given a connection.
                yield return new iMuisCompanyList {  Name = "company",
                                                     Scope = ParameterScope.Selection,
                                                     Type = ParameterType.CompanyList,
                                                     DisplayName = "Company",
                                                     Description = "List of companies",
                                                     Group = "Company"};

                // The default year is limited by the shared Connector.MinYear and
                // Connector.MaxYear bounds.
                yield return new Parameter {  Name = "yearfirst",
                                              Value = year,
                                              Scope = ParameterScope.Selection,
                                              Type = ParameterType.Integer,
                                              Default = new ParameterNumberDefault(year, Connector.MinYear, Connector.MaxYear),
                                              DisplayName = "Financial year",
                                              Group = "Parameters"};

                // Period numbers may range from 0 to 14, so values beyond the twelve months are
                // allowed.
                yield return new Parameter {  Name = "periodfirst",
                                              Value = 0,
                                              Scope = ParameterScope.Selection,
                                              Type = ParameterType.Integer,
                                              Default = new ParameterNumberDefault(0, 0, 14),
                                              Optional = false,
                                              DisplayName = "First period",
                                              Group = "Parameters"};

                // This parameter has the same range of 0 to 14 as periodfirst, with a default of
                // 14.
                yield return new Parameter {  Name = "periodlast",
                                              Value = 999,
                                              Scope = ParameterScope.Selection,
                                              Type = ParameterType.Integer,
                                              Default = new ParameterNumberDefault(14, 0, 14),
                                              Optional = false,
                                              DisplayName = "Last period",
                                              Group = "Parameters"};

                // DaysInMonth gives the last day of December of the chosen year for the AP/AR
                // reference date.
                date = new DateTime(year, 12, DateTime.DaysInMonth(year, 12));
                yield return new Parameter {  Name = "dateapar",
                                              Value = date,
                                              Scope = ParameterScope.Selection,
                                              Type = ParameterType.Date,
                                              Default = date,
                                              Optional = false,
                                              DisplayName = "Reference date AP/AR",
                                              Description = "Reference date for Accounts Payable and Accounts Receivable",
                                              Group = "Parameters"};

                // The local date is reused and set back to January 1 of the same year for the
                // opening balance.
                date = new DateTime(year, 01, 01);
                yield return new Parameter {  Name = "dateopenbal",
                                              Value = date,
                                              Scope = ParameterScope.Selection,
                                              Type = ParameterType.Date,
                                              Default = date,
                                              Optional = false,
                                              DisplayName = "Opening balance date",
                                              Description = "Date assigned to opening balance entries",
                                              Group = "Parameters"};
            }
        }

        /// <summary>
        /// Creates a connection to iMuis
        /// </summary>
        /// <returns></returns>
        public override TALDAVIA.DC.IConnection Connect(IEnumerable<IParameter> parameters)
        {
            // The connection keeps a reference to this connector, and SetParameters gives it the
            // user's values.
            iMuisConnection conn = new iMuisConnection(this);
            conn.SetParameters(parameters);
            return conn;
        }

        /// <summary>
        /// Creates a new selection
        /// </summary>
        /// <returns></returns>
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            // Selections use the shared Selection type, since this connector does not read
            // anything special from the parameters.
            Selection select = new Selection();
            select.SetParameters(parameters);
            return select;
        }
    }
}
