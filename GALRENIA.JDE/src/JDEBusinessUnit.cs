/*
 * Loads the business units of the selected company into a parameter list. Refresh reads the
 * connection's "company" parameter, formats businessunit.sql with the table prefix and company ID,
 * and adds one JDEBusinessUnit per returned row. Each failing stage is wrapped in a
 * JDEdwardsException with its own message.
 */
namespace TALDAVIA.DC
{
    using System.Globalization;
    using GALRENIA.JDE.Properties;

    /// <summary>
    /// This class represents a JD Edwards business unit.
    /// </summary>
    public class JDEBusinessUnit
    {
        public string ID { get; set; }
        public string Description { get; set; }

        /// <summary>
        /// Returns only the ID, so wherever a unit is shown as text its description does not
        /// appear.
        /// </summary>
        public override string ToString()
        {
            return this.ID;
        }
    }

    public class JDEBusinessUnitList : ObjectList<JDEBusinessUnit>, IParameter
    {
        string _savedId;

        /// <summary>
        /// Does nothing unless arg is a JDEConnection whose "company" parameter holds a
        /// JDECompanyProxy; in every other case the existing list is kept as it is.
        /// </summary>
        void IParameter.Refresh(object arg)
        {
            JDEConnection conn = arg as JDEConnection;

            if (conn == null) return;

            IParameter companyParam = conn.GetParameter("company");

            if (companyParam == null || companyParam.Value == null) return;

            JDECompanyProxy company = companyParam.Value as JDECompanyProxy;

            if (company == null) return;

            // The list is emptied before connecting, so an exception from here on leaves it empty
            // or holding only the rows read before the failure.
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
                    // CommandTimeout is in seconds, so the query may run for up to 20 minutes.
                    dbCommand.CommandTimeout = 1200;

                    // Placeholder {0} receives the table prefix and {1} the company ID;
                    // InvariantCulture keeps the formatting independent of the machine's locale.
                    string sSQL = string.Format(System.Globalization.CultureInfo.InvariantCulture, QueryResourceReader.GetQueryResource(conn.Connector, "businessunit.sql"), conn.TablePrefix, company.ID);

                    dbCommand.CommandText = sSQL;
                }
                catch (JDEdwardsException) { throw; }
                catch (System.Exception ex)
                {
                    // The clause before this one rethrows a JDEdwardsException from the block
                    // unchanged; only other exceptions are wrapped as command errors.
                    throw new JDEdwardsException(Resources.MSG_CREATE_COMMAND_ERROR, ex, conn.ConnectionString);
                }

                System.Data.Common.DbDataReader dbReader;
                try
                {
                    dbReader = dbCommand.ExecuteReader();
                }
                catch (System.Exception ex)
                {
                    throw new JDEdwardsException(Resources.MSG_EXECUTE_READER_ERROR, ex, dbCommand.CommandText);
                }

                while (dbReader.Read())
                {
                    try
                    {
                        // Both columns are trimmed, and a DBNull value converts to an empty string
                        // rather than failing.
                        string sId = System.Convert.ToString(dbReader["ID"]).Trim();
                        string sName = System.Convert.ToString(dbReader["Name"]).Trim();
                        _list.Add(new JDEBusinessUnit() { ID = sId, Description = sName });
                    }
                    catch (JDEdwardsException) { throw; }
                    catch (System.Exception ex)
                    {
                        throw new JDEdwardsException(Resources.MSG_GET_FIELD_ERROR, ex, dbCommand.CommandText);
                    }
                }

                // Reader and command are disposed here; the connection is disposed by the
                // enclosing using block.
                dbReader.Dispose();
                dbCommand.Dispose();
            }
        }
    }
}
