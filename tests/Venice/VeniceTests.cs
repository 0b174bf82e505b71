using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using GALRENIA.Venice;
using RENVAFEN.GUI;
using RENVAFEN.Tests.Wizard;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.Venice
{
    /// <summary>
    /// Runs a hand-made Venice file cabinet, written here, through the Venice connector as the program
    /// joins it: parameters, Connect, the company list, Select, Import, the readers. The dossier's
    /// tables lie in the Pervasive stand-in's SQLite file.
    /// </summary>
    public class VeniceTests : IDisposable
    {
        private readonly string _cabinet = Path.Combine(Path.GetTempPath(), "venice-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_cabinet))
                Directory.Delete(_cabinet, true);
        }

        /// <summary>A cabinet of one dossier, DOSS1, with the year 2024, made for the product named.</summary>
        private void MakeCabinet(string product)
        {
            string dossier = Path.Combine(_cabinet, "DOSS1");
            Directory.CreateDirectory(Path.Combine(dossier, "2024"));
            File.WriteAllText(Path.Combine(_cabinet, "ClData.ini"), "[Status]\r\nProdName=" + product + "\r\n");
            File.WriteAllText(Path.Combine(dossier, "ClDoss.ini"), "[Status]\r\nName=Gent\r\nVersion=9.40\r\nProdName=Venice\r\n[Firm]\r\nName=Handmade NV\r\n");
            File.WriteAllText(Path.Combine(dossier, "ddf.par"), "[DDF]\r\nHaveNamedDatabase=1\r\nNamedDatabase=DOSS1\r\n");
            File.WriteAllText(Path.Combine(dossier, "AccGen.par"), "Customer=400\r\nSupplier=440\r\nBank=55\r\n");
            File.WriteAllText(Path.Combine(dossier, "Gen.par"), "DosCCode=EUR\r\n");
            File.WriteAllText(Path.Combine(dossier, "2024", "ClYear.ini"), "YearBegin=2024-01-01\r\nYearEnd=2024-12-31\r\n");

            using (var db = new SQLiteConnection("Data Source=" + Path.Combine(dossier, "pvfile.ddf")))
            {
                db.Open();
                string users = ", CreUsr TEXT DEFAULT 'ANN', UpdUsr TEXT DEFAULT ''";
                Table(db, "FBK", "Book TEXT, Name TEXT, FBookType INTEGER, Number INTEGER, SubPrefix TEXT" + users,
                    "Book, Name, FBookType, Number, SubPrefix", new object[] { "BNK", "Bank", 1, 1, "0" });
                Table(db, "CST", "Number INTEGER, SubNumber INTEGER, Name TEXT, CreDate DATE" + Defaults("TEXT DEFAULT ''",
                    "Street", "City", "PostalCode", "Tel1", "Tel2", "Tel3", "Tel4", "Email", "VatNum", "WWW", "CountryName", "BankAccount1", "BankAccount2", "ExpTerm")
                    + Defaults("INTEGER DEFAULT 0", "TelType1", "TelType2", "TelType3", "TelType4") + users,
                    "Number, SubNumber, Name, CreDate, City, Tel1, TelType1", new object[] { 1, 0, "First Customer", "2020-01-01", "Gent", "09 123 45 67", 9 });
                // The sales invoice 1 (121) got 21 before the reference date 30 June and 100 after it;
                // the purchase invoice 5 (100) was paid after it. Venice's own open amounts are today's: 0.
                string invoice = "Book TEXT, AccYear INTEGER, DocDate DATE, DocNum INTEGER, Remark TEXT, Currency TEXT, Rate NUMERIC, TotalDocC NUMERIC, TotalDosC NUMERIC, OpenDocC NUMERIC, OpenDosC NUMERIC, ExpDate DATE, BookDate DATE" + users;
                Table(db, "ASL2024", "CstNum INTEGER, " + invoice + Defaults("NUMERIC DEFAULT 0", "BaseVat1DocC", "BaseVat2DocC", "BaseVat3DocC", "BaseVat4DocC", "BaseVat5DocC", "BaseVat6DocC",
                    "BaseCoPartDocC", "BaseIcGoodsDocC", "BaseIcAssmDistDocC", "BaseExportDocC", "BaseIcServicesDocC", "BaseReserve2DocC", "BaseForeignVatDocC", "BaseNotSubmitDocC",
                    "VatDueNormDocC", "VatDueResDocC", "VatDedNormDocC", "VatDedResDocC", "BaseFinDiscountDocC"),
                    "CstNum, Book, AccYear, DocDate, DocNum, Remark, Currency, Rate, TotalDocC, TotalDosC, OpenDocC, OpenDosC, ExpDate, BookDate, BaseVat1DocC, VatDueNormDocC",
                    new object[] { 1, "VKP", 2024, "2024-03-10", 1, "Invoice 1", "EUR", 1, 121, 121, 0, 0, "2024-04-09", "2024-03-10", 100, 21 });
                Table(db, "APR2024", "SupNum INTEGER, " + invoice + Defaults("NUMERIC DEFAULT 0", "BaseNormalDocC", "BaseCoPartRealDocC", "BaseCoPartOtherDocC", "BaseIcGoodsDocC",
                    "BaseIcAssmDistDocC", "BaseImportDisplDocC", "BaseImportOtherDocC", "BaseIcServicesDocC", "BaseReserve2DocC", "BaseNonDeductVatDocC", "BaseForeignVatDocC", "BaseNotSubmitDocC",
                    "VatDedInvNormDocC", "VatDedInvResDocC", "VatDueInvCoPartDocC", "VatDueInvIcDocC", "VatDueInvDispDocC", "VatDueInvResDocC", "VatDueCreNormDocC", "VatDueCreResDocC",
                    "VatDedCreNormDocC", "VatDedCreResDocC", "BaseFinDiscountDocC"),
                    "SupNum, Book, AccYear, DocDate, DocNum, Remark, Currency, Rate, TotalDocC, TotalDosC, OpenDocC, OpenDosC, ExpDate, BookDate, BaseNormalDocC",
                    new object[] { 3, "AKP", 2024, "2024-04-02", 5, "Invoice 5", "EUR", 1, -100, -100, 0, 0, "2024-05-02", "2024-04-02", -100 });
                Table(db, "ENT2024", "SysNum INTEGER, Account TEXT, Book TEXT, BookType INTEGER, DocNum INTEGER, EntryNum INTEGER, TickSysNum INTEGER, BookDate DATE, AmountDosC NUMERIC, IsCredit INTEGER, "
                    + "AmountDocC NUMERIC DEFAULT 0, CreDate DATE DEFAULT '2024-01-02', DocDate DATE DEFAULT '2024-01-02', Remark TEXT DEFAULT ''" + Defaults("TEXT DEFAULT ''", "BookOrg")
                    + Defaults("INTEGER DEFAULT 0", "DocNumOrg", "AccYearOrg", "TickStatus", "OpenDosC", "OpenDetC") + users,
                    "SysNum, Account, Book, BookType, DocNum, EntryNum, TickSysNum, BookDate, AmountDosC, IsCredit",
                    new object[] { 1, "400000000001", "VKP", 2, 1, 0, 0, "2024-03-10", 121, 0 },
                    new object[] { 2, "700000", "VKP", 2, 1, 1, 0, "2024-03-10", -100, 1 },
                    new object[] { 3, "451000", "VKP", 2, 1, 2, 0, "2024-03-10", -21, 1 },
                    new object[] { 4, "440000000003", "AKP", 1, 5, 0, 0, "2024-04-02", -100, 1 },
                    new object[] { 5, "600000", "AKP", 1, 5, 1, 0, "2024-04-02", 100, 0 },
                    new object[] { 6, "400000000001", "BNK", 3, 1, 0, 1, "2024-05-01", -21, 1 },
                    new object[] { 7, "5500001", "BNK", 3, 1, 1, 0, "2024-05-01", 21, 0 },
                    new object[] { 8, "400000000001", "BNK", 3, 2, 0, 1, "2024-08-15", -100, 1 },
                    new object[] { 9, "440000000003", "BNK", 3, 3, 0, 4, "2024-09-01", 100, 0 });
            }
        }

        private static string Defaults(string type, params string[] columns)
        {
            return string.Concat(columns.Select(c => ", " + c + " " + type));
        }

        private static void Table(SQLiteConnection db, string name, string columns, string insert, params object[][] rows)
        {
            using (var command = db.CreateCommand())
            {
                command.CommandText = "CREATE TABLE " + name + " (" + columns + ")";
                command.ExecuteNonQuery();
                command.CommandText = "INSERT INTO " + name + " (" + insert + ") VALUES (" + string.Join(", ", insert.Split(',').Select((c, i) => "@p" + i)) + ")";
                foreach (object[] row in rows)
                {
                    command.Parameters.Clear();
                    for (int i = 0; i < row.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, row[i]);
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>The connector as the program finds it, connected to the cabinet, its company list refreshed.</summary>
        private List<IParameter> Connect(out VeniceConnector connector, out BindingList<VeniceCompanyProxy> companies)
        {
            string folder = Path.GetDirectoryName(typeof(VeniceTests).Assembly.Location);
            connector = Connector.EnumerateConnectors(folder).OfType<VeniceConnector>().Single();
            List<IParameter> parameters = connector.Parameters.ToList();
            Parameter.Find(parameters, "filecabinet").Value = _cabinet;
            IConnection connection = connector.Connect(parameters);
            IParameter company = Parameter.Find(parameters, "company");
            company.Refresh(connection);
            companies = (BindingList<VeniceCompanyProxy>)company.Default;
            return parameters;
        }

        [Fact]
        public void CabinetOfAnotherProductListsNoDossier()
        {
            MakeCabinet("Other");
            VeniceConnector connector;
            BindingList<VeniceCompanyProxy> companies;
            Connect(out connector, out companies);
            Assert.Empty(companies);
        }

        /// <summary>
        /// From the program's start: Venice chosen, the cabinet typed in with a closing separator,
        /// the dossier taken from the list, the reference date set to 30 June, the export written to
        /// a CSV zip.
        /// </summary>
        [Fact]
        public void ProgramExportsTheDossierToACsvZip()
        {
            MakeCabinet("Venice");
            List<string> boxes = WizardTests.Run(() =>
            {
                var main = new global::RENVAFEN.RENVAFEN(Path.GetDirectoryName(typeof(global::RENVAFEN.RENVAFEN).Assembly.Location));
                FormWizardBase page = WizardTests.Start(main, c => c.Package == "Venice");
                WizardTests.Find<Control>(page, "filecabinet").Text = _cabinet + Path.DirectorySeparatorChar;
                page.OnNextClick(page, EventArgs.Empty);
                page = WizardTests.Shown();
                Assert.Equal("Company", ((FormDataSourceParameters)page).GetParameterGroupName());
                page.OnNextClick(page, EventArgs.Empty);
                Assert.Equal("DOSS1", main.Company.ID);

                page = WizardTests.Shown();
                WizardTests.Find<Control>(page, "yearfirst").Text = "2024";
                WizardTests.Find<DevExpress.XtraEditors.DateEdit>(page, "dateapar").DateTime = new DateTime(2024, 6, 30);
                page.OnNextClick(page, EventArgs.Empty);
                page = WizardTests.Shown();
                page.OnNextClick(page, EventArgs.Empty);

                WizardTests.ExportCsv("export.zip", _cabinet);
            });
            // The clock's year, the default, lies outside the dossier's one year.
            Assert.Contains("is not allowed for Financial year; it must lie between 2024 and 2024.", Assert.Single(boxes));

            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(_cabinet, "export.zip")))
            {
                // Paid in full today, yet open at 30 June by the payments booked after it.
                Assert.Contains(WizardTests.Lines(zip, "export_ar.txt"), line => line.Contains("|2024000001|2024-03-10|2024-04-09|121.00|100.00|"));
                Assert.Contains(WizardTests.Lines(zip, "export_ap.txt"), line => line.Contains("|2024000005|2024-04-02|2024-05-02|100.00|100.00|"));
                // The invoice and the payments that settle it, each on the relation's entries.
                string[] debtorEntries = WizardTests.Lines(zip, "export_debitorentries.txt");
                Assert.Equal(4, debtorEntries.Length);
                Assert.Contains("|0|1|BNK-3|2024005|2024000001|2024-01-02|2024-05-01|2024-05-01|||-21.00|0.00|0.00|-21.00|ANN|Credit|", debtorEntries[2]);
                string[] creditorEntries = WizardTests.Lines(zip, "export_creditorentries.txt");
                Assert.Equal(3, creditorEntries.Length);
                Assert.Contains("|0|3|AKP-1|2024004|2024000005|2024-04-02|2024-05-02|2024-04-02|Invoice 5||-100.00|0.00|0.00|-100.00|ANN|Normal|", creditorEntries[1]);

                // The bank book exists only in FBK: its ledger account is the bank prefix, its
                // subprefix and its number.
                Assert.EndsWith("|0|BNK-3|Bank|Bank|5500001", Assert.Single(WizardTests.Lines(zip, "export_journals.txt").Skip(1)));
                Assert.Equal(new[] { "5500001" }, WizardTests.Lines(zip, "export_ledgeraccounts.txt").Skip(1).Select(line => line.Split('|')[2]));
                string[] entries = WizardTests.Lines(zip, "export_journalentries.txt");
                Assert.Equal(9, entries.Length - 1);
                Assert.Contains(entries, line => line.Contains("|400|BNK-3|2024005|1|2024-01-02|2024-05-01||0.00|21.00|0.00|||1||ANN|0|2024000001|"));
                Assert.Contains("|0|1|First Customer|||Gent||09 123 45 67|", WizardTests.Lines(zip, "export_debitors.txt")[1]);
                Assert.Equal(13, WizardTests.Lines(zip, "export_periods.txt").Length - 1);
                Assert.Equal(new[] { "ANN" }, WizardTests.Lines(zip, "export_users.txt").Skip(1).Select(line => line.Split('|')[2]));
            }

            // The file keeps no period type: read from the reader, period 0 is the opening-balance
            // period on the year's first day, and only periods 1 to 12 are regular.
            VeniceConnector connector;
            BindingList<VeniceCompanyProxy> companies;
            List<IParameter> parameters = Connect(out connector, out companies);
            Parameter.Find(parameters, "company").Value = companies.Single();
            Parameter.Find(parameters, "yearfirst").Value = 2024;
            ISelection selection = connector.Select(parameters);
            using (ICompanyReader reader = selection.Company.Import(selection, (p, c, m, e, b) => true))
            {
                Assert.Equal(new[] { PeriodType.OpeningBalance }.Concat(Enumerable.Repeat(PeriodType.Regular, 12)), reader.ReadPeriods().Select(p => p.Type));
            }
        }
    }
}
