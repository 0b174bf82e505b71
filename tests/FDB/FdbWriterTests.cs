using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.FDB
{
    public class FdbWriterTests
    {
        private static string Data(string name, [CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), "..", "Auditfile", name);
        }

        [Fact]
        public void ExportGivesOutputFileWithEncryptedDatabaseAndInfo()
        {
            string root = Path.Combine(Path.GetTempPath(), "fdb-" + Guid.NewGuid().ToString("N"));
            // The output folder does not exist yet: the writer creates it.
            string folder = Path.Combine(root, "out");
            try
            {
                // The hand-made Auditfile 3 file through the Auditfile connector, as the wizard runs it.
                var connector = new AFConnector();
                var parameters = new List<IParameter>(connector.Parameters);
                Parameter.Find(parameters, "filename").Value = Data("handmade-3.2.xaf");
                IConnection connection = connector.Connect(parameters);
                IParameter companies = Parameter.Find(parameters, "company");
                companies.Refresh(connection);
                companies.Value = ((IList)companies.Default)[0];
                ISelection selection = connector.Select(parameters);
                selection.Entities = EntitySelectionFlags.All;
                var writer = new TALDAVIA.DC.FDB.Writer { Selection = selection };
                using (var importer = new Importer(writer))
                {
                    importer.Create(new List<IParameter>
                    {
                        new Parameter { Name = "filename", Value = "EXPORT.CZR" },
                        new Parameter { Name = "pathname", Value = folder },
                        new Parameter { Name = "password", Value = "geheim" },
                        new Parameter { Name = "clientnumber", Value = "42" },
                        new Parameter { Name = "DimName2", Value = "Projects" },
                    });
                    Assert.True(importer.Import(selection, null));

                    // Each Auditfile line has the same dimensions, so two more entries follow as
                    // the Importer hands them over: one with a dimension, then one without.
                    var withDimension = new JournalEntry { ID = "X1", LedgerAccountID = "4000" };
                    withDimension.Dimensions.Add(new JournalEntryDimension { Value = "P1" });
                    writer.Write(JournalEntry.Empty, DataWriter.State.Open);
                    writer.Write(withDimension, DataWriter.State.Write);
                    writer.Write(new JournalEntry { ID = "X2", LedgerAccountID = "4000" }, DataWriter.State.Write);
                    writer.Write(JournalEntry.Empty, DataWriter.State.Close);
                    // Only dimension 2 is named, so only its values fill a table: Dimension2.
                    writer.Write(new JournalEntryDimension { Dimension = 2, ID = "P1", Description = "Project one" }, DataWriter.State.Entity);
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
                    // The rows the file holds, per entity type.
                    Assert.Equal(1, count("AccountsReceivable"));
                    Assert.Equal(1, count("Creditor"));
                    Assert.Equal(1, count("CreditorEntry"));
                    Assert.Equal(1, count("Debtor"));
                    Assert.Equal(1, count("DebtorEntry"));
                    Assert.Equal(7, count("LedgerAccount"));
                    Assert.Equal(3, count("Journal"));
                    Assert.Equal(11, count("JournalEntry"));
                    Assert.Equal(2, count("VATCode"));
                    Assert.Equal(2, count("FinancialPeriod"));
                    using (var cmd = new SQLiteCommand("SELECT DimensionCode1 || ' ' || CreditAmount FROM JournalEntry WHERE LedgerAccountCode = '8000'", conn))
                    { Assert.Equal("K10 100", cmd.ExecuteScalar()); }
                    using (var cmd = new SQLiteCommand("SELECT group_concat(JournalEntryNumber || '=' || IFNULL(DimensionCode1, ''), ' ') FROM JournalEntry WHERE JournalEntryNumber LIKE 'X%'", conn))
                    { Assert.Equal("X1=P1 X2=", cmd.ExecuteScalar()); }
                    Assert.Equal(1, count("GeneralData"));
                    Assert.Equal(0, count("Dimension1"));
                    Assert.Equal(1, count("Dimension2"));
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
