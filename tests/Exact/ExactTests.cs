using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.Exact
{
    /// <summary>
    /// A hand-made Exact Globe company database (globe001.db) behind the SQL Server stand-in.
    /// </summary>
    public sealed class GlobeDatabase : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "renvafen-exact-" + Guid.NewGuid().ToString("N"));
        public readonly SqlServerStandIn.TdsServer Server = new SqlServerStandIn.TdsServer();

        public GlobeDatabase()
        {
            Directory.CreateDirectory(Folder);
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Folder, "globe001.db")))
            {
                connection.Open();
                string sql = @"
CREATE TABLE bedryf (bedrnr VARCHAR(3), bedrnm VARCHAR(50), woonpl VARCHAR(30));
INSERT INTO bedryf VALUES ('001', 'Globe Handmade BV', 'Utrecht');
CREATE TABLE perdat (bkjrcode SMALLINT, per_fin SMALLINT, bgdatum DATETIME, eddatum DATETIME);
CREATE TABLE grtbk (reknr VARCHAR(9), oms25_0 VARCHAR(25), bal_vw CHAR(1), debcrd CHAR(1));
INSERT INTO grtbk VALUES ('0500', 'Capital', 'B', NULL), ('1000', 'Bank', 'B', NULL), ('1300', 'Debtors', 'B', 'D'), ('1500', 'VAT', 'B', NULL),
  ('1600', 'Creditors', 'B', 'C'), ('4000', 'Costs', 'W', NULL), ('8000', 'Revenue', 'W', NULL);
CREATE TABLE dagbk (dagbknr VARCHAR(3), oms25_0 VARCHAR(25), type_dgbk CHAR(1), reknr VARCHAR(9));
INSERT INTO dagbk VALUES ('10', 'Bank', 'B', '1000'), ('60', 'Purchases', 'I', '1600'), ('70', 'Sales', 'V', '1300'), ('90', 'Memorial', 'M', NULL);
CREATE TABLE btwtrs (btwtrans VARCHAR(3), oms30_0 VARCHAR(30), btwper DECIMAL(5,2), btwrek_betalen VARCHAR(9), btwrek_vorderen VARCHAR(9));
INSERT INTO btwtrs VALUES ('2', 'VAT high', 21, '1500', '1500');
CREATE TABLE cicmpy (debnr VARCHAR(6), crdnr VARCHAR(6), cmp_name VARCHAR(50), cmp_fadd1 VARCHAR(30), cmp_fpc VARCHAR(10), cmp_fcity VARCHAR(30),
  cmp_fctry VARCHAR(3), cmp_tel VARCHAR(20), cmp_fax VARCHAR(20), cmp_e_mail VARCHAR(50), cmp_web VARCHAR(50), VatNumber VARCHAR(20));
INSERT INTO cicmpy VALUES ('100', NULL, 'First Customer', 'Market Square 3', '3811 AA', 'Amersfoort', 'NL', '033-1234567', NULL, 'info@customer.example', NULL, 'NL001234567B01'),
  (NULL, '200', 'First Supplier', 'Dock Road 7', '3011 BB', 'Rotterdam', 'NL', NULL, NULL, NULL, NULL, NULL);
CREATE TABLE humres (res_id INT, fullname VARCHAR(50), costcenter VARCHAR(8));
INSERT INTO humres VALUES (5, 'Ann Admin', 'ADM'), (6, 'Bob Seller', 'VRK');
CREATE TABLE kstpl (kstplcode VARCHAR(8), oms25_0 VARCHAR(25));
INSERT INTO kstpl VALUES ('ADM', 'Administration'), ('VRK', 'Sales');
CREATE TABLE gbkmut (ID INT, dagbknr VARCHAR(3), bkstnr VARCHAR(8), datum DATETIME, ReportingDate DATETIME, reknr VARCHAR(9), oms25 VARCHAR(25),
  bedrag DECIMAL(18,2), debnr VARCHAR(6), crdnr VARCHAR(6), faktuurnr VARCHAR(8), vervdatfak DATETIME, btw_code VARCHAR(3), btw_bdr_3 DECIMAL(18,2),
  kstplcode VARCHAR(8), kstdrcode VARCHAR(8), bdr_val DECIMAL(18,2), valcode VARCHAR(3), sysmodifier INT, sysmodified DATETIME);
INSERT INTO gbkmut (ID, dagbknr, bkstnr, datum, ReportingDate, reknr, oms25, bedrag, debnr, crdnr, faktuurnr, vervdatfak, btw_code, btw_bdr_3, kstplcode) VALUES
  (1, '90', '23001', '2023-06-01 00:00:00', '2023-06-01 00:00:00', '1000', 'Capital', 500, NULL, NULL, NULL, NULL, NULL, 0, NULL),
  (2, '90', '23001', '2023-06-01 00:00:00', '2023-06-01 00:00:00', '0500', 'Capital', -500, NULL, NULL, NULL, NULL, NULL, 0, NULL),
  -- Dated in December, reported in January.
  (3, '70', '24001', '2023-12-28 00:00:00', '2024-01-02 00:00:00', '1300', 'Invoice 24001', 121, '100', NULL, '24001', '2024-01-27 00:00:00', NULL, 0, NULL),
  (4, '70', '24001', '2023-12-28 00:00:00', '2024-01-02 00:00:00', '8000', 'Goods', -100, '100', NULL, '24001', NULL, '2', -21, 'VRK'),
  (5, '70', '24001', '2023-12-28 00:00:00', '2024-01-02 00:00:00', '1500', 'VAT', -21, '100', NULL, '24001', NULL, '2', 0, NULL),
  (6, '10', '24002', '2024-02-10 00:00:00', '2024-02-10 00:00:00', '1000', 'Payment 24001', 121, NULL, NULL, NULL, NULL, NULL, 0, NULL),
  (7, '10', '24002', '2024-02-10 00:00:00', '2024-02-10 00:00:00', '1300', 'Payment 24001', -121, '100', NULL, '24001', NULL, NULL, 0, NULL),
  (8, '70', '24003', '2024-03-05 00:00:00', '2024-03-07 00:00:00', '1300', 'Invoice 24003', 242, '100', NULL, '24003', '2024-04-04 00:00:00', NULL, 0, NULL),
  (9, '70', '24003', '2024-03-05 00:00:00', '2024-03-07 00:00:00', '8000', 'Goods', -200, '100', NULL, '24003', NULL, '2', -42, 'VRK'),
  (10, '70', '24003', '2024-03-05 00:00:00', '2024-03-07 00:00:00', '1500', 'VAT', -42, '100', NULL, '24003', NULL, '2', 0, NULL),
  (11, '60', '24004', '2024-04-01 00:00:00', '2024-04-01 00:00:00', '1600', 'Invoice P-17', -60.50, NULL, '200', 'P-17', '2024-05-01 00:00:00', NULL, 0, NULL),
  (12, '60', '24004', '2024-04-01 00:00:00', '2024-04-01 00:00:00', '4000', 'Office supplies', 50, NULL, '200', 'P-17', NULL, '2', 10.50, 'ADM'),
  (13, '60', '24004', '2024-04-01 00:00:00', '2024-04-01 00:00:00', '1500', 'VAT', 10.50, NULL, '200', 'P-17', NULL, '2', 0, NULL),
  -- Dated on the last day of the year, reported in the next.
  (14, '90', '24005', '2024-12-31 00:00:00', '2025-01-02 00:00:00', '4000', 'Accrual', 30, NULL, NULL, NULL, NULL, NULL, 0, 'ADM'),
  (15, '90', '24005', '2024-12-31 00:00:00', '2025-01-02 00:00:00', '1000', 'Accrual', -30, NULL, NULL, NULL, NULL, NULL, 0, NULL),
  -- A part payment of invoice 24003 in advance, by another user.
  (16, '10', '24006', '2024-03-01 00:00:00', '2024-03-01 00:00:00', '1000', 'Deelbetaling 24003', 100, NULL, NULL, NULL, NULL, NULL, 0, NULL),
  (17, '10', '24006', '2024-03-01 00:00:00', '2024-03-01 00:00:00', '1300', 'Deelbetaling 24003', -100, '100', NULL, '24003', NULL, NULL, 0, NULL);
UPDATE gbkmut SET bdr_val = bedrag, valcode = 'EUR', sysmodifier = CASE WHEN bkstnr = '24006' THEN 6 ELSE 5 END, sysmodified = '2024-06-30 10:00:00';";
                for (int year = 2023; year <= 2024; year++)
                {
                    for (int month = 1; month <= 12; month++)
                    {
                        DateTime begin = new DateTime(year, month, 1);
                        sql += string.Format("INSERT INTO perdat VALUES ({0}, {1}, '{2:yyyy-MM-dd} 00:00:00', '{3:yyyy-MM-dd} 00:00:00');", year, month, begin, begin.AddMonths(1).AddDays(-1));
                    }
                }
                using (var command = new SQLiteCommand(sql, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
            SQLiteConnection.ClearAllPools();
            Server.Start(0, Folder);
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
    /// Runs the Exact Globe and Exact Compact connectors as the program joins them: the
    /// parameters taken once, Connect, the company list, Select, Import, the readers.
    /// </summary>
    public class ExactTests : IClassFixture<GlobeDatabase>
    {
        private readonly GlobeDatabase _database;

        public ExactTests(GlobeDatabase database)
        {
            _database = database;
        }

        private ICompanyReader Import<T>(DateTime dateFirst, DateTime dateLast, int extractionDateType, bool includeOpeningBalance, out ISelection selection) where T : IConnector
        {
            // The program finds the connectors among the GALRENIA.*.dll beside it.
            string folder = Path.GetDirectoryName(typeof(ExactTests).Assembly.Location);
            IConnector connector = Connector.EnumerateConnectors(folder).OfType<T>().Single();
            List<IParameter> parameters = connector.Parameters.ToList();
            Parameter.Find(parameters, "server").Value = "127.0.0.1," + _database.Server.Port;
            Parameter.Find(parameters, "database").Value = "globe001";
            Parameter.Find(parameters, "integratedsecurity").Value = false;
            Parameter.Find(parameters, "username").Value = "sa";
            Parameter.Find(parameters, "password").Value = "secret";
            IConnection connection = connector.Connect(parameters);

            IParameter companies = Parameter.Find(parameters, "company");
            companies.Refresh(connection);
            Globe2003CompanyProxy company = ((BindingList<Globe2003CompanyProxy>)companies.Default).Single();
            Assert.Equal("001", company.ID);
            Assert.Equal("Globe Handmade BV", company.Description);
            companies.Value = company;

            Parameter.Find(parameters, "yearfirst").Value = dateFirst.Year;
            Parameter.Find(parameters, "datefirst").Value = dateFirst;
            Parameter.Find(parameters, "datelast").Value = dateLast;
            Parameter.Find(parameters, "dateapar").Value = dateLast;
            Parameter.Find(parameters, "dateopenbal").Value = dateFirst;
            Parameter.Find(parameters, "extractiondatetype").Value = extractionDateType;
            Parameter.Find(parameters, "includeOpeningBalance").Value = includeOpeningBalance;
            selection = connector.Select(parameters);
            selection.Entities = EntitySelectionFlags.All;
            return selection.Company.Import(selection, (progress, count, message, exception, cancel) => true);
        }

        [Fact]
        public void GlobeExportsEveryEntityOfTheYearByEntryDate()
        {
            ISelection selection;
            using (ICompanyReader reader = Import<Globe2003Connector>(new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), 0, true, out selection))
            {
                Assert.Equal(new[] { "0500", "1000", "1300", "1500", "1600", "4000", "8000" }, reader.ReadLedgerAccounts().Select(l => l.ID).ToArray());
                Assert.Equal(LedgerAccountType.ProfitAndLoss, reader.ReadLedgerAccounts().Single(l => l.ID == "8000").Type);
                Assert.Equal(new[] { "TALDAVIA", "10", "60", "70", "90" }, reader.ReadJournals().Select(j => j.ID).ToArray());
                Assert.Equal(JournalType.Sales, reader.ReadJournals().Single(j => j.ID == "70").Type);

                Debtor debtor = reader.ReadDebtors().Single();
                Assert.Equal("100", debtor.ID);
                Assert.Equal("Amersfoort", debtor.StreetAddress.City);
                Assert.Equal("First Supplier", reader.ReadCreditors().Single().CompanyName);
                Assert.Equal(21d, reader.ReadTaxCodes().Single().Percentage);
                Assert.Equal(new[] { "ADM" }, reader.ReadUsers().First().Groups.ToArray());
                Assert.Equal("Administration", reader.ReadUserGroups().Single(g => g.ID == "ADM").Name);
                Assert.Equal(12, reader.ReadPeriods().Count(p => p.FinancialYear == 2024));

                List<JournalEntry> entries = reader.ReadJournalEntries().ToList();
                // Balance accounts before 2024 (the December invoice included), then the 2024 lines.
                List<JournalEntry> opening = entries.Where(e => e.JournalID == "TALDAVIA").ToList();
                Assert.Equal(new[] { "0500", "1000", "1300", "1500" }, opening.Select(e => e.LedgerAccountID).ToArray());
                Assert.Equal(621m, opening.Sum(e => e.DebitAmount));
                Assert.Equal(12, entries.Count - opening.Count);
                Assert.DoesNotContain(entries, e => e.ID == "24001");
                JournalEntry revenue = entries.Single(e => e.LedgerAccountID == "8000");
                Assert.Equal(200m, revenue.CreditAmount);
                Assert.Equal(3, revenue.FinancialPeriod);
                Assert.Equal("2", revenue.VATCode);
                Assert.Equal(-42m, revenue.VATAmount);
                Assert.Equal(new[] { "VRK", "", "5", "20240630" }, revenue.Dimensions.Select(d => d.Value).ToArray());
                Assert.Equal("P-17", entries.Single(e => e.LedgerAccountID == "1600").InvoiceNumber);

                // At 31 December invoice 24001 is paid and 24003 (paid in part) and P-17 are open;
                // 24003 keeps its own text and user.
                AccountReceivable receivable = reader.ReadAccountsReceivable().Single();
                Assert.Equal("24003", receivable.InvoiceNumber);
                Assert.Equal(142m, receivable.InvoiceOpenAmount);
                Assert.Equal("Invoice 24003 5", receivable.Description + " " + receivable.UserID);
                Assert.Equal(new DateTime(2024, 4, 4), receivable.InvoiceDueDate);
                AccountPayable payable = reader.ReadAccountsPayable().Single();
                Assert.Equal("200", payable.CreditorID);
                Assert.Equal(60.5m, payable.InvoiceAmount);

                Assert.Equal(new[] { CreditorDebtorEntryType.Payment, CreditorDebtorEntryType.Invoice, CreditorDebtorEntryType.Payment }, reader.ReadDebtorEntries().Select(e => e.Type).ToArray());
                Assert.Equal(-60.5m, reader.ReadCreditorEntries().Single().TotalAmount);
                Assert.Equal(new[] { "ADM", "VRK" }, reader.ReadJournalEntryDimensions().Where(d => d.Dimension == 1).Select(d => d.ID).OrderBy(id => id).ToArray());
            }
        }

        [Fact]
        public void CompactExportByReportingDateDiffersFromTheOneByEntryDate()
        {
            ISelection selection;
            List<JournalEntry> byDate, byReportingDate;
            List<DebtorEntry> debtorEntries;
            AccountReceivable receivable;
            using (ICompanyReader reader = Import<Compact2003Connector>(new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), 0, true, out selection))
            {
                byDate = reader.ReadJournalEntries().ToList();
            }
            using (ICompanyReader reader = Import<Compact2003Connector>(new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), 1, true, out selection))
            {
                byReportingDate = reader.ReadJournalEntries().ToList();
                debtorEntries = reader.ReadDebtorEntries().ToList();
                receivable = reader.ReadAccountsReceivable().Single();
            }

            // The December invoice is reported in January, the year-end accrual in the next year.
            Assert.Contains(byDate, e => e.ID == "24005");
            Assert.DoesNotContain(byReportingDate, e => e.ID == "24005");
            JournalEntry revenue = byReportingDate.Single(e => e.ID == "24001" && e.LedgerAccountID == "8000");
            Assert.Equal(new DateTime(2023, 12, 28), revenue.EntryDate);
            Assert.Equal(new DateTime(2024, 1, 2), revenue.EffectiveDate);
            Assert.Equal(2024, revenue.FinancialYear);
            Assert.Equal(1, revenue.FinancialPeriod);
            // Only the capital is an opening balance when the invoice is reported in 2024.
            Assert.Equal(new[] { "0500", "1000" }, byReportingDate.Where(e => e.JournalID == "TALDAVIA").Select(e => e.LedgerAccountID).ToArray());
            Assert.Equal(new[] { "24001", "24001", "24003", "24003" }, debtorEntries.Select(e => e.InvoiceNumber).ToArray());
            // The open invoice, reported on 7 March, is dated by its booking date.
            Assert.Equal(new DateTime(2024, 3, 5), receivable.InvoiceDate);
        }

        [Fact]
        public void DateRangeWithoutEntriesExportsNoEntries()
        {
            ISelection selection;
            using (ICompanyReader reader = Import<Globe2003Connector>(new DateTime(2022, 1, 1), new DateTime(2022, 12, 31), 0, false, out selection))
            {
                Assert.Empty(reader.ReadJournalEntries());
                // Nothing was invoiced yet at the reference date, the end of 2022.
                Assert.Empty(reader.ReadAccountsReceivable());
                Assert.Empty(reader.ReadAccountsPayable());
                Assert.Empty(reader.ReadDebtorEntries());
                Assert.Empty(reader.ReadCreditorEntries());
                Assert.Empty(reader.ReadJournalEntryDimensions());
                Assert.Empty(reader.ReadPeriods());
                Assert.Equal(7, reader.ReadLedgerAccounts().Count());
            }
        }
    }
}
