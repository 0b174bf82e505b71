using System;
using System.Data.OracleClient;
using System.Data.SqlClient;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Custom <c>Connector</c> exception
    /// </summary>
    public class JDEdwardsException : ConnectorException
    {
        /// <summary>
		/// Exception 
        /// </summary>
        public JDEdwardsException()
            : base()
        {
        }

        /// <summary>
        /// Customer user exception class
        /// </summary>
        /// <param name="message">Message string</param>
        /// <param name="id">Optional exception ID, usually default SQL database error code</param>
        /// <param name="info">Optional information string</param>
        public JDEdwardsException(string message, string id = null, string info = null) : base(message, null, id, info)
        {
        }

        /// <summary>
        /// Customer user exception class
        /// </summary>
        /// <param name="message">Message string</param>
        /// <param name="innerException">Inner exception (default: null)</param>
        /// <param name="info">Optional information string</param>
        public JDEdwardsException(string message, Exception innerException, string info = null) : base(message, innerException, null, info)
        {
            // Only SQL Server and Oracle errors supply a numeric ID; ODBC (DB2) errors and
            // everything else are labelled "Common".
            SqlException sqlex = innerException as SqlException;
            OracleException oraex = innerException as OracleException;
            if (sqlex != null)
            {
                // The SQL Server error number replaces any ID, because this constructor passes
                // null as the id to the base class.
                ExceptionID = sqlex.Number.ToString();
            }
            else if (oraex != null)
            {
                ExceptionID = oraex.Code.ToString();
            }
            else
            {
                ExceptionID = "Common";
            }
        }
    }
}
