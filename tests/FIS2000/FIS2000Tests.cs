using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.FIS2000
{
    /// <summary>
    /// Runs the FIS2000 connector over ODBC as the program joins it, with the DSN U4C_DC of
    /// stubs/odbc pointed at a fresh copy of the hand-made library in fis2000.sql (SQLite, library
    /// "main").
    /// </summary>
    public class FIS2000Tests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "fis2000-" + Guid.NewGuid().ToString("N"));

        private static string Source(string name, [CallerFilePath] string source = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source), name));
        }

        public FIS2000Tests()
        {
            // As a user does: the drivers through ODBCSYSINI (OdbcSettings), a copy of odbc.ini with the DSN's
            // database file through ODBCINI.
            Directory.CreateDirectory(_folder);
            string database = Path.Combine(_folder, "fis2000.db");
            string odbcIni = Path.Combine(_folder, "odbc.ini");
            File.WriteAllText(odbcIni, File.ReadAllText(Source("../../stubs/odbc/odbc.ini")).Replace("Database=fis2000.db", "Database=" + database));
            Environment.SetEnvironmentVariable("ODBCINI", odbcIni);

            Execute(File.ReadAllText(Source("fis2000.sql")).Split(new[] { ";\n" }, StringSplitOptions.RemoveEmptyEntries));
        }

        private static void Execute(params string[] statements)
        {
            using (var connection = new OdbcConnection("DSN=U4C_DC"))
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

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private static List<IParameter> Connect(string library, out IConnection connection, out IParameter companies)
        {
            // The program finds the connector among the GALRENIA.*.dll beside it.
            string folder = Path.GetDirectoryName(typeof(FIS2000Tests).Assembly.Location);
            IConnector connector = Connector.EnumerateConnectors(folder).OfType<FIS2000ConnectorDB2>().Single();
            List<IParameter> parameters = connector.Parameters.ToList();
            Parameter.Find(parameters, "tableprefix").Value = library;
            Parameter.Find(parameters, "yearfirst").Value = 2023;
            Parameter.Find(parameters, "dateopenbal").Value = new DateTime(2023, 1, 1);
            Parameter.Find(parameters, "dateapar").Value = new DateTime(2023, 12, 31);
            connection = connector.Connect(parameters);
            companies = Parameter.Find(parameters, "company");
            return parameters;
        }

        private static ICompanyReader Import(string id)
        {
            IConnection connection;
            IParameter companies;
            List<IParameter> parameters = Connect("main", out connection, out companies);
            companies.Refresh(connection);
            var list = (BindingList<FIS2000CompanyProxy>)companies.Default;
            Assert.Equal(new[] { "1 Bakkerij Noord Zwolle", "2 Slagerij Zuid Breda" }, list.Select(c => c.ID + " " + c.Description + " " + c.Location).ToArray());
            companies.Value = list.Single(c => c.ID == id);

            ISelection selection = connection.Connector.Select(parameters);
            selection.Entities = connection.Connector.SupportedEntities;
            return selection.Company.Import(selection, (p, c, m, e, b) => true);
        }

        [Fact]
        public void ExportOfOneCompanyHoldsItsEntities()
        {
            using (ICompanyReader reader = Import("1"))
            {
                Assert.Equal(new[] { "01000", "01300", "01600", "01800", "04000", "08000" }, reader.ReadLedgerAccounts().Select(a => a.ID).ToArray());
                Assert.Equal(LedgerAccountType.Profit_and_Loss, reader.ReadLedgerAccounts().Single(a => a.ID == "08000").Type);
                Assert.Equal(new[] { "BNK", "INK", "MEM", "VRK" }, reader.ReadJournals().Select(j => j.ID).ToArray());
                Assert.Equal("01800", reader.ReadTaxCodes().Single(t => t.ID == "H").LedgerAccountReceivable);
                Assert.Equal(new[] { "1:10", "2:20", "3:30" }, reader.ReadJournalEntryDimensions().Select(d => d.Dimension + ":" + d.ID).ToArray());
                Assert.Equal("JAN", reader.ReadUsers().Single().ID);

                // Opening balance on the balance accounts only, then periods 1-12 without the
                // collective accounts 1300 and 1600, whose share comes from the debtor and
                // creditor lines.
                List<JournalEntry> entries = reader.ReadJournalEntries().ToList();
                Assert.Equal(13, entries.Count);
                Assert.Equal(new[] { "01000", "01300", "01600" }, entries.Where(e => e.FinancialPeriod == 0).Select(e => e.LedgerAccountID).ToArray());
                Assert.All(entries.Where(e => e.FinancialPeriod == 0), e => Assert.Equal("TALDAVIA", e.ID));
                Assert.Equal(7357m, entries.Sum(e => e.DebitAmount));
                Assert.Equal(7357m, entries.Sum(e => e.CreditAmount));
                JournalEntry sale = entries.Single(e => e.DebtorID == "10001" && e.FinancialPeriod == 1);
                Assert.Equal("01300", sale.LedgerAccountID);
                Assert.Equal("Brood januari", sale.Description);
                Assert.Equal(new DateTime(2023, 1, 20), sale.EntryDate);
                Assert.Equal("10", entries.Single(e => e.LedgerAccountID == "08000").Dimensions[0].Value);
                Assert.Equal("01600", entries.Single(e => e.CreditorID == "20001" && e.FinancialPeriod == 1).LedgerAccountID);

                Debtor debtor = reader.ReadDebtors().Single();
                Assert.Equal("Hotel De Kroon", debtor.CompanyName);
                Assert.Equal("Zwolle", debtor.StreetAddress.City);
                Assert.Equal("20001", reader.ReadCreditors().Single().ID);
                Assert.Equal(3, reader.ReadDebtorEntries().Count());
                Assert.Equal(new[] { CreditorDebtorEntryType.Credit, CreditorDebtorEntryType.Debit }, reader.ReadCreditorEntries().Select(e => e.Type).ToArray());

                // Open on the reference date: the 2022 invoice is paid, half of the purchase is.
                AccountReceivable receivable = reader.ReadAccountsReceivable().Single();
                Assert.Equal("F23-001 242 2023/1", receivable.InvoiceNumber + " " + receivable.InvoiceOpenAmount + " " + receivable.FinancialYear + "/" + receivable.FinancialPeriod);
                AccountPayable payable = reader.ReadAccountsPayable().Single();
                Assert.Equal("I-7781 605 305", payable.InvoiceNumber + " " + payable.InvoiceAmount + " " + payable.InvoiceOpenAmount);
            }
        }

        [Fact]
        public void ReleaseBefore2014LeavesOutTheSameAccounts()
        {
            // Without the version table the reader takes the queries of the releases before 2014,
            // whose FBSAMR holds 1300 and 1600 on two rows.
            Execute("DROP TABLE FBVERS");
            using (ICompanyReader reader = Import("1"))
            {
                List<JournalEntry> entries = reader.ReadJournalEntries().ToList();
                Assert.Equal(13, entries.Count);
                Assert.Equal("01300", entries.Single(e => e.DebtorID == "10001" && e.FinancialPeriod == 1).LedgerAccountID);
            }
        }

        [Fact]
        public void CompanyListRefusesLibraryWithIllegalCharacters()
        {
            IConnection connection;
            IParameter companies;
            Connect("main; DROP TABLE FBBEDR", out connection, out companies);
            ArgumentException error = Assert.Throws<ArgumentException>(() => companies.Refresh(connection));
            Assert.Equal("The library name contains invalid characters.", error.Message);
        }
    }
}
