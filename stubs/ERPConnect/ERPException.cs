// Stands in for ERPConnect.ERPException of the commercial ERPConnect library (SAP RFC for .NET),
// which no registry serves: the error of a logon, a licence check or a table read.
using System;

namespace ERPConnect
{
    public class ERPException : Exception
    {
        public ERPException(string message) : base(message)
        {
        }

        public ERPException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
