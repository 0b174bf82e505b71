/*
 * Describes the Oracle variant of the SOLROREL connector. The constructor fills the connector
 * metadata and attaches a lazily generated parameter list covering connection details and
 * selection options. IsParameterGroupActive enables or disables UI parameter groups based on the
 * selected company's KAM_NKF_KFM value, and it throws when no usable SOLRORELCompany is given.
 * Connect and Select turn supplied parameters into a SOLRORELConnection or a plain Selection.
 * GetQueryResource reads an embedded query text from one fixed resource folder and strips its
 * square brackets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;

namespace TALDAVIA.DC
{
    public class SOLRORELConnectorOracle : Connector
    {
        /// <summary>
        /// Oracle
        /// </summary>
        public SOLRORELConnectorOracle()
        {
            // The Guid is a constant, so every instance of this connector reports the same id.
            _id = new Guid (@"{9B803358-D0DC-4f96-A60C-E68A4218686F}");
            _database = "Oracle database";
            _description = "SOLROREL KAM/NKF/KFM serie 7";
            _package = "SOLROREL";
            _released = new DateTime(2010, 9, 20);
            // The reported version comes from the executing assembly's four-part version, so it
            // follows the build rather than a literal.
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            // The iterator property is read once, but each enumeration of the stored sequence
            // reruns the iterator body, creating fresh Parameter objects and recomputing the
            // previous year.
            _parameters = _solrorelParametersOracle;
            _helpName = @"SOLROREL KAM/NKF/KFM serie 7 Oracle";
            // All entity kinds are declared as supported by this connector.
            _supportedEntities = EntitySelectionFlags.AllEntities;
        }
        // Lists the import parameter required for SOLROREL connector;

        private static IEnumerable<IParameter> _solrorelParametersOracle
        {
            get
            {

                yield return new Parameter()
                {
                    Name = "server",
                    Value = string.Empty,
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.String,
                    DisplayName = "Server",
                    Group = "Connection"
                };

                yield return new Parameter()
                {
                    Name = "protocol",
                    Value = string.Empty,
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.String,
                    DisplayName = "Protocol",
                    Group = "Connection"
                };

                // The range is 0 to 65535 and the default is 0; whatever value is set is inserted
                // as-is into the Oracle descriptor port.
                yield return new Parameter()
                {
                    Name = "port",
                    Value = (int)(0),
                    Default = new ParameterNumberDefault(0, 0, 65535),
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.Integer,
                    DisplayName = "Port",
                    Group = "Connection"
                };

                // SOLRORELConnection.ConnectionString reads "servicename" and "protocol" by these
                // exact names, so renaming either one leaves the connection without that value.
                yield return new Parameter()
               {
                   Name = "servicename",
                   Value = string.Empty,
                   Scope = ParameterScope.Connection,
                   Type = ParameterType.String,
                   DisplayName = "Service name",
                   Group = "Connection"
               };

                yield return new Parameter()
                {
                    Name = "username",
                    Value = string.Empty,
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.String,
                    DisplayName = "Username",
                    Group = "Connection"
                };

                yield return new Parameter()
                {
                    Name = "password",
                    Value = string.Empty,
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.Password,
                    DisplayName = "Password",
                    Group = "Connection"
                };

                // This is the connection-scope parameter that SOLRORELConnection.SetParameter
                // copies into TablePrefix.
                yield return new Parameter()
                {
                    Name = "tableprefix",
                    Value = string.Empty,
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.String,
                    DisplayName = "Table prefix",
                    Group = "Connection"
                };

                // Evaluated when enumeration reaches this point, so a current year Y gives Y-1 as
                // the default financial year and the date defaults below.
                int _previousYear = DateTime.Now.Year - 1;
                yield return new Parameter()
                {
                    Name = "yearfirst",
                    Value = _previousYear,
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Integer,
                    Default = new ParameterNumberDefault(_previousYear, MinYear, MaxYear),
                    DisplayName = "Financial year",
                    Group = "Financial year"
                };

                // These three strings are the choices offered for the "haushalttype" string set,
                // in this order.
                List<string> solrorelKamType = new List<string>();
                solrorelKamType.Add("KAM");
                solrorelKamType.Add("KFM");
                solrorelKamType.Add("NKF");

                // Value is the integer 0 while Default holds the list of type names.
                yield return new Parameter()
                {
                    Name = "haushalttype",
                    Value = (int)(0),
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.StringSet,
                    Default = solrorelKamType,
                    DisplayName = "Haushalt type",
                    Group = "Financial year",
                };

                // Uses a specialised list type rather than a plain Parameter, so the client
                // choices come from that class.
                yield return new SOLRORELClientList()
                {
                    Name = "client",
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.ClientList,
                    DisplayName = "Client",
                    Description = "List of clients",
                    Group = "Client (Mandant)"
                };

                // The company list also uses its own type; IsParameterGroupActive later expects
                // the chosen company to be a SOLRORELCompany.
                yield return new SOLRORELCompanyList()
                {
                    Name = "company",
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.CompanyList,
                    DisplayName = "Company",
                    Description = "List of companies",
                    Group = "Company (Haushalt)"
                };

                // Used as entities container

                yield return new Parameter()
                {
                    Name = "Entities",
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.EntitySelection,
                };

                // Both value and default are 31 December of the previous year, for example
                // Y-1-12-31 for current year Y.
                yield return new Parameter()
                {
                    Name = "dateapar",
                    Value = new DateTime(_previousYear, 12, 31),
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Date,
                    Default = new DateTime(_previousYear, 12, 31),
                    Optional = false,
                    DisplayName = "Reference date AP/AR",
                    Description = "Reference date for Accounts Payable and Accounts Receivable",
                    Group = "Date selection"
                };

                // Hidden from the UI, with a default of 0 and a range of 0 to 54.
                yield return new Parameter()
                {
                    Name = "periodfirst",
                    Value = (int)(0),
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Integer,
                    Default = new ParameterNumberDefault(0, 0, 54),
                    Optional = false,
                    DisplayName = "First period",
                    Group = "Date selection",
                    IsVisible = false
                };

                // Also hidden, but with a default of 999 and a range up to 999, which is wider
                // than the upper bound of periodfirst.
                yield return new Parameter()
                {
                    Name = "periodlast",
                    Value = (int)(999),
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Integer,
                    Default = new ParameterNumberDefault(999, 0, 999),
                    Optional = false,
                    DisplayName = "Last period",
                    Group = "Date selection",
                    IsVisible = false
                };

                // Group entry for import UI specific
                yield return new Parameter()
                {
                    Name = "ImportOpeningBalance",
                    Value = true,
                    Selection = SelectionFlags.IsTriState | SelectionFlags.IsVisible,
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Boolean,
                    Default = false,
                    Optional = true,
                    DisplayName = "Include opening balance ",
                    Description = "Include opening balance ",
                    Group = "Import openingbalance"
                };

                // The default is one comma-separated string with a space after the comma. Its
                // group "Relationship" is switched off by IsParameterGroupActive for NKF and KFM
                // companies.
                yield return new Parameter()
                {
                    Name = "CreditorTypes",
                    Value = "KRE, ZAE",
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.String,
                    Optional = true,
                    DisplayName = "Creditors (BEZTYP)",
                    Group = "Relationship",
                    IsEnabled = true
                };

            }
        }

        /// <summary>
        /// Set a state on requested options in the UI
        /// </summary>
        /// <param name="parameterGroup">The parameter group that is 'requested' to be utilized</param>
        /// <returns></returns>
        public override bool IsParameterGroupActive(string parameterGroup, IConnection connection, ICompany company, ISelection selection)
        {

            // The group name is lower-cased with the invariant culture, so the cases below match
            // the Group values "Relationship" and "Import openingbalance" regardless of case.
            switch (parameterGroup.ToLowerInvariant())
            {

                // The following UI elements require a company indicator
                case "relationship":
                    // Both handled groups require a selected company; an empty company throws
                    // instead of returning false.
                    if (company.IsEmpty)
                    {
                        throw new InvalidOperationException("Company is empty???");

                    }
                    else
                    { //NKF (not support) KFM (Creditor types not supported)

                        // The as-cast yields null for any other ICompany implementation, which is
                        // then reported by the exception below.
                        SOLRORELCompany koffa = company as SOLRORELCompany;

                        if (koffa == null)
                        {
                            throw new InvalidOperationException("Company is not a SOLRORELCompany???");
                        }


                        // A case-insensitive check on KAM_NKF_KFM: "NKF" or "KFM" disables the
                        // Relationship group, while "KAM" falls through to the final true.
                        if (koffa.KAM_NKF_KFM.ToLowerInvariant() == "nkf" || koffa.KAM_NKF_KFM.ToLowerInvariant() == "kfm")
                        {
                            return false;
                        }

                    }


                    break;



                // The following UI elements require a company indicator
                case "import openingbalance":
                    if (company.IsEmpty)
                    {
                        throw new InvalidOperationException("Company is empty???");
                    }
                    else
                    {
                        // KAM (openingbalance not supported)


                        SOLRORELCompany koffa = company as SOLRORELCompany;

                        if (koffa == null)
                        {
                            throw new InvalidOperationException("Company is not a SOLRORELCompany???");
                        }


                        // The opening-balance group is disabled only for "kam"; NKF and KFM
                        // companies keep it enabled.
                        if (koffa.KAM_NKF_KFM.ToLowerInvariant() == "kam")
                        {
                            return false;
                        }

                    }

                    break;
                // Any group not named above stays active.
                default:
                    break;
            }

            // Do not wish to disable any ui options...         
            return true;
        }

        /// <summary>
        /// Creates an connection object for the target database
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            // The new connection holds no host or credentials until SetParameters applies the
            // supplied parameters, so ConnectionString is only meaningful after the next line.
            SOLRORELConnection connection = new SOLRORELConnection(this);
            connection.SetParameters(parameters);
            return connection;
        }

        /// <summary>
        /// Selection object will contain a collection of parameters
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            // Selections use the general Selection class; nothing Oracle-specific is stored here.
            var selection = new TALDAVIA.DC.Selection();
            selection.SetParameters(parameters);
            return selection;
        }

        /// <summary>
        /// Gets a resource with a specific filename from the queries folder and returns its text
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetQueryResource(string fileName)
        {
            // The resource name is fixed to the NKF MSSQL query folder, whatever the selected
            // company's type is.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GALRENIA.SOLROREL.Queries_NKF.MSSQL." + fileName))
            {
                if (stream == null)
                {
                    // A missing resource name makes the stream null, which is reported as an
                    // ArgumentException with no message.
                    throw new ArgumentException();
                }

                string _outputStr = string.Empty;
                // Read the in-memory object to the output string
                using (StreamReader sr = new StreamReader(stream))
                {
                    _outputStr = sr.ReadToEnd();
                }

                // Oracle does not utilize the [] paranthesis
                string _remove1 = _outputStr.Replace("[", string.Empty);
                // Every bracket in the text is removed, including any that appear inside string
                // literals in the query.
                return _remove1.Replace("]", string.Empty);
            }
        }

    }
}
