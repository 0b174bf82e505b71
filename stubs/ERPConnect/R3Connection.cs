// Stands in for ERPConnect.R3Connection of the commercial ERPConnect library (SAP RFC for .NET),
// which no registry serves: a logon to an SAP application server. Open checks the licence (LIC),
// which the stand-in always refuses, so no connection ever opens.
using System;

namespace ERPConnect
{
    public class R3Connection : IDisposable
    {
        private readonly string _language;
        private readonly string _client;

        public R3Connection(string host, int system, string user, string password, string language, string client)
        {
            _language = language ?? string.Empty;
            _client = client ?? string.Empty;
        }

        public string Client
        {
            get { return _client; }
        }

        public string Language
        {
            get { return _language; }
        }

        public string KernelRelease
        {
            get { return string.Empty; }
        }

        public string Codepage
        {
            get { return string.Empty; }
        }

        public bool IsUnicode
        {
            get { return false; }
        }

        public void Open()
        {
            LIC.Check();
        }

        public void Dispose()
        {
        }
    }
}
