using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using RENVAFEN.GUI;
using RENVAFEN.Tests.Wizard;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.SnelStart
{
    /// <summary>
    /// Two hand-made SnelStart administrations, Alpha and Beta, and a database Other without
    /// tblRelatie, behind the SQL Server stand-in.
    /// </summary>
    public sealed class SnelStartDatabases : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "renvafen-snelstart-" + Guid.NewGuid().ToString("N"));
        public readonly SqlServerStandIn.TdsServer Server = new SqlServerStandIn.TdsServer();

        public SnelStartDatabases()
        {
            Directory.CreateDirectory(Folder);
            Create("Alpha", @"
CREATE TABLE tblRelatie (fldRelatieID INT, fldRelatiecode INT, fldNaam NVARCHAR(50));
INSERT INTO tblRelatie VALUES (1, 0, 'Alpha Handel BV');");
            Create("Other", "CREATE TABLE tblKlant (fldNaam NVARCHAR(50)); INSERT INTO tblKlant VALUES ('Not an administration');");
            // Beta: a capital deposit in 2023; in 2024 sales invoice F24001 (paid in February),
            // purchase invoice L-77 and sales invoice F24002 (paid in part by another user).
            Create("Beta", @"
CREATE TABLE tblRelatie (fldRelatieID INT, fldRelatiecode INT, fldNaam NVARCHAR(50), fldAdres NVARCHAR(50), fldPostcode NVARCHAR(10),
  fldPlaats NVARCHAR(30), fldLand NVARCHAR(30), fldPostadres NVARCHAR(50), fldPostPostcode NVARCHAR(10), fldPostPlaats NVARCHAR(30),
  fldPostLand NVARCHAR(30), fldTelefoon NVARCHAR(20), fldFax NVARCHAR(20), fldEmail NVARCHAR(50), fldWebsite NVARCHAR(50),
  fldBtwNummer NVARCHAR(20), fldIban NVARCHAR(34), fldBetalingstermijn INT, fldKlant BIT, fldLeverancier BIT);
INSERT INTO tblRelatie (fldRelatieID, fldRelatiecode, fldNaam, fldPlaats, fldKlant, fldLeverancier) VALUES (1, 0, 'Beta Bouw BV', 'Zwolle', 0, 0);
INSERT INTO tblRelatie VALUES (2, 1001, 'Klant Een', 'Markt 1', '8011 AA', 'Zwolle', 'NL', 'Postbus 5', '8000 AA', 'Zwolle', 'NL',
  '038-1234567', NULL, 'info@klant.example', NULL, 'NL001234567B01', 'NL91ABNA0417164300', 30, 1, 0),
  (3, 2001, 'Leverancier Twee', 'Kade 7', '3011 BB', 'Rotterdam', 'NL', NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, NULL, 14, 0, 1);
CREATE TABLE tblGrootboek (fldGrootboekID INT, fldNummer INT, fldOmschrijving NVARCHAR(50), fldRekeningsoort INT, fldFunctie INT);
INSERT INTO tblGrootboek VALUES (1, 100, 'Kapitaal', 1, 0), (2, 1000, 'Bank', 1, 0), (3, 1300, 'Debiteuren', 1, 1), (4, 1500, 'Btw', 1, 0),
  (5, 1600, 'Crediteuren', 1, 2), (6, 4000, 'Kosten', 2, 0), (7, 8000, 'Omzet', 2, 0);
CREATE TABLE tblDagboek (fldDagboekID INT, fldCode NVARCHAR(10), fldOmschrijving NVARCHAR(50), fldSoort INT, fldGrootboekID INT);
INSERT INTO tblDagboek VALUES (1, 'BNK', 'Bank', 2, 2), (2, 'INK', 'Inkoop', 3, 5), (3, 'VRK', 'Verkoop', 4, 3), (4, 'MEM', 'Memoriaal', 5, NULL);
CREATE TABLE tblBtwTarief (fldBtwTariefID INT, fldCode NVARCHAR(5), fldOmschrijving NVARCHAR(50), fldPercentage DECIMAL(5,2),
  fldGrootboekAfdrachtID INT, fldGrootboekVoorbelastingID INT);
INSERT INTO tblBtwTarief VALUES (1, 'H', 'Btw hoog', 21, 4, 4);
CREATE TABLE tblKostenplaats (fldKostenplaatsID INT, fldNummer INT, fldOmschrijving NVARCHAR(50));
INSERT INTO tblKostenplaats VALUES (1, 10, 'Verkoop'), (2, 20, 'Kantoor');
CREATE TABLE tblGebruikersgroep (fldGebruikersgroepID INT, fldNaam NVARCHAR(50));
INSERT INTO tblGebruikersgroep VALUES (1, 'Beheerders'), (2, 'Boekhouders');
CREATE TABLE tblGebruiker (fldGebruikerID INT, fldNaam NVARCHAR(20), fldVolledigeNaam NVARCHAR(50), fldGebruikersgroepID INT);
INSERT INTO tblGebruiker VALUES (1, 'ANN', 'Ann Admin', 1), (2, 'BOB', 'Bob Boekhouder', 2), (3, 'CAR', 'Carla Kas', 2);
CREATE TABLE tblBoeking (fldBoekingID INT, fldDagboekID INT, fldBoekstuk NVARCHAR(10), fldDatum DATETIME, fldGrootboekID INT,
  fldOmschrijving NVARCHAR(50), fldDebet DECIMAL(18,2), fldCredit DECIMAL(18,2), fldBtwTariefID INT, fldBtwBedrag DECIMAL(18,2),
  fldRelatieID INT, fldFactuurnummer NVARCHAR(20), fldVervaldatum DATETIME, fldKostenplaatsID INT, fldGebruikerID INT, fldInvoerdatum DATETIME);
INSERT INTO tblBoeking VALUES
  (1, 4, 'M23-1', '2023-01-02 00:00:00', 2, 'Storting', 500, 0, NULL, 0, NULL, NULL, NULL, NULL, 1, '2023-01-02 00:00:00'),
  (2, 4, 'M23-1', '2023-01-02 00:00:00', 1, 'Storting', 0, 500, NULL, 0, NULL, NULL, NULL, NULL, 1, '2023-01-02 00:00:00'),
  (3, 3, 'V24-1', '2024-01-10 00:00:00', 3, 'Factuur F24001', 121, 0, NULL, 0, 2, 'F24001', '2024-02-09 00:00:00', NULL, 2, '2024-01-11 00:00:00'),
  (4, 3, 'V24-1', '2024-01-10 00:00:00', 7, 'Stenen', 0, 100, 1, 21, 2, 'F24001', NULL, 1, 2, '2024-01-11 00:00:00'),
  (5, 3, 'V24-1', '2024-01-10 00:00:00', 4, 'Btw', 0, 21, NULL, 0, 2, 'F24001', NULL, NULL, 2, '2024-01-11 00:00:00'),
  (6, 1, 'B24-1', '2024-02-05 00:00:00', 2, 'Ontvangst F24001', 121, 0, NULL, 0, NULL, NULL, NULL, NULL, 2, '2024-02-06 00:00:00'),
  (7, 1, 'B24-1', '2024-02-05 00:00:00', 3, 'Ontvangst F24001', 0, 121, NULL, 0, 2, 'F24001', NULL, NULL, 2, '2024-02-06 00:00:00'),
  (8, 2, 'I24-1', '2024-03-01 00:00:00', 5, 'Factuur L-77', 0, 60.50, NULL, 0, 3, 'L-77', '2024-03-15 00:00:00', NULL, 2, '2024-03-02 00:00:00'),
  (9, 2, 'I24-1', '2024-03-01 00:00:00', 6, 'Kantoorartikelen', 50, 0, 1, 10.50, 3, 'L-77', NULL, 2, 2, '2024-03-02 00:00:00'),
  (10, 2, 'I24-1', '2024-03-01 00:00:00', 4, 'Btw', 10.50, 0, NULL, 0, 3, 'L-77', NULL, NULL, 2, '2024-03-02 00:00:00'),
  (11, 3, 'V24-2', '2024-04-15 00:00:00', 3, 'Factuur F24002', 242, 0, NULL, 0, 2, 'F24002', '2024-05-15 00:00:00', NULL, 2, '2024-04-15 00:00:00'),
  (12, 3, 'V24-2', '2024-04-15 00:00:00', 7, 'Stenen', 0, 200, 1, 42, 2, 'F24002', NULL, 1, 2, '2024-04-15 00:00:00'),
  (13, 3, 'V24-2', '2024-04-15 00:00:00', 4, 'Btw', 0, 42, NULL, 0, 2, 'F24002', NULL, NULL, 2, '2024-04-15 00:00:00'),
  (14, 1, 'B24-2', '2024-04-25 00:00:00', 2, 'Deelbetaling F24002', 100, 0, NULL, 0, NULL, NULL, NULL, NULL, 3, '2024-04-25 00:00:00'),
  (15, 1, 'B24-2', '2024-04-25 00:00:00', 3, 'Deelbetaling F24002', 0, 100, NULL, 0, 2, 'F24002', NULL, NULL, 3, '2024-04-25 00:00:00');");
            SQLiteConnection.ClearAllPools();
            Server.Start(0, Folder);
        }

        private void Create(string database, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Folder, database + ".db")))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        public void Dispose()
        {
            Server.Stop();
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// The SnelStart SQL Server connector as the program joins it, on the stand-in.
    /// </summary>
    public class SnelStartTests : IClassFixture<SnelStartDatabases>
    {
        private readonly SnelStartDatabases _databases;

        public SnelStartTests(SnelStartDatabases databases)
        {
            _databases = databases;
        }

        private static T Find<T>() where T : IConnector
        {
            // The program finds the connectors among the GALRENIA.*.dll beside it.
            return Connector.EnumerateConnectors(Path.GetDirectoryName(typeof(SnelStartTests).Assembly.Location)).OfType<T>().Single();
        }

        private List<IParameter> Connect(SnelStartConnectorMSSQL connector)
        {
            List<IParameter> parameters = connector.Parameters.ToList();
            Parameter.Find(parameters, "server").Value = "127.0.0.1," + _databases.Server.Port;
            Parameter.Find(parameters, "integratedsecurity").Value = false;
            Parameter.Find(parameters, "username").Value = "sa";
            Parameter.Find(parameters, "password").Value = "secret";
            Parameter.Find(parameters, "company").Refresh(connector.Connect(parameters));
            return parameters;
        }

        /// <summary>
        /// Only the databases holding tblRelatie are administrations; each is listed under its
        /// own database name with the name of its relation 1.
        /// </summary>
        [Fact]
        public void CompanyListLeavesOutADatabaseWithoutTblRelatie()
        {
            List<IParameter> parameters = Connect(Find<SnelStartConnectorMSSQL>());
            var list = (BindingList<SnelStartCompanyProxy>)Parameter.Find(parameters, "company").Default;
            Assert.Equal(new[] { "Alpha Alpha Handel BV", "Beta Beta Bouw BV" }, list.Select(c => c.ID + " " + c.Description).ToArray());
        }

        /// <summary>
        /// From the program's start: the wizard lists Alpha and Beta by name, and Beta, chosen
        /// second, is written to a CSV zip.
        /// </summary>
        [Fact]
        public void WizardExportsTheSecondAdministrationChosen()
        {
            string folder = Path.Combine(_databases.Folder, "out");
            Directory.CreateDirectory(folder);
            List<string> boxes = WizardTests.Run(() =>
            {
                var main = new global::RENVAFEN.RENVAFEN(Path.GetDirectoryName(typeof(global::RENVAFEN.RENVAFEN).Assembly.Location));
                FormWizardBase page = WizardTests.Start(main, c => c is SnelStartConnectorMSSQL);
                WizardTests.Find<Control>(page, "server").Text = "127.0.0.1," + _databases.Server.Port;
                WizardTests.Find<CheckEdit>(page, "integratedsecurity").Checked = false;
                WizardTests.Find<Control>(page, "username").Text = "sa";
                WizardTests.Find<Control>(page, "password").Text = "secret";
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                GridControl grid = WizardTests.Find<GridControl>(page, "company");
                Assert.Equal(new[] { "Alpha Handel BV", "Beta Bouw BV" }, ((IEnumerable)grid.DataSource).Cast<SnelStartCompanyProxy>().Select(c => c.Description).ToArray());
                ((GridView)grid.MainView).FocusedRowHandle = 1;
                page.OnNextClick(page, EventArgs.Empty);
                Assert.Equal("Beta", main.Company.ID);
                // Back to the company page and Next again: the dates set now bound the export.
                page = WizardTests.Shown();
                page.OnPreviousClick(page, EventArgs.Empty);
                page = WizardTests.Shown();
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                WizardTests.Find<DateEdit>(page, "datefirst").DateTime = new DateTime(2024, 1, 1);
                WizardTests.Find<DateEdit>(page, "datelast").DateTime = new DateTime(2024, 12, 31);
                WizardTests.Find<DateEdit>(page, "dateapar").DateTime = new DateTime(2024, 4, 30);
                WizardTests.Find<DateEdit>(page, "dateopenbal").DateTime = new DateTime(2024, 1, 1);
                page.OnNextClick(page, EventArgs.Empty);

                Assert.Contains("+ : 15 records processed (in balance)", WizardTests.ExportCsv("export.zip", folder));
            });
            Assert.Empty(boxes);

            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(folder, "export.zip")))
            {
                // F24002, paid in part before the reference date, keeps its own text and user.
                Assert.Contains(WizardTests.Lines(zip, "export_ar.txt"), line => line.Contains("|1001|F24002|2024-04-15|2024-05-15|242.00|142.00|Factuur F24002|BOB|2024004|"));
                Assert.Contains(WizardTests.Lines(zip, "export_debitors.txt"), line => line.Contains("|1001|Klant Een|Markt 1|8011 AA|Zwolle|NL|038-1234567||info@klant.example|NL91ABNA0417164300||30|NL001234567B01"));
                string[] entries = WizardTests.Lines(zip, "export_journalentries.txt");
                Assert.Contains(entries, line => line.Contains("|8000|VRK|2024004|V24-2|2024-04-15|2024-04-15|Stenen|0.00|200.00|42.00|H|21.00|1001||BOB|0|F24002|2024-04-15|10|"));
                Assert.Contains(entries, line => line.Contains("|4000|INK|2024003|I24-1|2024-03-02|2024-03-01|Kantoorartikelen|50.00|0.00|10.50|H|21.00||2001|BOB|0|L-77|2024-03-01|20|"));
                // The opening balance sums the balance accounts before the first date.
                Assert.Equal(new[] { "100|0.00|500.00", "1000|500.00|0.00" },
                    entries.Where(line => line.Contains("|2024000|")).Select(line => WizardTests.Fields(line, 3, 10, 11)).ToArray());
                Assert.Contains("|2001|L-77|2024-03-01|2024-03-15|60.50|60.50|", WizardTests.Lines(zip, "export_ap.txt")[1]);
                Assert.Equal(new[] { "100.00|21.00|121.00|Normal", "-121.00|0.00|-121.00|Credit", "200.00|42.00|242.00|Normal", "-100.00|0.00|-100.00|Credit" },
                    WizardTests.Lines(zip, "export_debitorentries.txt").Skip(1).Select(line => WizardTests.Fields(line, 11, 12, 14, 16)).ToArray());
                Assert.Contains("|2001|INK|2024003|L-77|2024-03-01|2024-03-15|2024-03-02|Factuur L-77|I24-1|-50.00|-10.50|0.00|-60.50|BOB|Normal|", WizardTests.Lines(zip, "export_creditorentries.txt")[1]);
            }
        }
    }
}
