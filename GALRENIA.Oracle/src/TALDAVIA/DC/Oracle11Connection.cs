/*
 * Builds Oracle connection strings from the host, port, protocol and service-name parameters and
 * runs ad hoc queries with them: a version description, the list of ledgers, and the balancing
 * segments of a ledger's value set. Each query method opens its own short-lived OracleConnection
 * from ConnectionString. Connect, command and read failures are wrapped in
 * OracleFinancialsException carrying either the connection string or the SQL text. SetParameter
 * keeps an upper-cased Language next to the base parameter store, and the balancing-segment query
 * binds that value. Open creates a company bound to this connection, and the nested info classes
 * each carry one result row.
 */
using System;
using System.Collections.Generic;
using System.Data.OracleClient;
using GALRENIA.Oracle;
using GALRENIA.Oracle.Properties;

namespace TALDAVIA.DC
{
	public class Oracle11Connection : Connection
	{
		public override string ConnectionString
		{
			get
			{
				// With no host there is nothing to connect to, so callers get an empty string
				// instead of an exception.
				if (string.IsNullOrEmpty(HostName)) return string.Empty;

				OracleConnectionStringBuilder con = new OracleConnectionStringBuilder();

				string server = HostName;
				int port = HostPort;
				string protocol = GetParameter("protocol").ValueString;
				string service = GetParameter("servicename").ValueString;

				try
				{
					// Produces a full connect descriptor; for example, protocol tcp, host db1,
					// port 1521 and service orcl give
					// (description=(address=(protocol=tcp)(host=db1)(port=1521))(connect_data=(service_name=orcl))).
					con.DataSource = string.Format("(description=(address=(protocol={0})(host={1})(port={2}))(connect_data=(service_name={3})))", protocol, server, port, service);
					con.UserID = UserName;
					con.Password = Password;
					con.Unicode = true;
				}
				catch (Exception exception)
				{
					// Any failure while filling the builder is rethrown as a plain Exception with
					// this fixed message, and the original is kept as the inner exception.
					throw new Exception("All the specified parameters add up to a connection string of more than 128 characters which is not allowed.", exception);
				}

				return con.ConnectionString;
			}
		}

		public string Language { get; set; }

		public override string Version
		{
			get
			{
				// Each read of this property opens a new connection and runs two queries, so
				// reading it costs a database round trip.
				using (OracleConnection connection = new OracleConnection(ConnectionString))
				{
					try
					{
						connection.Open();
					}
					catch (Exception exception)
					{
						throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, exception, ConnectionString);
					}
					OracleCommand command;
					try
					{
						command = connection.CreateCommand();
						command.CommandTimeout = 1200;
					}
					catch (Exception exception)
					{
						throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, exception, ConnectionString);
					}

					command.CommandText = @"SELECT 
                                                release_name 
                                            FROM 
                                                apps.fnd_product_groups";
					string release;
					try
					{
						// ExecuteScalar returns the first column of the first row;
						// Convert.ToString turns null or DBNull into an empty string, so no row
						// gives an empty release rather than an exception.
						release = Convert.ToString(command.ExecuteScalar());
					}
					catch (OracleFinancialsException)
					{
						throw;
					}
					catch (Exception exception)
					{
						throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, exception, command.CommandText);
					}

