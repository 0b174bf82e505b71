/*
 * Connector exception for this package; when it wraps a SqlException, ExceptionID becomes the SQL
 * error number, otherwise "Common".
 */
using System;
using System.Data.SqlClient;

namespace TALDAVIA.DC
{
    class AxaptaException : ConnectorException
    {
        public AxaptaException()
        {
        }

        /// <summary>
        /// Id and info are passed through, and no inner exception is set.
        /// </summary>
        public AxaptaException(string message, string id = null, string info = null)
            : base(message, null, id, info)
        {
        }

        public AxaptaException(string message, Exception innerException, string info = null)
            : base(message, innerException, null, info)
        {
            SqlException sqlException = innerException as SqlException;
            this.ExceptionID = (sqlException != null ? sqlException.Number.ToString() : "Common");
        }


    }


}
