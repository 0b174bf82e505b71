using System;
using System.Data.SqlClient;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Database operations with exception handling.
    /// </summary>
    public static class NavisionDatabaseOperations
    {
        /// <summary>
        /// Open SQL connection with exception handling.
        /// </summary>
        /// <param name="con">SQL connection.</param>
        public static void Open(SqlConnection con)
        {
            // Any failure from Open is rethrown as a NavisionException with the connection string
            // in its message and as info. A SqlException inner exception makes its error number the exception ID.
            try
            {
                con.Open();
            }
            catch (Exception ex)
            {
                throw new NavisionException(
                    string.Format(GALRENIA.Navision.Properties.Resources.MSG_SQL_CONNECT_ERROR, con.ConnectionString),
                    ex,
                    con.ConnectionString);
            }
        }

        /// <summary>
        /// Create SQL command with exception handling.
        /// </summary>
        /// <param name="con">SQL connection.</param>
        /// <returns>SQL command.</returns>
        public static SqlCommand CreateCommand(SqlConnection con)
        {
            // A failure here is wrapped the same way as in Open, again carrying the connection
            // string as info.
            try
            {
                return con.CreateCommand();
            }
            catch (Exception ex)
            {
                throw new NavisionException(
                    GALRENIA.Navision.Properties.Resources.MSG_CREATE_COMMAND_ERROR,
                    ex,
                    con.ConnectionString);
            }
        }

        /// <summary>
        /// Execute reader (SELECT) with exception handling.
        /// </summary>
        /// <param name="cmd">SQL command.</param>
        /// <returns>SQL reader.</returns>
        public static SqlDataReader ExecuteReader(SqlCommand cmd)
        {
            // Failures carry the command text as info, so the exception shows which query failed.
            // The caller owns the returned reader and must dispose it.
            try
            {
                return cmd.ExecuteReader();
            }
            catch (Exception ex)
            {
                throw new NavisionException(
                    GALRENIA.Navision.Properties.Resources.MSG_EXECUTE_READER_ERROR,
                    ex,
                    cmd.CommandText);
            }
        }
    }
}
