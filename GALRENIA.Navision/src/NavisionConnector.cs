/*
 * Describes the Dynamics NAV connector to the host framework: its identifier, database kind,
 * release label, assembly version, parameter list and the entity types it can supply. The
 * parameter list comes from an iterator, so each enumeration builds fresh Parameter objects and
 * recomputes the date-based defaults. Connection-scope parameters cover the SQL server, database
 * and credentials. Selection-scope parameters cover the company, financial year, period range and
 * two reference dates. Connect turns the parameters into a NavisionConnection bound to this
 * connector. Select turns them into a generic Selection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace TALDAVIA.DC
{
	/// <summary>
	/// Microsoft Dynamics NAV Connector. Access your Navision database.
	/// </summary>
	public class NavisionConnector : Connector
	{

		#region Attributes

		/// <summary>
		/// Connection and selection parameters of the Navision connector
		/// </summary>
		protected static IEnumerable<IParameter> _navisionParameters
		{
			// Being an iterator, this body runs again every time the sequence is enumerated,
			// reading the clock each time.
			get
			{
				// Defaults target the previous calendar year, for example a run during 2024 gives
				// year 2023.
				int year = DateTime.Now.Year - 1;
				DateTime date = new DateTime(year, 1, 1);

				yield return new Parameter
				{
					Name = "server",
					Scope = ParameterScope.Connection,
					Type = ParameterType.Server,
					DisplayName = "SQL server",
					Group = "Database"
				};
				yield return new Parameter
				{
					Name = "database",
					Scope = ParameterScope.Connection,
					Type = ParameterType.Database,
					DisplayName = "SQL database",
					Group = "Database"
				};
				// Integrated security is on both by value and by default.
				yield return new Parameter
				{
					Name = "integratedsecurity",
					Value = true,
					Scope = ParameterScope.Connection,
					Type = ParameterType.Boolean,
					Default = true,
					DisplayName = "Integrated Security",
					Group = "Database",
					Tag = "~username;~password"
				};
				yield return new Parameter
				{
					Name = "username",
					Scope = ParameterScope.Connection,
					Type = ParameterType.String,
					DisplayName = "Username",
					Group = "Database"
				};
				yield return new Parameter
				{
					Name = "password",
					Scope = ParameterScope.Connection,
					Type = ParameterType.Password,
					DisplayName = "Password",
					Group = "Database"
				};
				// The company choice is a NavisionCompanyList rather than a plain Parameter,
				// presented as an object list.
				yield return new NavisionCompanyList
				{
					Name = "company",
					Scope = ParameterScope.Selection,
					Type = ParameterType.ObjectList,
					DisplayName = "Company",
					Description = "List of Navision companies",
					Group = "Company"
				};
				// The year is bounded by the connector-wide MinYear and MaxYear limits.
				yield return new Parameter
				{
					Name = "yearfirst",
					Value = year,
					Scope = ParameterScope.Selection,
					Type = ParameterType.Number,
					Default = new ParameterNumberDefault(year, Connector.MinYear, Connector.MaxYear),
					DisplayName = "Financial year",
					Group = "Parameters"
				};
				// Periods accept 0 to 54, and the defaults select period 0 through period 1.
				yield return new Parameter
				{
					Name = "periodfirst",
					Value = 0,
					Scope = ParameterScope.Selection,
					Type = ParameterType.Number,
					Default = new ParameterNumberDefault(0, 0, 54),
					Optional = false,
					DisplayName = "First period",
					Group = "Parameters"
				};
				yield return new Parameter
				{
					Name = "periodlast",
					Value = 1,
					Scope = ParameterScope.Selection,
					Type = ParameterType.Number,
					Default = new ParameterNumberDefault(1, 0, 54),
					Optional = false,
					DisplayName = "Last period",
					Group = "Parameters"
				};

				// December always has 31 days, so for year 2023 this gives 2023-12-31.
				date = new DateTime(year, 12, DateTime.DaysInMonth(year, 12));
				yield return new Parameter
				{
					Name = "dateapar",
					Value = date,
					Scope = ParameterScope.Selection,
					Type = ParameterType.Date,
					Default = date,
					Optional = false,
					DisplayName = "Reference date AP/AR",
					Description = "Reference date for Accounts Payable and Accounts Receivable",
					Group = "Parameters"
				};

				// The opening balance date is the first day of the same year, for example
				// 2023-01-01.
				date = new DateTime(year, 1, 1);
				yield return new Parameter
				{
					Name = "dateopenbal",
					Value = date,
					Scope = ParameterScope.Selection,
					Type = ParameterType.Date,
					Default = date,
					Optional = false,
					DisplayName = "Opening balance date",
					Description = "Date assigned to opening balance entries",
					Group = "Parameters"
				};
			}
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Create a new connector
		/// </summary>
		public NavisionConnector() : base()
		{
			// A fixed identifier, so the connector keeps the same identity across runs.
			_id = new Guid("{093CA86E-57F5-4a8b-830B-E8BFD1E1CAA2}");
			_database = "Microsoft SQL Server";
			_description = "Microsoft Dynamics NAV 4/5/2009/2013";
			_package = "Microsoft Dynamics NAV";
			_released = new DateTime(2010,8,12);
			// ToString(4) gives all four parts of the assembly version.
			_version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
			// Stores the iterator itself, not a list, so later reads re-run the parameter body.
			_parameters = _navisionParameters;
			_helpName = "Microsoft Dynamics NAV 4/5/2009/2013";
			// Each flag names one kind of entity this connector declares it can supply.
			_supportedEntities = EntitySelectionFlags.Dimension | EntitySelectionFlags.GLAccount | EntitySelectionFlags.Customer | EntitySelectionFlags.Supplier | EntitySelectionFlags.Project | EntitySelectionFlags.Invoice | EntitySelectionFlags.Payment | EntitySelectionFlags.Journal | EntitySelectionFlags.JournalEntries | EntitySelectionFlags.TaxCodes | EntitySelectionFlags.Periods | EntitySelectionFlags.UserNames | EntitySelectionFlags.UserGroupNames | EntitySelectionFlags.PurchaseOrder;
		}

		#endregion

		#region Connector interface implementation

		/// <summary>
		/// Connect to Navision databases with given parameters
		/// </summary>
		/// <param name="parameters">Connection parameters</param>
		/// <returns>Connection object</returns>
		public override IConnection Connect(IEnumerable<IParameter> parameters)
		{
			// The connection receives this connector through its constructor before any parameters
			// are applied.
			NavisionConnection connection = new NavisionConnection(this);
			connection.SetParameters(parameters);
			return connection;
		}

		/// <summary>
		/// Create new selection
		/// </summary>
		/// <param name="parameters">Selection parameters</param>
		/// <returns>Selection object</returns>
		public override ISelection Select(IEnumerable<IParameter> parameters)
		{
			// Selections use the shared Selection type, with nothing specific to NAV.
			Selection selection = new Selection();
			selection.SetParameters(parameters);
			return selection;
		}

		#endregion

	}
}
