/*
 * Shared base of the SAP connectors. The constructor fills the common identity fields, registers
 * the ERPConnect license and loads an optional configuration file into Common.Configuration.
 * Connect turns a parameter list into an SAPConnection and, when a host name is set, reads that
 * server's settings. Select builds a Selection; when the company list is empty, it assembles the
 * company from flat company_* parameters, which also opens a connection. Validate range-checks
 * four period parameters and then hands over to the base check.
 */
using ERPConnect;
using System.Collections.Generic;
using System.Reflection;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    public abstract class SAPConnector : Connector
    {
        protected SAPConnector()
        {
            _database = "RFC_READ_TABLE";
            _package = "SAP";
            // The version reported is the four-part version of this assembly.
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            _helpName = "u4.sapr3.dll";
            // This runs in the constructor so the license is already in place before Connect
            // creates any R3Connection.
            LIC.SetLic("ERPCONNECT-LICENSE-KEY");

            // The file is looked up in the entry assembly's folder. When it is absent,
            // Common.Configuration keeps its Empty value; each new connector instance loads it
            // again.
            var filePath = global::System.IO.Path.Combine(global::System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "renvafen.bin");
            if (global::System.IO.File.Exists(filePath))
            {
                Common.Configuration = ConnectorConfiguration.Load(filePath);
            }
            
        }

        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            if (parameters == null)
            {
                throw new global::System.ArgumentNullException("parameters");
            }

            var connection = new SAPConnection(this);
            connection.SetParameters(parameters);
            // Without a host name no server is contacted and Settings stays null. With one,
            // GetServerSettings opens a connection, reads several tables, and throws
            // ConnectorException when the session language is unknown.
            if (!string.IsNullOrEmpty(connection.HostName))
            {
            connection.Settings = SAPServerSettings.GetServerSettings(connection);
            }
            return connection;
        }
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            if (parameters == null)
            {
                throw new global::System.ArgumentNullException("parameters");
            }

            var selection = new Selection();
            selection.SetParameters(parameters);
                 
            // In this case the company comes from separate company_* values. The two int.Parse
            // calls throw FormatException on non-numeric year or period text, and
            // Connect(parameters) reads server settings when a host is set.
            if (Parameter.Find(parameters, "company").IsEmpty)
            {
                selection.Company = new SAPCompany(Connect(parameters))
                {
                    ID = Parameter.Find(parameters, "company_code").ValueString,
                    Description = Parameter.Find(parameters, "company_description").ValueString,
                    Location = Parameter.Find(parameters, "company_location").ValueString,
                    LedgerType = Parameter.Find(parameters, "company_ledgertype").ValueString,
                    CurrencyCode = Parameter.Find(parameters, "company_currencycode").ValueString,
                    CurrentMaterialYear = int.Parse(Parameter.Find(parameters, "company_currentmaterialyear").ValueString),
                    CurrentMaterialPeriod = int.Parse(Parameter.Find(parameters, "company_currentmaterialperiod").ValueString),
                    ValuationAreaType = Parameter.Find(parameters, "company_valuationareatype").ValueString,
                };
            }      

            return selection;
        }

        public override bool Validate(IEnumerable<IParameter> parameters, string name, object value, ref string error)
        {
            if (parameters == null)
            {
                throw new global::System.ArgumentNullException("parameters");
            }
            if (name == null)
            {
                throw new global::System.ArgumentNullException("name");
            }

            // Only these four names are checked here, against the range 1 through 16: a value of 0
            // returns the minimum message and 17 returns the maximum message. Any other name goes
            // straight to the base check.
            if (name == "gl.periodfirst" || name == "gl.periodlast" || name == "inv.stock.periodfirst" || name == "inv.stock.periodlast")
            {
                var v = global::System.Convert.ToInt32(value);
                if (v < 1)
                {
                    error = "Minimum period value is 1.";
                    return false;
                }
                else if (v > 16)
                {
                    error = "Maximum period value is 16.";
                    return false;
                }
            }

            return base.Validate(parameters, name, value, ref error);
        }
    }
}
