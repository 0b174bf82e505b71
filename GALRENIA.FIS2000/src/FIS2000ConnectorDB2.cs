/*
 * Describes the connector to the host: its identity, the parameters a user fills in, and how those
 * parameters become a connection and a selection. Connection settings (user, password, library)
 * sit beside selection settings (financial year, company, entities, period range and reference
 * dates). The company parameter is a list that loads itself from the database. Connect builds a
 * connection from the parameters, and Select builds a selection from them.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Reflection;
using System.Windows.Forms;
using TALDAVIA.DC;
using System.Data.SqlClient;

namespace TALDAVIA.DC
{
    public class FIS2000ConnectorDB2 : Connector
    {
        #region Members
        /// <summary>
        /// The yield iterator runs again on each enumeration, so every pass creates fresh parameter
        /// objects and recomputes the defaults from the current date.
        /// </summary>
        private static IEnumerable<IParameter> _fis2000ParametersDB2
        {

            get
            {
                // Defaults target the previous calendar year: run in year N, the default year is
                // N-1.
                int year = DateTime.Now.Year - 1;

                yield return new Parameter { Name = "username", Scope = ParameterScope.Connection, Type = ParameterType.String, DisplayName = "Username", Group = "Connection" };
                yield return new Parameter { Name = "password", Scope = ParameterScope.Connection, Type = ParameterType.SecureString, DisplayName = "Password", Group = "Connection" };
                yield return new Parameter { Name = "tableprefix", Scope = ParameterScope.Connection, Type = ParameterType.String, DisplayName = "Library", Group = "Connection" };


                // The financial year is bounded by the connector's MinYear and MaxYear; the
                // company list reads this value to build its query.
                yield return new Parameter { Name = "yearfirst", Value = year, Scope = ParameterScope.Selection, Type = ParameterType.Number, Default = new ParameterNumberDefault(year, Connector.MinYear, Connector.MaxYear), DisplayName = "Financial year", Group = "Financial year" };

                // This parameter is the company list itself. Its Refresh runs a database query, so
                // it needs a connection that already holds the username, password and library.
                yield return new FIS2000CompanyList { Name = "company", Scope = ParameterScope.Selection, Type = ParameterType.ObjectList, DisplayName = "Company", Description = "List of companies", Group = "Company" };


                yield return new Parameter { Name = "Entities", Scope = ParameterScope.Selection, Type = ParameterType.Bits };

                // Periods 0 to 14 are allowed; the defaults 0 and 14 select the whole range.
                yield return new Parameter { Name = "periodfirst", Value = 0, Scope = ParameterScope.Selection, Type = ParameterType.Number, Default = new ParameterNumberDefault(0, 0, 14), DisplayName = "First period", Group = "Date selection (GL)" };
                yield return new Parameter { Name = "periodlast", Value = 14, Scope = ParameterScope.Selection, Type = ParameterType.Number, Default = new ParameterNumberDefault(14, 0, 14), DisplayName = "Last period", Group = "Date selection (GL)" };

                yield return new Parameter { Name = "dateopenbal", Value = new DateTime(year, 1, 1), Scope = ParameterScope.Selection, Type = ParameterType.Date, Default = new DateTime(year, 1, 1), Optional = false, DisplayName = "Opening balance date", Description = "Date assigned to opening balance entries", Group = "Date selection (GL)" };
                // December always has 31 days, so this is the last day of the default year.
                DateTime dt = new DateTime(year, 12, DateTime.DaysInMonth(year, 12));
                yield return new Parameter { Name = "dateapar", Value = dt, Scope = ParameterScope.Selection, Type = ParameterType.Date, Default = dt, Optional = false, DisplayName = "Reference date AP/AR", Description = "Reference date for Accounts Payable and Accounts Receivable", Group = "Date selection (GL)" };

            }
        }
        #endregion

        #region Constructors & Destructor

        public FIS2000ConnectorDB2()
        {

            _id = new Guid("{A01D5470-B098-4276-9F2F-52A8F7DAA03E}");
            _database = "IBM DB2 (ODBC)";
            _description = "FIS2000";
            _package = "FIS2000";
            _released = new DateTime(2010, 8, 30);
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            // The property returns the iterator, so the parameters are built when the host
            // enumerates them, not here.
            _parameters = _fis2000ParametersDB2;
            _helpName = "FIS2000";
            _supportedEntities = EntitySelectionFlags.All;
        }

        #endregion

        #region IConnector implementation

        /// <summary>
        /// Connects to a database using the supplied parameters.
        /// </summary>
        /// <param name="parameters">The connection parameters.</param>
        /// <returns>The connection.</returns>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            // Setup a new connection and set its parameters.
            FIS2000Connection connection = new FIS2000Connection(this);

            connection.SetParameters(parameters);

            return connection;
        }
        /// <summary>
        /// Selects parameters for database selection.
        /// </summary>
        /// <param name="parameters">The selection parameters.</param>
        /// <returns>The selection.</returns>
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            Selection selection = new Selection();
            selection.SetParameters(parameters);

            return selection;
        }
        #endregion

    }
}
