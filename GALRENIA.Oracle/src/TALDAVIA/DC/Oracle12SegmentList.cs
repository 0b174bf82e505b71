/*
 * A list parameter that refills itself with the balancing segments of the ledger chosen in the
 * connection's "ledger_id" parameter. Refresh acts only on an Oracle12Connection with a host name.
 * It takes that ledger's value set, clears the list, then runs the embedded "segment.sql" with the
 * value set and the connection's Language, adding one Oracle12Segment per row. Connect, command
 * and execute failures become OracleFinancialsException, and OracleExceptions reaching the outer
 * handler become ConnectorException.
 */
using System;
using System.Data.OracleClient;
using System.Linq;
using GALRENIA.Oracle;
using GALRENIA.Oracle.Properties;

namespace TALDAVIA.DC 
{
    internal class Oracle12SegmentList : ObjectList<Oracle12Segment>, IParameter
    {
        #region methodes
        /// <summary>
        /// For parameters that for instance need to retrieve the underlying list from the datasource by using a connection.
        /// </summary>
        /// <param name="arg"></param>
        void IParameter.Refresh(object arg)
        {
            // Check argument that an Oracle12Connection has been used...
            if (arg is Oracle12Connection) 
            {
                var connection = arg as Oracle12Connection;
                if (string.IsNullOrEmpty(connection.HostName))
                    return;

                // The ledger choice comes from the connection's own parameters, so it must be set
                // before this list is refreshed.
                var parameter = Parameter.Find(connection.Parameters, "ledger_id");
                // A missing or empty parameter, or one of another type, stops the refresh before
                // the list is cleared.
                if (parameter == null || parameter == Parameter.Empty || (!(parameter is Oracle12Ledger) && !(parameter is Oracle12LedgerList)))
                    throw new InvalidOperationException("SetOfBooksID not available.");

                // The parameter's Value must be an Oracle12Ledger; any other value fails here with
                // the list still untouched.
                string valueSet = ((Oracle12Ledger)parameter.Value).SegmentValueSet;

                // Clear current list...
                _list.Clear();

                try
                {
                    using (OracleConnection con = new OracleConnection(connection.ConnectionString))
                    {
                        try
                        {
                            con.Open();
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
                            cmd.CommandText = string.Format(Oracle12Connector.GetQueryResource("segment.sql"));

                            // The parameter names must match the placeholders in the embedded SQL.
                            // The language comes from the connection, already upper-cased by
                            // SetParameter.
                            cmd.Parameters.Add(new OracleParameter("p_value_set", valueSet));
                            cmd.Parameters.Add(new OracleParameter("p_language", connection.Language));
                        }
                        catch (Exception ex)
                        {
                            throw new OracleFinancialsException(Resource.MSG_CREATE_COMMAND_ERROR, ex, connection.ConnectionString);
                        }

                        OracleDataReader rdr;

                        try
                        {
                            // Every exception from execution is wrapped with the SQL text,
                            // OracleException included.
                            rdr = cmd.ExecuteReader();
                        }
                        catch (Exception ex)
                        {
                            throw new OracleFinancialsException(Resource.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                        }

                        while (rdr.Read())
                        {
                            var segment = new Oracle12Segment();

                            try
                            {
                                // Reads the same column names as BalancingSegmentInfos in
                                // Oracle12Connection.
                                segment.ID = Convert.ToString(rdr["BalancingSegmentCode"]);
                                segment.Description = Convert.ToString(rdr["BalancingSegmentDescription"]);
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
                            _list.Add(segment);
                        }
                    }
                }
                catch(OracleException ex)
                {
                    // Keeps Oracle's message and holds the original as the inner exception.
                    throw new ConnectorException(ex.Message, ex);
                }
            }
        }

        #endregion
    }
}
