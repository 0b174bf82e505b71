using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.Auditfile
{
    /// <summary>
    /// Runs the hand-made audit files beside this source through the Auditfile connector as the
    /// program joins it: parameters, Connect, the company list, Select, Import, the readers.
    /// </summary>
    public class AuditfileTests
    {
        private static string Data(string name, [CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), name);
        }

        /// <summary>Writes the text to a new file in the temporary folder.</summary>
        private static string TempFile(string extension, string text)
        {
            string file = Path.Combine(Path.GetTempPath(), "renvafen-auditfile-" + Guid.NewGuid().ToString("N") + extension);
            File.WriteAllText(file, text);
            return file;
        }

        private static bool Progress(int progress, int count, string message, Exception exception, bool cancel)
        {
            // The readers report a failure through the exception: the hand-made files have none.
            Assert.Null(exception);
            return true;
        }

        /// <summary>
        /// Connects to the file and fills the company list; the list's Refresh is where the file
        /// is recognised (or refused).
        /// </summary>
        private static List<IParameter> Connect(AFConnector connector, string file, out IConnection connection)
        {
            List<IParameter> parameters = connector.Parameters.ToList();
            Parameter.Find(parameters, "filename").Value = file;
            connection = connector.Connect(parameters);
            IParameter companies = Parameter.Find(parameters, "company");
            companies.Refresh(connection);
            companies.Value = ((BindingList<AFCompanyProxy>)companies.Default)[0];
            return parameters;
        }

        private static ICompanyReader Import(string file, out ISelection selection)
        {
            // The program finds the connector among the GALRENIA.*.dll beside it.
            string folder = Path.GetDirectoryName(typeof(AuditfileTests).Assembly.Location);
            var connector = Connector.EnumerateConnectors(folder).OfType<AFConnector>().Single();
            IConnection connection;
            List<IParameter> parameters = Connect(connector, file, out connection);
            selection = connector.Select(parameters);
            return selection.Company.Import(selection, Progress);
        }

        [Fact]
        public void Xaf32FileImportsEveryEntity()
        {
            ISelection selection;
            ICompanyReader reader = Import(Data("handmade-3.2.xaf"), out selection);
            try
            {
                var company = (AFCompany)selection.Company;
                Assert.Equal("HM01", company.ID);
                Assert.Equal("Handmade Trading BV", company.Description);
                Assert.Equal(2023, selection.General.YearPeriodFirst.Year);
                // The opening balance makes the first period 0.
                Assert.Equal(new[] { 0, 2 }, company.Periods.Select(p => p.FinancialPeriod).ToArray());

                Assert.Equal(new[] { "1000", "1300", "1600", "1500", "1510", "4000", "8000" }, reader.ReadLedgerAccounts().Select(l => l.ID).ToArray());
                Assert.Equal(LedgerAccountType.Result, reader.ReadLedgerAccounts().Single(l => l.ID == "8000").Type);

                Debtor debtor = reader.ReadDebtors().Single();
                Assert.Equal("D100", debtor.ID);
                Assert.Equal("Amersfoort", debtor.StreetAddress.City);
                Assert.Equal("Market Square 3", debtor.StreetAddress.Street);
                Assert.Equal("NL91ABNA0417164300", debtor.BankAccount[0]);
                Assert.Equal("C200", reader.ReadCreditors().Single().ID);

                TaxCode tax = reader.ReadTaxCodes().First();
                Assert.Equal("H", tax.ID);
                Assert.Equal("1500", tax.LedgerAccountPayable);

                Assert.Equal(new[] { "TALDAVIA", "V", "I" }, reader.ReadJournals().Select(j => j.ID).OrderBy(id => id == "TALDAVIA" ? 0 : 1).ToArray());

                List<JournalEntry> entries = reader.ReadJournalEntries().ToList();
                // Three opening balance lines in the starting-balance journal, six transaction lines.
                Assert.Equal(9, entries.Count);
                Assert.Equal(800m, entries.Where(e => e.FinancialPeriod == 0).Sum(e => e.DebitAmount));
                JournalEntry revenue = entries.Single(e => e.LedgerAccountID == "8000");
                Assert.Equal(100m, revenue.CreditAmount);
                Assert.Equal("H", revenue.VATCode);
                Assert.Equal(-21m, revenue.VATAmount);
                Assert.Equal(1, revenue.FinancialPeriod);
                Assert.Equal("K10", revenue.Dimensions[0].Value);
                Assert.Equal("D100", entries.Single(e => e.LedgerAccountID == "1300" && e.FinancialPeriod == 1).DebtorID);
                Assert.Equal("C200", entries.Single(e => e.LedgerAccountID == "1600" && e.FinancialPeriod == 2).CreditorID);

                // Open items come from the opening balance subledger.
                AccountReceivable ar = reader.ReadAccountsReceivable().Single();
                Assert.Equal("D100", ar.DebtorID);
                Assert.Equal(300m, ar.InvoiceAmount);
                Assert.Equal("2022-090", ar.InvoiceNumber);

                List<DebtorEntry> debtorEntries = reader.ReadDebtorEntries().ToList();
                Assert.Equal(121m, debtorEntries.Single().TotalAmount);
                Assert.Equal(1, debtorEntries.Single().FinancialPeriod);
                Assert.Equal(-242m, reader.ReadCreditorEntries().Single().TotalAmount);

                Assert.Equal(new[] { "January", "February" }, reader.ReadPeriods().Select(p => p.Description).ToArray());
            }
            finally
            {
                ((IDisposable)reader).Dispose();
            }
        }
        [Fact]
        public void Clair2FileImportsLedgerRelationsJournalsAndEntries()
        {
            ISelection selection;
            ICompanyReader reader = Import(Data("handmade-2.0.xml"), out selection);
            try
            {
                Assert.Equal(2, ((AFCompany)selection.Company).AuditfileVersion);
                Assert.Equal("HM02", selection.Company.ID);
                Assert.Equal(2009, selection.General.YearPeriodFirst.Year);

                Assert.Equal(new[] { "1000", "1300", "8000" }, reader.ReadLedgerAccounts().Select(l => l.ID).ToArray());
                Debtor debtor = reader.ReadDebtors().Single();
                Assert.Equal("First Customer", debtor.CompanyName);
                Assert.Equal("Amersfoort", debtor.StreetAddress.City);
                Assert.Equal("C200", reader.ReadCreditors().Single().ID);
                Assert.Equal("V", reader.ReadJournals().Single().ID);

                List<JournalEntry> entries = reader.ReadJournalEntries().ToList();
                Assert.Equal(4, entries.Count);
                JournalEntry revenue = entries.Single(e => e.LedgerAccountID == "8000");
                Assert.Equal(119m, revenue.CreditAmount);
                Assert.Equal(3, revenue.FinancialPeriod);
                Assert.Equal("H", revenue.VATCode);
                Assert.Equal("K10", revenue.Dimensions[0].Value);
                Assert.Equal(new DateTime(2009, 3, 10), revenue.EntryDate);
                Assert.All(entries.Where(e => e.LedgerAccountID == "1300"), e => Assert.Equal("D100", e.DebtorID));
                Assert.Equal(new[] { "K10" }, reader.ReadJournalEntryDimensions().Select(d => d.ID).ToArray());
            }
            finally
            {
                ((IDisposable)reader).Dispose();
            }
        }

        [Fact]
        public void Clair1AsciiFileImportsLedgerRelationsJournalsAndEntries()
        {
            ISelection selection;
            ICompanyReader reader = Import(Data("handmade-1.0.adf"), out selection);
            try
            {
                Assert.Equal(1, ((AFCompany)selection.Company).AuditfileVersion);
                Assert.Equal("HM01", selection.Company.ID);
                Assert.Equal("Handmade Ascii BV", selection.Company.Description);
                Assert.Equal(2008, selection.General.YearPeriodFirst.Year);

                List<LedgerAccount> accounts = reader.ReadLedgerAccounts().ToList();
                Assert.Equal(new[] { "1300", "8000", "1600", "4000" }, accounts.Select(l => l.ID).ToArray());
                Assert.Equal(LedgerAccountType.Result, accounts.Single(l => l.ID == "8000").Type);
                Assert.Equal("Debtors", accounts[0].Description);

                Debtor debtor = reader.ReadDebtors().Single();
                Assert.Equal("D100", debtor.ID);
                Assert.Equal("Amersfoort", debtor.StreetAddress.City);
                Assert.Equal("C200", reader.ReadCreditors().Single().ID);
                Assert.Equal(new[] { "V", "I" }, reader.ReadJournals().Select(j => j.ID).ToArray());

                List<JournalEntry> entries = reader.ReadJournalEntries().ToList();
                Assert.Equal(4, entries.Count);
                JournalEntry revenue = entries.Single(e => e.LedgerAccountID == "8000");
                Assert.Equal(119m, revenue.CreditAmount);
                Assert.Equal(3, revenue.FinancialPeriod);
                Assert.Equal(2008, revenue.FinancialYear);
                Assert.Equal(new DateTime(2008, 3, 10), revenue.EntryDate);
                Assert.Equal("D100", entries.Single(e => e.LedgerAccountID == "1300").DebtorID);
                Assert.Equal("C200", entries.Single(e => e.LedgerAccountID == "1600").CreditorID);
                Assert.Equal(50m, entries.Single(e => e.LedgerAccountID == "4000").DebitAmount);
                Assert.Equal(new[] { "K10" }, reader.ReadJournalEntryDimensions().Select(d => d.ID).ToArray());
            }
            finally
            {
                ((IDisposable)reader).Dispose();
            }
        }

        /// <summary>
        /// The package named in the header brings its own rules: a SnelStart 7.44 "cred" relation
        /// is a creditor, a Multivers Extended account of type "A" is a balance account, and a Cash
        /// date of six digits is day, month and year.
        /// </summary>
        [Theory]
        [InlineData("SnelStart!Boek  v7.44.01", "C200           C    ", "C200           cred ")]
        [InlineData("Unit 4 Multivers Extended", "1300           B", "1300           A")]
        [InlineData("Cash", "Sales                         3    ", "Sales                         0103 ", "10-03-2008", "100308    ", "Purchases                     4    ", "Purchases                     0204 ", "02-04-2008", "020408    ")]
        public void Clair1FileOfANamedPackageFollowsItsRules(string package, params string[] changes)
        {
            string text = File.ReadAllText(Data("handmade-1.0.adf")).Replace("Handmade Ledger".PadRight(50), package.PadRight(50));
            for (int i = 0; i < changes.Length; i += 2)
            {
                text = text.Replace(changes[i], changes[i + 1]);
            }
            string file = TempFile(".adf", text);
            ISelection selection;
            ICompanyReader reader = Import(file, out selection);
            try
            {
                Assert.Equal("C200", reader.ReadCreditors().Single().ID);
                Assert.Equal(LedgerAccountType.Balance, reader.ReadLedgerAccounts().Single(l => l.ID == "1300").Type);
                Assert.Equal(new DateTime(2008, 3, 10), reader.ReadJournalEntries().Single(e => e.LedgerAccountID == "8000").EntryDate);
            }
            finally
            {
                ((IDisposable)reader).Dispose();
                File.Delete(file);
            }
        }

        /// <summary>
        /// A supplier listed three times, its repeats with a csTp element, neither stops nor hangs
        /// the import.
        /// </summary>
        [Fact]
        public void Xaf32SupplierListedThreeTimesImports()
        {
            string repeat = "<customerSupplier><custSupID>C200</custSupID><custSupName>Main Supplier</custSupName><csTp>S</csTp></customerSupplier>";
            string file = TempFile(".xaf", File.ReadAllText(Data("handmade-3.2.xaf")).Replace("</customersSuppliers>", repeat + repeat + "</customersSuppliers>"));
            ISelection selection;
            ICompanyReader reader = Import(file, out selection);
            try
            {
                Assert.Equal(new[] { "C200", "C200", "C200" }, reader.ReadCreditors().Select(c => c.ID).ToArray());
                Assert.Equal("D100", reader.ReadDebtors().Single().ID);
            }
            finally
            {
                ((IDisposable)reader).Dispose();
                File.Delete(file);
            }
        }

        /// <summary>
        /// A file that is no audit file, or an audit file cut off before its closing tags, gets the
        /// connector's error when the company list is filled, so there is nothing to import.
        /// </summary>
        [Theory]
        [InlineData("no audit file", "could not be recognized as a valid auditfile")]
        [InlineData("cut off", "This Auditfile is corrupt")]
        public void NoAuditFileOrCutOffFileIsRefused(string kind, string error)
        {
            string file = TempFile(".xaf", kind == "cut off"
                ? File.ReadAllText(Data("handmade-3.2.xaf")).Split(new[] { "</subledgers>" }, StringSplitOptions.None)[0]
                : "<?xml version=\"1.0\"?>\n<invoice><number>1</number><amount>121.00</amount></invoice>\n");
            try
            {
                IConnection connection;
                var ex = Assert.Throws<ArgumentException>(() => Connect(new AFConnector(), file, out connection));
                Assert.Contains(error, ex.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
