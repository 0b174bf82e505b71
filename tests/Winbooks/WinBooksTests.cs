using System;
using System.IO;
using System.Linq;
using GALRENIA.Winbooks;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.Winbooks
{
    public class WinBooksTests
    {
        [Fact]
        public void CompanyListStopsAtTheMissingOleDbProvider()
        {
            // The Visual FoxPro OLE DB provider is Windows-only: listing the companies of a data
            // folder ends at the provider check with the connector's own message.
            var connector = new WinBooksConnector();
            var parameters = connector.Parameters.ToList();
            Parameter.Find(parameters, "datamap").Value = Path.GetTempPath();
            IConnection connection = connector.Connect(parameters);
            IParameter companies = Parameter.Find(parameters, "company");
            Exception error = Assert.ThrowsAny<Exception>(() => companies.Refresh(connection));
            Assert.StartsWith("Microsoft OLE DB Provider for Visual FoxPro not found.", error.Message);

            // The language is a list: the program's combo box stores the chosen index, and the
            // selection the reader gets reads the chosen language.
            IParameter language = Parameter.Find(parameters, "language");
            Assert.Equal("Nld", Parameter.Find(connector.Select(parameters).Parameters, "language").ValueString);
            language.Value = 1;
            Assert.Equal("Fra", Parameter.Find(connector.Select(parameters).Parameters, "language").ValueString);
        }
    }
}
