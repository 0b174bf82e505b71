using System;
using System.Text;
using TALDAVIA.DC;

namespace GALRENIA.SAP
{
    public class SAPException : ConnectorException
    {
        #region Constructors

        public SAPException()
        {
        }

        /// <summary>
        /// Without an inner exception the message is passed on unmodified.
        /// </summary>
        public SAPException(string message, string id = null, string info = null)
            : base(message, innerException: null , id: id, info: info)
        {
        }

        /// <summary>
        /// Here id must be given, unlike the other overload.
        /// </summary>
        public SAPException(string message, Exception innerException, string id, string info = null)
            : base(AddNewLineToMessage(message, innerException), innerException, id, info)
        {
        }

        /// <summary>
        /// When the message is not null or empty and the exception is an ERPConnect exception,
        /// the message of that exception is appended on a new line.
        /// </summary>
        private static string AddNewLineToMessage(string message, Exception exception)
        {
            // A null or empty message is returned unchanged, so the ERP text is dropped even when
            // an ERP exception is supplied.
            if (string.IsNullOrEmpty(message))
            {
                return message;
            }

            var modifiedMessage = new StringBuilder(message);
            if (exception is ERPConnect.ERPException erpException)
            {
                // Only ERPConnect exceptions add their text, after a CRLF; other inner exceptions
                // leave the message as given.
                modifiedMessage.AppendFormat("\r\n{0}", erpException.Message);
            }

            return modifiedMessage.ToString();
        }
        #endregion
    }
}
