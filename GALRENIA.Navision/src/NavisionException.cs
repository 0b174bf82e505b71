using System;
using System.Data.SqlClient;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Exception class for Navision connector.
    /// </summary>
    internal class NavisionException : ConnectorException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public NavisionException() { }
        /// <summary>
        /// Initialize a new instance of NavisionException.
        /// </summary>
        /// <param name="message">Error massage.</param> 
        /// <param name="id">Exception ID.</param> 
        /// <param name="info">Exception information.</param>
        public NavisionException(string message, string id = null, string info = null)
            : base(message, null, id, info)
        { }
        /// <summary>
        /// Initialize a new instance of NavisionException.
        /// </summary>
        /// <param name="message">Error massage.</param>         
        /// <param name="innerException">Inner exception.</param>
        /// <param name="info">Exception information.</param>
        public NavisionException(string message, Exception innerException, string info = null)
            : base(message, innerException, null, info)
        {
            // Only a SqlException inner exception gives a numeric ID. Any other inner exception,
            // or null, gives "Common".
            SqlException sqlEx = innerException as SqlException;

            // The ID is the SQL Server error number as text, so callers can branch on the ID
            // instead of parsing the message.
            this.ExceptionID = (sqlEx != null) ? sqlEx.Number.ToString() : "Common";

        }
    }
}
