using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using RENVAFEN.GUI;
using RENVAFEN.Tests.Wizard;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.SOLROREL
{
    /// <summary>
    /// Runs the SOLROREL connectors from the program's start on a hand-made library (solrorel.sql
    /// beside this source): the NKF budget through the Oracle connector on the Oracle client stand-in,
    /// the KAM budget through the DB2 connector on the DB2 client stand-in; both read one SQLite file,
    /// SOLDB.db, as Oracle service and as DB2 database.
    /// </summary>
    public class SOLRORELTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "solrorel-" + Guid.NewGuid().ToString("N"));

        public SOLRORELTests()
        {
            Directory.CreateDirectory(_folder);
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(_folder, "SOLDB.db")))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(Source("solrorel.sql"));
                    command.ExecuteNonQuery();
                }
            }
            Environment.SetEnvironmentVariable("ORACLE_STANDIN_DATA", _folder);
            Environment.SetEnvironmentVariable("DB2_STANDIN_DATA", _folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ORACLE_STANDIN_DATA", null);
            Environment.SetEnvironmentVariable("DB2_STANDIN_DATA", null);
            Directory.Delete(_folder, true);
        }

        private static string Source(string name, [CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), name);
        }

        /// <summary>
        /// The wizard from the first page: the connector, its connection page (filled by the caller), the
        /// year 2023, the first client, the company in the given grid row, the entities, the reference
        /// date 31-12-2023, whatever pages the company's budget type shows, and a CSV zip.
        /// </summary>
        private List<string> Export(Func<IConnector, bool> connector, Action<FormWizardBase> connection, int companyRow, List<string> groups, List<string> messages)
        {
            return WizardTests.Run(() =>
            {
                var main = new global::RENVAFEN.RENVAFEN(Path.GetDirectoryName(typeof(global::RENVAFEN.RENVAFEN).Assembly.Location));
                FormWizardBase page = WizardTests.Start(main, connector);
                connection(page);
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                WizardTests.Find<SpinEdit>(page, "yearfirst").Value = 2023;
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                Assert.Equal(new[] { "100", "900" }, ((IEnumerable)WizardTests.Find<GridControl>(page, "client").DataSource).Cast<object>().Select(c => c.ToString()).ToArray());
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                GridControl companies = WizardTests.Find<GridControl>(page, "company");
                Assert.Equal(new[] { "Kernhaushalt [100]", "Friedhofskasse [100]" }, ((IEnumerable)companies.DataSource).Cast<SOLRORELCompanyProxy>().Select(c => c.Description).ToArray());
                ((GridView)companies.MainView).FocusedRowHandle = companyRow;
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                Assert.IsType<FormEntity>(page);
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                while (page is FormDataSourceParameters)
                {
                    groups.Add(((FormDataSourceParameters)page).GetParameterGroupName());
                    if (groups.Count == 1)
                        WizardTests.Find<DateEdit>(page, "dateapar").DateTime = new DateTime(2023, 12, 31);
                    page.OnNextClick(page, EventArgs.Empty);
                    page = WizardTests.Shown();
                }

                messages.AddRange(WizardTests.ExportCsv("export.zip", _folder));
            });
        }

        private string[] Lines(string name)
        {
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(_folder, "export.zip")))
                return WizardTests.Lines(zip, name);
        }

        /// <summary>
        /// NKF: each booking is a debit and a credit entry, its VAT on the side VatDC names, its product
        /// and order on the side they are booked; entries of an open item are numbered by cash year and
        /// item, others by their own number; the opening balance is reconstructed from 2022.
        /// </summary>
        [Fact]
        public void OracleConnectorExportsTheNkfBudget()
        {
            var groups = new List<string>();
            var messages = new List<string>();
            List<string> boxes = Export(c => c is SOLRORELConnectorOracle, page =>
            {
                WizardTests.Find<Control>(page, "server").Text = "127.0.0.1";
                WizardTests.Find<Control>(page, "protocol").Text = "TCP";
                WizardTests.Find<SpinEdit>(page, "port").Value = 1521;
                WizardTests.Find<Control>(page, "servicename").Text = "SOLDB";
                WizardTests.Find<Control>(page, "username").Text = "solrorel";
                WizardTests.Find<Control>(page, "tableprefix").Text = "SOLROREL";
            }, 0, groups, messages);
            Assert.Empty(boxes);
            Assert.Equal(new[] { "Date selection", "Import openingbalance" }, groups);
            Assert.Contains("+ : 10 records processed (in balance)", messages);

            string[] entries = Lines("export_journalentries.txt");
            Assert.Contains("|0910|TALDAVIA|2023000||2023-01-01|2023-01-01|Reconstructed opening balance (2023)|500.00|0.00|", entries[1]);
            Assert.Contains("|2010|TALDAVIA|2023000||2023-01-01|2023-01-01|Reconstructed opening balance (2023)|0.00|500.00|", entries[2]);
            Assert.Contains("|1610|OP|2023003|2023-SO01-000123|2023-03-16|2023-03-14|Gebuehrenbescheid|119.00|0.00|0.00|||D1001||MEIER|0|R-1|2023-03-14|||SO01|10 SO 01 000123 01 1|00012301|", entries[3]);
            Assert.Contains("|4320|OP|2023003|2023-SO01-000123|2023-03-16|2023-03-01|Gebuehrenbescheid|0.00|119.00|19.00|19||D1001||MEIER|0|R-1|2023-03-01|11101|A4711|SO01|", entries[4]);
            Assert.Contains("|5210|OP|2023005|2023-AO02-000124|2023-05-10|2023-05-08|Rechnung Bau|238.00|0.00|0.00||||K2001|SCHULZ|", entries[7]);
            Assert.Contains("|0910|FI|2023006|5|2023-06-01|2023-06-01|Umbuchung|0.00|50.00|", entries[10]);
            Assert.Contains("|0|D1001|000123|2023-03-14|2023-04-14|119.00|19.00|Gebuehrenbescheid|MEIER|2023003|EUR|", Lines("export_ar.txt")[1]);
            Assert.Contains("|0|K2001|000124|2023-05-08|2023-06-09|238.00|238.00|Rechnung Bau|SCHULZ|2023005|EUR|", Lines("export_ap.txt")[1]);
            Assert.Equal("Balance", Lines("export_ledgeraccounts.txt")[1].Split('|').Last());
        }

        /// <summary>
        /// KAM: one signed entry per booking, a cancellation ("J") reversing its amount on its side, and
        /// a closing entry on TALDAVIA that balances the year; creditors are the persons of the types
        /// the Relationship page names, kept in the budget that holds the client's persons.
        /// </summary>
        [Fact]
        public void DB2ConnectorExportsTheKamBudget()
        {
            var groups = new List<string>();
            var messages = new List<string>();
            List<string> boxes = Export(c => c is SOLRORELConnectorDB2, page =>
            {
                WizardTests.Find<Control>(page, "server").Text = "127.0.0.1";
                WizardTests.Find<Control>(page, "database").Text = "SOLDB";
                WizardTests.Find<SpinEdit>(page, "port").Value = 50000;
                WizardTests.Find<Control>(page, "username").Text = "db2inst1";
                WizardTests.Find<Control>(page, "tableprefix").Text = "SOLROREL";
            }, 1, groups, messages);
            Assert.Empty(boxes);
            Assert.Equal(new[] { "Date selection", "Relationship" }, groups);
            Assert.Contains("+ : 4 records processed (in balance)", messages);

            string[] entries = Lines("export_journalentries.txt");
            Assert.Equal(5, entries.Length);
            Assert.Contains("|1100|KA|2023002|7|2023-02-10|2023-02-09|Grabgebuehr|0.00|80.00|0.00|||D1001||MEIER|0|G-5|2023-02-09|7500|7500.1100|||KA01|20 KA 01 000200 01 1|000200|", entries[1]);
            Assert.Contains("|5200|KA|2023003|9|2023-03-06|2023-03-06|Storno Grabpflege|-50.00|0.00|0.00||||K2001|SCHULZ|", entries[3]);
            Assert.Contains("|TALDAVIA|TALDAVIA|2023999||2023-12-31|2023-12-31|TALDAVIA closing balance|0.00|170.00|", entries[4]);
            Assert.Contains("|0|K2001|000201|2023-03-03|2023-04-04|300.00|50.00|Grabpflege|SCHULZ|2023003|EUR|", Lines("export_ap.txt")[1]);
            Assert.Equal(new[] { "D1001" }, Lines("export_debitors.txt").Skip(1).Select(line => line.Split('|')[2]).ToArray());
        }

        /// <summary>The client list of a connection: the parameters as the connection page leaves them.</summary>
        private static IParameter Clients(IConnector connector, List<IParameter> parameters, string database, out IConnection connection)
        {
            Parameter.Find(parameters, "server").Value = "127.0.0.1";
            Parameter.Find(parameters, "database").Value = database;
            Parameter.Find(parameters, "tableprefix").Value = "SOLROREL";
            Parameter.Find(parameters, "yearfirst").Value = 2023;
            connection = connector.Connect(parameters);
            IParameter clients = Parameter.Find(parameters, "client");
            clients.Refresh(connection);
            return clients;
        }

        [Fact]
        public void ClientWithoutCompaniesListsNoCompaniesAttached()
        {
            var connector = Connector.EnumerateConnectors(Path.GetDirectoryName(typeof(SOLRORELTests).Assembly.Location)).OfType<SOLRORELConnectorDB2>().Single();
            List<IParameter> parameters = connector.Parameters.ToList();
            IConnection connection;
            IParameter clients = Clients(connector, parameters, "SOLDB", out connection);
            clients.Value = ((IEnumerable)clients.Default).Cast<SOLRORELClient>().Single(c => c.ID == "900");

            IParameter companies = Parameter.Find(parameters, "company");
            companies.Refresh(connection);
            SOLRORELCompanyProxy company = ((IEnumerable)companies.Default).Cast<SOLRORELCompanyProxy>().Single();
            Assert.Equal(new[] { " ", "No companies attached" }, new[] { company.ID, company.Description });
        }

        [Fact]
        public void DatabaseWithoutTheLibraryIsReported()
        {
            var connector = Connector.EnumerateConnectors(Path.GetDirectoryName(typeof(SOLRORELTests).Assembly.Location)).OfType<SOLRORELConnectorDB2>().Single();
            File.WriteAllBytes(Path.Combine(_folder, "EMPTY.db"), new byte[0]);
            IConnection unused;
            Exception error = Assert.Throws<Exception>(() => Clients(connector, connector.Parameters.ToList(), "EMPTY", out unused));
            Assert.Equal("The library file couldn't be found.", error.Message);
        }
    }
}
