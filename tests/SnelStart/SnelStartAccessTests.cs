using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using TALDAVIA.DC;
using Xunit;

namespace RENVAFEN.Tests.SnelStart
{
    /// <summary>
    /// The SnelStart MS Access connector up to the Jet OLE DB provider, which Mono lacks (creating
    /// an OleDbConnection there throws, and its finalizer ends the process), so nothing here opens
    /// one.
    /// </summary>
    public class SnelStartAccessTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "renvafen-snelstart-mdb-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The administrations are the .mdb files of the folder; the chosen one names the file of
        /// the connection string beside the workgroup file. A missing workgroup file stops the list.
        /// </summary>
        [Fact]
        public void CompanyListHoldsTheMdbFilesAndTheChosenOneIsTheConnectionsDataSource()
        {
            Directory.CreateDirectory(_folder);
            string workgroup = Path.Combine(_folder, "SnelStart.mdw");
            foreach (string file in new[] { "Demo.mdb", "Tweede.mdb", "SnelStart.mdw", "notes.txt" })
            {
                File.WriteAllText(Path.Combine(_folder, file), string.Empty);
            }
            var connector = Connector.EnumerateConnectors(Path.GetDirectoryName(typeof(SnelStartAccessTests).Assembly.Location)).OfType<SnelStartConnectorMSAccess>().Single();
            var parameters = connector.Parameters.ToList();
            Parameter.Find(parameters, "filename").Value = workgroup;
            Parameter.Find(parameters, "hostname").Value = _folder;
            IConnection connection = connector.Connect(parameters);
            IParameter companies = Parameter.Find(parameters, "company");
            companies.Refresh(connection);

            var list = (BindingList<SnelStartCompanyProxy>)companies.Default;
            Assert.Equal(new[] { "Demo", "Tweede" }, list.Select(c => c.ID).OrderBy(id => id).ToArray());
            companies.Value = list.Single(c => c.ID == "Tweede");
            Assert.Equal("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + _folder + "\\Tweede.mdb;Jet OLEDB:System Database=" + workgroup + ";", connection.ConnectionString);

            connection.FileName = Path.Combine(_folder, "missing.mdw");
            Exception error = Assert.ThrowsAny<Exception>(() => companies.Refresh(connection));
            Assert.Equal("The entered path and/or name of the .mdw file is incorrect.", error.Message);
        }
    }
}
