/*
 * Describes the SQL Server flavour of the SnelStart import to the host: its identity, the entity
 * kinds it supports and the parameters the user fills in. Connect turns those parameters into a
 * SnelStartConnection, whose connection string feeds the company listing in SnelStartCompanyList.
 * Select turns them into a Selection whose year and period bounds come from the chosen start and
 * end dates. The file also holds the dimension enum, whose values index SnelStartCompany's
 * dimension field table, and a loader for bracket-stripped query resources.
 */
using System;
using System.CodeDom;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Values index SnelStartCompany._DimensionFieldName, so Kostenplaats (1) maps to kp.fldNummer
    /// and Undefined (0) to the placeholder; adding a dimension means raising DimensionMaxValue and
    /// extending both name arrays.
    /// </summary>
    public enum SNELSTART_Dimension
    {
        MinimumValue = SnelStartCompany.DimensionMinValue,

        Undefined = SnelStartCompany.DimensionMinValue,

        Kostenplaats = SnelStartCompany.DimensionMinValue + 1,

        MaximumValue = SnelStartCompany.DimensionMaxValue,
    }

	public class SnelStartConnectorMSSQL : Connector
	{
        public SnelStartConnectorMSSQL()
        {
            _id = new Guid("{97BC7353-E4FD-4891-9F12-045066AAC20C}");
            _database = "Microsoft SQL Server";
            _description = "SnelStart";
            _package = "SnelStart";
            _released = new DateTime(2010, 10, 11);
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            _parameters = _snelStartParametersMSSQL;
            _helpName = "SnelStart MSSQL";
            _supportedEntities = EntitySelectionFlags.MasterData | EntitySelectionFlags.Accounts | EntitySelectionFlags.JournalEntries | EntitySelectionFlags.AccountsPayable | EntitySelectionFlags.AccountsReceivable | EntitySelectionFlags.PurchaseInvoices | EntitySelectionFlags.SalesInvoices | EntitySelectionFlags.UserGroups | EntitySelectionFlags.Users | EntitySelectionFlags.SalaryEntries;
        }

        /// <summary>
        /// Connect is initially called by TALDAVIA to connect to the application.
        /// </summary>
        /// <param name="parameters">Parameters set by the user.</param>
        /// <returns>An active connection.</returns>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            var connection = new SnelStartConnection(this);
            connection.SetParameters(parameters);
            return connection;
        }

        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            var selection = new Selection();
            selection.SetParameters(parameters);

            //fill the first and last year/period from the first and last date
            selection.General.YearPeriodFirst.Year = selection.General.DateFirst.Year;
            // Periods are calendar months: a start date in March and an end date in November give
            // period 3 of the start year through period 11 of the end year.
            selection.General.YearPeriodFirst.Period = selection.General.DateFirst.Month;
            selection.General.YearPeriodLast.Year = selection.General.DateLast.Year;
            selection.General.YearPeriodLast.Period = selection.General.DateLast.Month;

            return selection;
        }

        /// <summary>
        /// Unlike QueryResourceReader, this reads from the GALRENIA.SnelStart.Queries.MSSQL folder
        /// without the V9 segment and strips every square bracket, so [dbo].[tblRelatie] comes back
        /// as dbo.tblRelatie.
        /// </summary>
        public static string GetQueryResource(string fileName)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format("GALRENIA.SnelStart.Queries.MSSQL.{0}", fileName)))
            {
                // A resource name that matches nothing gives a null stream, reported as
                // ArgumentException.
                if (stream == null)
                    throw new ArgumentException();
                string result = string.Empty;
                using (StreamReader reader = new StreamReader(stream))
                {
                    result = reader.ReadToEnd();
                }
                return result.Replace("[", string.Empty).Replace("]", string.Empty);
            }
        }

        /// <summary>
        /// Each enumeration of this iterator runs the body again, creating new Parameter objects
        /// and recomputing the default year from the clock at that moment.
        /// </summary>
        static IEnumerable<IParameter> _snelStartParametersMSSQL
        {
            get
            {
                // Defaults cover the previous calendar year: run in year N, yearfirst is N-1 and
                // the date range runs from 1 January to 31 December of N-1.
                int Year = DateTime.Now.Year - 1;
                DateTime date = new DateTime(Year, 1, 1);
                
                yield return new Parameter { Name = "server", Value = "(local)", Scope = ParameterScope.Connection, Type = ParameterType.FilePath, Optional = false, DisplayName = "SQL server", Group = "Database" };
                yield return new Parameter { Name = "integratedsecurity", Value = true, Scope = ParameterScope.Connection, Type = ParameterType.Boolean, Optional = false, Default = false, DisplayName = "Integrated Security", Group = "Database", Tag = "~username;~password" };
                yield return new Parameter { Name = "username", Value = string.Empty, Scope = ParameterScope.Connection, Type = ParameterType.String, Optional = false, DisplayName = "Username", Group = "Database" };
                yield return new Parameter { Name = "password", Value = string.Empty, Scope = ParameterScope.Connection, Type = ParameterType.Password, Optional = false, DisplayName = "Password", Group = "Database" };
                // The company parameter starts empty; its entries come from SnelStartCompanyList's
                // Refresh once a connection is passed to it.
                yield return new SnelStartCompanyList { Name = "company", Scope = ParameterScope.Selection, Type = ParameterType.ObjectList, DisplayName = "Company", Description = "List of companies", Group = "Company" };
                yield return new Parameter { Name = "yearfirst", Value = Year, Scope = ParameterScope.Selection, Type = ParameterType.Number, Default = new ParameterNumberDefault(Year, Connector.MinYear,Connector.MaxYear), Optional = false, DisplayName = "Financial year", Group = "Date selection", IsVisible = false }; 
                // Both period parameters are hidden; the range 0 to 0 pins periodfirst at 0, while
                // periodlast may run from 0 to 999.
                yield return new Parameter { Name = "periodfirst", Value = 0, Scope = ParameterScope.Selection, Type = ParameterType.Number, Default = new ParameterNumberDefault(0, 0, 0), Optional = false, DisplayName = "First period", Group = "Date selection", IsVisible = false };
                yield return new Parameter { Name = "periodlast", Value = 999, Scope = ParameterScope.Selection, Type = ParameterType.Number, Default = new ParameterNumberDefault(999, 0, 999), Optional = false, DisplayName = "Last period", Group = "Date selection", IsVisible = false };

                yield return new Parameter { Name = "datefirst", Value = new DateTime(Year, 1, 1), Scope = ParameterScope.Selection, Type = ParameterType.Date, Default = new DateTime(Year, 1, 1), DisplayName = "Start date", Group = "Date selection" };
                yield return new Parameter { Name = "datelast", Value = new DateTime(Year, 12, 31), Scope = ParameterScope.Selection, Type = ParameterType.Date, Default = new DateTime(Year, 12, 31), DisplayName = "End date", Group = "Date selection" };

                // December always has 31 days, so this is the same last day of the year as the
                // datelast default.
                date = new DateTime(Year, 12, DateTime.DaysInMonth(Year, 12));
                yield return new Parameter { Name = "dateapar", Value = date, Selection = SelectionFlags.AccountsPayable | SelectionFlags.AccountsReceivable, Scope = ParameterScope.Selection, Type = ParameterType.Date, Default = date, Optional = false, DisplayName = "Reference date AP/AR", Description = "Reference date for Accounts Payable and Accounts Receivable", Group = "Date selection" };
                date = new DateTime(Year, 1, 1);
                // The opening balance date is reset to 1 January of the default year and applies
                // only to journal selections.
                yield return new Parameter { Name = "dateopenbal", Value = date, Selection = SelectionFlags.Journal, Scope = ParameterScope.Selection, Type = ParameterType.Date, Default = date, Optional = false, DisplayName = "Opening balance date", Description = "Date assigned to opening balance entries", Group = "Date selection" };
            }
        }
	}
}
