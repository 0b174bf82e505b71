using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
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

namespace RENVAFEN.Tests.JDE
{
    /// <summary>
    /// One hand-made JD Edwards database (jde.sql beside this source, one SQLite file JDE.db) read
    /// through the three JD Edwards connectors as the program joins them: SQL Server on the SQL
    /// Server stand-in (database JDE), Oracle on the Oracle client stand-in (service JDE) and DB2
    /// through the ODBC data source TALDAVIA_JDE_DB2 of stubs/odbc pointed at the same file.
    /// </summary>
    public class JDETests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "jde-" + Guid.NewGuid().ToString("N"));
        private readonly SqlServerStandIn.TdsServer _server = new SqlServerStandIn.TdsServer();

        private static string Source(string name, [CallerFilePath] string source = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), name));
        }

        public JDETests()
        {
            Directory.CreateDirectory(_folder);
            string database = Path.Combine(_folder, "JDE.db");
            using (var connection = new SQLiteConnection("Data Source=" + database))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(Source("jde.sql"));
                    command.ExecuteNonQuery();
                }
            }
            _server.Start(0, _folder);
            Environment.SetEnvironmentVariable("ORACLE_STANDIN_DATA", _folder);
            string odbcIni = Path.Combine(_folder, "odbc.ini");
            File.WriteAllText(odbcIni, File.ReadAllText(Source("../../stubs/odbc/odbc.ini")).Replace("Database=jde.db", "Database=" + database));
            Environment.SetEnvironmentVariable("ODBCINI", odbcIni);
        }

        public void Dispose()
        {
            _server.Stop();
            Environment.SetEnvironmentVariable("ORACLE_STANDIN_DATA", null);
            Directory.Delete(_folder, true);
        }

        private static void Set(List<IParameter> parameters, string name, object value)
        {
            Parameter.Find(parameters, name).Value = value;
        }

        /// <summary>
        /// The connector as the program finds it, with its connection parameters pointed at the
        /// database and the given table prefix, connected.
        /// </summary>
        private IConnection Connect(string type, string prefix, out List<IParameter> parameters)
        {
            IConnector connector = Connector.EnumerateConnectors(Path.GetDirectoryName(typeof(JDETests).Assembly.Location)).Single(c => c.GetType().Name == type);
            parameters = connector.Parameters.ToList();
            if (connector is JDEConnectorMSSQL)
            {
                Set(parameters, "server", "127.0.0.1," + _server.Port);
                Set(parameters, "database", "JDE");
                Set(parameters, "integratedsecurity", false);
            }
            else if (connector is JDEConnectorOracle)
            {
                Set(parameters, "server", "127.0.0.1");
                Set(parameters, "port", 1521);
                Set(parameters, "servicename", "JDE");
            }
            Set(parameters, "username", "jde");
            Set(parameters, "password", "jde");
            Set(parameters, "tableprefix", prefix);
            Set(parameters, "yearfirst", 2023);
            Set(parameters, "dateopenbal", new DateTime(2023, 1, 1));
            Set(parameters, "dateapar", new DateTime(2023, 12, 31));
            return connector.Connect(parameters);
        }

        /// <summary>What each connector reads from company 00001, ledger type AA, 2023 (periods 0-14).</summary>
        private static readonly string[] Expected =
        {
            "AP 4001 INV-77 2023-03-01 2023-03-17 242 142 EUR 2023 3 Office paper JDOE",
            "AR 3001 2001 2023-02-07 2023-03-11 1210 1210 EUR 2023 2 Invoice February MSMITH",
            "AR 3001 2002 2023-03-21 2023-03-21 -100 -100 EUR 2023 3 Credit March MSMITH",
            "Creditor|4001|Acme Supplies BV|Industrieweg 7|3542 AD|Utrecht|NL|||NL009876543B01|N14",
            "CE 4001 Invoice INV-77 2023-03-01 2023-03-03 2023-03-17 2023 3 PV 242 200 42 PO-12 Office paper JDOE",
            "Debtor|3001|Beta Retail NV|Veldstraat 10, Unit 2|9000|Gent|BE|09-2233445|info@beta.example|BE0123456789|N30",
            "DE 3001 Invoice 2001 2023-02-07 2023-02-09 2023-03-11 2023 2 RI 1210 1000 210 SO-55 Invoice February MSMITH",
            "DE 3001 CreditNote 2002 2023-03-21 2023-03-21 2023-03-21 2023 3 RM -100 -100 0 SO-55 Credit March MSMITH",
            // Numbered as the entries are, by the default account structure GLOBJ+GLSUB; 5010 of
            // business unit 300 gives a code that business unit 100 already gave.
            "GL 1000 Balance Assets",
            "GL 1110 Balance Bank",
            "GL 1210 Balance Accounts receivable",
            "GL 4110 Balance Accounts payable",
            "GL 5010 ProfitAndLoss Sales",
            "GL 6010.01 ProfitAndLoss Office paper",
            // The balances brought forward into 2023 of ledger AA (not BA, not 2022), on the balance sheet accounts.
            "JE  TALDAVIA 2023 0 1110 5000 0 2023-01-01 2023-01-01 2023-01-01    Reconstructed opening balance (2023) ",
            "JE  TALDAVIA 2023 0 1210 1000 0 2023-01-01 2023-01-01 2023-01-01    Reconstructed opening balance (2023) ",
            "JE  TALDAVIA 2023 0 4110 0 6000 2023-01-01 2023-01-01 2023-01-01    Reconstructed opening balance (2023) ",
            "JE 1001 JE 2023 1 6010.01 150 0 2023-01-16 2023-01-15 2023-01-15   JDOE Paper 1=501,2=G,3=,4=JE,5=AA,6=,7=,8=",
            "JE 1001 JE 2023 1 1110 0 150 2023-01-16 2023-01-15 2023-01-15   JDOE Paper 1=501,2=G,3=,4=JE,5=AA,6=,7=,8=",
            "JE 2001 RI 2023 2 1210 1210 0 2023-02-09 2023-02-09 2023-02-07 3001  MSMITH Invoice February 1=502,2=IB,3=RC,4=RI,5=AA,6=,7=,8=",
            "JE 2001 RI 2023 2 5010 0 1210 2023-02-09 2023-02-09 2023-02-07 3001  MSMITH Invoice February 1=502,2=IB,3=RC,4=RI,5=AA,6=,7=,8=",
            "JE 3001 PV 2023 3 6010.01 242 0 2023-03-03 2023-03-03 2023-03-01  4001 JDOE Office paper 1=503,2=V,3=,4=PV,5=AA,6=,7=,8=INV-77",
            "JE 3001 PV 2023 3 4110 0 242 2023-03-03 2023-03-03 2023-03-01  4001 JDOE Office paper 1=503,2=V,3=,4=PV,5=AA,6=,7=,8=INV-77",
            "J TALDAVIA Reconstructed opening balance (2023)",
            "J JE Journal entry",
            "J PV Voucher",
            "J RI Invoice",
            "DIM 1 501", "DIM 1 502", "DIM 1 503", "DIM 2 G", "DIM 2 IB", "DIM 2 V", "DIM 3 RC", "DIM 4 JE", "DIM 4 RI", "DIM 4 PV", "DIM 5 AA", "DIM 8 INV-77",
            // The tax rate of the customer's lines (RT) and of the supplier's lines (PT), not the unused NL9.
            "TAX NL21 VAT high 21% 21 4210 ",
            "TAX NL21 VAT high 21% 21  1510",
            "U JDOE",
            "U MSMITH",
        };

        /// <summary>
        /// Each connector lists the companies and ledger types, and the reader gives the same
        /// entities from the one database.
        /// </summary>
        [Theory]
        [InlineData("JDEConnectorMSSQL", "dbo.")]
        [InlineData("JDEConnectorOracle", "PRODDTA.")]
        public void EachConnectorExportsTheSameCompany(string type, string prefix)
        {
            List<IParameter> parameters;
            IConnection connection = Connect(type, prefix, out parameters);

            IParameter companies = Parameter.Find(parameters, "company");
            companies.Refresh(connection);
            var listed = ((IEnumerable)companies.Default).Cast<JDECompanyProxy>().ToList();
            Assert.Equal(new[] { "00001 Taldavia Demo BV Utrecht", "00002 Taldavia Belgie BV Gent" }, listed.Select(c => c.ID + " " + c.Description + " " + c.Location).ToArray());
            companies.Value = listed[0];

            IParameter ledgers = Parameter.Find(parameters, "gl.leadingLedger");
            ledgers.Refresh(connection);
            var ledgerTypes = ((IEnumerable)ledgers.Default).Cast<JDELeadingLedger>().ToList();
            Assert.Equal(new[] { "AA Actual amounts", "BA Budget amounts" }, ledgerTypes.Select(l => l.ID + " " + l.Description).ToArray());
            ledgers.Value = ledgerTypes[0];

            ISelection selection = connection.Connector.Select(parameters);
            using (ICompanyReader reader = selection.Company.Import(selection, (p, c, m, e, b) => true))
            {
                Assert.Equal(Expected, Dump(reader).ToArray());
            }
        }

        [Fact]
        public void OracleTablePrefixWithoutItsDotIsReportedAsIncorrect()
        {
            List<IParameter> parameters;
            IConnection connection = Connect("JDEConnectorOracle", "PRODDTA", out parameters);
            JDEdwardsException error = Assert.Throws<JDEdwardsException>(() => Parameter.Find(parameters, "company").Refresh(connection));
            Assert.Equal("Incorrect table prefix specified (ORA-00942).", error.Message);
        }

        /// <summary>
        /// From the program's start: the wizard lists the DB2 connector's companies and ledger
        /// types in grids and writes company 00001 of 2023 to a CSV zip.
        /// </summary>
        [Fact]
        public void WizardWritesTheDB2CompanyToACsvZip()
        {
            List<string> boxes = WizardTests.Run(() =>
            {
                var main = new global::RENVAFEN.RENVAFEN(Path.GetDirectoryName(typeof(global::RENVAFEN.RENVAFEN).Assembly.Location));
                FormWizardBase page = WizardTests.Start(main, c => c is JDEConnectorDB2);
                WizardTests.Find<Control>(page, "username").Text = "jde";
                WizardTests.Find<Control>(page, "tableprefix").Text = "main.";
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                Assert.Equal(new[] { "Taldavia Demo BV", "Taldavia Belgie BV" }, ((IEnumerable)WizardTests.Find<GridControl>(page, "company").DataSource).Cast<JDECompanyProxy>().Select(c => c.Description).ToArray());
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                Assert.Equal(new[] { "AA", "BA" }, ((IEnumerable)WizardTests.Find<GridControl>(page, "gl.leadingLedger").DataSource).Cast<JDELeadingLedger>().Select(l => l.ID).ToArray());
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                Assert.IsType<FormEntity>(page);
                page.OnNextClick(page, EventArgs.Empty);

                page = WizardTests.Shown();
                WizardTests.Find<SpinEdit>(page, "yearfirst").Value = 2023;
                WizardTests.Find<DateEdit>(page, "dateopenbal").DateTime = new DateTime(2023, 1, 1);
                WizardTests.Find<DateEdit>(page, "dateapar").DateTime = new DateTime(2023, 12, 31);
                WizardTests.Find<ComboBoxEdit>(page, "accountStructure").SelectedIndex = 1;
                page.OnNextClick(page, EventArgs.Empty);

                Assert.Contains("+ : 9 records processed (in balance)", WizardTests.ExportCsv("export.zip", _folder));
            });
            Assert.Empty(boxes);

            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(_folder, "export.zip")))
            {
                // The account structure GLMCU+GLOBJ+GLSUB numbers the ledger accounts, the entries
                // and the tax codes' accounts alike.
                string[] accounts = WizardTests.Lines(zip, "export_ledgeraccounts.txt");
                string[] entries = WizardTests.Lines(zip, "export_journalentries.txt");
                Assert.Contains("|0|100.6010.01|Office paper|ProfitAndLoss", accounts[6]);
                Assert.Contains("|0|100.6010.01|PV|2023003|3001|2023-03-03|2023-03-03|Office paper|242.00|0.00|", entries[8]);
                Assert.Empty(entries.Skip(1).Select(line => line.Split('|')[3]).Except(accounts.Skip(1).Select(line => line.Split('|')[2])));
                Assert.Contains("|0|3001|RI|2023002|2001|2023-02-07|2023-03-11|2023-02-09|Invoice February|SO-55|1000.00|210.00|0.00|1210.00|MSMITH|", WizardTests.Lines(zip, "export_debitorentries.txt")[1]);
                Assert.Equal(new[] { "NL21|VAT high 21%|21|100.4210|", "NL21|VAT high 21%|21||100.1510" }, WizardTests.Lines(zip, "export_taxcodes.txt").Skip(1).Select(line => line.Split(new[] { '|' }, 3)[2]));
            }
        }

        private static string Kind(CreditorDebtorEntryType type)
        {
            return type == CreditorDebtorEntryType.Invoice ? "Invoice" : type.ToString();
        }

        private static string D(DateTime date)
        {
            return date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>Every entity the reader yields, in the importer's order, one line each.</summary>
        private static IEnumerable<string> Dump(ICompanyReader reader)
        {
            foreach (AccountPayable p in reader.ReadAccountsPayable())
                yield return string.Join(" ", "AP", p.CreditorID, p.InvoiceNumber, D(p.InvoiceDate), D(p.InvoiceDueDate), p.InvoiceAmount, p.InvoiceOpenAmount, p.CurrencyCode, p.FinancialYear, p.FinancialPeriod, p.Description, p.UserID);
            foreach (AccountReceivable r in reader.ReadAccountsReceivable())
                yield return string.Join(" ", "AR", r.DebtorID, r.InvoiceNumber, D(r.InvoiceDate), D(r.InvoiceDueDate), r.InvoiceAmount, r.InvoiceOpenAmount, r.CurrencyCode, r.FinancialYear, r.FinancialPeriod, r.Description, r.UserID);
            foreach (Creditor c in reader.ReadCreditors())
                yield return string.Join("|", "Creditor", c.ID, c.CompanyName, c.StreetAddress.Street, c.StreetAddress.PostalCode, c.StreetAddress.City, c.StreetAddress.Country, c.Telephone, c.Email, c.VATNumber, c.TermsOfPayment);
            foreach (CreditorEntry e in reader.ReadCreditorEntries())
                yield return string.Join(" ", "CE", e.CreditorID, Kind(e.Type), e.InvoiceNumber, D(e.InvoiceDate), D(e.EntryDate), D(e.DueDate), e.FinancialYear, e.FinancialPeriod, e.JournalID, e.TotalAmount, e.NettAmount, e.VatAmount, e.Reference, e.Description, e.UserID);
            foreach (Debtor d in reader.ReadDebtors())
                yield return string.Join("|", "Debtor", d.ID, d.CompanyName, d.StreetAddress.Street, d.StreetAddress.PostalCode, d.StreetAddress.City, d.StreetAddress.Country, d.Telephone, d.Email, d.VATNumber, d.TermsOfPayment);
            foreach (DebtorEntry e in reader.ReadDebtorEntries())
                yield return string.Join(" ", "DE", e.DebtorID, Kind(e.Type), e.InvoiceNumber, D(e.InvoiceDate), D(e.EntryDate), D(e.DueDate), e.FinancialYear, e.FinancialPeriod, e.JournalID, e.TotalAmount, e.NettAmount, e.VatAmount, e.Reference, e.Description, e.UserID);
            foreach (LedgerAccount a in reader.ReadLedgerAccounts())
                yield return string.Join(" ", "GL", a.ID, a.Type, a.Description);
            foreach (JournalEntry e in reader.ReadJournalEntries())
                yield return string.Join(" ", "JE", e.ID, e.JournalID, e.FinancialYear, e.FinancialPeriod, e.LedgerAccountID, e.DebitAmount, e.CreditAmount, D(e.EntryDate), D(e.EffectiveDate), D(e.DocumentDate), e.DebtorID, e.CreditorID, e.UserID, e.Description, string.Join(",", e.Dimensions.Select(d => d.Dimension + "=" + d.Value)));
            foreach (Journal j in reader.ReadJournals())
                yield return string.Join(" ", "J", j.ID, j.Description);
            foreach (JournalEntryDimension d in reader.ReadJournalEntryDimensions())
                yield return string.Join(" ", "DIM", d.Dimension, d.ID);
            foreach (TaxCode t in reader.ReadTaxCodes())
                yield return string.Join(" ", "TAX", t.ID, t.Description, t.Percentage.ToString(CultureInfo.InvariantCulture), t.LedgerAccountPayable, t.LedgerAccountReceivable);
            foreach (User u in reader.ReadUsers())
                yield return string.Join(" ", "U", u.ID);
        }
    }
}
