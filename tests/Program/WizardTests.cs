using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using RENVAFEN.GUI;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.Wizard
{
    /// <summary>
    /// Drives the program's own classes (the application, its pages, the importer) as a person
    /// would click through the wizard, under Xvfb, on the hand-made Auditfile.
    /// </summary>
    public class WizardTests
    {
        private static string Data(string name, [CallerFilePath] string source = "")
        {
            return Path.Combine(Path.GetDirectoryName(source), "..", "Auditfile", name);
        }

        /// <summary>
        /// Runs the steps on a thread of their own, closing (and keeping the text of) any message
        /// box that opens, so that nothing waits for a person.
        /// </summary>
        internal static List<string> Run(Action steps)
        {
            List<string> boxes = new List<string>();
            Exception error = null;
            Thread thread = new Thread(() =>
            {
                using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
                {
                    timer.Tick += (sender, e) =>
                    {
                        foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "FormMessageBox").ToList())
                        {
                            boxes.Add(string.Join(" ", Texts(box)));
                            box.Close();
                        }
                    };
                    timer.Start();
                    try
                    {
                        steps();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        foreach (FormWizardBase page in FormWizardBase._formList.ToArray())
                        {
                            page.Dispose();
                        }
                    }
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(thread.Join(TimeSpan.FromMinutes(2)), "the wizard did not finish");
            if (error != null)
            {
                throw new Exception(error.Message + " " + string.Join(" / ", boxes), error);
            }
            return boxes;
        }

        private static IEnumerable<string> Texts(Control control)
        {
            yield return control.Text;
            foreach (Control child in control.Controls)
            {
                foreach (string text in Texts(child))
                {
                    yield return text;
                }
            }
        }

        internal static T Find<T>(Control control, string name) where T : Control
        {
            return (T)control.Controls.Find(name, true).Single();
        }

        internal static FormWizardBase Shown()
        {
            Application.DoEvents();
            return FormWizardBase._formList.Single(page => page.Visible);
        }

        /// <summary>
        /// On the destination page shown: the CSV writer, the file name and the folder, then Next;
        /// returns the messages of the import page that follows.
        /// </summary>
        internal static string[] ExportCsv(string fileName, string folder)
        {
            FormWizardBase page = Shown();
            Assert.IsType<FormDestination>(page);
            ComboBox writer = Find<ComboBox>(page, "writer");
            writer.SelectedIndex = writer.Items.IndexOf("GALRENIA.CSV");
            Find<Control>(page, "filename").Text = fileName;
            Find<Control>(page, "pathname").Text = folder;
            page.OnNextClick(page, EventArgs.Empty);

            page = Shown();
            Assert.IsType<FormImport>(page);
            return Find<ListBox>(page, "_messages").Items.Cast<object>().Select(item => item.ToString()).ToArray();
        }

        /// <summary>
        /// The first page with the Auditfile connector chosen; Next makes the connector's pages.
        /// </summary>
        private static RENVAFEN StartAuditfile()
        {
            RENVAFEN main = new RENVAFEN(Path.GetDirectoryName(typeof(RENVAFEN).Assembly.Location));
            Start(main, c => c.Package == "Auditfile");
            return main;
        }

        /// <summary>
        /// The program's first page shown with the matching connector chosen, then Next; returns the
        /// page that follows.
        /// </summary>
        internal static FormWizardBase Start(RENVAFEN main, Func<IConnector, bool> connector)
        {
            FormWizardBase first = main.Start();
            first.Show();
            ListBox connectors = Find<ListBox>(first, "_connectors");
            connectors.SelectedItem = connectors.Items.Cast<IConnector>().Single(connector);
            first.OnNextClick(first, EventArgs.Empty);
            return Shown();
        }

        [Fact]
        public void WizardWritesTheAuditfileToACsvZip()
        {
            string folder = Path.Combine(Path.GetTempPath(), "renvafen-wizard-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            List<string> boxes = Run(() =>
            {
                RENVAFEN main = StartAuditfile();

                FormWizardBase page = Shown();
                Assert.Equal("File name", ((FormDataSourceParameters)page).GetParameterGroupName());
                Find<Control>(page, "filename").Text = Data("handmade-3.2.xaf");
                page.OnNextClick(page, EventArgs.Empty);

                page = Shown();
                Assert.Equal("Company", ((FormDataSourceParameters)page).GetParameterGroupName());
                page.OnNextClick(page, EventArgs.Empty);
                Assert.Equal("HM01", main.Company.ID);

                page = Shown();
                Assert.IsType<FormEntity>(page);
                page.OnNextClick(page, EventArgs.Empty);

                Assert.Contains("Company: Handmade Trading BV, Utrecht", ExportCsv("export.q1", folder));

                // Back to the destination: the FDB writer, the name typed with the extension of
                // its database.
                page = Shown();
                page.OnPreviousClick(page, EventArgs.Empty);
                page = Shown();
                ComboBox writer = Find<ComboBox>(page, "writer");
                writer.SelectedIndex = writer.Items.IndexOf("GALRENIA.FDB");
                Find<Control>(page, "filename").Text = "export.fdb";
                Find<Control>(page, "password").Text = "geheim";
                page.OnNextClick(page, EventArgs.Empty);
            });
            Assert.Empty(boxes);

            // A name with a dot of its own is kept whole.
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(folder, "export.q1.zip")))
            {
                string[] ledger = Lines(zip, "export.q1_ledgeraccounts.txt");
                Assert.Equal(8, ledger.Length);
                Assert.Contains(ledger, line => line.Contains("|0|8000|Revenue|"));
                Assert.Contains(Lines(zip, "export.q1_debitors.txt"), line => line.Contains("|0|D100|First Customer|Market Square 3|"));
                Assert.Contains(Lines(zip, "export.q1_journalentries.txt"), line => line.Contains("|8000|V|2023001|2023-001|2023-01-10|2023-01-10|Goods|0.00|100.00|"));
            }
            // The file takes the writer's extension; its database is a readable entry.
            Assert.False(File.Exists(Path.Combine(folder, "export.fdb")));
            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(folder, "export.CZR")))
            {
                zip.GetEntry("export.fdb").ExtractToFile(Path.Combine(folder, "copy.fdb"));
            }
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Path.Combine(folder, "copy.fdb")))
            using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) FROM LedgerAccount", connection))
            {
                connection.SetPassword("geheim");
                connection.Open();
                Assert.Equal(7L, command.ExecuteScalar());
            }
            SQLiteConnection.ClearAllPools();
            Directory.Delete(folder, true);
        }

        /// <summary>The fields of a written line at the given positions, joined by "|".</summary>
        internal static string Fields(string line, params int[] positions)
        {
            return string.Join("|", line.Split('|').Where((field, i) => positions.Contains(i)));
        }

        internal static string[] Lines(ZipArchive zip, string name)
        {
            using (StreamReader reader = new StreamReader(zip.GetEntry(name).Open()))
            {
                return reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        [Fact]
        public void EmptyFileNameStopsNextOnTheDestination()
        {
            List<string> boxes = Run(() =>
            {
                StartAuditfile();
                Shown().Hide();
                FormWizardBase destination = FormWizardBase._formList.OfType<FormDestination>().Single();
                destination.Show();
                Control fileName = Find<Control>(destination, "filename");
                fileName.Text = string.Empty;
                destination.OnNextClick(destination, EventArgs.Empty);

                Assert.Same(destination, Shown());
                ErrorProvider errors = (ErrorProvider)typeof(FormDestination).GetField("_errorProvider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(destination);
                Assert.Equal("Specify a file name.", errors.GetError(fileName));
            });
            Assert.Empty(boxes);
        }

        [Fact]
        public void RenvafenBinBesideTheProgramLeavesOutADisabledConnector()
        {
            RENVAFEN main = new RENVAFEN(Path.GetDirectoryName(typeof(RENVAFEN).Assembly.Location));
            string fileName = Path.Combine(main.ProgramFolder, ConnectorConfiguration.CONFIGURATION_FILENAME);
            using (GZipStream zip = new GZipStream(File.Create(fileName), CompressionMode.Compress))
            using (StreamWriter writer = new StreamWriter(zip))
            {
                writer.Write("<RENVAFEN><Connectors><Connector ID=\"{6E41F35E-3299-4de2-BFD2-A5370E834385}\" Name=\"Auditfile\" Enable=\"no\" /></Connectors></RENVAFEN>");
            }
            try
            {
                IList<IConnector> connectors = main.EnumerateConnectors();
                Assert.DoesNotContain(connectors, c => c.Package == "Auditfile");
                Assert.NotEmpty(connectors);
            }
            finally
            {
                File.Delete(fileName);
            }
        }
    }
}
