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
using RENVAFEN.GUI;
using RENVAFEN.Tests.Wizard;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.iMuis
{
    /// <summary>
    /// A hand-made iMuis installation on the SQL Server stand-in: the system database MWSYS with
    /// its registrations (ADMXU) and the company database MW000001 of administration 1, read
    /// through the iMuis SQL Server connector as the program joins it.
    /// </summary>
    public class iMuisTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "imuis-" + Guid.NewGuid().ToString("N"));
        private readonly SqlServerStandIn.TdsServer _server = new SqlServerStandIn.TdsServer();

        public iMuisTests()
        {
            Directory.CreateDirectory(_folder);
            _server.Start(0, _folder);
        }

        public void Dispose()
        {
            _server.Stop();
            SQLiteConnection.ClearAllPools();
            Directory.Delete(_folder, true);
        }

        private void Database(string name, string sql)
        {
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(_folder, name + ".db")))
            {
                connection.Open();
                using (var command = new SQLiteCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }

        private void CreateSystemDatabase()
        {
            Database("MWSYS", @"
CREATE TABLE ADMXU (admnr INT, naam VARCHAR(50), pad VARCHAR(100));
INSERT INTO ADMXU VALUES (1, 'Handmade Trading BV', 'D:\imuis\adm');");
        }

        /// <summary>
        /// Administration 1 of 2024: an opening balance in period 0, a sales invoice in March paid
        /// in part in May (by another user) and in full in July, a purchase invoice in April left open.
        /// </summary>
        private void CreateCompanyDatabase(string name)
        {
            string sql = @"
CREATE TABLE perdat (bkjrcode SMALLINT, per_fin SMALLINT, bgdatum DATETIME, eddatum DATETIME);
CREATE TABLE grtbk (reknr VARCHAR(9), oms25_0 VARCHAR(25), bal_vw CHAR(1), debcrd CHAR(1));
INSERT INTO grtbk VALUES ('0500', 'Capital', 'B', NULL), ('1000', 'Bank', 'B', NULL), ('1300', 'Debtors', 'B', 'D'), ('1500', 'VAT', 'B', NULL),
  ('1600', 'Creditors', 'B', 'C'), ('4000', 'Costs', 'W', NULL), ('8000', 'Revenue', 'W', NULL);
CREATE TABLE dagbk (dagbknr VARCHAR(3), oms25_0 VARCHAR(25), type_dgbk CHAR(1), reknr VARCHAR(9));
INSERT INTO dagbk VALUES ('10', 'Bank', 'B', '1000'), ('60', 'Purchases', 'I', '1600'), ('70', 'Sales', 'V', '1300'), ('90', 'Memorial', 'M', NULL);
CREATE TABLE kstpl (kstplcode VARCHAR(8), oms25_0 VARCHAR(25));
INSERT INTO kstpl VALUES ('ADM', 'Administration'), ('VRK', 'Sales');
CREATE TABLE kstdr (kstdrcode VARCHAR(8), oms25_0 VARCHAR(25));
INSERT INTO kstdr VALUES ('P1', 'Product one');
CREATE TABLE debiteur (debnr VARCHAR(6), naam VARCHAR(50), adres VARCHAR(30), postcode VARCHAR(10), plaats VARCHAR(30), land VARCHAR(3),
  telefoon VARCHAR(20), fax VARCHAR(20), email VARCHAR(50), website VARCHAR(50), btwnummer VARCHAR(20), bankrekening VARCHAR(34));
INSERT INTO debiteur VALUES ('100', 'First Customer', 'Market Square 3', '3811 AA', 'Amersfoort', 'NL', '033-1234567', NULL, 'info@customer.example', NULL, 'NL001234567B01', 'NL01BANK0123456789');
CREATE TABLE crediteur (crdnr VARCHAR(6), naam VARCHAR(50), adres VARCHAR(30), postcode VARCHAR(10), plaats VARCHAR(30), land VARCHAR(3),
  telefoon VARCHAR(20), fax VARCHAR(20), email VARCHAR(50), website VARCHAR(50), btwnummer VARCHAR(20), bankrekening VARCHAR(34));
INSERT INTO crediteur VALUES ('200', 'First Supplier', 'Dock Road 7', '3011 BB', 'Rotterdam', 'NL', NULL, NULL, NULL, NULL, NULL, NULL);
CREATE TABLE gbkmut (ID INT, bkjrcode SMALLINT, periode SMALLINT, dagbknr VARCHAR(3), bkstnr VARCHAR(8), datum DATETIME, reknr VARCHAR(9),
  oms25 VARCHAR(25), bedrag DECIMAL(18,2), btw_code VARCHAR(3), btw_bdr_3 DECIMAL(18,2), faktuurnr VARCHAR(8), vervdatfak DATETIME,
  debnr VARCHAR(6), crdnr VARCHAR(6), kstplcode VARCHAR(8), kstdrcode VARCHAR(8), sysmodifier VARCHAR(8));
INSERT INTO gbkmut VALUES
  (1, 2024, 0, '90', '24000', '2024-01-05 00:00:00', '1000', 'Opening balance', 500, NULL, 0, NULL, NULL, NULL, NULL, NULL, NULL, 'ANN'),
  (2, 2024, 0, '90', '24000', '2024-01-05 00:00:00', '0500', 'Opening balance', -500, NULL, 0, NULL, NULL, NULL, NULL, NULL, NULL, 'ANN'),
  (3, 2024, 3, '70', '24001', '2024-03-05 00:00:00', '1300', 'Invoice 24001', 242, NULL, 0, '24001', '2024-04-04 00:00:00', '100', NULL, NULL, NULL, 'BOB'),
  (4, 2024, 3, '70', '24001', '2024-03-05 00:00:00', '8000', 'Goods', -200, '2', -42, '24001', NULL, '100', NULL, 'VRK', 'P1', 'BOB'),
  (5, 2024, 3, '70', '24001', '2024-03-05 00:00:00', '1500', 'VAT', -42, NULL, 0, '24001', NULL, '100', NULL, NULL, NULL, 'BOB'),
  (6, 2024, 4, '60', '24002', '2024-04-01 00:00:00', '1600', 'Invoice P-17', -60.5, NULL, 0, 'P-17', '2024-05-01 00:00:00', NULL, '200', NULL, NULL, 'ANN'),
  (7, 2024, 4, '60', '24002', '2024-04-01 00:00:00', '4000', 'Office supplies', 50, '2', 10.5, 'P-17', NULL, NULL, '200', 'ADM', NULL, 'ANN'),
  (8, 2024, 4, '60', '24002', '2024-04-01 00:00:00', '1500', 'VAT', 10.5, NULL, 0, 'P-17', NULL, NULL, '200', NULL, NULL, 'ANN'),
  (9, 2024, 7, '10', '24003', '2024-07-10 00:00:00', '1000', 'Payment 24001', 142, NULL, 0, NULL, NULL, NULL, NULL, NULL, NULL, 'ANN'),
  (10, 2024, 7, '10', '24003', '2024-07-10 00:00:00', '1300', 'Payment 24001', -142, NULL, 0, '24001', NULL, '100', NULL, NULL, NULL, 'ANN'),
  (11, 2024, 5, '10', '24004', '2024-05-15 00:00:00', '1000', 'Deelbetaling 24001', 100, NULL, 0, NULL, NULL, NULL, NULL, NULL, NULL, 'CAR'),
  (12, 2024, 5, '10', '24004', '2024-05-15 00:00:00', '1300', 'Deelbetaling 24001', -100, NULL, 0, '24001', NULL, '100', NULL, NULL, NULL, 'CAR');";
            for (int month = 1; month <= 12; month++)
            {
                DateTime begin = new DateTime(2024, month, 1);
                sql += string.Format("INSERT INTO perdat VALUES (2024, {0}, '{1:yyyy-MM-dd} 00:00:00', '{2:yyyy-MM-dd} 00:00:00');", month, begin, begin.AddMonths(1).AddDays(-1));
            }
            Database(name, sql);
        }

        private static bool Progress(int progress, int count, string message, Exception exception, bool cancel)
        {
            return true;
        }

        /// <summary>
        /// Takes the parameters once into a list, points them at the stand-in with a SQL login,
        /// connects and fills the company list.
        /// </summary>
        private List<IParameter> Connect()
        {
            // The program finds the connector among the GALRENIA.*.dll beside it.
            string folder = Path.GetDirectoryName(typeof(iMuisTests).Assembly.Location);
            IConnector connector = Connector.EnumerateConnectors(folder).OfType<iMuisConnectorMSSQL>().Single();
            List<IParameter> parameters = connector.Parameters.ToList();
            Parameter.Find(parameters, "server").Value = "127.0.0.1," + _server.Port;
            Parameter.Find(parameters, "integratedsecurity").Value = false;
            Parameter.Find(parameters, "username").Value = "sa";
            Parameter.Find(parameters, "password").Value = "secret";
            IConnection connection = connector.Connect(parameters);
            Parameter.Find(parameters, "company").Refresh(connection);
            return parameters;
        }

        private static List<iMuisCompanyProxy> Companies(List<IParameter> parameters)
        {
            return ((BindingList<iMuisCompanyProxy>)Parameter.Find(parameters, "company").Default).ToList();
        }

        /// <summary>
        /// From the program's start: the wizard lists the registered administration of the two
        /// iMuis databases and writes its 2024 to a CSV zip.
        /// </summary>
        [Fact]
        public void WizardListsTheRegisteredCompanyAndWritesItToACsvZip()
        {
            CreateSystemDatabase();
            CreateCompanyDatabase("MW000001");
            List<string> boxes = WizardTests.Run(() =>
            {
                var main = new global::RENVAFEN.RENVAFEN(Path.GetDirectoryName(typeof(global::RENVAFEN.RENVAFEN).Assembly.Location));
                FormWizardBase page = WizardTests.Start(main, c => c is iMuisConnectorMSSQL);
                WizardTests.Find<Control>(page, "server").Text = "127.0.0.1," + _server.Port;
                WizardTests.Find<CheckEdit>(page, "integratedsecurity").Checked = false;
                WizardTests.Find<Control>(page, "username").Text = "sa";
                WizardTests.Find<Control>(page, "password").Text = "secret";
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                iMuisCompanyProxy company = ((IEnumerable)WizardTests.Find<GridControl>(page, "company").DataSource).Cast<iMuisCompanyProxy>().Single();
                Assert.Equal("Handmade Trading BV", company.Description);
                Assert.Equal("MW000001", company.Location);
                page.OnNextClick(page, EventArgs.Empty);
                Assert.Equal("1", main.Company.ID);

                page = WizardTests.Shown();
                WizardTests.Find<SpinEdit>(page, "yearfirst").Value = 2024;
                WizardTests.Find<SpinEdit>(page, "periodlast").Value = 12;
                WizardTests.Find<DateEdit>(page, "dateapar").DateTime = new DateTime(2024, 6, 30);
                WizardTests.Find<DateEdit>(page, "dateopenbal").DateTime = new DateTime(2024, 1, 1);
                page.OnNextClick(page, EventArgs.Empty);

                WizardTests.ExportCsv("export.zip", _folder);
            });
            // The parameters page opens with the connector's initial last period, 999, outside its
            // range of 0 to 14: the program warns once and puts it at 14.
            Assert.Contains("The value 999 is not allowed for Last period", Assert.Single(boxes));

            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(_folder, "export.zip")))
            {
                // Invoice 24001 is paid in part in May and in full only in July, after the reference
                // date: the open item keeps the invoice's text and user, in euros.
                Assert.Contains("|100|24001|2024-03-05|2024-04-04|242.00|142.00|Invoice 24001|BOB|2024003|EUR|242.00|142.00|", WizardTests.Lines(zip, "export_ar.txt")[1]);
                Assert.Contains("|200|P-17|2024-04-01|2024-05-01|60.50|60.50|Invoice P-17|ANN|2024004|EUR|60.50|60.50|", WizardTests.Lines(zip, "export_ap.txt")[1]);
                string[] entries = WizardTests.Lines(zip, "export_journalentries.txt");
                Assert.Equal(13, entries.Length);
                // The opening balance of period 0 carries the opening balance date.
                Assert.Contains("|1000|90|2024000|24000|2024-01-01|2024-01-01|Opening balance|500.00|0.00|", entries[1]);
                Assert.Contains("|8000|70|2024003|24001|2024-03-05|2024-03-05|Goods|0.00|200.00|-42.00|2||100||BOB|0|24001|2024-03-05|VRK|P1|", entries[4]);
                Assert.Contains("|0|VRK|Sales", WizardTests.Lines(zip, "export_journalentrydimensions1.txt")[2]);
                Assert.Contains("|100|First Customer|Market Square 3|3811 AA|Amersfoort|NL|", WizardTests.Lines(zip, "export_debitors.txt")[1]);
                // The relation entries' VAT is their voucher's: net is total less VAT.
                string[] debtorEntries = WizardTests.Lines(zip, "export_debitorentries.txt");
                Assert.Equal(4, debtorEntries.Length);
                Assert.Contains("|100|70|2024003|24001|2024-03-05|2024-04-04|2024-03-05|Invoice 24001|24001|200.00|42.00|0.00|242.00|BOB|", debtorEntries[1]);
                Assert.Contains("|200|60|2024004|P-17|2024-04-01|2024-05-01|2024-04-01|Invoice P-17|24002|-50.00|-10.50|0.00|-60.50|ANN|", WizardTests.Lines(zip, "export_creditorentries.txt")[1]);
            }
        }

        /// <summary>
        /// A company database whose registration in MWSYS the login cannot read (here MWSYS is
        /// missing) is listed under its database name with the connector's "no access" location;
        /// an MW database without iMuis's period table is no administration and is left out.
        /// </summary>
        [Fact]
        public void CompanyWithoutAccessToTheRegistrationIsListedWithNoAccessLocation()
        {
            CreateCompanyDatabase("MW000001");
            Database("MW000002", "CREATE TABLE notes (text VARCHAR(20));");

            iMuisCompanyProxy company = Companies(Connect()).Single();
            Assert.Equal("MW000001", company.Description);
            Assert.Equal("No access to MWSYS.dbo.ADMXU table", company.Location);
        }

        /// <summary>
        /// The first and last period bound the entries (no opening balance from period 1 on), while
        /// the open items are those at the reference date, whatever period settled them.
        /// </summary>
        [Fact]
        public void PeriodsBoundTheEntriesAndTheReferenceDateTheOpenItems()
        {
            CreateSystemDatabase();
            CreateCompanyDatabase("MW000001");
            List<IParameter> parameters = Connect();
            Parameter.Find(parameters, "company").Value = Companies(parameters).Single();
            Parameter.Find(parameters, "yearfirst").Value = 2024;
            Parameter.Find(parameters, "periodfirst").Value = 1;
            Parameter.Find(parameters, "periodlast").Value = 4;
            Parameter.Find(parameters, "dateapar").Value = new DateTime(2024, 12, 31);
            ISelection selection = Connector.EnumerateConnectors(Path.GetDirectoryName(typeof(iMuisTests).Assembly.Location)).OfType<iMuisConnectorMSSQL>().Single().Select(parameters);
            selection.Entities = EntitySelectionFlags.All;
            using (ICompanyReader reader = selection.Company.Import(selection, Progress))
            {
                Assert.Equal(new[] { "24001", "24002" }, reader.ReadJournalEntries().Select(e => e.ID).Distinct().ToArray());
                Assert.Equal(CreditorDebtorEntryType.Invoice, reader.ReadDebtorEntries().Single().Type);
                Assert.Empty(reader.ReadAccountsReceivable());
                AccountPayable payable = reader.ReadAccountsPayable().Single();
                Assert.Equal("P-17", payable.InvoiceNumber);
                Assert.Equal(60.5m, payable.InvoiceOpenAmount);
            }
        }

        /// <summary>
        /// The Interbase connector reaches the system database MWSYS through OLE DB, which Mono
        /// does not have: the company list stops where the OLE DB connection string is built,
        /// before any OLE DB connection exists.
        /// </summary>
        [Fact]
        public void InterbaseCompanyListStopsAtTheMissingOleDb()
        {
            string folder = Path.GetDirectoryName(typeof(iMuisTests).Assembly.Location);
            IConnector connector = Connector.EnumerateConnectors(folder).OfType<iMuisConnectorInterbase>().Single();
            List<IParameter> parameters = connector.Parameters.ToList();
            Parameter.Find(parameters, "server").Value = "127.0.0.1";
            Parameter.Find(parameters, "filename").Value = @"D:\imuis";
            IConnection connection = connector.Connect(parameters);
            Exception error = Assert.ThrowsAny<Exception>(() => Parameter.Find(parameters, "company").Refresh(connection));
            Assert.Equal("OleDb is not implemented.", error.Message);
        }
    }
}
