using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using RENVAFEN.GUI;
using RENVAFEN.Tests.Wizard;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.MultiVers
{
    /// <summary>
    /// Runs the MultiVers and MultiVers Online connectors over ODBC as the program joins them: their
    /// drivers are the SQLite ODBC driver of stubs/odbc, which opens the database named in the
    /// connection string as a file of the working folder. The folder holds a hand-made MVLMAIN
    /// with two administrations and the database of the second, MVL00002 (administration.sql).
    /// </summary>
    public class MultiVersTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "multivers-" + Guid.NewGuid().ToString("N"));
        private readonly string _workingFolder = Environment.CurrentDirectory;

        private static string Source(string name, [CallerFilePath] string source = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), name));
        }

        public MultiVersTests()
        {
            Directory.CreateDirectory(_folder);
            Execute("MVLMAIN",
                "CREATE TABLE ADMINISTRATIES (ADMINNR INTEGER, ADMINISTRATIE VARCHAR(10), OMSCHRIJVING VARCHAR(40), DBNAME VARCHAR(10), DBONLINE CHAR(1), PREFIX VARCHAR(3))",
                "INSERT INTO ADMINISTRATIES VALUES (7, 'MVL00002', 'Slagerij Zuid', 'MVL00002', 'W', 'MVL')",
                "INSERT INTO ADMINISTRATIES VALUES (3, 'MVL00001', 'Bakkerij Noord', 'MVL00001', 'O', 'MVL')");
            Execute("MVL00002", File.ReadAllText(Source("administration.sql")).Split(new[] { ";\n" }, StringSplitOptions.RemoveEmptyEntries));
            Environment.CurrentDirectory = _folder;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = _workingFolder;
            Directory.Delete(_folder, true);
        }

        private void Execute(string database, params string[] statements)
        {
            using (var connection = new OdbcConnection("Driver=Multivers for Windows (*.dbs);Database=" + Path.Combine(_folder, database)))
            {
                connection.Open();
                foreach (string statement in statements)
                {
                    using (OdbcCommand command = connection.CreateCommand())
                    {
                        command.CommandText = statement;
                        command.ExecuteNonQuery();
                    }
                }
            }
        }

        private static List<IParameter> Connect(out IConnection connection, out IParameter companies)
        {
            // The program finds the connector among the GALRENIA.*.dll beside it.
            string folder = Path.GetDirectoryName(typeof(MultiVersTests).Assembly.Location);
            IConnector connector = Connector.EnumerateConnectors(folder).OfType<MultiVersConnector>().Single();
            List<IParameter> parameters = connector.Parameters.ToList();
            Parameter.Find(parameters, "password").Value = "ODBC";
            connection = connector.Connect(parameters);
            companies = Parameter.Find(parameters, "company");
            return parameters;
        }

        /// <summary>
        /// From the program's start: the connector chosen, its database page filled in, the
        /// second administration taken from the list (twice, going back to its page), a year above
        /// the range typed and clamped, then year 2023, the export written to a CSV zip.
        /// </summary>
        [Theory]
        [InlineData("Multivers")]
        [InlineData("Multivers Online")]
        public void ProgramExportsTheChosenAdministrationToACsvZip(string package)
        {
            List<string> boxes = WizardTests.Run(() =>
            {
                var main = new global::RENVAFEN.RENVAFEN(Path.GetDirectoryName(typeof(global::RENVAFEN.RENVAFEN).Assembly.Location));
                FormWizardBase page = WizardTests.Start(main, c => c.Package == package);
                Assert.Equal("Database", ((FormDataSourceParameters)page).GetParameterGroupName());
                if (package == "Multivers Online")
                {
                    WizardTests.Find<Control>(page, "svcuid").Text = "bakker";
                    WizardTests.Find<Control>(page, "svcpwd").Text = "geheim";
                }
                WizardTests.Find<Control>(page, "password").Text = "wachtwoord";
                page.OnNextClick(page, EventArgs.Empty);
                // The connection takes the entered password and, online, the service settings.
                Assert.Contains(package == "Multivers" ? "Uid=ODBC;Pwd=wachtwoord;" : "SVCURL=https://odbc.multivers.nl;SVCUID=bakker;SVCPWD=geheim;Database=MVLMAIN;ODBCPWD=wachtwoord;", main.Connection.ConnectionString);

                page = WizardTests.Shown();
                Assert.Equal("Company", ((FormDataSourceParameters)page).GetParameterGroupName());
                GridControl grid = WizardTests.Find<GridControl>(page, "company");
                Assert.Equal(new[] { "3 Bakkerij Noord", "7 Slagerij Zuid" }, ((IEnumerable<MultiVersCompanyProxy>)grid.DataSource).Select(c => c.ID + " " + c.Description).ToArray());
                ((ColumnView)grid.MainView).FocusedRowHandle = 1;
                page.OnNextClick(page, EventArgs.Empty);
                Assert.Equal("7", main.Company.ID);
                page = WizardTests.Shown();
                page.OnPreviousClick(page, EventArgs.Empty);
                page = WizardTests.Shown();
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                Control year = WizardTests.Find<Control>(page, "yearfirst");
                year.Text = "2099";
                // Clamped, as the selection takes it; the reference date typed after it stays.
                Assert.Equal(year.Text, main.Selection.General.YearPeriodFirst.Year.ToString());
                year.Text = "2023";
                WizardTests.Find<DevExpress.XtraEditors.DateEdit>(page, "dateapar").DateTime = new DateTime(2023, 3, 2);
                page.OnNextClick(page, EventArgs.Empty);

                WizardTests.ExportCsv("export.zip", _folder);
            });
            Assert.Contains("The value 2099 is not allowed for Financial year", Assert.Single(boxes));

            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(_folder, "export.zip")))
            {
                Assert.Equal(15, WizardTests.Lines(zip, "export_journalentries.txt").Length - 1);
                // The cost centre and dossier of a line are its dimensions.
                Assert.Contains(WizardTests.Lines(zip, "export_journalentries.txt"), line => line.Contains("|8000|VRK|2023001|23100001|2023-01-20|2023-01-20|Vlees januari|0.00|200.00|-42.00|H|21|||JAN|0|F23-001|2023-01-20|KP10|D7|"));
                Assert.Contains("|0|H|Hoog tarief|21|1800|1810", WizardTests.Lines(zip, "export_taxcodes.txt")[1]);
                Assert.Contains("|0|K001|Hotel De Kroon|Markt 1|8011 AA|Zwolle|", WizardTests.Lines(zip, "export_debitors.txt")[1]);
                Assert.Contains("|0|L001|Molen De Hoop|", WizardTests.Lines(zip, "export_creditors.txt")[1]);
                Assert.Equal(new[] { "200.00|42.00|242.00|Normal", "100.00|21.00|121.00|Normal", "-242.00|0.00|-242.00|Credit" },
                    WizardTests.Lines(zip, "export_debitorentries.txt").Skip(1).Select(line => WizardTests.Fields(line, 11, 12, 14, 16)).ToArray());
                // On 2 March F23-001 is paid (1 March) and F23-002 open; the payment of I-7781
                // comes later (5 March).
                Assert.Equal(new[] { "F23-002" }, WizardTests.Lines(zip, "export_ar.txt").Skip(1).Select(line => line.Split('|')[3]).ToArray());
                Assert.Contains(WizardTests.Lines(zip, "export_ap.txt"), line => line.Contains("|L001|I-7781|2023-02-15|2023-03-17|605.00|605.00|"));
            }
        }

        [Fact]
        public void AdministrationListWithoutOnlineAdministrationsIsEmpty()
        {
            IConnection connection;
            IParameter companies;
            Connect(out connection, out companies);
            companies.Refresh(connection);
            Assert.Equal(2, ((BindingList<MultiVersCompanyProxy>)companies.Default).Count);

            Execute("MVLMAIN", "UPDATE ADMINISTRATIES SET DBONLINE = 'N'");
            companies.Refresh(connection);
            Assert.Empty((BindingList<MultiVersCompanyProxy>)companies.Default);
        }
    }
}
