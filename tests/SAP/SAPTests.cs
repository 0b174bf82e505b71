using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RENVAFEN.GUI;
using TALDAVIA.DC;
using Xunit;
using static RENVAFEN.Tests.Wizard.WizardTests;

namespace RENVAFEN.Tests.SAP
{
    /// <summary>
    /// The SAP connectors as the program finds them. ERPConnect's licence check stays in force and
    /// the stand-in accepts no key, so every way to the SAP system stops at it.
    /// </summary>
    public class SAPTests
    {
        private const string Refused = "The ERPConnect license is not valid.";

        private static readonly string Folder = Path.GetDirectoryName(typeof(SAPTests).Assembly.Location);

        [Fact]
        public void WizardListsBothConnectorsAndShowsTheLicenceRefusalOnConnect()
        {
            string[] labels = null;
            string group = null;
            List<string> boxes = Run(() =>
            {
                var main = new global::RENVAFEN.RENVAFEN(Folder);
                FormWizardBase first = main.Start();
                first.Show();
                IConnector[] sap = Find<ListBox>(first, "_connectors").Items.Cast<IConnector>().Where(c => c.Package == "SAP").ToArray();
                Assert.Equal(new[] { "SAP Classic GL", "SAP ECC New GL" }, sap.Select(c => c.Description).OrderBy(d => d));
                Find<ListBox>(first, "_connectors").SelectedItem = sap.Single(c => c.Description == "SAP Classic GL");
                first.OnNextClick(first, EventArgs.Empty);

                FormWizardBase page = Shown();
                labels = page.Controls.Find("_parameter_layout", true).Single().Controls.OfType<Label>().Select(l => l.Text).ToArray();
                Find<Control>(page, "server").Text = "localhost";
                Find<Control>(page, "username").Text = "user";
                page.OnNextClick(page, EventArgs.Empty);
                group = ((global::RENVAFEN.FormDataSourceParameters)Shown()).GetParameterGroupName();
            });
            Assert.Equal(new[] { "Application server", "SAP router string", "System number", "Username", "Password", "Language", "Client (mandant)", "Advanced options" }, labels);
            Assert.Equal("Connection", group);
            Assert.Contains(Refused, Assert.Single(boxes));
        }
    }
}
