using System;
using System.Collections.Generic;
using System.Reflection;
using Parameter = TALDAVIA.DC.Parameter;
using System.Linq;

namespace TALDAVIA.DC
{
	/// <summary>
	/// Enumeration of dimensions, known by MultiVers.
	/// </summary>
	public enum MULTIVERS_Dimension
	{
		/// <summary>
		/// Minimum value of the MULTIVERS_Dimension enumeration.
		/// </summary>
		MinimumValue = 0,
		/// <summary>
		/// Undefined dimension.
		/// </summary>
		Undefined = 0,
		/// <summary>
		/// kostenplaats.
		/// </summary>
		Kostenplaats = 1,
		/// <summary>
		/// Dossier.
		/// </summary>
		Dossier = 2,
		/// <summary>
		/// Maximum value of the MULTIVERS_Dimension enumeration.
		/// </summary>
		MaximumValue = 2,
	};

	/// <summary>
	/// Represents a connector, that creates MultiVersConnection objects.
	/// </summary>
	public class MultiVersConnector : Connector
	{
		/// <summary>
		/// The "server" parameter's Value 0 selects the first entry here, so the order of this list
		/// decides the default server.
		/// </summary>
		protected static readonly string[] _serverNames = new string[]
		{
			"MVSERV",
			"MVLOCAL",
		};

		/// <summary>
		/// Gets a boolean indicating whether the pre-requirements of the MultiVersConnector
		/// are met. The pre-requirements are Multivers ODBC drivers.
		/// These pre-requires are always satisfied.
		/// </summary>
		public override bool PreRequirementsAreMet
		{
			get { return true; }
		}

		/// <summary>
		/// Represents the parameters this MultiVersConnector class uses, and
		/// some additional, default parameters.
		/// </summary>
		protected static IEnumerable<IParameter> _multiversParameters
		{
			get
			{
				// The default financial year is the previous calendar year, e.g. 2023 when run in
				// 2024, read again each time the sequence is enumerated.
				int year = DateTime.Now.Year - 1,
					yearfirst;
				DateTime defaultdate;

				yearfirst = year;

				// Yielded in display order; the sequence is lazy, so every enumeration builds new
				// parameter objects and reads the clock again.
				yield return new Parameter
				{
					Name = "server", Optional = false, Value = 0,
					Scope = ParameterScope.Database,
					Type = ParameterType.SetOfConstants,
					Default = new List<string>(_serverNames),
					DisplayName = "SQLbase server",
					Group = "Database",
				};
				// Defaults to the same user name that the connection string uses.
				yield return new Parameter
				{
					Name = "username",
					Value = "ODBC",
					Scope = ParameterScope.Database,
					Type = ParameterType.String,
					Optional = false,
					Default = "ODBC",
					DisplayName = "Username",
					Group = "Database",
				};
				yield return new Parameter
				{
					Name = "password", Scope = ParameterScope.Database,
					Type = ParameterType.Password,
					Optional = false,
					DisplayName = "Password ODBC",
					Group = "Database",
				};
				yield return new MultiVersCompanyList
				{
					Name = "company",
					Scope = ParameterScope.Company,
					Type = ParameterType.Companies,
					DisplayName = "Company",
					Description = "List of companies",
					Group = "Company",
				};
				yield return new Parameter
				{
					Name = "yearfirst", Value = yearfirst,
					Scope = ParameterScope.Company,
					Type = ParameterType.Number,
					Default = new ParameterNumberDefault(year, MinYear, MaxYear),
					DisplayName = "Financial year",
					Group = "Parameters",
				};
				// Periods range from 0 to 54; the defaults 0 and 54 together cover the whole year.
				yield return new Parameter
				{
					Name = "periodfirst", Value = 0,
					Scope = ParameterScope.Company,
					Type = ParameterType.Number,
					Default = new ParameterNumberDefault(0, 0, 54),
					Optional = false,
					DisplayName = "First period",
					Group = "Parameters",
				};
				yield return new Parameter
				{
					Name = "periodlast", Value = 54,
					Scope = ParameterScope.Company,
					Type = ParameterType.Number,
					Default = new ParameterNumberDefault(0, 0, 54),
					Optional = false,
					DisplayName = "Last period",
					Group = "Parameters",
				};
				// Default reference date is the last day of the default year, e.g. 31 December
				// 2023; DaysInMonth for December always returns 31.
				defaultdate = new DateTime(year, 12, DateTime.DaysInMonth(year, 12));
				yield return new Parameter
				{
					Name = "dateapar",
					Value = defaultdate,
					Scope = ParameterScope.Company,
					Type = ParameterType.Date,
					Default = defaultdate,
					Optional = false,
					DisplayName = "Reference date AP/AR",
					Description = "Reference date for Accounts Payable and Accounts Receivable",
					Group = "Parameters",
				};
				yield break;
			}  // _multiversParameters
		}  // _multiversParameters

		/// <summary>
		/// Initializes a new instance of the <see cref="MultiVersConnector"/> class.
		/// </summary>
		public MultiVersConnector()
		{
			// The identifier must stay fixed so that saved settings keep resolving to this
			// connector.
			_id = new Guid("{9618FC36-AB34-4023-8345-CD1B505B95B6}");
			_database = "SQL Base";
			_description = "Multivers";
			_package = "Multivers";
			_released = new DateTime(2010, 07, 28);
			_version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
			// Keeps the lazy sequence rather than a list, so the year and date defaults are
			// computed when the parameters are read.
			_parameters = _multiversParameters;
			_helpName = "Multivers";
			_supportedEntities = EntitySelectionFlags.Accounts |
				EntitySelectionFlags.CustomerLedgerAccounts |
				EntitySelectionFlags.Customers |
				EntitySelectionFlags.ErroneousJournalEntries |
				EntitySelectionFlags.Journals |
				EntitySelectionFlags.MemorialJournalEntries |
				EntitySelectionFlags.StartingJournalEntries |
				EntitySelectionFlags.SupplierLedgerAccounts |
				EntitySelectionFlags.Suppliers |
				EntitySelectionFlags.Units |
				EntitySelectionFlags.VatCodes |
				EntitySelectionFlags.VatLedgerAccounts;
		}  // MultiVersConnector

		/// <summary>
		/// Creates a connection to the Multivers environment.
		/// </summary>
		/// <param name="parameters">The connection parameters.</param>
		/// <returns>A connection to the relevant Multivers environment.</returns>
		public override IConnection Connect(IEnumerable<IParameter> parameters)
		{
			// Parameters are applied after construction, so the connection has no settings until
			// SetParameters returns.
			MultiVersConnection connection = new MultiVersConnection(this);
			connection.SetParameters(parameters);
			return connection;
		}  // Connect

		/// <summary>
		/// Creates an XML-based Quarivex selection.
		/// </summary>
		/// <param name="parameters">The selection parameters.</param>
		/// <returns>A Quarivex selection that selects relevant data
		/// from a Multivers environment.</returns>
		public override ISelection Select(IEnumerable<IParameter> parameters)
		{
			// The selection is not tied to this connector; it holds only the parameters passed in.
			Selection result = new Selection();
			result.SetParameters(parameters);
			return result;
		}  // Select
	}
}
