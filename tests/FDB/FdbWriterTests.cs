using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.FDB
{
    public class FdbWriterTests
    {
        private class TestConnector : Connector { public TestConnector() { _description = "Test"; _package = "test"; } }
        private class TestConnection : Connection { public TestConnection() : base(new TestConnector()) { } }
        private class TestCompany : Company
        {
            public TestCompany() { _connection = new TestConnection(); }
            public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback) { return new TestReader(); }
        }
        private class TestReader : ICompanyReader
        {
            public IEnumerable<AccountPayable> ReadAccountsPayable() { yield break; }
            public IEnumerable<AccountReceivable> ReadAccountsReceivable() { yield break; }
            public IEnumerable<Creditor> ReadCreditors() { yield return new Creditor { ID = "C1", CompanyName = "Cred" }; }
            public IEnumerable<CreditorEntry> ReadCreditorEntries() { yield break; }
            public IEnumerable<Debtor> ReadDebtors() { yield return new Debtor { ID = "D1", CompanyName = "Deb" }; yield return new Debtor { ID = "D2", CompanyName = "Deb2" }; }
            public IEnumerable<DebtorEntry> ReadDebtorEntries() { yield break; }
            public IEnumerable<LedgerAccount> ReadLedgerAccounts() { yield return new LedgerAccount { ID = "1000", Description = "Kas" }; }
            public IEnumerable<Journal> ReadJournals() { yield return new Journal { ID = "M", Description = "Memo" }; }
            public IEnumerable<JournalEntry> ReadJournalEntries() { yield return new JournalEntry { ID = "1", LedgerAccountID = "1000", JournalID = "M", DebitAmount = 12.5m, EntryDate = new DateTime(2023, 3, 5) }; }
            public IEnumerable<JournalEntryDimension> ReadJournalEntryDimensions() { yield break; }
            public IEnumerable<TaxCode> ReadTaxCodes() { yield break; }
            public IEnumerable<User> ReadUsers() { yield break; }
            public IEnumerable<UserGroup> ReadUserGroups() { yield break; }
            public IEnumerable<Period> ReadPeriods() { yield break; }
            public void Dispose() { }
        }

        [Fact]
        public void ExportGivesOutputFileWithEncryptedDatabaseAndInfo()
        {
            string root = Path.Combine(Path.GetTempPath(), "fdb-" + Guid.NewGuid().ToString("N"));
            // The output folder does not exist yet: the writer creates it.
            string folder = Path.Combine(root, "out");
            try
            {
                var selection = new Selection { Company = new TestCompany(), Entities = EntitySelectionFlags.All };
                var writer = new TALDAVIA.DC.FDB.Writer { Selection = selection };
                using (var importer = new Importer(writer))
                {
                    importer.Create(new List<IParameter>
                    {
                        new Parameter { Name = "filename", Value = "EXPORT.CZR" },
                        new Parameter { Name = "pathname", Value = folder },
                        new Parameter { Name = "password", Value = "geheim" },
                        new Parameter { Name = "clientnumber", Value = "42" },
                    });
                    Assert.True(importer.Import(selection, null));
                }

                string output = Path.Combine(folder, "EXPORT.CZR");
                Assert.True(File.Exists(output));
                Assert.False(File.Exists(Path.Combine(folder, "EXPORT.fdb")));

                string database = Path.Combine(root, "copy.fdb");
                var info = new XmlDocument();
                using (var zip = new ZipFile(output))
                {
                    info.Load(zip.GetInputStream(zip.GetEntry("AdmInfo.xml")));
                    string entry = info.SelectSingleNode("/AdmInfo/ZipFileName").InnerText;
                    Assert.Equal("EXPORT.fdb", entry);
                    using (var input = zip.GetInputStream(zip.GetEntry(entry)))
                    using (var copy = File.Create(database))
                    { input.CopyTo(copy); }
                }
                Assert.Equal("Y", info.SelectSingleNode("/AdmInfo/UseManualPassword").InnerText);
                Assert.Equal("42", info.SelectSingleNode("/AdmInfo/CustomerNumber").InnerText);

                using (var conn = new SQLiteConnection("Data Source=" + database))
                {
                    conn.SetPassword("geheim");
                    conn.Open();
                    Func<string, long> count = table =>
                    {
                        using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM " + table, conn))
                        { return (long)cmd.ExecuteScalar(); }
                    };
                    Assert.Equal(1, count("Creditor"));
                    Assert.Equal(2, count("Debtor"));
                    Assert.Equal(1, count("LedgerAccount"));
                    Assert.Equal(1, count("Journal"));
                    Assert.Equal(1, count("JournalEntry"));
                    Assert.Equal(1, count("GeneralData"));
                }

                // Without the password the file is no readable database.
                using (var conn = new SQLiteConnection("Data Source=" + database))
                {
                    conn.Open();
                    using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM sqlite_master", conn))
                    { Assert.ThrowsAny<Exception>(() => cmd.ExecuteScalar()); }
                }
            }
            finally
            {
                SQLiteConnection.ClearAllPools();
                if (Directory.Exists(root)) { Directory.Delete(root, true); }
            }
        }
    }
}
