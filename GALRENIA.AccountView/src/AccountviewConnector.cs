/*
 * Describes the AccountView source to the host framework. The constructor fills in fixed identity
 * data and the supported entity flags, and it stores a lazily built parameter list. Building that
 * list looks up the installed system file through the registry and INI files, and it fixes the
 * selection to the previous calendar year. Connect turns the chosen parameters into an
 * AccountviewConnection. Select turns them into a Selection whose company is stamped with the
 * chosen financial year.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TALDAVIA.DC
{
    /// <summary>
    /// The bounds alias the real members, so the valid range runs from 0 (Undefined) to 2
    /// (Kostensoort).
    /// </summary>
    public enum ACCOUNTVIEW_Dimension
    {
        MinimumValue = Undefined,
        Undefined = 0,
        Kostenplaats = 1,
        Kostensoort = 2,
        MaximumValue = Kostensoort
    }

    /// <summary>
    /// Calls to GetPrivateProfileString pass a preallocated string as the output buffer. The text
    /// is read back up to the first null character.
    /// </summary>
    public class AccountviewConnector : Connector
    {
        // importing dll to read ini file
        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW",
          CharSet = CharSet.Unicode,
          SetLastError = true,
          ExactSpelling = true,
          CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(
        string lpAppName,
        string lpKeyName,
        string lpDefault,
        string lpReturnString,
        int nSize,
        string lpFilename
        );

        // public properties
        public override bool PreRequirementsAreMet
        {
            get
            {
                // For a database driver like accountview nothing special required
                return true;
            }
        }
        
        /// <summary>
        /// This is an iterator, so each enumeration runs the body again. Every pass repeats the
        /// registry and file lookups and recomputes the year from the current clock.
        /// </summary>
        protected static IEnumerable<IParameter> _accountviewParameters
        {
            get
            {
                // The selection always targets the year before the current one. If the clock is in
                // year Y, the dates run from 1 January to 31 December of Y-1.
                int year = DateTime.Now.Year - 1;
                DateTime dt = new DateTime(year, 1, 1);
                DateTime lastDateDefault = new DateTime(year, 12, 31);
                string filename = FindDataFolder();

                // An empty folder from FindDataFolder leaves filename empty. File.Exists then
                // returns false for it, so no path is prefilled.
                if (filename != string.Empty)
                    filename = Path.Combine(filename, @"sys_vfp\sys_vfp.DBC");

                // A computed path whose file does not exist is also blanked, which leaves the user
                // to pick the file.
                if (!File.Exists(filename))
                    filename = string.Empty;

                yield return new Parameter
                {
                    Name = "filename",
                    Value = filename,
                    Scope = ParameterScope.Database,
                    Type = ParameterType.FileName,
                    Default = new ParameterFileName
                    {
                        Filter = "dbc files (*.dbc)|*.dbc;*.dbc|All files (*.*)|*.*",
                        Title = "Select the AccountView system file"
                    },
                    Optional = false,
                    DisplayName = "Select the AccountView system file",
                    Group = "Database"
                };

                // No Value is set here, so the company choices come from AccountviewCompanyList
                // itself.
                yield return new AccountviewCompanyList
                {
                    Name = "company",
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.ObjectList,
                    DisplayName = "Company",
                    Description = "List of companies",
                    Group = "Company"
                };

                // The year is shown but disabled, so it stays at the previous calendar year. Its
                // bounds come from MinYear and MaxYear.
                yield return new Parameter
                {
                    Name = "yearfirst",
                    Value = year,
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Integer,
                    Default = new ParameterNumberDefault(year, MinYear, MaxYear),
                    Optional = false,
                    DisplayName = "Financial year",
                    Group = "Parameters",
                    IsVisible = true,
                    IsEnabled = false
                };

                // The hidden period bounds of 0 and 999 leave the period filter spanning every
                // period number in that range.
                yield return new Parameter
                {
                    Name = "periodfirst",
                    Value = 0,
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Integer,
                    Default = new ParameterNumberDefault(0, 0, 0),
                    Optional = false,
                    DisplayName = "First period",
                    Group = "Parameters",
                    IsVisible = false
                };

                yield return new Parameter
                {
                    Name = "periodlast",
                    Value = 999,
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Integer,
                    Default = new ParameterNumberDefault(999, 0, 999),
                    Optional = false,
                    DisplayName = "Last period",
                    Group = "Parameters",
                    IsVisible = false
                };

                // Both date bounds are disabled and fixed to the first and last day of the
                // selected year.
                yield return new Parameter
                {
                    Name = "datefirst",
                    Value = new DateTime(year, 1, 1),
                    Scope = ParameterScope.Selection,
                    Selection = SelectionFlags.StartPeriod,
                    Type = ParameterType.Date,
                    Default = dt,
                    DisplayName = "Start date",
                    Group = "Parameters",
                    IsEnabled = false
                };

                yield return new Parameter
                {
                    Name = "datelast",
                    Value = new DateTime(year, 12, 31),
                    Scope = ParameterScope.Selection,
                    Selection = SelectionFlags.StartPeriod,
                    Type = ParameterType.Date,
                    Default = lastDateDefault,
                    DisplayName = "End date",
                    Group = "Parameters",
                    IsEnabled = false
                };

                yield return new Parameter
                {
                    Name = "dateapar",
                    Value = dt,
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Date,
                    Default = lastDateDefault,
                    Optional = false,
                    DisplayName = "Reference date AP/AR",
                    Description = "Reference date for Accounts Payable and Accounts Receivable",
                    Group = "Parameters"
                };

                // The initial value is true even though the declared default is false.
                yield return new Parameter
                {
                    Name = "includeStartBalance",
                    Value = true,
                    Scope = ParameterScope.Selection,
                    Type = ParameterType.Boolean,
                    Optional = false,
                    Default = false,
                    DisplayName = "Include opening balance",
                    Group = "Parameters"
                };
            }
        }

        // constructor
        public AccountviewConnector() : base()
        {
            // The fixed GUID identifies this connector, whatever the assembly version.
            _id = new Guid("{41CCC3D2-CA17-4e05-BFD6-53C309AADB16}");
            _database = "Visual Foxpro";
            _description = "AccountView";
            _package = "AccountView";
            _released = new DateTime(2010, 7, 20);
            // The version comes from the executing assembly and is formatted with all four
            // components.
            _version = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            // Only the iterator is stored here, and it is evaluated again each time _parameters is
            // enumerated.
            _parameters = _accountviewParameters;
            _helpName = "AccountView";
            _supportedEntities = EntitySelectionFlags.General | EntitySelectionFlags.Period | EntitySelectionFlags.Dim1Save | EntitySelectionFlags.Dim2Save | EntitySelectionFlags.Dim3Save | EntitySelectionFlags.Dim4Save |
                        EntitySelectionFlags.Dim5Save | EntitySelectionFlags.Dim6Save | EntitySelectionFlags.Dim7Save | EntitySelectionFlags.Dim8Save | EntitySelectionFlags.Transaction | EntitySelectionFlags.AccountVatLink |
                        EntitySelectionFlags.ParityRate;
        }

        /// <summary>
        /// Returns the folder expected to contain sys_vfp, or an empty string. The result is empty
        /// when the registry key is absent or av.ini cannot be found.
        /// </summary>
        private static string FindDataFolder()
        {
            string systemFolder = string.Empty;
            string dataFolder = string.Empty;

            // OpenSubKey returns null for a missing key, and the catch turns the resulting
            // exception into an empty folder.
            try
            {
                // get registry entry for AccountView
                systemFolder = Path.GetDirectoryName(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\AccountView.Script.1\shell\open\command").GetValue("").ToString());
            }
            catch
            {
                // not installed
                systemFolder = string.Empty;
            }

            // AccountView installed
            if (systemFolder != string.Empty)
            {
                // When system.ini exists, its system_tables_loc value replaces the install folder.
                // A missing key yields ".", so av.ini is then looked up relative to the current
                // directory.
                if (File.Exists(Path.Combine(systemFolder, "system.ini")))
                {
                    string result = new string(' ', 1000);
                    // The API writes at most 999 characters plus a terminator into the
                    // 1000-character buffer. Longer values are truncated.
                    GetPrivateProfileString("System", "system_tables_loc", ".", result, 1000, Path.Combine(systemFolder, "system.ini"));
                    // Splitting on the null character drops the terminator and the unused space
                    // padding after it.
                    systemFolder = result.Split('\0')[0];
                }

                // open av.ini
                var iniFile = Path.Combine(systemFolder, "av.ini");
                if (!File.Exists(iniFile))
                {
                    dataFolder = string.Empty;
                }
                else
                {
                    // This buffer holds only 100 characters, so a longer sys_vfp_dir value is
                    // truncated.
                    string result = new string(' ', 100);

                    // read key sys_vfp_dir from section [Data Entry]
                    GetPrivateProfileString("Data Entry", "sys_vfp_dir", ".", result, 100, iniFile);

                    result = result.Split('\0')[0];

                    // The default "." means a missing key does not land here. Only a key that
                    // exists but is empty falls back to the system folder.
                    if (result == string.Empty)
                    {
                        dataFolder = systemFolder;
                    }
                    else
                    {
                        // this function gives the path to sys_vfp folder (not filename)
                        dataFolder = result;
                    }
                }
            }

            return dataFolder;
        }

        // methods
        public override IConnection Connect(IEnumerable<IParameter> parameters)
        {
            // The connection is created first, and the parameters are applied to it afterwards.
            var c = new AccountviewConnection(this);

            c.SetParameters(parameters);

            return c;
        }

        public override ISelection Select(IEnumerable<IParameter> parameters)
        {
            // SetParameters must run before the year is stamped, because it is what fills Company
            // and General.
            var c = new Selection();

            c.SetParameters(parameters);

            // The reader dates every entry in the company's actual year: the selected year.
            if (c.Company != null)
                c.Company.ActualFinancialYear = c.General.YearPeriodFirst.Year;

            // When no company was chosen, the selection is returned without a financial year set.
            return c;
        }
    }
}
