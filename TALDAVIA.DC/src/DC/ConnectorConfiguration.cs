using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.IO.Compression;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Settings read from the connector file; any element missing from the file leaves the
    /// constructor default in place.
    /// </summary>
    public class ConnectorConfiguration
    {
        public static readonly ConnectorConfiguration Empty = new ConnectorConfiguration();

        public const string CONFIGURATION_FILENAME = "renvafen.bin";
        public const string LOGGING_FILENAME = "renvafen_log.xml";

        /// <summary>
        /// Static, so LoadLogging on any instance updates these values for the whole process.
        /// </summary>
        public static string _SAP_Logging_Path = String.Empty;
        public static bool _SAP_Logging_Enabled= false;

        private const string ENABLE_MASTER = "EnableMaster";
        private const string ENABLE_DETAIL = "EnableDetail";

        public class Connector
        {
            /// <summary>
            /// Returned by Get when an ID is not found; its settings are shared and mutable like
            /// any other connector.
            /// </summary>
            public static readonly ConnectorConfiguration.Connector Empty = new ConnectorConfiguration.Connector(Guid.Empty);

            public Guid ID { get; private set; }
            public string Name { get; set; }
            public bool Enabled { get; set; }

            public ConnectorEntitySetting GeneralLedger { get; private set; }
            public ConnectorEntitySetting AccountsPayable { get; private set; }
            public ConnectorEntitySetting AccountsReceivable { get; private set; }
            public ConnectorEntitySetting Inventory { get; private set; }
            public ConnectorEntitySetting Payroll { get; private set; }

            /// <summary>
            /// Every area starts with master and detail enabled, so an area element missing from
            /// the file keeps both on.
            /// </summary>
            public Connector(Guid ID)
            {
                this.ID = ID;
                this.Name = string.Empty;
                this.Enabled = true;

                GeneralLedger = new ConnectorEntitySetting();
                AccountsPayable = new ConnectorEntitySetting();
                AccountsReceivable = new ConnectorEntitySetting();
                Inventory = new ConnectorEntitySetting();
                Payroll = new ConnectorEntitySetting();
            }
        }

        public class ConnectorEntitySetting
        {
            public bool MasterEnabled { get; set; }
            public bool DetailEnabled { get; set; }

            public ConnectorEntitySetting()
            {
                this.MasterEnabled = true;
                this.DetailEnabled = true;
            }
        }

        public IList<ConnectorConfiguration.Connector> Connectors { get; private set; }

        public bool StoredParametersEnabled { get; set; }

        public bool SAPCompanyParametersEnabled { get; set; }

        public string SAPFunctionModuleName { get; set; }

        public bool SAPExcludeLastDates { get; set; }

        public string SAP_Logging_Path { get; set; }

        public bool SAP_Logging_Enabled { get; set; }

        public int SAP_ChunkRowsCount { get; set; }

        public ConnectorConfiguration()
        {
            this.Connectors = new List<ConnectorConfiguration.Connector>();
        }

        public bool Contains(Guid id)
        {
            foreach (ConnectorConfiguration.Connector c in this.Connectors)
            {
                if (c.ID.Equals(id))
                    return true;
            }
            return false;
        }

        public ConnectorConfiguration.Connector Get(Guid id)
        {
            foreach (ConnectorConfiguration.Connector c in this.Connectors)
            {
                if (c.ID.Equals(id))
                    return c;
            }
            return Connector.Empty;
        }

        /// <summary>
        /// Names ending in ".bin" are read as gzip-compressed XML; any other name is parsed as
        /// plain XML. The suffix check is case-sensitive, so ".BIN" is parsed uncompressed.
        /// </summary>
        public static ConnectorConfiguration Load(string fileName)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");
            if (fileName.EndsWith(".bin"))
            {
                // Both streams are disposed when the load returns, so parsing must finish inside
                // this block.
                using (Stream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read), gzs = new GZipStream(fs, CompressionMode.Decompress))
                    return ConnectorConfiguration.Load(gzs);
            }
            else
            {
                XPathDocument document = new XPathDocument(fileName);
                XPathNavigator navigator = document.CreateNavigator();
                return ConnectorConfiguration.Load(navigator);
            }
        }

        public static ConnectorConfiguration Load(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");
            XPathDocument document = new XPathDocument(stream);
            XPathNavigator navigator = document.CreateNavigator();
            return ConnectorConfiguration.Load(navigator);
        }

        /// <summary>
        /// Reads one logging setting from a separate XML file and returns it as raw text.
        /// </summary>
        public string LoadLogging(string fileName, string attribute)
        {
            if (fileName == null)
                throw new ArgumentNullException("fileName");

            XPathDocument document = new XPathDocument(fileName);
            XPathNavigator navigator = document.CreateNavigator();
            return this.LoadLogging(navigator, attribute);
        }

        public string LoadLogging(XPathNavigator navigator, string attribute)
        {
            if (navigator == null)
                throw new ArgumentNullException("navigator");

            XPathNavigator node; ;
            // Only the two known attribute names are handled; any other name, or a missing node,
            // returns an empty string and leaves the static fields untouched.
            switch (attribute)
            {
                case "SAPLoggingEnabled":
                    node = navigator.SelectSingleNode("/Parameters/SAPLoggingEnabled");
                    if (node != null)
                    {
                        // The static flag gets the parsed boolean, while the caller gets the
                        // attribute text as written.
                        _SAP_Logging_Enabled = ParseBool(node.GetAttribute("Enabled", string.Empty));
                        return node.GetAttribute("Enabled", string.Empty);
                    }
                    break;
                case "SAPLogFilesDirectory":
                    node = navigator.SelectSingleNode("/Parameters/SAPLogFilesDirectory");
                    if (node != null)
                    {
                        _SAP_Logging_Path = node.GetAttribute("Name", string.Empty);
                        return node.GetAttribute("Name", string.Empty);
                    }
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds a new configuration from a "/RENVAFEN" document; connectors are added in file order,
        /// and duplicate IDs are kept, so Get and Contains match the first one.
        /// </summary>
        public static ConnectorConfiguration Load(XPathNavigator navigator)
        {
            if (navigator == null)
                throw new ArgumentNullException("navigator");

            ConnectorConfiguration config = new ConnectorConfiguration();

            foreach (XPathNavigator connectorNode in navigator.Select("/RENVAFEN/Connectors/Connector"))
            {
                string id = connectorNode.GetAttribute("ID", string.Empty);
                string name = connectorNode.GetAttribute("Name", string.Empty);
                string enable = connectorNode.GetAttribute("Enable", string.Empty);

                // new Guid throws FormatException when the ID attribute is missing or not a GUID,
                // which aborts the whole load. A missing Enable attribute parses as false, unlike
                // the constructor default of true.
                Connector connector = new Connector(new Guid(id)) { Name = name, Enabled = ParseBool(enable) };

                XPathNavigator entityNode = connectorNode.SelectSingleNode("GeneralLedger");
                if (entityNode != null)
                {
                    // Once an area element exists, any attribute it lacks reads as empty and turns
                    // that flag off.
                    connector.GeneralLedger.MasterEnabled = ParseBool(entityNode.GetAttribute(ENABLE_MASTER, string.Empty));
                    connector.GeneralLedger.DetailEnabled = ParseBool(entityNode.GetAttribute(ENABLE_DETAIL, string.Empty));
                }

                entityNode = connectorNode.SelectSingleNode("AccountsPayable");
                if (entityNode != null)
                {
                    connector.AccountsPayable.MasterEnabled = ParseBool(entityNode.GetAttribute(ENABLE_MASTER, string.Empty));
                    connector.AccountsPayable.DetailEnabled = ParseBool(entityNode.GetAttribute(ENABLE_DETAIL, string.Empty));
                }

                entityNode = connectorNode.SelectSingleNode("AccountsReceivable");
                if (entityNode != null)
                {
                    connector.AccountsReceivable.MasterEnabled = ParseBool(entityNode.GetAttribute(ENABLE_MASTER, string.Empty));
                    connector.AccountsReceivable.DetailEnabled = ParseBool(entityNode.GetAttribute(ENABLE_DETAIL, string.Empty));
                }

                entityNode = connectorNode.SelectSingleNode("Inventory");
                if (entityNode != null)
                {
                    connector.Inventory.MasterEnabled = ParseBool(entityNode.GetAttribute(ENABLE_MASTER, string.Empty));
                    connector.Inventory.DetailEnabled = ParseBool(entityNode.GetAttribute(ENABLE_DETAIL, string.Empty));
                }

                entityNode = connectorNode.SelectSingleNode("Payroll");
                if (entityNode != null)
                {
                    connector.Payroll.MasterEnabled = ParseBool(entityNode.GetAttribute(ENABLE_MASTER, string.Empty));
                    connector.Payroll.DetailEnabled = ParseBool(entityNode.GetAttribute(ENABLE_DETAIL, string.Empty));
                }

                config.Connectors.Add(connector);
            }

            XPathNavigator node = navigator.SelectSingleNode("/RENVAFEN/StoredParameters");
            if (node != null)
                config.StoredParametersEnabled = ParseBool(node.GetAttribute("Enable", string.Empty));

            node = navigator.SelectSingleNode("/RENVAFEN/SAPCompanyParameters");
            if (node != null)
                config.SAPCompanyParametersEnabled = ParseBool(node.GetAttribute("Enable", string.Empty));

            node = navigator.SelectSingleNode("/RENVAFEN/SAPFunctionModule");
            // Left null when the element is absent; nothing here supplies a default name.
            if (node != null)
                config.SAPFunctionModuleName = node.GetAttribute("Name", string.Empty);

            node = navigator.SelectSingleNode("/RENVAFEN/SAPExcludeLastDates");
            if (node != null)
                config.SAPExcludeLastDates = ParseBool(node.GetAttribute("Enabled", string.Empty));

            return config;
        }

        /// <summary>
        /// Case- and whitespace-insensitive. Example: " Yes " becomes "yes" and gives true; null,
        /// empty or any unlisted text gives false.
        /// </summary>
        private static bool ParseBool(string text)
        {
            if (text != null)
                text = text.Trim().ToLowerInvariant();
            switch (text)
            {
                case "1":
                case "y":
                case "on":
                case "yes":
                case "true":
                case "enable":
                case "enabled":
                    return true;
                default:
                    return false;
            }
        }
    }
}
