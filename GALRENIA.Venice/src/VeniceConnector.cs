/*
 * Describes the Venice data provider to the TALDAVIA.DC framework. Its constructor fills the base
 * Connector fields: identity strings, the parameter list and the entities it can deliver. The
 * parameter list is built lazily by an iterator, which looks up the data folder in the registry
 * each time it is enumerated, so the default file cabinet reflects the machine at that moment.
 * Connect turns a filled-in parameter set into a VeniceConnection, which later opens VeniceCompany
 * objects. Select builds a plain Selection from the same parameters.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using TALDAVIA.DC;

namespace GALRENIA.Venice
{
    /// <summary>
    /// Description of the provider 
    /// </summary>
    public class VeniceConnector : Connector
    {
        /// <summary>
        /// No prerequisites are checked; the getter returns true unconditionally.
        /// </summary>
        public override bool PreRequirementsAreMet
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Parameters of the provider
        /// </summary>
        protected static IEnumerable<IParameter> VeniceParameters
        {
            get
            {
                // Because this getter is an iterator, nothing below runs until the sequence is
                // enumerated, and each new enumeration recomputes the current year and repeats the
                // registry lookup.
                int year = DateTime.Now.Year;
                // Holds string.Empty when no installation is found in the registry; it is used
                // both as the preset value and as the file dialog's starting directory.
                string cabinet = FindDataFolder();

                // Connection-scoped settings come first; the server defaults to the local machine.
                yield return new Parameter()
                {
                    Name = "server",
                    Optional = false,
                    Value = "localhost",
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.Text,
                    DisplayName = "Servername",
                    Group = "Database"
                };

                // The user picks the ini file through a file dialog; the registry-derived folder
                // is both the preset value and the dialog's initial directory.
                yield return new Parameter()
                {
                    Name = "filecabinet",
                    Value = cabinet,
                    Scope = ParameterScope.Connection,
                    Type = ParameterType.File,
                    Default = new ParameterFileName()
                    {
                        Filter = "ini files (*.ini)",
                        Title = "Select the C-Logic system file",
                        InitialDirectory = cabinet
                    },
                    Optional = false,
                    DisplayName = "Select the File Cabinet",
                    Group = "Database"
                };

                // Unlike the other entries this one is a VeniceCompanyList instance, and its
                // MultiSelectDropDown type lets one selection cover several companies.
                yield return new VeniceCompanyList()
                {
                    Name = "company",
                    Scope = ParameterScope.ConnectionAndSelection,
                    DisplayName = "Company",
                    Description = "List of companies",
                    Type = ParameterType.MultiSelectDropDown,
                    Group = "Company"
                };

                // Default gets a new List copied from the static Languages array, so changes made
                // through the parameter cannot alter the array itself.
                yield return new Parameter()
                {
                    Name = "language",
                    Value = 0,
                    Scope = ParameterScope.ConnectionAndSelection,
                    Type = ParameterType.DropDownList,
                    Default = new List<string>(VeniceConnector.Languages),
                    DisplayName = "Language",
                    Group = "Parameters"
                };

                // The financial year starts at the current year and is bounded by the base
                // Connector's MinYear and MaxYear.
                yield return new Parameter()
                {
                    Name = "yearfirst",
                    Value = year,
                    Scope = ParameterScope.ConnectionAndSelection,
                    Type = ParameterType.NumberLong,
                    Default = new ParameterNumberDefault(year, Connector.MinYear, Connector.MaxYear),
                    Optional = false,
                    DisplayName = "Financial year",
                    Group = "Parameters"
                };

                yield return new Parameter()
                {
                    Name = "includeOpeningBalance",
                    Value = true,
                    Scope = ParameterScope.ConnectionAndSelection,
                    Type = ParameterType.BooleanAsComboBox,
                    Optional = false,
                    Default = false,
                    DisplayName = "Opening balance in period 0",
                    Group = "Parameters",
                    Tag = "dateopenbal"
                };

                // The two hidden period parameters default to the full 0 to 999 range, so unless
                // something else sets them every period of the year is selected.
                yield return new Parameter()
                {
                    Name = "periodfirst",
                    Value = 0,
                    Scope = ParameterScope.ConnectionAndSelection,
                    Type = ParameterType.NumberLong,
                    Default = new ParameterNumberDefault(0, 0, 999),
                    Optional = false,
                    DisplayName = "First period",
                    IsVisible = false,
                    Group = "Parameters"
                };

                yield return new Parameter()
                {
                    Name = "periodlast",
                    Value = 999,
                    Scope = ParameterScope.ConnectionAndSelection,
                    Type = ParameterType.NumberLong,
                    Default = new ParameterNumberDefault(999, 0, 999),
                    Optional = false,
                    DisplayName = "Last period",
                    IsVisible = false,
                    Group = "Parameters"
                };

                // DaysInMonth for December is always 31, so this is the last day of the current
                // year, used as the default AP/AR reference date.
                DateTime date = new DateTime(year, 12, DateTime.DaysInMonth(year, 12));

                yield return new Parameter()
                {
                    Name = "dateapar",
                    Value = date,
                    Scope = ParameterScope.ConnectionAndSelection,
                    Type = ParameterType.DateTime,
                    Default = date,
                    Optional = false,
                    DisplayName = "Reference date AP/AR",
                    Description = "Reference date for Accounts Payable and Accounts Receivable",
                    Group = "Parameters"
                };

                yield break;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public VeniceConnector()
        {
            _id = new Guid("{481BADF0-F923-475F-A553-E06530990B1F}");
            _database = "Pervasive SQL V11";
            _description = "Venice 9.40";
            _package = "Venice";
            _released = new DateTime(2010, 7, 28);
            // ToString(4) formats all four parts of this assembly's version: major, minor, build
            // and revision.
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);

            // Stores the lazy sequence itself, not a materialised list, so every enumeration of
            // _parameters re-runs the VeniceParameters getter and its registry search.
            _parameters = VeniceParameters;

            _helpName = "Venice";

            // Bitwise OR of every entity kind this provider declares support for.
            _supportedEntities = EntitySelectionFlags.CompanyStatics | EntitySelectionFlags.CompanyCalendar | 
                                 EntitySelectionFlags.CompanyCostCenters | EntitySelectionFlags.CompanyProjects | 
                                 EntitySelectionFlags.CompanyBalance | EntitySelectionFlags.CompanyLedger | 
                                 EntitySelectionFlags.AccountsPayable | EntitySelectionFlags.AccountsReceivable |
                                 EntitySelectionFlags.CompanyBudget | EntitySelectionFlags.CompanyFiscalTypes;
        }

        /// <summary>
        /// Methods for connecting to the company
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            // The connection keeps a reference to this connector and receives the user's
            // parameters before it is returned; companies are opened from it afterwards through
            // VeniceConnection.Open.
            VeniceConnection dc = new VeniceConnection(this);
            dc.SetParameters(parameters);
            return dc;
        }

        /// <summary>
        /// Method for selecting from the database
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            // Builds a Selection directly from the parameters; no connection object is created
            // here.
            Selection selection = new Selection();
            selection.SetParameters(parameters);
            return selection;
        }

        /// <summary>
        ///  Source directory of configuration files, key in the registry
        /// </summary>
        /// <returns></returns>
        static string FindDataFolder()
        {
            string folder = string.Empty;
            // Collects every candidate folder, but only the first one is returned.
            List<string> locations = new List<string>();
            
            // Any exception from registry access, such as missing permissions, is swallowed by the
            // empty catch, and locations gathered before it still count.
            try
            {
                // Name of the registry value that holds an installation's root directory.
                string rootDir = @"Rootdir";

                //64 BITS 
                using (RegistryKey c = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\C-Logic"))
                {
                    // OpenSubKey returns null when the key does not exist, so a missing key simply
                    // yields no locations.
                    if (c != null)
                    {
                        string[] keys = c.GetSubKeyNames();
                        foreach (string key in keys)
                        {
                            // Every subkey whose name begins with "Venice" is treated as an
                            // installation; the prefix test is case-sensitive.
                            if (key.StartsWith("Venice"))
                            {
                                using (RegistryKey m = c.OpenSubKey(key))
                                {
                                    if (m != null)
                                    {
                                        if (m.GetValue(rootDir) != null)
                                        {
                                            // Appends \Data to the root, so a Rootdir of
                                            // C:\Apps\Venice gives C:\Apps\Venice\Data; subkeys
                                            // without the value are skipped.
                                            locations.Add(m.GetValue(rootDir) + @"\Data");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //32 BITS
                if (locations.Count < 1)
                {
                    // The native registry view is searched only when the 32-bit-on-64-bit view
                    // gave nothing, so WOW6432Node entries win on 64-bit Windows.
                    using (RegistryKey c = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\C-Logic"))
                    {
                        if (c != null)
                        {
                            string[] keys = c.GetSubKeyNames();
                            foreach (string key in keys)
                            {
                                if (key.StartsWith("Venice"))
                                {
                                    using (RegistryKey m = c.OpenSubKey(key))
                                    {
                                        if (m != null)
                                            if (m.GetValue(rootDir) != null)
                                            {
                                                // Registry value names are case-insensitive, so
                                                // "RootDir" reads the same value that was tested as
                                                // "Rootdir" just above.
                                                locations.Add(m.GetValue("RootDir") + @"\Data");
                                            }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            if (locations.Count > 0)
            {
                // With several installations, the first subkey in the order GetSubKeyNames
                // returned wins.
                folder = locations[0];
            }

            return folder;
        }

        /// <summary>
        /// The language parameter's drop-down is filled from a copy of this array, in this order.
        /// </summary>
        protected static readonly string[] Languages = new[] { "Nld", "Fra", "Eng", "Deu" };
    }
}
