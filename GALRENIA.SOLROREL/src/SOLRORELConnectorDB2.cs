/*
 * Defines the SOLROREL DB2 connector. It declares the connector's parameter set and identity data,
 * and it decides which parameter groups to show based on the chosen company's budget type. It also
 * creates connections and selections from parameter values and loads embedded SQL text. The client
 * and company parameters are lists that fill themselves when they are refreshed with a connection.
 * The company list reads the client, yearfirst and haushalttype values, so those must be set
 * before the company list is refreshed.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using System.IO;
using System.Reflection;

namespace TALDAVIA.DC {
    public class SOLRORELConnectorDB2 : Connector {
        /// <summary>
        /// This is an iterator property, so each enumeration of the stored sequence runs the body
        /// again. Each run creates new Parameter objects and reads the current clock again.
        /// </summary>
        private static IEnumerable<IParameter> _solrorelParametersDB2 {
            get {
                yield return new Parameter {
                        Name = "server", Value = string.Empty, Scope = ParameterScope.System,
                        Type = ParameterType.String, DisplayName = "Application server", Group = "Connection"
                };
                yield return new Parameter {
                        Name = "database", Value = string.Empty, Scope = ParameterScope.System, Type = ParameterType.String,
                        DisplayName = "Database", Group = "Connection"
                };
                // The port must lie between 0 and 65535; its default is 0.
                yield return new Parameter {
                        Name = "port", Value = 0, Default = new ParameterNumberDefault(0, 0, 65535), Scope = ParameterScope.System, Type = ParameterType.RangedNumber,
                        DisplayName = "Port", Group = "Connection"
                };
                yield return new Parameter {
                        Name = "username", Value = string.Empty, Scope = ParameterScope.System, Type = ParameterType.String,
                        DisplayName = "Username", Group = "Connection"
                };
                yield return new Parameter {
                        Name = "password", Value = string.Empty, Scope = ParameterScope.System, Type = ParameterType.Password,
                        DisplayName = "Password", Group = "Connection"
                };
                yield return new Parameter {
                        Name = "tableprefix", Value = string.Empty, Scope = ParameterScope.System, Type = ParameterType.String,
                        DisplayName = "Library", Group = "Connection"
                };

                // The default year is the calendar year before the current one: a run during year
                // Y proposes Y-1 as the financial year and 31 December of Y-1 as the reference
                // date.
                int yearFirst = DateTime.Now.Year - 1;
                yield return new Parameter {
                        Name = "yearfirst", Value = yearFirst, Scope = ParameterScope.Company, Type = ParameterType.RangedNumber,
                        Default = new ParameterNumberDefault(yearFirst, Connector.MinYear, Connector.MaxYear), DisplayName = "Financial year",
                        Group = "Financial year"
                };

                // The order of the entries is KAM, KFM, NKF. The company list compares the chosen
                // value's text with "KFM".
                var haushalttypeList = new List<string>();
                haushalttypeList.Add("KAM");
                haushalttypeList.Add("KFM");
                haushalttypeList.Add("NKF");

                yield return new Parameter {
                        Name = "haushalttype", Value = 0, Scope = ParameterScope.Company, Type = ParameterType.List,
                        Default = haushalttypeList, DisplayName = "Haushalt type",
                        Group = "Financial year"
                };

                // This list is filled by SOLRORELClientList.Refresh, which queries Clients.sql
                // through the connection.
                yield return new SOLRORELClientList {
                        Name = "client", Scope = ParameterScope.Company, Type = ParameterType.DependentObjectList,
                        DisplayName = "Client", Description = "List of clients", Group = "Client (Mandant)"
                };

                // This parameter is hidden; the company list reads its value but does not use it.
                yield return new Parameter {
                        Name = "client.iskfm", Scope = ParameterScope.Company, Type = ParameterType.String,
                        DisplayName = "Client is KFM", Description = "KFM clients", Group = "Client (Mandant)",
                        IsVisible = false
                };

                // This list is filled by SOLRORELCompanyList.Refresh, which needs the client,
                // financial year and budget type above.
                yield return new SOLRORELCompanyList {
                        Name = "company", Scope = ParameterScope.Company, Type = ParameterType.ObjectList,
                        DisplayName = "Company", Description = "List of companies", Group = "Company (Haushalt)"
                };

                yield return new Parameter {
                        Name = "Entities", Scope = ParameterScope.Company, Type = ParameterType.EntityComplexList
                };

                yield return new Parameter {
                        Name = "dateapar", Value = new DateTime(yearFirst, 12, 31), Scope = ParameterScope.Company, Type = ParameterType.Date,
                        Default = new DateTime(yearFirst, 12, 31), Optional = false, DisplayName = "Reference date AP/AR",
                        Description = "Reference date for Accounts Payable and Accounts Receivable", Group = "Date selection"
                };

                // This hidden parameter allows 0 to 54, with a default of 0.
                yield return new Parameter {
                        Name = "periodfirst", Value = 0, Scope = ParameterScope.Company, Type = ParameterType.RangedNumber,
                        Default = new ParameterNumberDefault(0, 0, 54), Optional = false,
                        DisplayName = "First period", Group = "Date selection",
                        IsVisible = false
                };

                // This hidden parameter allows 0 to 999, with a default of 999.
                yield return new Parameter {
                        Name = "periodlast", Value = 999, Scope = ParameterScope.Company, Type = ParameterType.RangedNumber,
                        Default = new ParameterNumberDefault(999, 0, 999), Optional = false,
                        DisplayName = "Last period", Group = "Date selection",
                        IsVisible = false
                };
                // The initial value is true, while the default is false. The parameter applies to
                // balance and ledger selections, and its group is hidden for KAM companies.
                yield return new Parameter {
                        Name = "ImportOpeningBalance", Value = true, Selection = SelectionFlags.Balance | SelectionFlags.Ledger, Scope = ParameterScope.Company,
                        Type = ParameterType.Boolean, Default = false, Optional = true,
                        DisplayName = "Include opening balance ", Description = "Include opening balance ", Group = "Import openingbalance"
                };
                // The value is a comma-separated list of codes. Its Relationship group is hidden
                // for NKF and KFM companies.
                yield return new Parameter {
                        Name = "CreditorTypes", Value = "KRE, ZAE", Scope = ParameterScope.Company, Type = ParameterType.String, Optional = true,
                        DisplayName = "Creditors (BEZTYP)", Group = "Relationship", IsEnabled = true
                };
            }
        }

        /// <summary>
        /// The parameters field stores the lazy sequence, and the version is the executing
        /// assembly's four-part version number.
        /// </summary>
        public SOLRORELConnectorDB2() {
            _id = new Guid("{C70E9D4C-FAC0-4f19-B41C-A7272F70A621}");
            
            _database = "IBM DB2 (DB2 Runtime Client)";

            _description = "SOLROREL KAM/NKF/KFM serie 7";
            _package = "SOLROREL";

            _released = new DateTime(2010, 09, 20);
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);

            _parameters = _solrorelParametersDB2;
            _helpName = "SOLROREL KAM/NKF/KFM serie 7 DB2";
            _supportedEntities = EntitySelectionFlags.All;
        }

        /// <summary>
        /// Group names are lower-cased first, so matching is case-insensitive. Relationship is
        /// hidden for NKF or KFM, Import openingbalance is hidden for KAM, and every other group is
        /// shown. With the empty default type, both groups are shown. These two groups throw if the
        /// company is empty or is not a SOLRORELCompany.
        /// </summary>
        public override bool IsParameterGroupActive(string parameterGroup, IConnection connection, ICompany company, ISelection selection) {
            switch(parameterGroup.ToLowerInvariant()) {
                case "relationship":
                    if(company.IsEmpty)
                        throw new InvalidOperationException("Company is empty???");

                    SOLRORELCompany c = company as SOLRORELCompany;

                    if(c == null) {
                        throw new InvalidOperationException("Company is not a SOLRORELCompany???");
                    }
                    else {
                        if(c.KAM_NKF_KFM.ToLowerInvariant() == "nkf" || c.KAM_NKF_KFM.ToLowerInvariant() == "kfm") {
                            return false;
                        }
                    }
                    break;

                case "import openingbalance":
                    if(company.IsEmpty)
                        throw new InvalidOperationException("Company is empty???");

                    SOLRORELCompany c1 = company as SOLRORELCompany;

                    if(c1 == null) {
                        throw new InvalidOperationException("Company is not a SOLRORELCompany???");
                    }
                    else {
                        if(c1.KAM_NKF_KFM.ToLowerInvariant() == "kam") {
                            return false;
                        }
                    }

                    break;

                case "client (mandant)":
                    break;
            }
            return true;
        }

        /// <summary>
        /// Each call builds a new connection and copies the given parameter values onto it.
        /// </summary>
        public override IConnection Connect(IEnumerable<IParameter> parameters) {
            SOLRORELConnection connection = new SOLRORELConnection(this);
            connection.SetParameters(parameters);

            return connection;
        }

        public override ISelection Select(IEnumerable<IParameter> parameters) {
            Selection selection = new Selection();
            selection.SetParameters(parameters);

            return selection;
        }

        /// <summary>
        /// Loads an embedded query from a fixed resource path and throws an ArgumentException
        /// without a message if it is missing. It then removes every square bracket, so
        /// "[LIB].[TAB]" becomes "LIB.TAB".
        /// </summary>
        public static string GetQueryResource(string fileName) {
            using(var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("GALRENIA.SOLROREL.Queries_NKF.IBMDB2." + fileName)) {
                if(stream == null)
                    throw new ArgumentException();

                string result = string.Empty;
                using(StreamReader sr = new StreamReader(stream)) {
                    result = sr.ReadToEnd();
                }
                string x = result.Replace(@"[", string.Empty);
                return x.Replace(@"]", string.Empty);//Yes, really - we don't have shared folders (=schemas) and we don't need the brackets
            }
        }
    }
}
