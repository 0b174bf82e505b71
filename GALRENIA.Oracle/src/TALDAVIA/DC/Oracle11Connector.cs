/*
 * Describes the Oracle connector to the host framework: its identity, the parameter definitions a
 * user fills in, and two entry points. Connect turns filled-in parameters into a connection.
 * Select does the same and also builds the company for the chosen ledger, which in turn opens a
 * connection and reads segment names. GetQueryResource loads, from resources embedded in this
 * assembly, the SQL text that the other classes execute.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TALDAVIA.DC
{
	public class Oracle11Connector : Connector
	{
		/// <summary>
		/// An iterator property, so every enumeration builds fresh Parameter objects and recomputes
		/// the year from the current clock.
		/// </summary>
		private static IEnumerable<IParameter> _oracle11Parameters
		{
			get
			{
				// Defaults target the previous calendar year: if the clock reads year Y, yearfirst
				// is Y-1, dateapar is 31 December of Y-1 and dateopenbal is 1 January of Y-1.
				int year = DateTime.Now.Year - 1;
				yield return new Parameter { Name = "server", Value = string.Empty, Scope = ParameterScope.Connection, Type = ParameterType.String, DisplayName = "Server", Group = "Connection" };
				yield return new Parameter { Name = "protocol", Value = "tcp", Scope = ParameterScope.Connection, Type = ParameterType.String, DisplayName = "Protocol", Group = "Connection" };
				yield return new Parameter { Name = "port", Value = 0, Default = new ParameterNumberDefault(0, 0, 65535), Scope = ParameterScope.Connection, Type = ParameterType.Number, DisplayName = "Port", Group = "Connection" };
				yield return new Parameter { Name = "servicename", Value = string.Empty, Scope = ParameterScope.Connection, Type = ParameterType.String, DisplayName = "Service name", Group = "Connection" };
				yield return new Parameter { Name = "language", Value = "US", Scope = ParameterScope.Connection, Type = ParameterType.String, DisplayName = "Language", Group = "Connection" };
				yield return new Parameter { Name = "username", Value = string.Empty, Scope = ParameterScope.Connection, Type = ParameterType.String, DisplayName = "Username", Group = "Connection" };
				yield return new Parameter { Name = "password", Value = string.Empty, Scope = ParameterScope.Connection, Type = ParameterType.Password, DisplayName = "Password", Group = "Connection" };
				// ledger_id and balancing_segment are list parameters whose Refresh methods query
				// the database for their choices; the segment list depends on the ledger already
				// chosen.
				yield return new Oracle11LedgerList { Name = "ledger_id", Scope = ParameterScope.Entities, Type = ParameterType.ObjectList, DisplayName = "Sets Of Books", Description = "List of 'Set Of Books' identifiers", Group = "Sets Of Books Selection" };
				yield return new Oracle11SegmentList { Name = "balancing_segment", Scope = ParameterScope.Entities, Type = ParameterType.SegmentList, DisplayName = "Segment List", Description = "List of balancing segment identifiers", Group = "Balancing Segment Selection (GL/AP/AR)" };
				yield return new Parameter { Name = "Entities", Scope = ParameterScope.Entities, Type = ParameterType.Entities };
				yield return new Parameter { Name = "yearfirst", Value = year, Scope = ParameterScope.Entities, Type = ParameterType.Number, Default = new ParameterNumberDefault(year, Connector.MinYear, Connector.MaxYear), DisplayName = "Financial year", Group = "Date selection" };
				yield return new Parameter { Name = "periodfirst", Value = 1, Scope = ParameterScope.Entities, Type = ParameterType.Number, Default = new ParameterNumberDefault(0, 0, 99), DisplayName = "First period", Group = "Date selection" };
				yield return new Parameter { Name = "periodlast", Value = 13, Scope = ParameterScope.Entities, Type = ParameterType.Number, Default = new ParameterNumberDefault(14, 0, 99), DisplayName = "Last period", Group = "Date selection" };
				DateTime lastDay = new DateTime(year, 12, DateTime.DaysInMonth(year, 12));
				yield return new Parameter { Name = "dateapar", Value = new DateTime(year, 12, 31), Scope = ParameterScope.Entities, Type = ParameterType.Date, Optional = true, DisplayName = "Reference date AP/AR", Description = "Reference date for Accounts Payable and Accounts Receivable", Group = "Date selection" };
				lastDay = new DateTime(year, 1, 1);
				yield return new Parameter { Name = "dateopenbal", Value = lastDay, Scope = ParameterScope.Entities, Type = ParameterType.Date, Default = lastDay, Optional = false, DisplayName = "Opening balance date", Description = "Date assigned to opening balance entries", Group = "Date selection" };
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Oracle11Connector" /> class.
		/// </summary>
		public Oracle11Connector() : base()
		{
			_id = new Guid("{8160ABEF-BB21-49D8-8B65-340544A0BC70}");
			_database = "Oracle database";
			_description = "Oracle Financials 11.0";
			_package = "Oracle";
			_released = new DateTime(2009, 6, 1);
			// Four-part version of this assembly, such as 1.2.0.0.
			_version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
			// Assigns the iterator itself rather than a materialized list.
			_parameters = _oracle11Parameters;
			_helpName = @"Oracle R11";
			_supportedEntities = EntitySelectionFlags.DataCopy | EntitySelectionFlags.ApplicationTransactions | EntitySelectionFlags.ChartAccountsBalance;
		}

		#region Methods
		public override IConnection Connect(IEnumerable<IParameter> parameters)
		{
			var connection = new Oracle11Connection(this);
			connection.SetParameters(parameters);
			return connection;
		}
		public override ISelection Select(IEnumerable<IParameter> parameters)
		{
			var obj = new Selection();
			obj.SetParameters(parameters);

			// This is a direct cast, so a ledger_id value that is not an Oracle11Ledger throws
			// InvalidCastException. The other two lookups use as and yield null instead.
			Oracle11Ledger ledger = (Oracle11Ledger)Parameter.Find(parameters, "ledger_id").Value;
			Oracle11Segment segment = Parameter.Find(parameters, "balancing_segment").Value as Oracle11Segment;
			Oracle11Organization organization = Parameter.Find(parameters, "organization_id").Value as Oracle11Organization;

			// The object initializer runs after the constructor, so the segment query inside the
			// constructor relies on the connection's ledger_id parameter, not on Ledger. The
			// company ID is the ledger ID, obtained through ToString.
			obj.Company = new Oracle11Company(Connect(parameters), ledger.ToString())
			{
				Description = ledger.Description,
				Ledger = ledger,
				Segment = segment,
				Organization = organization,
			};

			return obj;
		}
		#endregion

		#region Utility methods
		public static string GetQueryResource(string fileName)
		{
			// A resource name is the prefix plus the file name; for example, segment.sql is looked
			// up as GALRENIA.Oracle.V11.Queries.segment.sql, and the lookup is case-sensitive.
			using (Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Concat("GALRENIA.Oracle.V11.Queries.", fileName)))
			{
				if (resourceStream == null)
				{
					// A missing resource gives a null stream, which is turned into an
					// ArgumentException without a message.
					throw new ArgumentException();
				}
				using (StreamReader reader = new StreamReader(resourceStream))
				{
					return reader.ReadToEnd();
				}
			}
		}
		#endregion
	}
}
