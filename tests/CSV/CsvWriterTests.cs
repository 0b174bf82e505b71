using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib.Zip;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.CSV
{
    public class CsvWriterTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "csvwriter-" + Guid.NewGuid().ToString("N"));

        public CsvWriterTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        private static string Xaf([CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), "..", "Auditfile", "handmade-3.2.xaf");
        }

        /// <summary>
        /// Exports the hand-made XAF 3 file as the program does: the Auditfile connector and the
        /// CSV writer found among the GALRENIA.*.dll, every entity the file supports, Importer.
        /// </summary>
        private string Export(params Parameter[] settings)
        {
            string folder = Path.GetDirectoryName(typeof(CsvWriterTests).Assembly.Location);
            var connector = Connector.EnumerateConnectors(folder).OfType<AFConnector>().Single();
            List<IParameter> source = connector.Parameters.ToList();
            Parameter.Find(source, "filename").Value = Xaf();
            IConnection connection = connector.Connect(source);
            IParameter companies = Parameter.Find(source, "company");
            companies.Refresh(connection);
            companies.Value = ((BindingList<AFCompanyProxy>)companies.Default)[0];
            ISelection selection = connector.Select(source);
            selection.Entities = connector.SupportedEntities;

            var parameters = new List<IParameter>
            {
                new Parameter { Name = "filename", Value = "export.zip" },
                new Parameter { Name = "pathname", Value = _dir },
            };
            parameters.AddRange(settings);
            var errors = new List<string>();
            Type writer = Connector.EnumerateDataWriters(folder).Single(t => t.Assembly.GetName().Name == "GALRENIA.CSV");
            using (var importer = new Importer((DataWriter)Activator.CreateInstance(writer)))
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

            Assert.Equal(new[] { "ap", "ar", "creditorentries", "creditors", "debitorentries", "debitors", "journalentries", "journals", "ledgeraccounts", "periods", "taxcodes" }
                .Select(e => "export_" + e + ".txt"), entries.Keys.OrderBy(k => k, StringComparer.Ordinal));
            Assert.Equal(new[] { "AccountsPayableID|CompanyID|Code|InvoiceNumber|InvoiceDate|DueDate|InvoiceAmount|OpenAmount|AccountsPayableDescription|CompanyUserCode|FinancialYearAndPeriod|CurrencyCode|InvoiceAmountCurrency|OpenAmountCurrency|ImportBatchID" }, entries["export_ap.txt"]);
            // The first column is one row counter for all entities, times usecount.
            Assert.Equal("0|0|D100|2022-090|2022-12-15|2023-01-14|300.00|300.00|Invoice 2022-090||2023000|EUR|300.00|300.00|0", entries["export_ar.txt"][1]);
            Assert.Equal("30|0|D100|First Customer|Market Square 3|3811AB|Amersfoort|NL|030-1234567||info@customer.example|NL91ABNA0417164300|||NL009876543B01", entries["export_debitors.txt"][1]);
            Assert.Equal(new[] { "50", "60", "70", "80", "90", "100", "110" }, entries["export_ledgeraccounts.txt"].Skip(1).Select(l => l.Split('|')[0]));
            Assert.StartsWith("50|0|1000|Bank|", entries["export_ledgeraccounts.txt"][1]);
            var journalEntries = entries["export_journalentries.txt"];
            Assert.Equal(10, journalEntries.Length);
            Assert.StartsWith("JournalEntryID|JournalEntryTypeID|CompanyID|LedgerAccountCode|JournalCode|", journalEntries[0]);
            Assert.Equal("160|-2|0|8000|V|2023001|2023-001|2023-01-10|2023-01-10|Goods|0.00|100.00|-21.00|H|21.000||||0||0001-01-01|K10|||||||||", journalEntries[5]);
        }

        [Fact]
        public void LineCountLimitSplitsAnEntityIntoNumberedEntries()
        {
            var entries = Entries(Export(new Parameter { Name = "linecountlimit", Value = 4 }));

            Assert.DoesNotContain("export_journalentries.txt", entries.Keys);
            Assert.Equal(5, entries["export_journalentries_001.txt"].Length);
            Assert.Equal(5, entries["export_journalentries_002.txt"].Length);
            var last = entries["export_journalentries_003.txt"];
            Assert.Equal(2, last.Length);
            Assert.StartsWith("JournalEntryID|", last[0]);
            // Without usecount every row's first column is 0.
            Assert.StartsWith("0|-2|0|1510|I|2023002|P7|", last[1]);
            Assert.Equal(4, entries["export_ledgeraccounts_002.txt"].Length);
        }

        [Fact]
        public void PasswordProtectsTheEntries()
        {
            string zipFile = Export(new Parameter { Name = "password", Value = "geheim" });

            Assert.StartsWith("0|0|1000|Bank|", Entries(zipFile, "geheim")["export_ledgeraccounts.txt"][1]);
            using (var zip = new ZipFile(zipFile))
                Assert.True(zip.Cast<ZipEntry>().All(e => e.IsCrypted));
            Assert.ThrowsAny<Exception>(() => Entries(zipFile));
            Assert.ThrowsAny<Exception>(() => Entries(zipFile, "fout"));
        }
    }
}
