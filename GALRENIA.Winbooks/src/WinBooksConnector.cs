/*
 * Describes the WinBooks connector to the TALDAVIA.DC framework. The constructor fills the base
 * metadata fields, including the entity flags and the parameter sequence, and Connect or Select
 * turn a user's parameter values into a WinBooksConnection or a Selection. The parameter sequence
 * is generated lazily, so each enumeration looks up the data folder in the registry again and
 * recomputes the year defaults from the current clock. FindDataFolder searches the current-user
 * hive before the local-machine hive and returns an empty string when nothing is found or registry
 * access throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GALRENIA;
using TALDAVIA.DC;
using Microsoft.Win32;

namespace GALRENIA.Winbooks
{
    /// <summary>
    /// Meta class for Winbooks ERP
    /// </summary> 
    public class WinBooksConnector : Connector
    {
        /// <summary>
        /// Reports that there are no prerequisites to check: the getter returns true
        /// unconditionally.
        /// </summary>
        public override bool PreRequirementsAreMet
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Choices offered by the language parameter; each enumeration copies this array into a new
        /// list.
        /// </summary>
        protected static readonly string[] Languages = { "Nld", "Fra" };

        /// <summary>
        /// Iterator property: the getter returns a fresh sequence whose body runs only when it is
        /// enumerated, not when the constructor stores it. Parameters always come out in the same
        /// order: datamap, company, language, yearfirst, periodfirst, periodlast, dateapar.
        /// </summary>
        protected static IEnumerable<IParameter> WinBooksParameters
        {
            get
            {
                // Defaults target the previous calendar year, so a run during year Y proposes Y-1
                // as the financial year.
                int initialFiscalYear = DateTime.Now.Year - 1;

                DateTime dateApar = new DateTime(initialFiscalYear, 1, 1);

                var dataFolder = FindDataFolder();

                // The reference date becomes the last day of December of that previous year;
                // DaysInMonth for month 12 gives 31, so year Y-1 yields December 31 of Y-1.
                dateApar = new DateTime(initialFiscalYear, 12, DateTime.DaysInMonth(initialFiscalYear, 12));

                // Connector-scoped folder picker; the registry-derived folder serves as both the
                // value and the dialog's starting directory, and it is empty when no installation
                // path was found.
                yield return new Parameter
                {
                    Name = "datamap",
                    Scope = ParameterScope.Connector,
                    Type = ParameterType.FileName,
                    Value = dataFolder,
                    Default = new ParameterFileName
                    {
                        Filter = "ini files (*.ini)",
                        Title = "Select the database folder",
                        InitialDirectory = dataFolder
                    },
                    Optional = false,
                    DisplayName = "Select the database folder",
                    Group = "Database"
                };

                // The company choice uses its own parameter type, WinBooksCompanyList, and no
                // Value is set here.
                yield return new WinBooksCompanyList()
                {
                    Name = "company",
                    Scope = ParameterScope.User,
                    Type = ParameterType.Data,
                    DisplayName = "Company",
                    Description = "List of companies",
                    Group = "Company"
                };

                yield return new Parameter
                {
                    Name = "language",
                    Scope = ParameterScope.User,
                    Value = 0,
                    Type = ParameterType.StringList,
                    Default = new List<string>(Languages),
                    DisplayName = "Language",
                    Group = "Parameters"
                };

                // The year parameter defaults to the previous year and is bounded by MinYear and
                // MaxYear.
                yield return new Parameter
                {
                    Name = "yearfirst",
                    Scope = ParameterScope.User,
                    Value = initialFiscalYear,
                    Type = ParameterType.Integer,
                    Default = new ParameterNumberDefault(initialFiscalYear, MinYear, MaxYear),
                    Optional = false,
                    DisplayName = "Financial year",
                    Group = "Parameters"
                };

                // The period bounds default to 0 and 99, which are the widest limits these two
                // parameters accept.
                yield return new Parameter
                {
                    Name = "periodfirst",
                    Scope = ParameterScope.User,
                    Value = 0,
                    Type = ParameterType.Integer,
                    Default = new ParameterNumberDefault(0, 0, 99),
                    Optional = false,
                    DisplayName = "First period",
                    Group = "Parameters"
                };

                yield return new Parameter
                {
                    Name = "periodlast",
                    Scope = ParameterScope.User,
                    Value = 99,
                    Type = ParameterType.Integer,
                    Default = new ParameterNumberDefault(99, 0, 99),
                    Optional = false,
                    DisplayName = "Last period",
                    Group = "Parameters"
                };

                // The AP/AR reference date uses the computed year end as both its value and its
                // default.
                yield return new Parameter
                {
                    Name = "dateapar",
                    Scope = ParameterScope.User,
                    Value = dateApar,
                    Type = ParameterType.Date,
                    Default = dateApar,
                    Optional = false,
                    DisplayName = "Reference date AP/AR",
                    Description = "Reference date for Accounts Payable and Accounts Receivable",
                    Group = "Parameters"
                };
            }
        }

        /// <summary>
        /// Fills the base class's metadata fields; the version string is read at run time as this
        /// assembly's four-part version.
        /// </summary>
        public WinBooksConnector()
        {
            _id = new System.Guid("{52293916-D624-4493-8D0D-30FB3A7B0F75}");
            _description = "WinBooks 5.50";
            _database = "Advantage 10.10";
            _package = "WinBooks";
            _released = new DateTime(2010, 07, 28);
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            // Stores the iterator itself, so the list is rebuilt, with a fresh registry lookup,
            // every time it is enumerated.
            _parameters = WinBooksParameters;
            _helpName = "WinBooks";
            // These flags, combined with bitwise OR, declare the thirteen entity kinds this
            // connector can deliver.
            _supportedEntities =
                                EntitySelectionFlags.AccountCharts
                                | EntitySelectionFlags.Currencies
                                | EntitySelectionFlags.Customers
                                | EntitySelectionFlags.Suppliers
                                | EntitySelectionFlags.Products
                                | EntitySelectionFlags.Orders
                                | EntitySelectionFlags.OrderLines
                                | EntitySelectionFlags.Invoices
                                | EntitySelectionFlags.Journals
                                | EntitySelectionFlags.JournalEntries
                                | EntitySelectionFlags.JournalEntryDimensions
                                | EntitySelectionFlags.Periods
                                | EntitySelectionFlags.InvoiceLines;
        }

        /// <summary>
        /// Creates a connection bound to this connector and applies the caller's parameter values
        /// before returning it; companies are then opened through that connection.
        /// </summary>
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            var x = new WinBooksConnection(this);
            x.SetParameters(parameters);
            return x;
        }

        /// <summary>
        /// Builds a generic Selection from the parameter list, with no WinBooks-specific type
        /// involved.
        /// </summary>
        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            var x = new Selection();
            x.SetParameters(parameters);
            return x;
        }

        /// <summary>
        /// Returns the registry's WinbooksPath value with a Data subfolder appended, or an empty
        /// string.
        /// </summary>
        private static string FindDataFolder()
        {
            var dataFolder = string.Empty;

            try
            {
                // The current-user hive is read first; a missing key yields null, which skips the
                // scan.
                using (var key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Winbooks\Winbooks"))
                {
                    if(key != null)
                    {
                        var keyNames = key.GetSubKeyNames();
                        // Every subkey is visited and a later match overwrites an earlier one, so
                        // the last subkey holding WinbooksPath decides the result; a path value P
                        // yields P\Data.
                        foreach(var keyName in keyNames)
                        {
                            using (var subKey = key.OpenSubKey(keyName))
                            {
                                if (subKey != null && subKey.GetValue(@"WinbooksPath") != null)
                                {
                                    dataFolder = subKey.GetValue(@"WinbooksPath") + @"\Data";
                                }
                            }
                        }
                    }
                }

                // Falls back to the local-machine hive only when the current-user search produced
                // no folder.
                if(string.IsNullOrEmpty(dataFolder))
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Winbooks\Winbooks"))
                    {
                        if (key != null)
                        {
                            var keyNames = key.GetSubKeyNames();
                            foreach (var keyName in keyNames)
                            {
                                using (var subKey = key.OpenSubKey(keyName))
                                {
                                    if (subKey != null && subKey.GetValue(@"WinbooksPath") != null)
                                    {
                                        dataFolder = subKey.GetValue(@"WinbooksPath") + @"\Data";
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch
            {
                // Any exception from the registry calls discards partial results and yields an
                // empty folder.
                dataFolder = string.Empty;
            }

            return dataFolder;
        }
    }
}
