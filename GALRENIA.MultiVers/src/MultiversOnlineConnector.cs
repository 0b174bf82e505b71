using System;
using System.Collections.Generic;
using System.Reflection;
using Parameter = TALDAVIA.DC.Parameter;

namespace TALDAVIA.DC
{
	/// <summary>
	/// Represents a connector, that creates MultiVersConnection objects.
	/// </summary>
	public class MultiversOnlineConnector : Connector
	{
		/// <summary>
		/// A single choice, so the "server" parameter's Value 0 always selects this URL.
		/// </summary>
		protected static readonly string[] _serverNames = new string[]
		{
			"https://odbc.multivers.nl",
		};

		/// <summary>
		/// Gets a boolean indicating whether the pre-requirements of the MultiversOnlineConnector
		/// are met. The pre-requirements are the Multivers ODBC driver.
		/// These pre-requires are always satisfied.
		/// </summary>
		public override bool PreRequirementsAreMet
		{
			get { return true; }
		}

		/// <summary>
		/// Represents the parameters this MultiversOnlineConnector class uses, and
		/// some additional, default parameters.
		/// </summary>
		protected static IEnumerable<IParameter> _multiversOnlineParameters
		{
			get
			{
				// The default financial year is the previous calendar year, recomputed on every
				// enumeration of the sequence.
				int year = DateTime.Now.Year - 1,
					yearfirst;
				DateTime defaultdate;

				yearfirst = year;

				// Unlike the local connector there is no "username" parameter; the service
				// credentials come first, then the ODBC password.
				yield return new Parameter
				{
					Name = "server", Optional = false, Value = 0,
					Scope = ParameterScope.Database,
					Type = ParameterType.SetOfConstants,
					Default = new List<string>(_serverNames),
					DisplayName = "Online ODBC service URL",
					Group = "Database",
				};
				// These credentials are for the online service, kept separate from the ODBC
				// password below.
				yield return new Parameter
				{
					Name = "svcuid", Scope = ParameterScope.Database,
					Type = ParameterType.String,
					Optional = false,
					DisplayName = "Username Online URL",
					Group = "Database",
				};
				yield return new Parameter
				{
					Name = "svcpwd",
					Scope = ParameterScope.Database,
					Type = ParameterType.Password,
					Optional = false,
					DisplayName = "Password Online URL",
					Group = "Database",
				};
				yield return new Parameter
				{
					Name = "password",
					Scope = ParameterScope.Database,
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
				// Last day of the default year, e.g. 31 December 2023 when run in 2024.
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
			}  // _multiversOnlineParameters
		}  // _multiversOnlineParameters

		/// <summary>
		/// Initializes a new instance of the <see cref="MultiversOnlineConnector"/> class.
		/// </summary>
		public MultiversOnlineConnector()
		{
			// The identifier must stay fixed and differ from the local connector's, so saved
			// settings resolve to the right connector.
			_id = new Guid("{5593B0F7-684A-44f1-8936-9860504EC244}");
			_database = "SQL Base";
			_description = "Multivers Online";
			_package = "Multivers Online";
			_released = new DateTime(2011, 01, 11);
			_version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
			_parameters = _multiversOnlineParameters;
			_helpName = "Multivers Online";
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
		}  // MultiversOnlineConnector

		/// <summary>
		/// Creates a connection to the Multivers environment.
		/// </summary>
		/// <param name="parameters">The connection parameters.</param>
		/// <returns>A connection to the relevant Multivers environment.</returns>
		public override IConnection Connect(IEnumerable<IParameter> parameters)
		{
			// Reuses the local connection class, so its connection string is built the same way
			// for the online variant.
			MultiVersConnection connection = new MultiVersConnection(this);
			connection.SetParameters(parameters);
			return connection;
		}  // Connect

		/// <summary>
		/// Creates an XML-based Quarivex selection.
		/// </summary>
		/// <param name="parameters">The selection parameters.</param>
		/// <returns>A Multivers Online selection describing what parts of
		/// the Multivers environment to retrieve as an XML document.</returns>
		public override ISelection Select(IEnumerable<IParameter> parameters)
		{
			Selection result = new Selection();
			result.SetParameters(parameters);
			return result;
		}  // Select
	}
}
