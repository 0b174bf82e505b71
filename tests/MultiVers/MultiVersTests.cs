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
            Environment.SetEnvironmentVariable("ODBCSYSINI", Source("../../stubs/odbc"));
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
            Parameter.Find(parameters, "yearfirst").Value = 2023;
            Parameter.Find(parameters, "dateapar").Value = new DateTime(2023, 3, 2);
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
                FormWizardBase page = main.Start();
                page.Show();
                ListBox connectors = WizardTests.Find<ListBox>(page, "_connectors");
                connectors.SelectedItem = connectors.Items.Cast<IConnector>().Single(c => c.Package == package);
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                Assert.Equal("Database", ((FormDataSourceParameters)page).GetParameterGroupName());
                if (package == "Multivers Online")
                {
                    WizardTests.Find<Control>(page, "svcuid").Text = "bakker";
                    WizardTests.Find<Control>(page, "svcpwd").Text = "geheim";
                }
                WizardTests.Find<Control>(page, "password").Text = "ODBC";
                page.OnNextClick(page, EventArgs.Empty);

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
                Assert.Equal(year.Text, main.Selection.General.YearPeriodFirst.Year.ToString());
                year.Text = "2023";
                WizardTests.Find<DevExpress.XtraEditors.DateEdit>(page, "dateapar").DateTime = new DateTime(2023, 12, 31);
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                ComboBox writer = WizardTests.Find<ComboBox>(page, "writer");
                writer.SelectedIndex = writer.Items.IndexOf("GALRENIA.CSV");
                WizardTests.Find<Control>(page, "filename").Text = "export.zip";
                WizardTests.Find<Control>(page, "pathname").Text = _folder;
                page.OnNextClick(page, EventArgs.Empty);
            });
            Assert.Contains("The value 2099 is not allowed for Financial year", Assert.Single(boxes));

            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(_folder, "export.zip")))
            {
                Assert.Equal(15, WizardTests.Lines(zip, "export_journalentries.txt").Length - 1);
                Assert.Contains(WizardTests.Lines(zip, "export_journalentries.txt"), line => line.Contains("|8000|VRK|2023001|23100001|2023-01-20|2023-01-20|Vlees januari|0.00|200.00|-42.00|H|21|"));
                Assert.Equal(new[] { "F23-002" }, WizardTests.Lines(zip, "export_ar.txt").Skip(1).Select(line => line.Split('|')[3]).ToArray());
                Assert.Contains(WizardTests.Lines(zip, "export_ap.txt"), line => line.Contains("|L001|I-7781|2023-02-15|2023-03-17|605.00|305.00|"));
            }
        }

        [Fact]
        public void ReaderKeepsTheSelectedYearAndTheItemsOpenOnTheReferenceDate()
        {
            IConnection connection;
            IParameter companies;
            List<IParameter> parameters = Connect(out connection, out companies);
            companies.Refresh(connection);
            companies.Value = ((BindingList<MultiVersCompanyProxy>)companies.Default).Single(c => c.ID == "7");
            ISelection selection = connection.Connector.Select(parameters);
            selection.Entities = connection.Connector.SupportedEntities;

            using (ICompanyReader reader = selection.Company.Import(selection, (p, c, m, e, b) => true))
            {
                Assert.Equal(LedgerAccountType.ProfitAndLoss, reader.ReadLedgerAccounts().Single(a => a.ID == "8000").Type);
                Assert.Equal(JournalType.Sales, reader.ReadJournals().Single(j => j.ID == "VRK").Type);
                Assert.Equal("1810", reader.ReadTaxCodes().Single().LedgerAccountReceivable);
                Assert.Equal("Zwolle", reader.ReadDebtors().Single().StreetAddress.City);
                Assert.Equal("L001", reader.ReadCreditors().Single().ID);

                // 2023 only, the opening balance (period 0) included; the cost centre and dossier
                // of a line are its dimensions.
                List<JournalEntry> entries = reader.ReadJournalEntries().ToList();
                Assert.Equal(15, entries.Count);
                Assert.Equal(2510m, entries.Sum(e => e.DebitAmount));
                Assert.Equal(2510m, entries.Sum(e => e.CreditAmount));
                JournalEntry sale = entries.First(e => e.LedgerAccountID == "8000");
                Assert.Equal(new[] { "Kostenplaats=KP10", "Dossier=D7" }, sale.Dimensions.Select(d => d.Description + "=" + d.Value).ToArray());

                List<DebtorEntry> debtorEntries = reader.ReadDebtorEntries().ToList();
                Assert.Equal(new[] { CreditorDebtorEntryType.Invoice, CreditorDebtorEntryType.Invoice, CreditorDebtorEntryType.Payment }, debtorEntries.Select(e => e.Type).ToArray());
                Assert.Equal(new[] { "242 42", "121 21", "-242 0" }, debtorEntries.Select(e => e.TotalAmount.ToString("0") + " " + e.VatAmount.ToString("0")).ToArray());
                Assert.Equal(new[] { CreditorDebtorEntryType.Invoice, CreditorDebtorEntryType.Payment }, reader.ReadCreditorEntries().Select(e => e.Type).ToArray());

                // On 2 March F23-001 is paid (1 March) and F23-002 open; the payment of I-7781
                // comes later (5 March).
                AccountReceivable receivable = reader.ReadAccountsReceivable().Single();
                Assert.Equal("F23-002 121 121 2023/2", receivable.InvoiceNumber + " " + receivable.InvoiceAmount.ToString("0") + " " + receivable.InvoiceOpenAmount.ToString("0") + " " + receivable.FinancialYear + "/" + receivable.FinancialPeriod);
                AccountPayable payable = reader.ReadAccountsPayable().Single();
                Assert.Equal("I-7781 605 605 105", payable.InvoiceNumber + " " + payable.InvoiceAmount.ToString("0") + " " + payable.InvoiceOpenAmount.ToString("0") + " " + payable.InvoiceVatAmount.ToString("0"));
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
