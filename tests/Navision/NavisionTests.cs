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

namespace RENVAFEN.Tests.Navision
{
    /// <summary>
    /// A hand-made Dynamics NAV 2009 database (two companies) on the SQL Server stand-in, read
    /// through the Navision connector as the program joins it: parameters, Connect, the company
    /// list, Select, Import, the readers.
    /// </summary>
    public class NavisionTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "nav-" + Guid.NewGuid().ToString("N"));
        private readonly SqlServerStandIn.TdsServer _server = new SqlServerStandIn.TdsServer();

        public NavisionTests()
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
            SQLiteTables.Table(db, "decimal(38,20)", true, name, columns, rows);
        }

        /// <summary>
        /// The database-wide tables: version and identifier settings, the object table; the
        /// Company table and users unless <paramref name="withCompanies"/> is false.
        /// </summary>
        private SQLiteConnection Database(string name, bool withCompanies)
        {
            var db = new SQLiteConnection("Data Source=" + Path.Combine(_folder, name + ".db"));
            db.Open();
            Table(db, "$ndo$dbproperty", "databaseversionno:i|identifiers|invalididentifierchars|convertidentifiers:i", "120|Object=\"Object\"|./\\'\"|1");
            Table(db, "Object", "timestamp|Type:i|Company Name|ID:i|Name",
                "|1||2000000002|User", "|1||2000000003|Member Of", "|1||2000000004|User Role", "|1||2000000005|Permission", "|1||2000000006|Company");
            if (withCompanies)
            {
                Table(db, "Company", "Name", "CRONUS Test", "Second Co.");
                Table(db, "User", "User ID|Name", "ADMIN|Administrator", "JDOE|John Doe");
                Table(db, "Member Of", "User ID|Role ID|Company", "ADMIN|SUPER|", "JDOE|BASIC|CRONUS Test", "JDOE|SUPER|");
                Table(db, "User Role", "Role ID|Name", "SUPER|Superuser", "BASIC|Basic user");
            }
            return db;
        }

        private void CreateNav2009Database()
        {
            using (SQLiteConnection db = Database("NAV2009", true))
            {
                // The second company's name holds '.', which NAV writes as '_' in table names.
                Table(db, "Second Co_$Company Information", "Name|City", "Second Company Ltd.|Utrecht");
                Table(db, "Second Co_$Accounting Period", "Starting Date:d|Name|New Fiscal Year:i", "2023-01-01|January|1");
                Table(db, "Second Co_$Dimension", "Code|Name", "AREA|Area");

                const string c = "CRONUS Test$";
                Table(db, c + "Company Information", "Name|City", "CRONUS Test Ltd.|Amsterdam");
                Table(db, c + "General Ledger Setup", "LCY Code", "EUR");
                Table(db, c + "Accounting Period", "Starting Date:d|Name|New Fiscal Year:i",
                    "2023-01-01|January|1", "2023-02-01|February|0", "2023-03-01|March|0", "2024-01-01|January|1");
                Table(db, c + "Dimension", "Code|Name", "PROJ|Project", "DEPT|Department");
                Table(db, c + "Dimension Value", "Dimension Code|Code|Name|Dimension Value Type:i",
                    "DEPT|ADMIN|Administration|0", "DEPT|SALES|Sales|0", "DEPT|TOTAL|All departments|2", "PROJ|P1|Project one|0");
                Table(db, c + "G_L Account", "No_|Name|Account Type:i|Income_Balance:i",
                    "0999|Balance sheet|1|1", "1000|Bank|0|1", "1300|Customers|0|1", "1600|Vendors|0|1", "3000|Capital|0|1",
                    "5610|Sales VAT|0|1", "5630|Purchase VAT|0|1", "6000|Revenue|0|0", "7000|Purchases|0|0");
                Table(db, c + "G_L Entry",
                    "Entry No_:i|Transaction No_:i|G_L Account No_|Posting Date:d|Document Date:d|Document No_|Description|Amount:n|" +
                    "Gen_ Posting Type:i|VAT Bus_ Posting Group|VAT Prod_ Posting Group|VAT Amount:n|Source Code|Source Type:i|Source No_|User ID",
                    "1|1|1000|2022-12-15|2022-12-15|OB-1|Capital paid in|1000|0|||0|GENJNL|0||ADMIN",
                    "2|1|3000|2022-12-15|2022-12-15|OB-1|Capital paid in|-1000|0|||0|GENJNL|0||ADMIN",
                    "3|2|1300|2023-01-10|2023-01-09|SI-1|Invoice SI-1|121|0|||0|SALES|1|C10|JDOE",
                    "4|2|6000|2023-01-10|2023-01-09|SI-1|Invoice SI-1|-100|2|DOM|HIGH|-21|SALES|1|C10|JDOE",
                    "5|2|5610|2023-01-10|2023-01-09|SI-1|Invoice SI-1|-21|0|||0|SALES|1|C10|JDOE",
                    "6|3|7000|2023-02-05|2023-02-03|PI-1|Invoice PI-1|50|1|DOM|HIGH|10.5|PURCHASES|2|V20|JDOE",
                    "7|3|5630|2023-02-05|2023-02-03|PI-1|Invoice PI-1|10.5|0|||0|PURCHASES|2|V20|JDOE",
                    "8|3|1600|2023-02-05|2023-02-03|PI-1|Invoice PI-1|-60.5|0|||0|PURCHASES|2|V20|JDOE",
                    "9|4|1000|2023-02-20|2023-02-20|PAY-1|Payment SI-1|121|0|||0|CASHRECJNL|1|C10|JDOE",
                    "10|4|1300|2023-02-20|2023-02-20|PAY-1|Payment SI-1|-121|0|||0|CASHRECJNL|1|C10|JDOE");
                using (SQLiteCommand cmd = db.CreateCommand())
                {
                    cmd.CommandText = "ALTER TABLE [" + c + "G_L Entry] ADD [Debit Amount] decimal(38,20); ALTER TABLE [" + c + "G_L Entry] ADD [Credit Amount] decimal(38,20); " +
                                      "UPDATE [" + c + "G_L Entry] SET [Debit Amount] = MAX(Amount, 0), [Credit Amount] = MAX(-Amount, 0)";
                    cmd.ExecuteNonQuery();
                }
                // Table 17 is the G/L Entry; table 21 (customer ledger) must not count.
                Table(db, c + "Ledger Entry Dimension", "Table ID:i|Entry No_:i|Dimension Code|Dimension Value Code",
                    "17|4|DEPT|SALES", "17|4|PROJ|P1", "17|6|DEPT|ADMIN", "21|4|DEPT|ADMIN");
                Table(db, c + "G_L Register", "No_:i|From Entry No_:i|To Entry No_:i|Creation Date:d",
                    "1|1|2|2022-12-15", "2|3|5|2023-01-11", "3|6|8|2023-02-05", "4|9|10|2023-02-20");
                Table(db, c + "Source Code", "Code|Description",
                    "CASHRECJNL|Cash receipt journal", "GENJNL|General journal", "PURCHASES|Purchases", "SALES|Sales");
                Table(db, c + "Gen_ Journal Template", "Name|Type:i|Source Code|Bal_ Account Type:i|Bal_ Account No_",
                    "CASHRCPT|3|CASHRECJNL|3|BANK1", "PURCH|2|PURCHASES|0|", "SALES|1|SALES|0|");
                Table(db, c + "Bank Account", "No_|Bank Acc_ Posting Group", "BANK1|BANKS");
                Table(db, c + "Bank Account Posting Group", "Code|G_L Bank Account No_", "BANKS|1000");
                Table(db, c + "VAT Posting Setup", "VAT Bus_ Posting Group|VAT Prod_ Posting Group|VAT %:n|Sales VAT Account|Purchase VAT Account",
                    "DOM|HIGH|21|5610|5630");
                const string relation = "No_|Name|Address|Address 2|Post Code|City|Country_Region Code|Phone No_|Fax No_|E-Mail|Home Page|VAT Registration No_";
                Table(db, c + "Customer", relation, "C10|Customer Ten|Dam 1||1012 JS|Amsterdam|NL|020-1234567||info@c10.example||NL001234567B01");
                Table(db, c + "Vendor", relation, "V20|Vendor Twenty|Main Street 20|Unit 2|3511 AA|Utrecht|NL|030-7654321||||NL009876543B01");
                Table(db, c + "Customer Bank Account", "Customer No_|Code|Bank Account No_|IBAN", "C10|MAIN|123456789|NL01BANK0123456789");
                Table(db, c + "Vendor Bank Account", "Vendor No_|Code|Bank Account No_|IBAN", "V20|MAIN|987654321|NL02BANK0987654321");
                const string ledger = "Entry No_:i|{0} No_|Posting Date:d|Document Date:d|Due Date:d|Document Type:i|Document No_|External Document No_|" +
                                      "Description|Currency Code|Source Code|User ID|{1} (LCY):n|Inv_ Discount (LCY):n";
                Table(db, c + "Cust_ Ledger Entry", string.Format(ledger, "Customer", "Sales"),
                    "1|C10|2023-01-10|2023-01-09|2023-02-09|2|SI-1||Invoice SI-1||SALES|JDOE|100|0",
                    "2|C10|2023-02-20|2023-02-20|2023-02-20|1|PAY-1||Payment SI-1||CASHRECJNL|JDOE|0|0");
                Table(db, c + "Vendor Ledger Entry", string.Format(ledger, "Vendor", "Purchase"),
                    "1|V20|2023-02-05|2023-02-03|2023-03-07|2|PI-1|VINV-77|Invoice PI-1||PURCHASES|JDOE|-50|0",
                    "2|V20|2023-04-10|2023-04-10|2023-05-10|2|PI-2|VINV-78|Invoice PI-2||PURCHASES|JDOE|-20|0");
                const string detailed = "Entry No_:i|{0} Ledger Entry No_:i|Entry Type:i|Posting Date:d|Document No_|Amount:n|Amount (LCY):n|Source Code|Initial Entry Due Date:d";
                Table(db, c + "Detailed Cust_ Ledg_ Entry", string.Format(detailed, "Cust_"),
                    "1|1|1|2023-01-10|SI-1|121|121|SALES|2023-02-09", "2|2|1|2023-02-20|PAY-1|-121|-121|CASHRECJNL|2023-02-20",
                    "3|1|2|2023-02-20|PAY-1|-121|-121|CASHRECJNL|2023-02-09", "4|2|2|2023-02-20|PAY-1|121|121|CASHRECJNL|2023-02-20");
                Table(db, c + "Detailed Vendor Ledg_ Entry", string.Format(detailed, "Vendor"),
                    "1|1|1|2023-02-05|PI-1|-60.5|-60.5|PURCHASES|2023-03-07", "2|2|1|2023-04-10|PI-2|-24.2|-24.2|PURCHASES|2023-05-10");
            }
        }

        private static bool Progress(int progress, int count, string message, Exception exception, bool cancel)
        {
            return true;
        }

        /// <summary>
        /// Takes the parameters once into a list, points them at the stand-in's database,
        /// connects and fills the company list.
        /// </summary>
        private List<IParameter> Connect(NavisionConnector connector, string database)
        {
            List<IParameter> parameters = connector.Parameters.ToList();
            Parameter.Find(parameters, "server").Value = "127.0.0.1," + _server.Port;
            Parameter.Find(parameters, "database").Value = database;
            Parameter.Find(parameters, "integratedsecurity").Value = false;
            Parameter.Find(parameters, "username").Value = "sa";
            Parameter.Find(parameters, "password").Value = "secret";
            IConnection connection = connector.Connect(parameters);
            Parameter.Find(parameters, "company").Refresh(connection);
            return parameters;
        }

        private static NavisionConnector FindConnector()
        {
            // The program finds the connector among the GALRENIA.*.dll beside it.
            string folder = Path.GetDirectoryName(typeof(NavisionTests).Assembly.Location);
            return Connector.EnumerateConnectors(folder).OfType<NavisionConnector>().Single();
        }

        [Fact]
        public void CompanyListShowsBothCompaniesAndTheExportOfOneHoldsItsEntities()
        {
            CreateNav2009Database();
            NavisionConnector connector = FindConnector();
            List<IParameter> parameters = Connect(connector, "NAV2009");

            IParameter companies = Parameter.Find(parameters, "company");
            var list = (BindingList<NavisionCompanyProxy>)companies.Default;
            Assert.Equal(new[] { "CRONUS Test", "Second Co." }, list.Select(p => p.ID).ToArray());
            Assert.Equal(new[] { "Amsterdam", "Utrecht" }, list.Select(p => p.Location).ToArray());
            var company = (NavisionCompany)list[0].ToCompany();
            Assert.Equal("CRONUS Test Ltd.", company.Description);
            Assert.Equal(new[] { "Department", "Project" }, company.DimensionNames.ToArray());
            // The AP/AR date is the end of the latest period (a month, as it is the last).
            Assert.Equal(2024, company.ActualFinancialYear);
            Assert.Equal(new DateTime(2024, 1, 31, 23, 59, 59), company.DateAPAR);

            companies.Value = list[0];
            Parameter.Find(parameters, "yearfirst").Value = 2023;
            Parameter.Find(parameters, "periodfirst").Value = 0;
            Parameter.Find(parameters, "periodlast").Value = 12;
            Parameter.Find(parameters, "dateapar").Value = new DateTime(2023, 2, 10);
            Parameter.Find(parameters, "dateopenbal").Value = new DateTime(2023, 1, 1);
            ISelection selection = connector.Select(parameters);
            // The program exports what the connector supports: all that the reader reads.
            Assert.Equal(EntitySelectionFlags.All, connector.SupportedEntities & EntitySelectionFlags.All);
            selection.Entities = connector.SupportedEntities;
            using (ICompanyReader reader = selection.Company.Import(selection, Progress))
            {
                Assert.Equal(new[] { "1000", "1300", "1600", "3000", "5610", "5630", "6000", "7000" }, reader.ReadLedgerAccounts().Select(a => a.ID).ToArray());
                Assert.Equal(LedgerAccountType.ProfitAndLoss, reader.ReadLedgerAccounts().Single(a => a.ID == "6000").Type);
                Assert.Equal(new[] { "January", "February", "March" }, reader.ReadPeriods().Select(p => p.Description).ToArray());

                List<JournalEntry> entries = reader.ReadJournalEntries().ToList();
                // Two opening balance lines (balance accounts before 2023) and eight entries of 2023.
                Assert.Equal(10, entries.Count);
                Assert.Equal(new[] { "1000", "3000" }, entries.Where(e => e.FinancialPeriod == 0).Select(e => e.LedgerAccountID).ToArray());
                Assert.Equal(entries.Sum(e => e.DebitAmount), entries.Sum(e => e.CreditAmount));
                JournalEntry revenue = entries.Single(e => e.LedgerAccountID == "6000");
                Assert.Equal(100m, revenue.CreditAmount);
                Assert.Equal("DOM HIGH", revenue.VATCode);
                Assert.Equal(-21m, revenue.VATAmount);
                Assert.Equal(1, revenue.FinancialPeriod);
                Assert.Equal("C10", revenue.DebtorID);
                Assert.Equal(new DateTime(2023, 1, 11), revenue.EntryDate);
                Assert.Equal(new[] { "SALES", "P1" }, revenue.Dimensions.Select(d => d.Value).ToArray());
                JournalEntry purchase = entries.Single(e => e.LedgerAccountID == "7000");
                Assert.Equal("V20", purchase.CreditorID);
                Assert.Equal(2, purchase.FinancialPeriod);
                Assert.Equal(new[] { "ADMIN", "" }, purchase.Dimensions.Select(d => d.Value).ToArray());

                // Each value on an entry is a code of the dimension entity, under the same number.
                List<JournalEntryDimension> dimensions = reader.ReadJournalEntryDimensions().ToList();
                Assert.Equal(new[] { "1 ADMIN Administration", "1 SALES Sales", "2 P1 Project one" },
                    dimensions.Select(d => d.Dimension + " " + d.ID + " " + d.Description).ToArray());
                foreach (JournalEntryDimension value in entries.SelectMany(e => e.Dimensions).Where(d => d.Value != ""))
                {
                    Assert.Contains(dimensions, d => d.Dimension == value.Dimension && d.ID == value.Value);
                }

                TaxCode tax = reader.ReadTaxCodes().Single();
                Assert.Equal("DOM HIGH", tax.ID);
                Assert.Equal("5630", tax.LedgerAccountPayable);
                Assert.Equal(21d, tax.Percentage);

                List<Journal> journals = reader.ReadJournals().ToList();
                Assert.Equal(new[] { "TALDAVIA", "CASHRECJNL", "GENJNL", "PURCHASES", "SALES" }, journals.Select(j => j.ID).ToArray());
                Assert.Equal("1000", journals.Single(j => j.ID == "CASHRECJNL").LedgerAccountID);
                Assert.Equal(JournalType.Sales, journals.Single(j => j.ID == "SALES").Type);
                // The cash receipts template balances to a bank account.
                Assert.Equal(JournalType.Bank, journals.Single(j => j.ID == "CASHRECJNL").Type);

                Debtor debtor = reader.ReadDebtors().Single();
                Assert.Equal("Amsterdam", debtor.StreetAddress.City);
                Assert.Equal(new[] { "123456789", "NL01BANK0123456789" }, debtor.BankAccount.ToArray());
                Assert.Equal("Unit 2", reader.ReadCreditors().Single().StreetAddress.Property);

                // Open on the AP/AR date: the sales invoice (paid later) and the purchase invoice.
                AccountReceivable receivable = reader.ReadAccountsReceivable().Single();
                Assert.Equal("SI-1", receivable.InvoiceNumber);
                Assert.Equal(121m, receivable.InvoiceOpenAmount);
                Assert.Equal("EUR", receivable.CurrencyCode);
                AccountPayable payable = reader.ReadAccountsPayable().Single();
                Assert.Equal(60.5m, payable.InvoiceOpenAmount);

                // The entry queries take Gregorian dates under a culture with another calendar too:
                // the invoice after the last period stays out.
                CultureInfo culture = CultureInfo.CurrentCulture;
                CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                List<DebtorEntry> debtorEntries;
                CreditorEntry creditorEntry;
                try
                {
                    debtorEntries = reader.ReadDebtorEntries().ToList();
                    creditorEntry = reader.ReadCreditorEntries().Single();
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
                Assert.Equal(new[] { CreditorDebtorEntryType.Invoice, CreditorDebtorEntryType.Payment }, debtorEntries.Select(e => e.Type).ToArray());
                Assert.Equal(21m, debtorEntries[0].VatAmount);
                Assert.Equal(-60.5m, creditorEntry.TotalAmount);
                Assert.Equal("VINV-77", creditorEntry.Reference);

                // One user per user, with a group per role.
                Assert.Equal(new[] { "ADMIN SUPER", "JDOE BASIC SUPER" }, reader.ReadUsers().Select(u => u.ID + " " + string.Join(" ", u.Groups)).ToArray());
                Assert.Equal(new[] { "SUPER", "BASIC" }, reader.ReadUserGroups().Select(g => g.ID).ToArray());
            }

            // Over 2023 and 2024 each year's opening balance is as of that year's start: 2024's
            // holds what 2023 posted on the balance accounts.
            selection.General.YearPeriodLast.Year = 2024;
            using (ICompanyReader reader = selection.Company.Import(selection, Progress))
            {
                List<JournalEntry> opening = reader.ReadJournalEntries().Where(e => e.FinancialPeriod == 0 && e.FinancialYear == 2024).ToList();
                Assert.Equal(new[] { "1000", "1600", "3000", "5610", "5630" }, opening.Select(e => e.LedgerAccountID).ToArray());
                Assert.Equal(1121m, opening[0].DebitAmount);
            }
        }

        /// <summary>
        /// The database raised to NAV 2013 (version 70000): G/L entries carry a dimension set ID,
        /// and no dimension set is defined yet. With the dimension entity the entries are read,
        /// without dimensions.
        /// </summary>
        [Fact]
        public void Nav2013WithoutDimensionSetsReadsTheEntries()
        {
            CreateNav2009Database();
            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(_folder, "NAV2009.db")))
            {
                db.Open();
                using (SQLiteCommand cmd = db.CreateCommand())
                {
                    cmd.CommandText = "UPDATE [$ndo$dbproperty] SET databaseversionno = 70000; ALTER TABLE [CRONUS Test$G_L Entry] ADD [Dimension Set ID] int DEFAULT 0";
                    cmd.ExecuteNonQuery();
                }
                Table(db, "CRONUS Test$Dimension Set Entry", "Dimension Set ID:i|Dimension Code|Dimension Value Code");
            }
            NavisionConnector connector = FindConnector();
            List<IParameter> parameters = Connect(connector, "NAV2009");
            IParameter companies = Parameter.Find(parameters, "company");
            companies.Value = ((BindingList<NavisionCompanyProxy>)companies.Default)[0];
            Parameter.Find(parameters, "yearfirst").Value = 2023;
            Parameter.Find(parameters, "periodlast").Value = 12;
            ISelection selection = connector.Select(parameters);
            selection.Entities = connector.SupportedEntities;
            using (ICompanyReader reader = selection.Company.Import(selection, Progress))
            {
                List<JournalEntry> entries = reader.ReadJournalEntries().ToList();
                Assert.Equal(10, entries.Count);
                Assert.All(entries, e => Assert.Empty(e.Dimensions));
            }
        }

        /// <summary>
        /// From the program's start: a wrong database name gives the connection message with its
        /// connection string; back on the database page, the right name lists the companies and
        /// the first is written to a CSV zip, each user once and the cash receipts journal as bank.
        /// </summary>
        [Fact]
        public void ProgramShowsTheWrongDatabaseAndWritesTheFirstCompanyToACsvZip()
        {
            CreateNav2009Database();
            List<string> boxes = WizardTests.Run(() =>
            {
                var main = new global::RENVAFEN.RENVAFEN(Path.GetDirectoryName(typeof(global::RENVAFEN.RENVAFEN).Assembly.Location));
                FormWizardBase database = WizardTests.Start(main, c => c is NavisionConnector);
                WizardTests.Find<Control>(database, "server").Text = "127.0.0.1," + _server.Port;
                WizardTests.Find<Control>(database, "database").Text = "NAV2008";
                WizardTests.Find<CheckEdit>(database, "integratedsecurity").Checked = false;
                WizardTests.Find<Control>(database, "username").Text = "sa";
                WizardTests.Find<Control>(database, "password").Text = "secret";
                database.OnNextClick(database, EventArgs.Empty);
                FormWizardBase page = WizardTests.Shown();
                page.OnPreviousClick(page, EventArgs.Empty);

                Assert.Same(database, WizardTests.Shown());
                WizardTests.Find<Control>(database, "database").Text = "NAV2009";
                database.OnNextClick(database, EventArgs.Empty);
                page = WizardTests.Shown();
                Assert.Equal(2, ((IList)WizardTests.Find<GridControl>(page, "company").DataSource).Count);
                page.OnNextClick(page, EventArgs.Empty);
                Assert.Equal("CRONUS Test", main.Company.ID);

                page = WizardTests.Shown();
                WizardTests.Find<SpinEdit>(page, "yearfirst").Value = 2023;
                WizardTests.Find<SpinEdit>(page, "periodlast").Value = 3;
                WizardTests.Find<DateEdit>(page, "dateapar").DateTime = new DateTime(2023, 2, 10);
                WizardTests.Find<DateEdit>(page, "dateopenbal").DateTime = new DateTime(2023, 1, 1);
                page.OnNextClick(page, EventArgs.Empty);

                WizardTests.ExportCsv("export.zip", _folder);
            });
            // The stand-in refuses the login to a database it does not hold.
            Assert.Contains("Failed to connect SQL connection. SQL: Data Source=127.0.0.1," + _server.Port + ";Initial Catalog=NAV2008;", boxes[0]);

            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(_folder, "export.zip")))
            {
                string[] users = WizardTests.Lines(zip, "export_users.txt");
                Assert.Equal(new[] { "ADMIN", "JDOE" }, users.Skip(1).Select(line => line.Split('|')[2]).ToArray());
                Assert.Contains("|CASHRECJNL|Cash receipt journal|Bank|1000", WizardTests.Lines(zip, "export_journals.txt")[2]);
            }
        }

        /// <summary>
        /// A database without NAV's Company table is no NAV database: filling the company list
        /// gives the connector's error with SQL Server's number for a missing object.
        /// </summary>
        [Fact]
        public void DatabaseWithoutCompanyTableGivesTheConnectorsError()
        {
            Database("OTHER", false).Dispose();
            var e = Assert.ThrowsAny<ConnectorException>(() => Connect(FindConnector(), "OTHER"));
            Assert.StartsWith("Failed to execute SQL Reader", e.Message);
            Assert.Equal("208", e.ExceptionID);
        }
    }
}
