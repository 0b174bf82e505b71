using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.Globalization;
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

namespace RENVAFEN.Tests.AFAS
{
    /// <summary>
    /// A hand-made AFAS Profit database (two units) on the SQL Server stand-in, read through the
    /// AFAS connector as the program joins it.
    /// </summary>
    public class AfasTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "afas-" + Guid.NewGuid().ToString("N"));
        private readonly SqlServerStandIn.TdsServer _server = new SqlServerStandIn.TdsServer();

        public AfasTests()
        {
            Directory.CreateDirectory(_folder);
            _server.Start(0, _folder);
        }

        public void Dispose()
        {
            _server.Stop();
            Directory.Delete(_folder, true);
        }

        private static void Table(SQLiteConnection db, string name, string columns, params string[] rows)
        {
            SQLiteTables.Table(db, "decimal(18,2)", false, name, columns, rows);
        }

        /// <summary>
        /// Units 1 (a year of monthly periods, 2023) and 2; entries of 2022 (the opening balance),
        /// 2023 (a purchase invoice paid in part in advance by another user) and 2024; unit 2 has an entry with the
        /// same number as one of unit 1.
        /// </summary>
        private void CreateProfitDatabase()
        {
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(_folder, "PROFIT.db")))
            {
                db.Open();
                Table(db, "AfasKnVersion", "AfasKnReleaseVersion|AfasKnDate:d", "2014.1|2014-01-06", "2016.2|2016-05-02");
                Table(db, "AfasKnUnit", "AfasKnUnitId:i|AfasKnUnitName", "1|Handmade BV", "2|Second BV");
                Table(db, "AfasFiUnitPar", "AfasFiUnitId:i|AfasFiPeriodType:i", "1|1", "2|2");
                Table(db, "AfasKnPeriodTableRow", "AfasKnPeriodtableId:i|AfasKnPeriodSeqNo:i|AfasKnYear:i|AfasKnDescription|AfasKnDateBegin:d|AfasKnDateEnd:d",
                    Enumerable.Range(1, 12).Select(m => string.Format("1|{0}|2023|{1}|2023-{0:D2}-01|2023-{0:D2}-{2}", m,
                        CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(m), DateTime.DaysInMonth(2023, m)))
                    .Concat(new[] { "2|1|2023|Year 2023|2023-01-01|2023-12-31" }).ToArray());
                Table(db, "AfasFiSystemPar", "AfasFiAxis01|AfasFiAxis02|AfasFiAxis03|AfasFiAxis04|AfasFiAxis05", "KPL|PRJ|||");
                Table(db, "AfasFiLedgerAccount", "AfasFiAccountNo|AfasFiDescription|AfasFiBalance:i|AfasFiCollective:i",
                    "0500|Capital|1|0", "1000|Bank|1|0", "1300|Debtors|1|1", "1500|VAT|1|0", "1600|Creditors|1|2", "4000|Costs|0|0", "8000|Revenue|0|0");
                Table(db, "AfasFiJournal", "AfasFiUnitId:i|AfasFiJournalId|AfasFiDescription|AfasFiJournalType:i|AfasFiAccountNo",
                    "1|BNK|Bank|4|1000", "1|INK|Purchases|2|", "1|MEM|Memorial|5|", "1|VK|Sales|1|", "2|MEM|Memorial|5|");
                Table(db, "AfasFiVat", "AfasFiVatCode|AfasFiDescription|AfasFiPercentage:n|AfasFiAccountPayable|AfasFiAccountReceivable", "H|High|21|1500|1500");
                Table(db, "AfasFiMutation",
                    "AfasFiUnitId:i|AfasFiEntryNo:i|AfasFiSeqNo:i|AfasFiJournalId|AfasFiAccountNo|AfasFiYear:i|AfasFiPeriod:i|AfasFiEntryDate:d|AfasFiDocDate:d|" +
                    "AfasFiDescription|AfasFiInvoiceId|AfasFiAmtDebit:n|AfasFiAmtCredit:n|AfasFiVatCode|AfasFiVatAmount:n|AfasFiDebtorId|AfasFiCreditorId|AfasFiDueDate:d|AfasFiCurrencyId|AfasKnUserId",
                    "1|1|1|MEM|1000|2022|12|2022-12-15|2022-12-15|Capital paid in||1000|0||0||||EUR|ANN",
                    "1|1|2|MEM|0500|2022|12|2022-12-15|2022-12-15|Capital paid in||0|1000||0||||EUR|ANN",
                    "1|10|1|VK|1300|2023|1|2023-01-10|2023-01-09|Invoice 23001|23001|121|0||0|D1||2023-02-09|EUR|BOB",
                    "1|10|2|VK|8000|2023|1|2023-01-10|2023-01-09|Invoice 23001|23001|0|100|H|21|D1||2023-02-09|EUR|BOB",
                    "1|10|3|VK|1500|2023|1|2023-01-10|2023-01-09|Invoice 23001|23001|0|21||0|D1||2023-02-09|EUR|BOB",
                    "1|11|1|INK|4000|2023|2|2023-02-05|2023-02-03|Invoice INK-77|INK-77|50|0|H|10.5||C1|2023-03-07|EUR|BOB",
                    "1|11|2|INK|1500|2023|2|2023-02-05|2023-02-03|Invoice INK-77|INK-77|10.5|0||0||C1|2023-03-07|EUR|BOB",
                    "1|11|3|INK|1600|2023|2|2023-02-05|2023-02-03|Invoice INK-77|INK-77|0|60.5||0||C1|2023-03-07|EUR|BOB",
                    "1|12|1|BNK|1000|2023|3|2023-03-01|2023-03-01|Payment 23001|23001|100|0||0|D1|||EUR|BOB",
                    "1|12|2|BNK|1300|2023|3|2023-03-01|2023-03-01|Payment 23001|23001|0|100||0|D1|||EUR|BOB",
                    "1|13|1|BNK|1000|2023|1|2023-01-05|2023-01-05|Voorschot INK-77|INK-77|0|21||0||C1||EUR|CAR",
                    "1|13|2|BNK|1600|2023|1|2023-01-05|2023-01-05|Voorschot INK-77|INK-77|21|0||0||C1||EUR|CAR",
                    "1|20|1|MEM|1000|2024|1|2024-01-05|2024-01-05|Next year||10|0||0||||EUR|BOB",
                    "1|20|2|MEM|8000|2024|1|2024-01-05|2024-01-05|Next year||0|10||0||||EUR|BOB",
                    "2|10|1|MEM|1000|2023|1|2023-01-02|2023-01-02|Other unit||7|0||0||||EUR|ANN",
                    "2|10|2|MEM|0500|2023|1|2023-01-02|2023-01-02|Other unit||0|7||0||||EUR|ANN");
                Table(db, "AfasFiDimEntry", "AfasFiUnitId:i|AfasFiEntryNo:i|AfasFiSeqNo:i|AfasFiDimCodeAx1|AfasFiDimCodeAx2|AfasFiDimCodeAx3|AfasFiDimCodeAx4|AfasFiDimCodeAx5",
                    "1|10|2|K1|P1|||", "1|11|1|K2||||", "2|10|2|K9||||");
                Table(db, "AfasFiDimension", "AfasFiAxisNo:i|AfasFiDimCode|AfasFiDescription", "1|K1|Sales", "1|K2|Purchasing", "2|P1|Project one");
                const string relation = "AfasKnUnitId:i|{0}|AfasKnName|AfasKnAddress|AfasKnZipCode|AfasKnCity|AfasKnCountryId|AfasKnPhone|AfasKnFax|AfasKnEmail|AfasKnHomepage|AfasKnVatNo|AfasKnBankAccount|AfasKnPayTerm";
                Table(db, "AfasKnSalRelation", string.Format(relation, "AfasKnDebtorId"),
                    "1|D1|Customer One|Dam 1|1012 JS|Amsterdam|NL|020-1234567||info@d1.example||NL001234567B01|NL01BANK0123456789|30",
                    "2|D9|Other unit's customer|||Gouda|NL|||||||");
                Table(db, "AfasKnPurRelation", string.Format(relation, "AfasKnCreditorId"),
                    "1|C1|Supplier One|Oudegracht 2|3511 AA|Utrecht|NL|030-7654321||||NL009876543B01||14");
            }
        }

        /// <summary>
        /// From the program's start: AFAS chosen, the stand-in's database given, the grid lists both
        /// units, the first is written to a CSV zip.
        /// </summary>
        [Fact]
        public void ProgramExportsTheFirstUnitToACsvZip()
        {
            CreateProfitDatabase();
            List<string> boxes = WizardTests.Run(() =>
            {
                FormWizardBase page = StartAfas("PROFIT");
                IList units = (IList)WizardTests.Find<GridControl>(page, "company").DataSource;
                Assert.Equal(new[] { "Handmade BV", "Second BV" }, units.Cast<Afas2008CompanyProxy>().Select(u => u.Description).ToArray());
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                WizardTests.Find<SpinEdit>(page, "yearfirst").Value = 2023;
                WizardTests.Find<SpinEdit>(page, "periodlast").Value = 12;
                WizardTests.Find<DateEdit>(page, "dateapar").DateTime = new DateTime(2023, 2, 28);
                WizardTests.Find<DateEdit>(page, "dateopenbal").DateTime = new DateTime(2023, 1, 1);
                page.OnNextClick(page, EventArgs.Empty);

                // With no entity parameter the program shows no entity page: it exports what the connector supports.
                Assert.Contains("Company: Handmade BV, PROFIT", WizardTests.ExportCsv("export.zip", _folder));
            });
            Assert.Empty(boxes);

            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(_folder, "export.zip")))
            {
                string[] entries = WizardTests.Lines(zip, "export_journalentries.txt");
                // The 2022 balance on 1 January, then the lines of unit 1 only (unit 2's entry 10 and
                // its axis allocation stay with unit 2).
                Assert.Equal(new[] { "0500|TALDAVIA|2023-01-01|0.00|1000.00", "1000|TALDAVIA|2023-01-01|1000.00|0.00" },
                    entries.Skip(1).Take(2).Select(line => WizardTests.Fields(line, 3, 4, 8, 10, 11)).ToArray());
                Assert.Equal(new[] { "10", "10", "10", "13", "13", "11", "11", "11", "12", "12" }, entries.Skip(3).Select(line => line.Split('|')[6]).ToArray());
                Assert.Contains(entries, line => line.Contains("|8000|VK|2023001|10|2023-01-10|2023-01-10|Invoice 23001|0.00|100.00|21.00|H|21.00|D1||BOB|0|23001|2023-01-09|K1|P1||"));
                Assert.Equal(new[] { "K1|Sales", "K2|Purchasing", "P1|Project one" }, new[] { 1, 2 }.SelectMany(dimension => WizardTests.Lines(zip, "export_journalentrydimensions" + dimension + ".txt").Skip(1)).Select(line => string.Join("|", line.Split('|').Skip(2))).ToArray());
                // At 28 February the sales invoice (paid in March) and the purchase invoice (paid in
                // part before it was booked) are open; the latter keeps its own date, text, user and period.
                Assert.Contains(WizardTests.Lines(zip, "export_ar.txt"), line => line.Contains("|D1|23001|2023-01-10|2023-02-09|121.00|121.00|Invoice 23001|BOB|"));
                Assert.Contains(WizardTests.Lines(zip, "export_ap.txt"), line => line.Contains("|C1|INK-77|2023-02-05|2023-03-07|60.50|39.50|Invoice INK-77|BOB|2023002|"));
                Assert.Equal(new[] { "TALDAVIA", "BNK", "INK", "MEM", "VK" }, WizardTests.Lines(zip, "export_journals.txt").Skip(1).Select(line => line.Split('|')[2]).ToArray());
                Assert.Contains(WizardTests.Lines(zip, "export_journals.txt"), line => line.EndsWith("|0|BNK|Bank|Bank|1000"));
                Assert.Contains("|0|H|High|21|1500|1500", WizardTests.Lines(zip, "export_taxcodes.txt")[1]);
                Assert.Contains(WizardTests.Lines(zip, "export_debitors.txt"), line => line.Contains("|D1|Customer One|Dam 1|1012 JS|Amsterdam|NL|020-1234567||info@d1.example|NL01BANK0123456789|"));
                Assert.Contains(WizardTests.Lines(zip, "export_creditors.txt"), line => line.Contains("|C1|Supplier One|"));
            }
        }

        /// <summary>
        /// The first page with AFAS chosen, then the database page filled in: returns the company page.
        /// </summary>
        private FormWizardBase StartAfas(string database)
        {
            var main = new global::RENVAFEN.RENVAFEN(Path.GetDirectoryName(typeof(global::RENVAFEN.RENVAFEN).Assembly.Location));
            FormWizardBase page = WizardTests.Start(main, c => c.Package == "AFAS");
            WizardTests.Find<Control>(page, "server").Text = "127.0.0.1," + _server.Port;
            WizardTests.Find<Control>(page, "database").Text = database;
            WizardTests.Find<CheckEdit>(page, "integratedsecurity").Checked = false;
            WizardTests.Find<Control>(page, "username").Text = "sa";
            WizardTests.Find<Control>(page, "password").Text = "secret";
            page.OnNextClick(page, EventArgs.Empty);
            return WizardTests.Shown();
        }

        /// <summary>
        /// A database without AFAS's tables (no AfasKnSalRelation) lists no unit: the program stays
        /// on the company page with its own message.
        /// </summary>
        [Fact]
        public void DatabaseWithoutAfasTablesListsNoUnitAndNextStays()
        {
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(_folder, "OTHER.db")))
            {
                db.Open();
                Table(db, "Customers", "Id|Name", "1|Someone");
            }
            List<string> boxes = WizardTests.Run(() =>
            {
                FormWizardBase page = StartAfas("OTHER");
                Assert.Empty((IList)WizardTests.Find<GridControl>(page, "company").DataSource);
                page.OnNextClick(page, EventArgs.Empty);
                Assert.Same(page, WizardTests.Shown());
            });
            Assert.Contains("No company has been selected.", boxes.Single());
        }
    }
}
