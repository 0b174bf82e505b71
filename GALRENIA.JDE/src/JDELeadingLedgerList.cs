/*
 * Loads the ledgers offered for the leading-ledger parameter from LeadingLedger.sql, formatted
 * with the table prefix. It stores one JDELeadingLedger per row, with ID and Name trimmed.
 */
namespace TALDAVIA.DC
{
    using System.Globalization;
    using GALRENIA.JDE.Properties;

    public class JDELeadingLedger
    {
        public string ID { get; set; }

        public string Description { get; set; }
        /// <summary>
        /// Returns only the ID, so the description is not part of the text shown for a ledger.
        /// </summary>
        public override string ToString()
        {
            return this.ID;
        }
    }

    public class JDELeadingLedgerList : ObjectList<JDELeadingLedger>, IParameter
    {
        void IParameter.Refresh(object arg)
        {
            // Once any row has been loaded, later calls return at once, so the list keeps its
            // first result even if a different connection is passed.
            if (_list.Count > 0) return;

            JDEConnection conn = arg as JDEConnection;

            // An argument that is not a JDEConnection is ignored.
            if (conn == null) return;

            _list.Clear();

            using (System.Data.Common.DbConnection dbConn = DatabaseReader.ConnectionFactory(conn.Connector, conn.ConnectionString))
            {
                try
                {
                    dbConn.Open();
                }
                catch (System.Exception ex)
                {
                    throw new JDEdwardsException(Resources.MSG_SQL_CONNECT_ERROR, ex, conn.ConnectionString);
                }

                System.Data.Common.DbCommand dbCommand;
                try
                {
                    dbCommand = dbConn.CreateCommand();
                    // CommandTimeout is in seconds, which allows 20 minutes.
                    dbCommand.CommandTimeout = 1200;
                    string sSQL = string.Format(System.Globalization.CultureInfo.InvariantCulture, QueryResourceReader.GetQueryResource(conn.Connector, "LeadingLedger.sql"), conn.TablePrefix);

                    dbCommand.CommandText = sSQL;
                }
                catch (JDEdwardsException) { throw; }
                catch (System.Exception ex)
                {
                    throw new JDEdwardsException(Resources.MSG_CREATE_COMMAND_ERROR, ex, conn.ConnectionString);
                }

                System.Data.Common.DbDataReader dbReader;
                try
                {
                    dbReader = dbCommand.ExecuteReader();
                }
                catch (System.Exception ex)
                {
                    // Errors here are wrapped with the command text, whereas connection and
                    // command-creation errors carry the connection string.
                    throw new JDEdwardsException(Resources.MSG_EXECUTE_READER_ERROR, ex, dbCommand.CommandText);
                }

                while (dbReader.Read())
                {
                    try
                    {
                        // Rows are added as they are read, so an exception partway through leaves
                        // the earlier rows in the list.
                        string sId = System.Convert.ToString(dbReader["ID"]).Trim();
                        string sName = System.Convert.ToString(dbReader["Name"]).Trim();
                        _list.Add(new JDELeadingLedger() { ID = sId, Description = sName });
                    }
                    catch (JDEdwardsException) { throw; }
                    catch (System.Exception ex)
                    {
                        throw new JDEdwardsException(Resources.MSG_GET_FIELD_ERROR, ex, dbCommand.CommandText);
                    }
                }

                // Disposing the connection is left to the using block.
                dbReader.Dispose();
                dbCommand.Dispose();
            }
        }
    }
}
