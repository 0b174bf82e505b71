/*
 * A list parameter that refills itself with ledgers read from the database when it is refreshed
 * with a connection. Refresh ignores arguments that are not an IConnection and returns early when
 * the host name is empty. Otherwise it clears the list, runs the embedded "ledger.sql" over a new
 * OracleConnection, and adds one Oracle12Ledger per row. OracleExceptions thrown while opening the
 * connection or creating the command reach an outer handler that turns known codes into readable
 * messages. Any failure leaves Refresh as a plain Exception.
 */
using System;
using System.Data.OracleClient;
using System.Linq;
using GALRENIA.Oracle;
using GALRENIA.Oracle.Properties;

namespace TALDAVIA.DC 
{
    internal class Oracle12LedgerList : ObjectList<Oracle12Ledger>, IParameter
    {
        /// <summary>
        /// For parameters that for instance need to retrieve the underlying list from the datasource by using a connection.
        /// </summary>
        /// <param name="arg"></param>
        void IParameter.Refresh(object arg)
        {
            // Check arguments that in our case should contain <c>IConnection</c>...

            if (arg is IConnection) {
                var connection = arg as IConnection;
                // Returning here leaves the current items in place.
                if (string.IsNullOrEmpty(connection.HostName))
                    return;

                // Clear list...
                _list.Clear();

                // The list is cleared before any database access, so a failure leaves it empty or
                // partly filled.
                try
                {
                    using (OracleConnection con = new OracleConnection(connection.ConnectionString))
                    {
                        // An OracleException passes through unchanged so the outer switch can read
                        // its Code; anything else is wrapped.
                        try
                        {
                            con.Open();
                        }
                        catch (OracleException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            throw new OracleFinancialsException(Resource.MSG_SQL_CONNECT_ERROR, ex, connection.ConnectionString);
                        }

                        OracleCommand cmd;

                        try
                        {
                            cmd = con.CreateCommand();
                            cmd.CommandTimeout = 1200;
                            // The resource query takes no bound parameters.
                            cmd.CommandText = string.Format(Oracle12Connector.GetQueryResource("ledger.sql"));
                        }
                        catch (OracleException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, ex, connection.ConnectionString);
                        }

                        OracleDataReader rdr;

                        try
                        {
                            // Here every exception is wrapped, OracleException included, so such
                            // errors reach only the generic handler at the end, which keeps their
                            // message.
                            rdr = cmd.ExecuteReader();
                        }
                        catch (Exception ex)
                        {
                            throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                        }

                        while (rdr.Read())
                        {
                            var ledger = new Oracle12Ledger();

                            try
                            {
                                // Maps aliased columns: LedgerAccountSegmentColumnName to
                                // AccountIDSegment, BalancingSegmentValueSet to SegmentValueSet,
                                // and BalancingSegmentColumnName to BalancingSegment.
                                ledger.ID = Convert.ToString(rdr["LedgerID"]);
                                ledger.Description = Convert.ToString(rdr["LedgerName"]);
                                ledger.AccountIDSegment = Convert.ToString(rdr["LedgerAccountSegmentColumnName"]);

                                ledger.SegmentValueSet = Convert.ToString(rdr["BalancingSegmentValueSet"]);
                                ledger.BalancingSegment = Convert.ToString(rdr["BalancingSegmentColumnName"]);
                            }
                            catch (OracleFinancialsException)
                            {
                                throw;
                            }
                            catch (Exception ex)
                            {
                                throw new OracleFinancialsException(Resource.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                            }

                            // Rows are appended in reader order; duplicates are not filtered.
                            _list.Add(ledger);
                        }
                        rdr.Dispose();
                        cmd.Dispose();
                    }
                }
                catch (OracleException ex)
                {
                    // Known codes get a fixed explanation, and the OracleException is kept as the
                    // inner exception.
                    switch (ex.Code)
                    {
                        case 942:
                            // PadLeft pads to five digits, so 942 prints as "ORA-00942" and 1017
                            // as "ORA-01017".
                            throw new Exception(string.Format("Incorrect table prefix specified (ORA-{0}).", ex.Code.ToString().PadLeft(5, '0')), ex);
                        case 1017:
                            throw new Exception(string.Format("Invalid username or password; logon denied (ORA-{0}).", ex.Code.ToString().PadLeft(5, '0')), ex);
                        case 12170:
                            // Five-digit codes are printed without padding, e.g. "ORA-12170".
                            throw new Exception(string.Format("Connect time-out occurred (ORA-{0}).", ex.Code), ex);
                        case 12514:
                            throw new Exception(string.Format("The combination of service name and port number is incorrect (ORA-{0}).", ex.Code), ex);
                        case 12538:
                            throw new Exception(string.Format("Invalid protocol specified (ORA-{0}).", ex.Code), ex);
                        case 12541:
                            throw new Exception(string.Format("Incorrect port number specified (ORA-{0}).", ex.Code), ex);
                        case 12545:
                            throw new Exception(string.Format("Target server name or IP address does not exist (ORA-{0}).", ex.Code), ex);
                        default:
                            // Unknown codes keep Oracle's own message.
                            throw new Exception(ex.Message, ex);
                    }
                }
                catch (Exception ex)
                {
                    // Only messages that begin with "SQL0204" get the fixed text; all others keep
                    // their message and are wrapped as a plain Exception.
                    if (ex.Message.IndexOf("SQL0204") == 0)
                        throw new Exception("The library file couldn't be found.", ex);
                    else
                        throw new Exception(ex.Message, ex);
                }
            }
        }
    }
}
