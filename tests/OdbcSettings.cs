using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit.Abstractions;
using Xunit.Sdk;

[assembly: Xunit.TestFramework("RENVAFEN.Tests.OdbcSettings", "RENVAFEN.Tests")]

namespace RENVAFEN.Tests
{
    /// <summary>
    /// unixODBC reads ODBCSYSINI once per process, at the first ODBC call of any test: point it at
    /// stubs/odbc before the first test runs, so that the driver names there (the MultiVers
    /// drivers among them) are known whatever test comes first.
    /// </summary>
    public class OdbcSettings : XunitTestFramework
    {
        public OdbcSettings(IMessageSink messageSink)
            : base(messageSink)
        {
            Environment.SetEnvironmentVariable("ODBCSYSINI", Folder());
        }

        private static string Folder([CallerFilePath] string source = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), "..", "stubs", "odbc"));
        }
    }
}
