using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.CSV
{
    // Until the Auditfile connector is in, a small company reader feeds Importer.
    public class LedgerConnector : Connector
    {
        public LedgerConnector() { _description = "Ledger"; _package = "ledger"; }
    }

    public class LedgerConnection : Connection
    {
        public LedgerConnection() : base(new LedgerConnector()) { }
    }

    public class LedgerCompany : Company, ICompanyReader
    {
        public LedgerCompany() { Connection = new LedgerConnection(); ID = "1"; Description = "Ledger"; }

        public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback) { return this; }

        public IEnumerable<LedgerAccount> ReadLedgerAccounts()
        {
            yield return new LedgerAccount { ID = "1000", Description = "Kas", Type = LedgerAccountType.Balance };
            yield return new LedgerAccount { ID = "8000", Description = "Omzet", Type = LedgerAccountType.ProfitAndLoss };
        }

        public IEnumerable<JournalEntry> ReadJournalEntries()
        {
            for (int i = 1; i <= 3; i++)
                yield return new JournalEntry { ID = "M" + i, JournalID = "MEM", LedgerAccountID = i % 2 == 1 ? "1000" : "8000", FinancialYear = 2024, FinancialPeriod = i, EntryDate = new DateTime(2024, i, 5), EffectiveDate = new DateTime(2024, i, 5), DocumentDate = new DateTime(2024, i, 5), Description = "Boeking " + i, DebitAmount = i % 2 == 1 ? 12.5m * i : 0, CreditAmount = i % 2 == 1 ? 0 : 12.5m * i, VATCode = "", VATPercentage = "", CreditorID = "", DebtorID = "", UserID = "", InvoiceNumber = "" };
        }

        public IEnumerable<User> ReadUsers()
        {
            yield return new User { ID = "U1", Name = "Jan" };
            yield return new User { ID = "U2", Name = "Piet" };
        }

        public IEnumerable<AccountPayable> ReadAccountsPayable() { yield break; }
        public IEnumerable<AccountReceivable> ReadAccountsReceivable() { yield break; }
        public IEnumerable<Creditor> ReadCreditors() { yield break; }
        public IEnumerable<CreditorEntry> ReadCreditorEntries() { yield break; }
        public IEnumerable<Debtor> ReadDebtors() { yield break; }
        public IEnumerable<DebtorEntry> ReadDebtorEntries() { yield break; }
        public IEnumerable<Journal> ReadJournals() { yield break; }
        public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions() { yield break; }
        public IEnumerable<TaxCode> ReadTaxCodes() { yield break; }
        public IEnumerable<UserGroup> ReadUserGroups() { yield break; }
        public IEnumerable<Period> ReadPeriods() { yield break; }
    }

    public class CsvWriterTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "csvwriter-" + Guid.NewGuid().ToString("N"));

        public CsvWriterTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>Exports ledger accounts, journal entries and users through Importer and the CSV writer.</summary>
        private string Export(params Parameter[] settings)
        {
            var selection = new Selection
            {
                Company = new LedgerCompany(),
                Entities = EntitySelectionFlags.LedgerAccounts | EntitySelectionFlags.JournalEntries | EntitySelectionFlags.UserNames
            };
            var parameters = new List<IParameter>
            {
                new Parameter { Name = "filename", Value = "export.zip" },
                new Parameter { Name = "pathname", Value = _dir },
            };
            parameters.AddRange(settings);
            var errors = new List<string>();
            using (var importer = new Importer(new TALDAVIA.DC.CSV.Writer()))
            {
                importer.Create(parameters);
                Assert.True(importer.Import(selection, (p, c, m, e, cancel) => { if (e != null) errors.Add(m + e); return true; }), string.Join("\n", errors));
                importer.Close();
            }
            return Path.Combine(_dir, "export.zip");
        }

        private static Dictionary<string, string[]> Entries(string zipFile, string password = null)
        {
            var entries = new Dictionary<string, string[]>();
            using (var zip = new ZipFile(zipFile))
            {
                zip.Password = password;
                foreach (ZipEntry entry in zip)
                    using (var reader = new StreamReader(zip.GetInputStream(entry)))
                        entries[entry.Name] = reader.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            }
            return entries;
        }

        [Fact]
        public void ExportWritesOnePipeSeparatedEntryPerEntityNumberedByUseCount()
        {
            var entries = Entries(Export(new Parameter { Name = "usecount", Value = 10 }));

            Assert.Equal(new[] { "export_journalentries.txt", "export_ledgeraccounts.txt", "export_users.txt" }, entries.Keys.OrderBy(k => k));
            Assert.Equal(new[]
            {
                "LedgerAccountID|CompanyID|Code|LedgerAccountName|SysLedgerAccountTypeID",
                "0|0|1000|Kas|Balance",
                "10|0|8000|Omzet|ProfitAndLoss",
            }, entries["export_ledgeraccounts.txt"]);
            var journalEntries = entries["export_journalentries.txt"];
            Assert.Equal(4, journalEntries.Length);
            Assert.StartsWith("JournalEntryID|JournalEntryTypeID|CompanyID|LedgerAccountCode|JournalCode|", journalEntries[0]);
            // The row counter runs on from the ledger accounts file.
            Assert.Equal("20|-2|0|1000|MEM|2024001|M1|2024-01-05|2024-01-05|Boeking 1|12.50|0.00|0.00||||||0||2024-01-05||||||||||", journalEntries[1]);
            Assert.StartsWith("40|-2|0|1000|MEM|2024003|M3|", journalEntries[3]);
            // Users are written at the end and numbered from 0 again.
            Assert.Equal(new[] { "CompanyUserID|CompanyID|Code|CompanyUserName", "0|0|U1|Jan", "10|0|U2|Piet" }, entries["export_users.txt"]);
        }

        [Fact]
        public void LineCountLimitSplitsAnEntityIntoNumberedEntries()
        {
            var entries = Entries(Export(new Parameter { Name = "linecountlimit", Value = 2 }));

            Assert.Equal(3, entries["export_journalentries_001.txt"].Length);
            var second = entries["export_journalentries_002.txt"];
            Assert.Equal(2, second.Length);
            Assert.StartsWith("JournalEntryID|", second[0]);
            Assert.Contains("|M3|", second[1]);
            // Without usecount every row's ID column is 0.
            Assert.StartsWith("0|-2|", second[1]);
        }

        [Fact]
        public void PasswordProtectsTheEntries()
        {
            string zipFile = Export(new Parameter { Name = "password", Value = "geheim" });

            Assert.Equal("0|0|1000|Kas|Balance", Entries(zipFile, "geheim")["export_ledgeraccounts.txt"][1]);
            using (var zip = new ZipFile(zipFile))
                Assert.True(zip.Cast<ZipEntry>().All(e => e.IsCrypted));
            Assert.ThrowsAny<Exception>(() => Entries(zipFile));
            Assert.ThrowsAny<Exception>(() => Entries(zipFile, "fout"));
        }
    }
}
