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
using DevExpress.XtraGrid.Views.Base;
using RENVAFEN.GUI;
using RENVAFEN.Tests.Wizard;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.Axapta
{
    /// <summary>
    /// The Dynamics AX 4/2009 and AX 2012 connectors on the SQL Server stand-in, over hand-made AX
    /// 2009 and AX 2012 R3 databases (ax2009.sql, ax2012.sql beside this source): from the
    /// program's start through the wizard to a CSV zip, and the connector's own checks.
    /// </summary>
    public class AxaptaTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "ax-" + Guid.NewGuid().ToString("N"));
        private readonly SqlServerStandIn.TdsServer _server = new SqlServerStandIn.TdsServer();

        public AxaptaTests()
        {
            Directory.CreateDirectory(_folder);
            Create("AX2009", "ax2009.sql");
            Create("AX2012", "ax2012.sql");
            _server.Start(0, _folder);
        }

        public void Dispose()
        {
            _server.Stop();
            Directory.Delete(_folder, true);
        }

        private void Create(string database, string script, [CallerFilePath] string source = "")
        {
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(_folder, database + ".db")))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = script == null ? "CREATE TABLE DATAAREA (ID nvarchar(4))" : File.ReadAllText(Path.Combine(Path.GetDirectoryName(source), script));
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// From the program's start: picks the connector, logs on to the database, takes the company
        /// in row <paramref name="row"/> of the company grid (whose ids it returns in
        /// <paramref name="companies"/>), the year 2023 and its periods with a typed AP/AR
        /// reference date, lets <paramref name="dimensions"/> fill the AX 2012 dimension page and
        /// writes a CSV zip.
        /// </summary>
        private ZipArchive Export(Func<IConnector, bool> connector, string database, int row, List<string> companies, Action<FormWizardBase> dimensions = null)
        {
            List<string> boxes = WizardTests.Run(() =>
            {
                var main = new global::RENVAFEN.RENVAFEN(Path.GetDirectoryName(typeof(global::RENVAFEN.RENVAFEN).Assembly.Location));
                FormWizardBase page = WizardTests.Start(main, connector);
                WizardTests.Find<Control>(page, "server").Text = "127.0.0.1," + _server.Port;
                WizardTests.Find<Control>(page, "database").Text = database;
                WizardTests.Find<CheckEdit>(page, "integratedsecurity").Checked = false;
                WizardTests.Find<Control>(page, "username").Text = "sa";
                WizardTests.Find<Control>(page, "password").Text = "secret";
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                GridControl grid = WizardTests.Find<GridControl>(page, "company");
                companies.AddRange(((IEnumerable)grid.DataSource).Cast<AxaptaCompanyProxy>().Select(c => c.ID));
                ((ColumnView)grid.MainView).FocusedRowHandle = row;
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                WizardTests.Find<SpinEdit>(page, "yearfirst").Value = 2023;
                // The reference date typed in full, key by key, then the field left: the first
                // digits of its year (2002 at "11/30/2") are no date to check yet.
                DateEdit dateapar = WizardTests.Find<DateEdit>(page, "dateapar");
                dateapar.Focus();
                string typed = new DateTime(2023, 11, 30).ToString("d");
                for (int length = 1; length <= typed.Length; length++)
                {
                    dateapar.Text = typed.Substring(0, length);
                }
                WizardTests.Find<SpinEdit>(page, "yearfirst").Focus();
                // Then text that is no date in any order (a 13th month): leaving puts back 30 November.
                dateapar.Focus();
                dateapar.Text = "31/13/2025";
                WizardTests.Find<SpinEdit>(page, "yearfirst").Focus();
                page.OnNextClick(page, EventArgs.Empty);
                Assert.Equal(new DateTime(2023, 11, 30), ((IParameter)dateapar.Tag).Value);

                page = WizardTests.Shown();
                if (dimensions != null)
                {
                    dimensions(page);
                    page.OnNextClick(page, EventArgs.Empty);
                    page = WizardTests.Shown();
                }
                Assert.Contains("+ : 10 records processed (in balance)", WizardTests.ExportCsv("export.zip", _folder));
            });
            Assert.Empty(boxes);
            return ZipFile.OpenRead(Path.Combine(_folder, "export.zip"));
        }

        /// <summary>The lines of an export file without the record and company ids.</summary>
        private static string[] Lines(ZipArchive zip, string name)
        {
            return WizardTests.Lines(zip, name).Skip(1).Select(line => string.Join("|", line.Split('|').Skip(2))).ToArray();
        }

        [Fact]
        public void Ax2009ConnectorExportsCompanyCeuFromTheProgramsStart()
        {
            var companies = new List<string>();
            using (ZipArchive zip = Export(c => c is AxaptaConnector, "AX2009", 0, companies))
            {
                // The virtual company is no company of its own.
                Assert.Equal(new[] { "ceu", "dat" }, companies);
                // The opening transactions as opening balance; the purchase lines alike summed; the
                // ledger journal or else the transaction type as journal; 2024 and company dat left out.
                Assert.Equal(new[]
                {
                    "0|1100|TALDAVIA|2023000|OB-1|2023-01-01|2023-01-01|Opening|1000.00|0.00|0.00||||||0||2023-01-01||||||||||",
                    "0|2000|TALDAVIA|2023000|OB-1|2023-01-01|2023-01-01|Opening|0.00|1000.00|0.00||||||0||2023-01-01||||||||||",
                    "0|1300|TALDAVIA_CAT_2|2023001|SI-1|2023-01-10|2023-01-10|Invoice INV-1|121.00|0.00|0.00|||C10||jdoe|0|INV-1|2023-01-09||||||||||",
                    "0|1800|TALDAVIA_CAT_2|2023001|SI-1|2023-01-10|2023-01-10|Invoice INV-1|0.00|21.00|0.00|||C10||jdoe|0|INV-1|2023-01-09||||||||||",
                    "0|8000|TALDAVIA_CAT_2|2023001|SI-1|2023-01-10|2023-01-10|Invoice INV-1|0.00|100.00|0.00|||C10||jdoe|0|INV-1|2023-01-09|SALES|CC1||||||||",
                    "0|1600|TALDAVIA_CAT_3|2023002|PI-1|2023-02-05|2023-02-05|Invoice VINV-77|0.00|60.50|0.00||||V20|jdoe|0|VINV-77|2023-02-03||||||||||",
                    "0|1810|TALDAVIA_CAT_3|2023002|PI-1|2023-02-05|2023-02-05|Invoice VINV-77|10.50|0.00|0.00||||V20|jdoe|0|VINV-77|2023-02-03||||||||||",
                    "0|4000|TALDAVIA_CAT_3|2023002|PI-1|2023-02-05|2023-02-05|Invoice VINV-77|50.00|0.00|0.00||||V20|jdoe|0|VINV-77|2023-02-03|ADMIN|||||||||",
                    "0|1100|Bank|2023002|PAY-1|2023-02-20|2023-02-20|Payment INV-1|100.00|0.00|0.00|||C10||jdoe|0||2023-02-20||||||||||",
                    "0|1300|Bank|2023002|PAY-1|2023-02-20|2023-02-20|Payment INV-1|0.00|100.00|0.00|||C10||jdoe|0||2023-02-20||||||||||",
                }, Lines(zip, "export_journalentries.txt"));
                Assert.Equal(new[] { "TALDAVIA|Opening balance|Miscellaneous|", "Bank|Bank journal|Bank|1100", "VendInv|Vendor invoices|Accountspayable|" },
                    Lines(zip, "export_journals.txt").Where(line => !line.StartsWith("TALDAVIA_CAT_")));
                Assert.Equal(new[] { "ADMIN|Administration", "SALES|Sales department" }, Lines(zip, "export_journalentrydimensions1.txt"));
                Assert.Equal(new[] { "CC1|Cost centre one" }, Lines(zip, "export_journalentrydimensions2.txt"));
                Assert.Equal(new[] { "HIGH|VAT high|21|1800|1810" }, Lines(zip, "export_taxcodes.txt"));
                Assert.Equal(new[] { "1100|Balance", "1300|Balance", "1600|Balance", "1800|Balance", "1810|Balance", "2000|Balance", "4000|ProfitAndLoss", "8000|ProfitAndLoss" },
                    Lines(zip, "export_ledgeraccounts.txt").Select(line => line.Split('|')[0] + "|" + line.Split('|')[2]));
                Assert.Equal(new[] { "2023000", "2023001", "2023012", "2023013" }, Lines(zip, "export_periods.txt").Select(line => line.Split('|')[0]).Where((p, i) => i < 2 || i > 11));
                // Open at the end of the last period: 21 of the sales invoice (100 was paid in
                // February, the rest in 2024) and the purchase invoice.
                Assert.Equal(new[] { "C10|INV-1|2023-01-10|2023-02-09|121.00|21.00|Invoice INV-1|jdoe|2023001|EUR|121.00|21.00|0" }, Lines(zip, "export_ar.txt"));
                Assert.Equal(new[] { "V20|VINV-77|2023-02-05|2023-03-07|60.50|60.50|Invoice VINV-77|jdoe|2023002|EUR|60.50|60.50|0" }, Lines(zip, "export_ap.txt"));
                Assert.Equal(new[]
                {
                    "C10|TALDAVIA_CAT_2|2023001|INV-1|2023-01-10|2023-02-09|2023-01-10|Invoice INV-1|SI-1|100.00|21.00|0.00|121.00|jdoe|Normal|0",
                    "C10|Bank|2023002||2023-02-20|2023-02-20|2023-02-20|Payment INV-1|PAY-1|-100.00|0.00|0.00|-100.00|jdoe|Credit|0",
                }, Lines(zip, "export_debitorentries.txt"));
                Assert.Equal(new[] { "V20|TALDAVIA_CAT_3|2023002|VINV-77|2023-02-05|2023-03-07|2023-02-05|Invoice VINV-77|PI-1|-50.00|-10.50|0.00|-60.50|jdoe|Normal|0" },
                    Lines(zip, "export_creditorentries.txt"));
                Assert.Equal("C10|Customer Ten|Dam 1|1012 JS|Amsterdam|NL|020-1234567||info@c10.example|123456789|NL01BANK0123456789|N30|NL001234567B01", Lines(zip, "export_debitors.txt")[1]);
                Assert.Equal(new[] { "admin|Administrator", "jdoe|John Doe" }, Lines(zip, "export_users.txt"));
            }
        }

        [Fact]
        public void Ax2012ConnectorExportsCompanyUsmfWithItsDimensionFromTheProgramsStart()
        {
            var companies = new List<string>();
            var dimensions = new List<string>();
            using (ZipArchive zip = Export(c => c is Axapta2012Connector, "AX2012", 1, companies, page =>
            {
                // Each dimension lists "<not selected>", the two fixed ones and the system dimension
                // of the database, by name. Five are mapped, five left untouched, 5 between 4 and 6.
                GridControl first = WizardTests.Find<GridControl>(page, "Dimension1");
                dimensions.AddRange(first.Controls.OfType<DataGridView>().Single().Rows.Cast<DataGridViewRow>().Select(r => string.Join("|", r.Cells.Cast<DataGridViewCell>().Select(c => c.FormattedValue))));
                ((ColumnView)first.MainView).FocusedRowHandle = 3;
                ((ColumnView)WizardTests.Find<GridControl>(page, "Dimension2").MainView).FocusedRowHandle = 2;
                ((ColumnView)WizardTests.Find<GridControl>(page, "Dimension3").MainView).FocusedRowHandle = 1;
                ((ColumnView)WizardTests.Find<GridControl>(page, "Dimension4").MainView).FocusedRowHandle = 3;
                ((ColumnView)WizardTests.Find<GridControl>(page, "Dimension6").MainView).FocusedRowHandle = 2;
            }))
            {
                Assert.Equal(new[] { "dat", "usmf" }, companies);
                Assert.Equal(new[] { "<not selected>", "JournalCategory", "PostingType", "Department" }, dimensions);
                // Dimensions 1 and 4 the department of the ledger dimension, 2 and 6 the posting type,
                // 3 the journal category; the five untouched ones stay empty. The entry on another
                // posting layer and company dat's are left out.
                Assert.Equal(new[]
                {
                    "0|110100|TALDAVIA|2023000|OB-1|2023-01-01|2023-01-01|Opening|1000.00|0.00|0.00||||||0||2023-01-01||19|0|||19||||",
                    "0|300000|TALDAVIA|2023000|OB-1|2023-01-01|2023-01-01|Opening|0.00|1000.00|0.00||||||0||2023-01-01||19|0|||19||||",
                    "0|130100|TALDAVIA_CAT_2|2023001|SI-1|2023-01-10|2023-01-10|Invoice INV-1|121.00|0.00|0.00|||C10||jdoe|0|INV-1|2023-01-09||31|2|||31||||",
                    "0|401100|TALDAVIA_CAT_2|2023001|SI-1|2023-01-10|2023-01-10|Invoice INV-1|0.00|100.00|0.00|||C10||jdoe|0|INV-1|2023-01-09|SALES|51|2|SALES||51||||",
                    "0|222200|TALDAVIA_CAT_2|2023001|SI-1|2023-01-10|2023-01-10|Invoice INV-1|0.00|21.00|0.00|||C10||jdoe|0|INV-1|2023-01-09||4|2|||4||||",
                    "0|601100|TALDAVIA_CAT_3|2023002|PI-1|2023-02-05|2023-02-05|Invoice VINV-77|50.00|0.00|0.00||||V20|jdoe|0|VINV-77|2023-02-03|ADMIN|71|3|ADMIN||71||||",
                    "0|222300|TALDAVIA_CAT_3|2023002|PI-1|2023-02-05|2023-02-05|Invoice VINV-77|10.50|0.00|0.00||||V20|jdoe|0|VINV-77|2023-02-03||4|3|||4||||",
                    "0|200100|TALDAVIA_CAT_3|2023002|PI-1|2023-02-05|2023-02-05|Invoice VINV-77|0.00|60.50|0.00||||V20|jdoe|0|VINV-77|2023-02-03||41|3|||41||||",
                    "0|110100|Bank|2023002|PAY-1|2023-02-20|2023-02-20|Payment INV-1|100.00|0.00|0.00|||C10||jdoe|0||2023-02-20||14|15|||14||||",
                    "0|130100|Bank|2023002|PAY-1|2023-02-20|2023-02-20|Payment INV-1|0.00|100.00|0.00|||C10||jdoe|0||2023-02-20||31|15|||31||||",
                }, Lines(zip, "export_journalentries.txt"));
                Assert.Equal(new[] { "export_journalentrydimensions1.txt", "export_journalentrydimensions2.txt", "export_journalentrydimensions3.txt", "export_journalentrydimensions4.txt", "export_journalentrydimensions6.txt" },
                    zip.Entries.Select(entry => entry.Name).Where(name => name.StartsWith("export_journalentrydimensions")).OrderBy(name => name));
                Assert.Equal(Lines(zip, "export_journalentrydimensions1.txt"), Lines(zip, "export_journalentrydimensions4.txt"));
                Assert.Equal(new[] { "ADMIN|Administration", "SALES|Sales department" }, Lines(zip, "export_journalentrydimensions1.txt"));
                Assert.Contains("51|Sales order revenue", Lines(zip, "export_journalentrydimensions2.txt"));
                Assert.Equal(Lines(zip, "export_journalentrydimensions2.txt"), Lines(zip, "export_journalentrydimensions6.txt"));
                Assert.Equal(new[] { "TALDAVIA|Opening balance|Miscellaneous|", "Bank|Bank journal|Bank|110100", "GenJrn|General journal|Miscellaneous|" },
                    Lines(zip, "export_journals.txt").Where(line => !line.StartsWith("TALDAVIA_CAT_")));
                Assert.Equal(new[] { "HIGH|Sales tax high|21|222200|222300" }, Lines(zip, "export_taxcodes.txt"));
                Assert.Equal(new[] { "110100|Balance", "130100|Balance", "200100|Balance", "222200|Balance", "222300|Balance", "300000|Balance", "401100|ProfitAndLoss", "601100|ProfitAndLoss" },
                    Lines(zip, "export_ledgeraccounts.txt").Select(line => line.Split('|')[0] + "|" + line.Split('|')[2]));
                Assert.Equal(14, Lines(zip, "export_periods.txt").Length);
                Assert.Equal(new[] { "C10|INV-1|2023-01-10|2023-02-09|121.00|21.00|Invoice INV-1|jdoe|2023001|USD|121.00|21.00|0" }, Lines(zip, "export_ar.txt"));
                Assert.Equal(new[] { "V20|VINV-77|2023-02-05|2023-03-07|60.50|60.50|Invoice VINV-77|jdoe|2023002|USD|60.50|60.50|0" }, Lines(zip, "export_ap.txt"));
                Assert.Equal(2, Lines(zip, "export_debitorentries.txt").Length);
                Assert.Equal(new[] { "V20|TALDAVIA_CAT_3|2023002|VINV-77|2023-02-05|2023-03-07|2023-02-05|Invoice VINV-77|PI-1|-50.00|-10.50|0.00|-60.50|jdoe|Normal|0" },
                    Lines(zip, "export_creditorentries.txt"));
                // The party's address valid today, its primary phone and e-mail.
                Assert.Equal("C10|Customer Ten|Pike Street 10|98101|Seattle|USA|206-555-0100||info@c10.example|||N30|US-123", Lines(zip, "export_debitors.txt")[1]);
                Assert.Equal("V20|Vendor Twenty|Main Street 20|97201|Portland|USA|503-555-0200|503-555-0201||987654321||N14|US-987", Lines(zip, "export_creditors.txt")[1]);
                Assert.Equal(new[] { "admin|Administrator", "jdoe|John Doe" }, Lines(zip, "export_users.txt"));
            }
        }

        private void Refresh(IConnector connector, string database)
        {
            List<IParameter> parameters = connector.Parameters.ToList();
            Parameter.Find(parameters, "server").Value = "127.0.0.1," + _server.Port;
            Parameter.Find(parameters, "database").Value = database;
            Parameter.Find(parameters, "integratedsecurity").Value = false;
            Parameter.Find(parameters, "username").Value = "sa";
            IConnection connection = connector.Connect(parameters);
            Parameter.Find(parameters, "company").Refresh(connection);
        }

        [Fact]
        public void Ax2009ConnectorRefusesTheAx2012Database()
        {
            var e = Assert.ThrowsAny<ConnectorException>(() => Refresh(new AxaptaConnector(), "AX2012"));
            Assert.Equal("U heeft de verkeerde connector geselecteerd.\r\nDe door u geselecteerde database kan alleen gelezen worden met behulp van een nieuwere connector.", e.Message);
        }

        /// <summary>
        /// A database without AX's setup log has no build to read: the connector's message, with
        /// SQL Server's number for a missing object.
        /// </summary>
        [Fact]
        public void DatabaseWithoutSetupLogGivesTheVersionError()
        {
            Create("OTHER", null);
            var e = Assert.ThrowsAny<ConnectorException>(() => Refresh(new Axapta2012Connector(), "OTHER"));
            Assert.Equal("The build number of Microsoft Dynamics AX cannot be determinined in the selected database.", e.Message);
            Assert.Equal("208", e.ExceptionID);
        }
    }
}
