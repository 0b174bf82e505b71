/*
 * Registers the AFAS Profit connector: its identity, the parameters a user fills in, and the
 * entity kinds it can export. Connect turns a filled parameter set into an Afas2008Connection, and
 * Select turns one into a Selection; both just pass the parameters to SetParameters. The parameter
 * list is produced by an iterator, so each enumeration of it builds new Parameter objects and
 * recomputes the year-based defaults from the current clock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TALDAVIA.DC
{
	public class Afas2008Connector : Connector
	{
		public override bool PreRequirementsAreMet
		{
			get
			{
				return true;
			}
		}
		protected static IEnumerable<IParameter> _afas2008Parameters
		{
			get
			{

				// Defaults target the previous year: if the clock reads year Y, yearDefault is Y -
				// 1 and dateTimeDefault is 1 January of Y - 1.
				int yearDefault = DateTime.Now.Year - 1;
				DateTime dateTimeDefault = new DateTime(yearDefault, 1, 1);


				yield return new Parameter()
				{
					Name = "server",
					Value = "(local)",
					Scope = ParameterScope.Instance,
					Type = ParameterType.String,
					Optional = false,
					DisplayName = "SQL server",
					Group = "Database"
				};
				yield return new Parameter()
				{
					Name = "database",
					Value = string.Empty,
					Scope = ParameterScope.Instance,
					Type = ParameterType.Databases,
					Optional = false,
					DisplayName = "SQL database",
					Group = "Database"
				};
				yield return new Parameter()
				{
					Name = "integratedsecurity",
					Value = true,
					Scope = ParameterScope.Instance,
					Type = ParameterType.Boolean,
					Optional = false,
					Default = false,
					DisplayName = "Integrated Security",
					Group = "Database",
					Tag = "~username;~password"
				};
				yield return new Parameter()
				{
					Name = "username",
					Value = string.Empty,
					Scope = ParameterScope.Instance,
					Type = ParameterType.Text,
					Optional = false,
					DisplayName = "Username",
					Group = "Database"
				};
				yield return new Parameter()
				{
					Name = "password",
					Value = string.Empty,
					Scope = ParameterScope.Instance,
					Type = ParameterType.Password,
					Optional = false,
					DisplayName = "Password",
					Group = "Database"
				};
				// Company is an Afas2008CompanyList rather than a plain Parameter, has no Value
				// set, and is a filtered multiple choice made at run time.
				yield return new Afas2008CompanyList()
				{
					Name = "company",
					Scope = ParameterScope.Runtime,
					Type = ParameterType.FilteredMulti,
					DisplayName = "Company",
					Description = "List of companies",
					Group = "Company"
				};
				// Bounded by the base class's MinYear and MaxYear, with the previous year as
				// default.
				yield return new Parameter()
				{
					Name = "yearfirst",
					Value = yearDefault,
					Scope = ParameterScope.Runtime,
					Type = ParameterType.Number,
					Default = new ParameterNumberDefault(yearDefault, MinYear, MaxYear),
					DisplayName = "Financial year",
					Group = "Parameters"
				};
				// Periods range from 0 to 54; with first at 0 and last at 54 the defaults cover
				// that whole range.
				yield return new Parameter()
				{
					Name = "periodfirst",
					Value = 0,
					Scope = ParameterScope.Runtime,
					Type = ParameterType.Number,
					Default = new ParameterNumberDefault(0, 0, 54),
					Optional = false,
					DisplayName = "First period",
					Group = "Parameters"
				};
				yield return new Parameter()
				{
					Name = "periodlast",
					Value = 54,
					Scope = ParameterScope.Runtime,
					Type = ParameterType.Number,
					Default = new ParameterNumberDefault(54, 0, 54),
					Optional = false,
					DisplayName = "Last period",
					Group = "Parameters"
				};

				// Last day of December of yearDefault; DaysInMonth for December always returns 31.
				DateTime defaultApArDate = new DateTime(yearDefault, 12, DateTime.DaysInMonth(yearDefault, 12));
				yield return new Parameter()
				{
					Name = "dateapar",
					Value = defaultApArDate,
					Selection = SelectionFlags.ToDateNeeded,
					Scope = ParameterScope.Runtime,
					Type = ParameterType.Date,
					Default = defaultApArDate,
					Optional = false,
					DisplayName = "Reference date AP/AR",
					Description = "Reference date for Accounts Payable and Accounts Receivable",
					Group = "Parameters"
				};

				// Opening balance entries default to 1 January of yearDefault, the same value as
				// dateTimeDefault.
				yield return new Parameter()
				{
					Name = "dateopenbal",
					Value = dateTimeDefault,
					Selection = SelectionFlags.EntryNeeded,
					Scope = ParameterScope.Runtime,
					Type = ParameterType.Date,
					Default = dateTimeDefault,
					Optional = false,
					DisplayName = "Opening balance date",
					Description = "Date assigned to opening balance entries",
					Group = "Parameters"
				};

			}
		}
		public Afas2008Connector()
		{
			// Fixed Guid stored as this connector's identity.
			_id = new Guid("{DFA968CB-8D05-4223-9748-487AC3748E15}");
			_database = "Microsoft SQL Server";
			_description = "AFAS Profit 2008/2011/2014/2016";
			_package = "AFAS";
			_released = new DateTime(2010, 7, 26);
			// Taken from the executing assembly and formatted with all four components: major,
			// minor, build and revision.
			_version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
			// Stores the iterator itself, not a materialised list.
			_parameters = _afas2008Parameters;
			_helpName = "AFAS Profit 2008/2011/2014/2016";

			// Combines the sixteen entity kinds this connector advertises.
			_supportedEntities =
				EntitySelectionFlags.Relation |
				EntitySelectionFlags.Journals |
				EntitySelectionFlags.AccountsPayable |
				EntitySelectionFlags.AccountsReceivable |
				EntitySelectionFlags.BalanceItem |
				EntitySelectionFlags.Account |
				EntitySelectionFlags.Item |
				EntitySelectionFlags.StockCount |
				EntitySelectionFlags.StockMutation |
				EntitySelectionFlags.FinancialPeriod |
				EntitySelectionFlags.PayTerm |
				EntitySelectionFlags.BranchOffice |
				EntitySelectionFlags.VatCode |
				EntitySelectionFlags.Department |
				EntitySelectionFlags.ProjectGroup |
				EntitySelectionFlags.Projects;
		}

		#region Method(s)

		public override IConnection Connect(IEnumerable<IParameter> parameters)
		{
			// Only creates and configures the object; no SQL connection is opened here.
			Afas2008Connection connection = new Afas2008Connection(this);
			connection.SetParameters(parameters);
			return connection;
		}

		public override ISelection Select(IEnumerable<IParameter> parameters)
		{
			// Builds the Selection from the parameters alone; no connection is involved.
			Selection selection = new Selection();
			selection.SetParameters(parameters);
			return selection;
		}
		#endregion
	}
}
