using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RENVAFEN.GUI;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.AccountView
{
    /// <summary>
    /// The program's wizard with the AccountView connector, under Xvfb: message boxes are closed
    /// by a timer and their texts kept.
    /// </summary>
    public class AccountViewWizardTests
    {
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

        [Fact]
        public void ChoosingASysVfpDbcShowsTheOdbcErrorInTheProgramsMessageBox()
        {
            string folder = Path.Combine(Path.GetTempPath(), "acv-" + Guid.NewGuid().ToString("N"), "sys_vfp");
            Directory.CreateDirectory(folder);
            List<string> boxes = new List<string>();
            string group = null;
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
                        // The first page lists the connector; Next shows its file page, and Next
                        // there connects and shows the company page, which refreshes the list.
                        global::RENVAFEN.RENVAFEN main = new global::RENVAFEN.RENVAFEN(Path.GetDirectoryName(typeof(global::RENVAFEN.RENVAFEN).Assembly.Location));
                        FormWizardBase page = main.Start();
                        page.Show();
                        ListBox connectors = (ListBox)page.Controls.Find("_connectors", true).Single();
                        connectors.SelectedItem = connectors.Items.Cast<IConnector>().Single(c => c.Package == "AccountView");
                        page.OnNextClick(page, EventArgs.Empty);
                        Application.DoEvents();
                        page = FormWizardBase._formList.Single(p => p.Visible);
                        page.Controls.Find("filename", true).Single().Text = Path.Combine(folder, "sys_vfp.dbc");
                        page.OnNextClick(page, EventArgs.Empty);
                        Application.DoEvents();
                        group = ((global::RENVAFEN.FormDataSourceParameters)FormWizardBase._formList.Single(p => p.Visible)).GetParameterGroupName();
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
            Directory.Delete(Path.GetDirectoryName(folder), true);
            Assert.Null(error);
            Assert.Equal("Company", group);
            string box = Assert.Single(boxes);
            Assert.StartsWith("Error", box);
            Assert.Contains("Can't open lib 'Microsoft Visual FoxPro Driver'", box);
        }
    }
}