					// The same command object is reused with new text; it has no parameters, so
					// nothing needs resetting between the two queries.
					command.CommandText = @"SELECT 
                                                version 
                                            FROM 
                                                v$instance";
					string database;
					try
					{
						database = Convert.ToString(command.ExecuteScalar());
					}
					catch (OracleFinancialsException)
					{
						throw;
					}
					catch (Exception exception)
					{
						throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, exception, command.CommandText);
					}
					// For example, release R and version V give "Oracle eBusiness suite R |
					// database V".
					return "Oracle eBusiness suite " + release + " | database " + database;
				}
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Oracle11Connection" /> class.
		/// </summary>
		public Oracle11Connection(IConnector connector) : base(connector)
		{
			// Matches the language parameter's default, so the balancing-segment query has a value
			// before any parameter is applied.
			Language = "US";
		}
		public override ICompany Open(string id)
		{
			return new Oracle11Company(this, id);
		}
		public override void SetParameter(IParameter parameter)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException("parameter");
			}

			if (parameter.Scope == ParameterScope.Connection)
			{
				string name = parameter.Name;
				// Only the connection-scoped language parameter is mirrored, so "us" becomes "US"
				// in Language while GetParameter still returns the value as given.
				if (name == "language")
				{
					Language = Convert.ToString(parameter.Value).ToUpperInvariant();
				}
			}

			// Always forwarded, so the base store records language as well as every other
			// parameter.
			base.SetParameter(parameter);
		}

		/// <summary>
		/// This is an iterator method, so nothing runs until enumeration starts. The connection
		/// stays open while the caller iterates and closes when the loop ends or the enumerator is
		/// disposed early.
		/// </summary>
		public IEnumerable<BalancingSegmentInfo> BalancingSegmentInfos(LedgerInfo aLedgerInfo)
		{
			using (OracleConnection con = new OracleConnection(ConnectionString))
			{
				try
				{
					con.Open();
				}
				catch (Exception exception)
				{
					throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, exception, ConnectionString);
				}
				OracleCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;
					cmd.CommandText = Oracle11Connector.GetQueryResource("Q01.b. Ledgers and Balance codes.sql");
					// Rows are filtered by the given ledger's value set and translated according
					// to Language.
					cmd.Parameters.Add(new OracleParameter("p_balancing_segment_value_Set", aLedgerInfo.BalancingSegmentValueSet));
					cmd.Parameters.Add(new OracleParameter("p_language", Language));
				}
				catch (Exception exception)
				{
					throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, exception, ConnectionString);
				}

				OracleDataReader rdr;
				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception exception)
				{
					throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, exception, cmd.CommandText);
				}

				while (rdr.Read())
				{
					BalancingSegmentInfo balanceInfo = new BalancingSegmentInfo();
					try
					{
						balanceInfo.BalancingSegmentCode = Convert.ToString(rdr["BalancingSegmentCode"]);
						balanceInfo.BalancingSegmentDescription = Convert.ToString(rdr["BalancingSegmentDescription"]);
					}
					catch (OracleFinancialsException)
					{
						throw;
					}
					catch (Exception exception)
					{
						throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, exception, cmd.CommandText);
					}
					yield return balanceInfo;
				}

				rdr.Dispose();
				cmd.Dispose();
			}
		}
		public IEnumerable<LedgerInfo> LedgerInfos()
		{
			using (OracleConnection con = new OracleConnection(ConnectionString))
			{
				try
				{
					con.Open();
				}
				catch (Exception exception)
				{
					throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, exception, ConnectionString);
				}
				OracleCommand cmd;
				try
				{
					cmd = con.CreateCommand();
					cmd.CommandTimeout = 1200;

					// This query takes no parameters, so it returns every ledger the login can
					// read.
					cmd.CommandText = Oracle11Connector.GetQueryResource("Q01.a. Ledgers and Balance codes.sql");
				}
				catch (Exception exception)
				{
					throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, exception, ConnectionString);
				}

				OracleDataReader rdr;
				try
				{
					rdr = cmd.ExecuteReader();
				}
				catch (Exception exception)
				{
					throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, exception, cmd.CommandText);
				}

				while (rdr.Read())
				{
					LedgerInfo ledgerInfo = new LedgerInfo();
					try
					{
						ledgerInfo.LedgerID = Convert.ToString(rdr["LedgerId"]);
						ledgerInfo.LedgerName = Convert.ToString(rdr["LedgerName"]);
						ledgerInfo.BalancingSegmentColumnName = Convert.ToString(rdr["BalancingSegmColumn"]);
						ledgerInfo.BalancingSegmentValueSet = Convert.ToString(rdr["BalancingSegmValueSet"]);
						ledgerInfo.AccountSegmentColumnName = Convert.ToString(rdr["AccountSegmColumn"]);
					}
					catch (OracleFinancialsException)
					{
						throw;
					}
					catch (Exception exception)
					{
						throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, exception, cmd.CommandText);
					}
					yield return ledgerInfo;
				}

				rdr.Dispose();
				cmd.Dispose();
			}
		}

		public class LedgerInfo
		{
			/// <summary>
			/// A shared instance whose fields are all empty strings.
			/// </summary>
			public static readonly LedgerInfo Empty = new LedgerInfo();

			public string LedgerID { get; set; }
			public string LedgerName { get; set; }
			public string BalancingSegmentColumnName { get; set; }
			public string BalancingSegmentValueSet { get; set; }
			public string AccountSegmentColumnName { get; set; }
			/// <summary>
			/// Initializes a new instance of the <see cref="LedgerInfo" /> class.
			/// </summary>
			public LedgerInfo()
			{
				// Setting every field to an empty string means no property starts out as null.
				LedgerID = string.Empty;
				LedgerName = string.Empty;
				BalancingSegmentColumnName = string.Empty;
				BalancingSegmentValueSet = string.Empty;
				AccountSegmentColumnName = string.Empty;
			}
		}
		public class BalancingSegmentInfo
		{
			/// <summary>
			/// A shared instance with an empty code and description.
			/// </summary>
			public static readonly BalancingSegmentInfo Empty = new BalancingSegmentInfo();
			public string BalancingSegmentCode { get; set; }
			public string BalancingSegmentDescription { get; set; }
			/// <summary>
			/// Initializes a new instance of the <see cref="BalancingSegmentInfo" /> class.
			/// </summary>
			public BalancingSegmentInfo()
			{
				BalancingSegmentCode = string.Empty;
				BalancingSegmentDescription = string.Empty;
			}
		}
	}
}
