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
using RENVAFEN.GUI;
using RENVAFEN.Tests.Wizard;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.Oracle
{
    /// <summary>
    /// Runs the Oracle Financials R11 and R12 connectors on the Oracle client stand-in, over SQLite
    /// files built from the hand-made E-Business Suite extract beside this source (ebs.sql), as the
    /// program joins them: parameters, Connect, the ledger and segment lists, Select, Import, the
    /// readers; and once through the program's wizard.
    /// </summary>
    public class OracleTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "oracle-ebs-" + Guid.NewGuid().ToString("N"));
        private readonly List<string> _messages = new List<string>();

        public OracleTests()
        {
            Directory.CreateDirectory(_folder);
            string script = File.ReadAllText(Source("ebs.sql"));
            Create("FIN12", script);
            // R11 keeps the same data under its own names: sets of books, suppliers in PO.
            Create("FIN11", script.Replace("gl_ledgers", "gl_sets_of_books").Replace("ledger_id", "set_of_books_id")
                .Replace("ap_supplier_sites_all", "po_vendor_sites_all").Replace("ap_suppliers", "po_vendors").Replace("'12.1.3'", "'11.5.10.2'"));
            Environment.SetEnvironmentVariable("ORACLE_STANDIN_DATA", _folder);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("ORACLE_STANDIN_DATA", null);
            Directory.Delete(_folder, true);
        }

        private static string Source(string name, [CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), name);
        }

        private void Create(string service, string script)
        {
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(_folder, service + ".db")))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = script;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The program finds the connector among the GALRENIA.*.dll beside it.</summary>
        private static T Find<T>() where T : IConnector
        {
            return Connector.EnumerateConnectors(Path.GetDirectoryName(typeof(OracleTests).Assembly.Location)).OfType<T>().Single();
        }

        private static void Set(List<IParameter> parameters, string name, object value)
        {
            Parameter.Find(parameters, name).Value = value;
        }

        /// <summary>
        /// Fills the connection parameters, connects, lists the ledgers and picks one (or the given
        /// one), lists its balancing segments and picks company 01, and selects for 2023.
        /// </summary>
        private ISelection Select(IConnector connector, string service, List<object> ledgers, Func<object, object> ledger = null)
        {
            List<IParameter> parameters = connector.Parameters.ToList();
            Set(parameters, "server", "127.0.0.1");
            Set(parameters, "port", 1521);
            Set(parameters, "servicename", service);
            Set(parameters, "username", "apps");
            Set(parameters, "password", "apps");
            Set(parameters, "yearfirst", 2023);
            Set(parameters, "dateapar", new DateTime(2023, 12, 31));
            IConnection connection = connector.Connect(parameters);

            IParameter ledgerList = Parameter.Find(parameters, "ledger_id");
            ledgerList.Refresh(connection);
            ledgers.AddRange(((IEnumerable)ledgerList.Default).Cast<object>());
            ledgerList.Value = ledger == null ? ledgers[0] : ledger(ledgers[0]);

            IParameter segments = Parameter.Find(parameters, "balancing_segment");
            segments.Refresh(connection);
            Assert.Equal(new[] { "01", "02" }, ((IEnumerable)segments.Default).Cast<object>().Select(s => s.ToString()).ToArray());
            segments.Value = ((IEnumerable)segments.Default).Cast<object>().First();

            return connector.Select(parameters);
        }

        private bool Progress(int progress, int count, string message, Exception exception, bool cancel)
        {
            _messages.Add(message);
            return true;
        }

        private static string Kind(CreditorDebtorEntryType type)
        {
            return type == CreditorDebtorEntryType.Invoice ? "Invoice" : type == CreditorDebtorEntryType.Payment ? "Payment" : "Unknown";
        }

        /// <summary>What both exports give: the entities in the order the importer reads them.</summary>
        private static void AssertExport(ICompanyReader reader)
        {
            AccountPayable payable = reader.ReadAccountsPayable().Single();
            Assert.Equal(new object[] { "S001", "INV-100", 121m, 71m, 2023, 3, new DateTime(2023, 4, 7), "MSMITH" },
                new object[] { payable.CreditorID, payable.InvoiceNumber, payable.InvoiceAmount, payable.InvoiceOpenAmount, payable.FinancialYear, payable.FinancialPeriod, payable.InvoiceDueDate, payable.UserID });
            AccountReceivable receivable = reader.ReadAccountsReceivable().Single();
            Assert.Equal(new object[] { "C001", "AR-200", 242m, 142m, 2 },
                new object[] { receivable.DebtorID, receivable.InvoiceNumber, receivable.InvoiceAmount, receivable.InvoiceOpenAmount, receivable.FinancialPeriod });

            Creditor creditor = reader.ReadCreditors().Single();
            Assert.Equal(new[] { "S001", "Acme Supplies BV", "Utrecht", "30 Days", "NL01BANK0123456789" },
                new[] { creditor.ID, creditor.CompanyName, creditor.StreetAddress.City, creditor.TermsOfPayment, creditor.BankAccount.Single() });
            Assert.Equal(new[] { "Invoice 3 121 100 21", "Payment 4 -50 -50 0" },
                reader.ReadCreditorEntries().Select(e => Kind(e.Type) + " " + e.FinancialPeriod + " " + e.TotalAmount + " " + e.NettAmount + " " + e.VatAmount).ToArray());

            Debtor debtor = reader.ReadDebtors().Single();
            Assert.Equal(new[] { "C001", "Beta Retail NV", "Gent", "09-2233446", "14 Days", "BE02BANK9876543210" },
                new[] { debtor.ID, debtor.CompanyName, debtor.StreetAddress.City, debtor.Fax, debtor.TermsOfPayment, debtor.BankAccount.Single() });
            Assert.Equal(new[] { "Invoice 2 242 200 42", "Payment 3 -100 -100 0" },
                reader.ReadDebtorEntries().Select(e => Kind(e.Type) + " " + e.FinancialPeriod + " " + e.TotalAmount + " " + e.NettAmount + " " + e.VatAmount).ToArray());

            List<LedgerAccount> accounts = reader.ReadLedgerAccounts().ToList();
            Assert.Equal(new[] { "0500", "1100", "1300", "1600", "4000", "8000" }, accounts.Select(a => a.ID).ToArray());
            Assert.Equal(LedgerAccountType.ProfitAndLoss, accounts.Single(a => a.ID == "8000").Type);
            Assert.Equal(LedgerAccountType.Balance, accounts.Single(a => a.ID == "1600").Type);
        }

        /// <summary>The period entries of company 01 (company 02's line is left out), with their segments as dimensions.</summary>
        private static void AssertEntries(IEnumerable<JournalEntry> entries)
        {
            Assert.Equal(new[] { "101 Manual 1 4000 200", "101 Manual 1 1100 -200", "102 Receivables 2 1300 242", "102 Receivables 2 8000 -242", "103 Payables 3 4000 121", "103 Payables 3 1600 -121" },
                entries.Select(e => e.ID + " " + e.JournalID + " " + e.FinancialPeriod + " " + e.LedgerAccountID + " " + (e.DebitAmount - e.CreditAmount)).ToArray());
            JournalEntry first = entries.First();
            Assert.Equal(new[] { "Company=01", "Account=4000", "Cost Center=100" }, first.Dimensions.Select(d => d.ID + "=" + d.Value).ToArray());
            Assert.Equal(new[] { "C001", "AR-200" }, new[] { entries.ElementAt(2).DebtorID, entries.ElementAt(2).InvoiceNumber });
            Assert.Equal("JDOE", first.UserID);
        }

        [Fact]
        public void Oracle11ExportsSetOfBooksOfCompany01()
        {
            var connector = Find<Oracle11Connector>();
            var ledgers = new List<object>();
            ISelection selection = Select(connector, "FIN11", ledgers);
            Assert.Equal("1 Vision NL", string.Join("|", ledgers.Cast<Oracle11Ledger>().Select(l => l.ID + " " + l.Description)));

            using (ICompanyReader reader = selection.Company.Import(selection, Progress))
            {
                Assert.Equal("Oracle eBusiness suite 11.5.10.2 | database 11.2.0.4.0", _messages[0]);
                AssertExport(reader);

                // The first period is 1: no opening balance.
                AssertEntries(reader.ReadJournalEntries().ToList());
                Assert.Equal(new[] { "Payables", "Receivables", "Manual" }, reader.ReadJournals().Select(j => j.ID).ToArray());
                Assert.Equal(10, reader.ReadJournalEntryDimensions().Count());
                Assert.Equal(new[] { "JDOE", "MSMITH" }, reader.ReadUsers().Select(u => u.ID).ToArray());
            }
        }

        [Fact]
        public void SetOfBooksThatDoesNotExistStopsTheReader()
        {
            var connector = Find<Oracle11Connector>();
            ISelection selection = Select(connector, "FIN11", new List<object>(), listed =>
            {
                var ledger = (Oracle11Ledger)listed;
                return new Oracle11Ledger { ID = "999", Description = "Closed", AccountIDSegment = ledger.AccountIDSegment, BalancingSegment = ledger.BalancingSegment, SegmentValueSet = ledger.SegmentValueSet };
            });

            // The reader's own plain ArgumentException, not one of a failing call inside it.
            ArgumentException error = Assert.Throws<ArgumentException>(() => selection.Company.Import(selection, Progress));
            Assert.Equal(new ArgumentException().Message, error.Message);
            Assert.Null(error.InnerException);
        }

        /// <summary>
        /// From the program's start: the wizard lists the ledger (R11: the set of books) and its
        /// balancing segments in grids, and writes company 01 of 2023, with every entity the entity
        /// page offers, to a CSV zip; gives the zip.
        /// </summary>
        private ZipArchive ExportThroughTheWizard<T>(string service, string processed) where T : IConnector
        {
            List<string> boxes = WizardTests.Run(() =>
            {
                var main = new global::RENVAFEN.RENVAFEN(Path.GetDirectoryName(typeof(global::RENVAFEN.RENVAFEN).Assembly.Location));
                FormWizardBase page = WizardTests.Start(main, c => c is T);
                WizardTests.Find<Control>(page, "server").Text = "127.0.0.1";
                WizardTests.Find<SpinEdit>(page, "port").Value = 1521;
                WizardTests.Find<Control>(page, "servicename").Text = service;
                WizardTests.Find<Control>(page, "username").Text = "apps";
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                Assert.Equal("1", ((IEnumerable)WizardTests.Find<GridControl>(page, "ledger_id").DataSource).Cast<object>().Single().ToString());
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                Assert.Equal(new[] { "01", "02" }, ((IEnumerable)WizardTests.Find<GridControl>(page, "balancing_segment").DataSource).Cast<object>().Select(s => s.ToString()).ToArray());
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                Assert.IsType<FormEntity>(page);
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                WizardTests.Find<SpinEdit>(page, "yearfirst").Value = 2023;
                WizardTests.Find<SpinEdit>(page, "periodlast").Value = 12;
                WizardTests.Find<DateEdit>(page, "dateapar").DateTime = new DateTime(2023, 12, 31);
                page.OnNextClick(page, EventArgs.Empty);

                Assert.Contains(processed, WizardTests.ExportCsv("export.zip", _folder));
            });
            Assert.Empty(boxes);
            return ZipFile.OpenRead(Path.Combine(_folder, "export.zip"));
        }

        [Fact]
        public void WizardWritesTheOracle12LedgerToACsvZip()
        {
            using (ZipArchive zip = ExportThroughTheWizard<Oracle12Connector>("FIN12", "+ : 8 records processed (in balance)"))
            {
                Assert.Contains("|0|S001|INV-100|2023-03-08|2023-04-07|121.00|71.00|Office chairs|MSMITH|2023003|", WizardTests.Lines(zip, "export_ap.txt")[1]);
                string[] entries = WizardTests.Lines(zip, "export_journalentries.txt");
                // The first period is 0, so the opening balance of period 1 leads the entries.
                Assert.Equal(new[] { "0500|TALDAVIA|2023000|0.00|1000.00", "1100|TALDAVIA|2023000|1000.00|0.00" },
                    entries.Skip(1).Take(2).Select(line => WizardTests.Fields(line, 3, 4, 5, 10, 11)).ToArray());
                Assert.Contains("|0|4000|Manual|2023001|101|2023-01-20|2023-01-20|Office supplies|200.00|0.00|", entries[3]);
                Assert.Contains("|0|S001|Payables|2023003|INV-100|2023-03-08|2023-04-07|2023-03-10|Office chairs|INV-100|100.00|21.00|0.00|121.00|MSMITH|", WizardTests.Lines(zip, "export_creditorentries.txt")[1]);
                Assert.Contains("|0|C001|Receivables|2023002|AR-200|2023-02-05|2023-02-19|2023-02-05|Shop fittings|AR-200|200.00|42.00|0.00|242.00|MSMITH|", WizardTests.Lines(zip, "export_debitorentries.txt")[1]);
                Assert.Equal(new[] { "TALDAVIA", "Payables", "Receivables", "Manual" }, WizardTests.Lines(zip, "export_journals.txt").Skip(1).Select(line => line.Split('|')[2]).ToArray());
                Assert.Equal(new[] { "0500", "1100", "1300", "1600", "4000", "8000" }, WizardTests.Lines(zip, "export_ledgeraccounts.txt").Skip(1).Select(line => line.Split('|')[2]).ToArray());
                Assert.Equal(new[] { 2, 6, 2 }, new[] { 1, 2, 3 }.Select(dimension => WizardTests.Lines(zip, "export_journalentrydimensions" + dimension + ".txt").Length - 1).ToArray());
                Assert.Equal(new[] { "0|0|JDOE|John Doe", "1|0|MSMITH|Mary Smith" }, WizardTests.Lines(zip, "export_users.txt").Skip(1).ToArray());
                // Manual follows Receivables and has a type of its own.
                Assert.EndsWith("|0|Manual|Manual|Unknown|", WizardTests.Lines(zip, "export_journals.txt")[4]);
            }
        }

        [Fact]
        public void WizardWritesTheOracle11SetOfBooksToACsvZip()
        {
            Func<string, string> periodInvoiceTotalAndType = line => WizardTests.Fields(line, 4, 5, 14, 16);
            using (ZipArchive zip = ExportThroughTheWizard<Oracle11Connector>("FIN11", "+ : 6 records processed (in balance)"))
            {
                Assert.Contains("|0|S001|INV-100|2023-03-08|2023-04-07|121.00|71.00|Office chairs|MSMITH|2023003|", WizardTests.Lines(zip, "export_ap.txt")[1]);
                Assert.Contains("|0|C001|AR-200|2023-02-05|2023-02-19|242.00|142.00|Shop fittings|MSMITH|2023002|", WizardTests.Lines(zip, "export_ar.txt")[1]);
                Assert.Contains("|0|S001|Acme Supplies BV|Industrieweg 1|3542 AD|Utrecht|", WizardTests.Lines(zip, "export_creditors.txt")[1]);
                Assert.Equal(new[] { "2023003|INV-100|121.00|Normal", "2023004|INV-100|-50.00|Credit" }, WizardTests.Lines(zip, "export_creditorentries.txt").Skip(1).Select(periodInvoiceTotalAndType).ToArray());
                Assert.Contains("|0|C001|Beta Retail NV|Marktplein 3|9000|Gent|", WizardTests.Lines(zip, "export_debitors.txt")[1]);
                Assert.Equal(new[] { "2023002|AR-200|242.00|Normal", "2023003|AR-200|-100.00|Credit" }, WizardTests.Lines(zip, "export_debitorentries.txt").Skip(1).Select(periodInvoiceTotalAndType).ToArray());
                // Manual follows Receivables and has a type of its own.
                Assert.EndsWith("|0|Manual|Manual|Unknown|", WizardTests.Lines(zip, "export_journals.txt")[3]);
            }
        }
    }
}
