/*
 * Wraps connector failures raised around the Oracle client calls. The constructor that takes an
 * inner exception derives ExceptionID from that exception.
 */
using System;
using System.Data.OracleClient;
using TALDAVIA.DC;

namespace GALRENIA.Oracle 
{
    /// <summary>
    /// Represents financials specific errors.
    /// </summary>
    public class OracleFinancialsException : ConnectorException
    {
        public OracleFinancialsException()
            : base()
        { }

        public OracleFinancialsException(string message, string id = null, string info = null) : base(message, null, id, info)
        { }

        public OracleFinancialsException(string message, Exception innerException, string info = null)
            : base(message, innerException, info: info)
        {
            var ex = innerException as OracleException;
            // An inner OracleException with Code 942 gives ID "942"; a null or any other inner
            // exception gives "Common".
            ExceptionID = ex == null ? "Common" : ex.Code.ToString();
        }
    }
}
