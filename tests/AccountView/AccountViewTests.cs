using System;
using System.ComponentModel;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.AccountView
{
    /// <summary>
    /// The AccountView connector as the program joins it: found among the GALRENIA.*.dll, its
    /// parameters taken once into a list, Connect, the company list's Refresh, Select.
    /// </summary>
    public class AccountViewTests
    {
        private static AccountviewConnector Find()
        {
            string folder = Path.GetDirectoryName(typeof(AccountViewTests).Assembly.Location);
            return Connector.EnumerateConnectors(folder).OfType<AccountviewConnector>().Single();
        }

        [Fact]
        public void CompanyListOnAFolderWithoutSystemTablesGivesTheOdbcError()
        {
            // The Visual FoxPro ODBC driver is Windows-only: here the driver manager refuses the
            // connection, and its message comes back as a ConnectorException, which the program's
            // company page shows in its message box. The list stays empty.
            string folder = Path.Combine(Path.GetTempPath(), "acv-" + Guid.NewGuid().ToString("N"), "sys_vfp");
            Directory.CreateDirectory(folder);
            try
            {
                var connector = Find();
                var parameters = connector.Parameters.ToList();
                Parameter.Find(parameters, "filename").Value = Path.Combine(folder, "sys_vfp.dbc");
                IConnection connection = connector.Connect(parameters);
                IParameter companies = Parameter.Find(parameters, "company");
                var error = Assert.Throws<ConnectorException>(() => companies.Refresh(connection));
                var odbc = Assert.IsType<OdbcException>(error.InnerException);
                Assert.Equal(odbc.Message, error.Message);
                Assert.Contains("'Microsoft Visual FoxPro Driver'", error.Message);
                Assert.Empty((BindingList<AccountviewCompanyProxy>)companies.Default);

                // A company the connection opens names the two dimensions the reader fills, and
                // Select gives it the selected year, which the reader puts on every entry.
                ICompany company = connection.Open("ADM1");
                Assert.Equal(new[] { "Kostenplaats", "Kostensoort" }, company.DimensionNames);
                companies.Value = new AccountviewCompanyProxy(company);
                Parameter.Find(parameters, "yearfirst").Value = 2021;
                ISelection selection = connector.Select(parameters);
                Assert.Same(company, selection.Company);
                Assert.Equal(2021, selection.Company.ActualFinancialYear);
                Assert.IsType<AccountviewCompanyReader>(selection.Company.Import(selection, null));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(folder), true);
            }
        }
    }
}
