/*
 * Three list parameters fill their choices from the database when the framework calls Refresh with
 * a connection: ledgers, organizations of the chosen ledger, and balancing segments of the chosen
 * ledger's value set. Each Refresh does nothing when no host is set; otherwise it opens its own
 * OracleConnection, loads an embedded query, and replaces the inherited _list with one item per
 * row. The organization and segment lists read ledger_id from the connection's parameters, so a
 * ledger must be chosen first. Oracle errors become framework exceptions, and the ledger list maps
 * common error codes to readable messages.
 */
using System;
using System.Data.OracleClient;
using Oracle = GALRENIA.Oracle;

namespace TALDAVIA.DC
{
	class Oracle11LedgerList : ObjectList<Oracle11Ledger>, IParameter
	{
		void IParameter.Refresh(object arg)
		{
			// Arguments that are not connections are ignored, and the list is left unchanged.
			if (arg is IConnection)
			{
				var connection = arg as IConnection;
				if (string.IsNullOrEmpty(connection.HostName))
				{
					// Without a host, the previous choices are kept.
					return;
				}

				// The list is cleared before querying, so any failure below leaves it empty.
				_list.Clear();

				try
				{
					using (var con = new OracleConnection(connection.ConnectionString))
					{
						try
						{
							con.Open();
						}
						catch (OracleException)
						{
							// Passed through unchanged so the outer handler can map its error
							// code.
							throw;
						}
						catch (Exception exception)
						{
							throw new Oracle.OracleFinancialsException(Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, exception, connection.ConnectionString);
						}
						OracleCommand cmd;
						try
						{
							cmd = con.CreateCommand();
							// No CommandTimeout is set here, so the provider default applies
							// instead of the 1200 seconds used in the connection class.
							cmd.CommandText = string.Format(Oracle11Connector.GetQueryResource("ledger.sql"));
						}
						catch (OracleException)
						{
							throw;
						}
						catch (Exception exception)
						{
							throw new Oracle.OracleFinancialsException(Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, exception, connection.ConnectionString);
						}

						OracleDataReader rdr;
						try
						{
							rdr = cmd.ExecuteReader();
						}
						catch (Exception exception)
						{
							// Every failure here, OracleException included, is wrapped, so it
							// bypasses the error-code mapping below and reaches the general
							// handler.
							throw new Oracle.OracleFinancialsException(Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, exception, cmd.CommandText);
						}

						while (rdr.Read())
						{
							Oracle11Ledger Item = new Oracle11Ledger();
							try
							{
								Item.ID = Convert.ToString(rdr["LedgerID"]);
								Item.Description = Convert.ToString(rdr["LedgerName"]);
								Item.AccountIDSegment = Convert.ToString(rdr["LedgerAccountSegmentColumnName"]);
								Item.SegmentValueSet = Convert.ToString(rdr["BalancingSegmentValueSet"]);
								Item.BalancingSegment = Convert.ToString(rdr["BalancingSegmentColumnName"]);
							}
							catch (Oracle.OracleFinancialsException)
							{
								throw;
							}
							catch (Exception exception)
							{
								throw new Oracle.OracleFinancialsException(Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, exception, cmd.CommandText);
							}
							// Rows are appended in reader order, with no duplicate filtering.
							_list.Add(Item);
						}

						rdr.Dispose();
						cmd.Dispose();
					}
				}
				catch (OracleException exception)
				{
					// Known codes map to messages. 942 and 1017 are zero-padded to five digits, so
					// 942 becomes ORA-00942, while the other codes already have five digits.
					var code = exception.Code;
					switch (code)
					{
						case 942:
							throw new Oracle.OracleFinancialsException(string.Format("Incorrect table prefix specified (ORA-{0}).", exception.Code.ToString().PadLeft(5, '0')), exception);
						case 1017:
							throw new Oracle.OracleFinancialsException(string.Format("Invalid username or password; logon denied (ORA-{0}).", exception.Code.ToString().PadLeft(5, '0')), exception);
						case 12170:
							throw new Oracle.OracleFinancialsException(string.Format("Connect time-out occurred (ORA-{0}).", exception.Code), exception);
						case 12514:
							throw new Oracle.OracleFinancialsException(string.Format("The combination of service name and port number is incorrect (ORA-{0}).", exception.Code), exception);
						case 12538:
							throw new Oracle.OracleFinancialsException(string.Format("Invalid protocol specified (ORA-{0}).", exception.Code), exception);
						case 12541:
							throw new Oracle.OracleFinancialsException(string.Format("Incorrect port number specified (ORA-{0}).", exception.Code), exception);
						case 12545:
							throw new Oracle.OracleFinancialsException(string.Format("Target server name or IP address does not exist (ORA-{0}).", exception.Code), exception);
						default:
							throw new Oracle.OracleFinancialsException(exception.Message, exception);
					}
				}
				catch (Exception exception)
				{
					// Everything else, including an OracleFinancialsException raised above, is
					// rethrown as a plain Exception with the same message, unless the message
					// starts with SQL0204.
					if (exception.Message.IndexOf("SQL0204") == 0)
					{
						throw new Oracle.OracleFinancialsException("The library file couldn't be found.", exception);
					}
					else
					{
						throw new Exception(exception.Message, exception);
					}
				}
			}
		}
	}
	class Oracle11OrganizationList : ObjectList<Oracle11Organization>, IParameter
	{
		void IParameter.Refresh(object arg)
		{
			if (arg is IConnection)
			{
				var connection = arg as IConnection;
				if (string.IsNullOrEmpty(connection.HostName))
				{
					return;
				}

				// Unlike the segment list, this list is cleared before the ledger check, so a
				// missing ledger leaves it empty.
				_list.Clear();

				// Requires a ledger choice among the connection's parameters; the found
				// parameter's Value is cast to Oracle11Ledger to get the ledger ID.
				IParameter setOfBooks = Parameter.Find(connection.Parameters, "ledger_id");
				if (setOfBooks == null || setOfBooks == Parameter.Empty || !(setOfBooks is Oracle11Ledger || setOfBooks is Oracle11LedgerList))
				{
					throw new InvalidOperationException("SetOfBooksID not available.");
				}
				string ledger = ((Oracle11Ledger)setOfBooks.Value).ID;

				try
				{
					using (OracleConnection con = new OracleConnection(connection.ConnectionString))
					{
						try
						{
							con.Open();
						}
						catch (Exception exception)
						{
							throw new Oracle.OracleFinancialsException(Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, exception, connection.ConnectionString);
						}
						OracleCommand cmd;
						try
						{
							cmd = con.CreateCommand();
							cmd.CommandText = string.Format(Oracle11Connector.GetQueryResource("organization.sql"));
							// Organizations are filtered by the chosen ledger's ID.
							cmd.Parameters.Add(new OracleParameter("p_ledger_id", ledger));
						}
						catch (Exception exception)
						{
							throw new Oracle.OracleFinancialsException(Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, exception, connection.ConnectionString);
						}

						OracleDataReader rdr;
						try
						{
							rdr = cmd.ExecuteReader();
						}
						catch (Exception exception)
						{
							throw new Oracle.OracleFinancialsException(Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, exception, cmd.CommandText);
						}

						while (rdr.Read())
						{
							Oracle11Organization Item = new Oracle11Organization();
							try
							{
								Item.ID = Convert.ToString(rdr["ID"]); ;
								Item.Code = Convert.ToString(rdr["Code"]);
								Item.Description = Convert.ToString(rdr["Description"]);
							}
							catch (Oracle.OracleFinancialsException)
							{
								throw;
							}
							catch (Exception exception)
							{
								throw new Oracle.OracleFinancialsException(Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, exception, cmd.CommandText);
							}
							_list.Add(Item);
						}

						rdr.Dispose();
						cmd.Dispose();
					}
				}
				catch (OracleException exception)
				{
					// Only OracleException is converted, to ConnectorException with the same
					// message; other exceptions propagate unchanged.
					throw new ConnectorException(exception.Message, exception);
				}
			}
		}
	}
	class Oracle11SegmentList : ObjectList<Oracle11Segment>, IParameter
	{
		void IParameter.Refresh(object arg)
		{
			// Needs the concrete Oracle11Connection for its Language property, so any other
			// argument leaves the list unchanged.
			if (arg is Oracle11Connection)
			{
				var connection = arg as Oracle11Connection;
				if (string.IsNullOrEmpty(connection.HostName))
				{
					return;
				}
				IParameter setOfBooks = Parameter.Find(connection.Parameters, "ledger_id");
				if (setOfBooks == null || setOfBooks == Parameter.Empty || !(setOfBooks is Oracle11Ledger || setOfBooks is Oracle11LedgerList))
				{
					throw new InvalidOperationException("SetOfBooksID not available.");
				}
				// The query key is the ledger's value set, which the ledger list read from the
				// BalancingSegmentValueSet column.
				string valueset = ((Oracle11Ledger)setOfBooks.Value).SegmentValueSet;

				// The list is cleared only after the ledger check passes, so a missing ledger
				// throws while the earlier choices stay in place.
				_list.Clear();

				try
				{
					using (var con = new OracleConnection(connection.ConnectionString))
					{
						try
						{
							con.Open();
						}
						catch (Exception exception)
						{
							throw new Oracle.OracleFinancialsException(Oracle.Properties.Resource.MSG_SQL_CONNECT_ERROR, exception, connection.ConnectionString);
						}
						OracleCommand cmd;
						try
						{
							cmd = con.CreateCommand();
							cmd.CommandText = string.Format(Oracle11Connector.GetQueryResource("segment.sql"));
							cmd.Parameters.Add(new OracleParameter("p_value_set", valueset));
							// Language is the upper-cased copy that SetParameter keeps.
							cmd.Parameters.Add(new OracleParameter("p_language", connection.Language));
						}
						catch (Exception exception)
						{
							throw new Oracle.OracleFinancialsException(Oracle.Properties.Resource.MSG_CREATE_COMMAND_ERROR, exception, connection.ConnectionString);
						}

						OracleDataReader rdr;
						try
						{
							rdr = cmd.ExecuteReader();
						}
						catch (Exception exception)
						{
							throw new Oracle.OracleFinancialsException(Oracle.Properties.Resource.MSG_EXECUTE_READER_ERROR, exception, cmd.CommandText);
						}

						while (rdr.Read())
						{
							Oracle11Segment Item = new Oracle11Segment();
							try
							{
								Item.ID = Convert.ToString(rdr["BalancingSegmentCode"]);
								Item.Description = Convert.ToString(rdr["BalancingSegmentDescription"]);
							}
							catch (Oracle.OracleFinancialsException)
							{
								throw;
							}
							catch (Exception exception)
							{
								throw new Oracle.OracleFinancialsException(Oracle.Properties.Resource.MSG_GET_FIELD_ERROR, exception, cmd.CommandText);
							}
							_list.Add(Item);
						}

						rdr.Dispose();
						cmd.Dispose();
					}
				}
				catch (OracleException exception)
				{
					throw new ConnectorException(exception.Message, exception);
				}
			}
		}
	}
}
