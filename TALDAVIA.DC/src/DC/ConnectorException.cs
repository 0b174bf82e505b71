using System;

namespace TALDAVIA.DC
{
    /// <summary>
    /// The extra fields let callers report where a failure came from, with an optional identifier
    /// and detail.
    /// </summary>
    public class ConnectorException : Exception
    {
        private string _exceptionSource;

        public string ExceptionSource
        {
            get { return _exceptionSource; }
            protected set { _exceptionSource = value; }
        }

        public string ExceptionID { get; protected set; }

        public string ExceptionInfo { get; protected set; }

        public ConnectorException()
        {
        }

        public ConnectorException(string message) : base(message)
        {
        }

        public ConnectorException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }

        public ConnectorException(string message, Exception innerException, string id = null, string info = null) : base(message, innerException)
        {
            if (innerException != null)
            {
                // Takes the short type name and strips "Exception". SqlException gives "Sql",
                // while plain Exception stays as is. With no inner exception, ExceptionSource
                // stays null.
                string[] typestr = innerException.GetType().ToString().Split('.');
                _exceptionSource = typestr[typestr.Length - 1];
                _exceptionSource = _exceptionSource.Equals("Exception") ? _exceptionSource : _exceptionSource.Replace("Exception", string.Empty);
            }

            ExceptionID = id;
            ExceptionInfo = info;
        }
    }
}
