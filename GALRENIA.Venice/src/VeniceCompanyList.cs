/*
 * Rebuilds the company list from a connection's "server" and "filecabinet" parameters. Each
 * subdirectory of the file cabinet path that VeniceDBInfo accepts becomes a VeniceCompany with a
 * description, location, connect string and year range, wrapped in a VeniceCompanyProxy. A
 * Pervasive connection is opened once to check that the database is reachable. Until such a test
 * succeeds, every refresh leaves the list empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pervasive.Data.SqlClient;

namespace GALRENIA.Venice
{
    /// <summary>
    /// Class VeniceCompanyList implements ObjectList of VeniceCompanyProxy and IParameter
    /// </summary>
    public class VeniceCompanyList : TALDAVIA.DC.ObjectList<VeniceCompanyProxy>, TALDAVIA.DC.IParameter
    {
        /// <summary>
        /// Once a test open and close succeeds, this stays true for the life of the instance, so
        /// later companies and refreshes skip the test.
        /// </summary>
        private bool _testConnection;
        private string _description;
        private string _location;
        /// <summary>
        /// Shared by all companies in a refresh; each company reads these right after its own
        /// GetDbYears call.
        /// </summary>
        private int _lowYear;
        private int _highYear;
        private string _server;

        /// <summary>
        /// Refresh the list of companies
        /// </summary>
        /// <param name="arg">Connection</param>
        void TALDAVIA.DC.IParameter.Refresh(Object arg)
        {
           // An argument of any other type leaves the list unchanged.
           if (arg is TALDAVIA.DC.IConnection)
            {
                TALDAVIA.DC.IConnection connection = arg as TALDAVIA.DC.IConnection;
                _server = string.Empty;
                string serverdir = String.Empty;
                string directory = string.Empty;
                foreach (TALDAVIA.DC.IParameter p in connection.Parameters)
                {
                    if (p.Name == "server")
                    {
                        _server = p.ValueString;
                        // A server other than "localhost" gets a network path prefix, so server
                        // "srv01 " with filecabinet "data" gives "\\srv01\data". For localhost the
                        // filecabinet path is used as given. _server itself keeps the untrimmed
                        // value.
                        if (p.ValueString!="localhost") directory = "\\\\" + p.ValueString.TrimEnd() + "\\";

                    }
                    if (p.Name == "filecabinet") serverdir = p.ValueString;
                }

                // Without a filecabinet value, nothing is scanned and the existing list is kept.
                if (string.IsNullOrEmpty(serverdir)) return;

                List<VeniceCompany> allcompanies = new List<VeniceCompany>();
                VeniceDBInfo veniceDBInfo =  new VeniceDBInfo();
                _description = string.Empty;
                _location = string.Empty;
                if (veniceDBInfo.DataBaseDirOke(directory + serverdir))
                {
                    string[] dirs = Directory.GetDirectories(directory+serverdir);
                    foreach (string dir in dirs)
                    {
                        if (veniceDBInfo.GetDBInfo(dir, ref _description, ref _location))
                        {
                            // The constructor receives the full directory, but the initializer
                            // then replaces ID with only the last path segment.
                            VeniceCompany myCompany = new VeniceCompany(connection, dir)
                                                    {
                                                        ID = Path.GetFileName(dir),
                                                        Description = _description,
                                                        Location = _location,
                                                        ConnectString =veniceDBInfo.GetConnectString(dir, _server)
                                                    };
                            // Directories that yield no connect string are dropped.
                            if (!string.IsNullOrEmpty(myCompany.ConnectString))
                            {
                                if (!_testConnection)
                                {
                                    // Connect test
                                    PsqlConnection conn = new PsqlConnection(myCompany.ConnectString);
                                    // Any exception from opening is swallowed and the flag stays
                                    // false, so the next company retries the test.
                                    try
                                    {
                                        conn.Open();
                                        conn.Close();
                                        _testConnection = true;
                                    }
                                    catch { }
                                }

                                // Get lowest period and highest period
                                veniceDBInfo.GetDbYears(dir, ref _lowYear, ref _highYear);

                                // The actual financial year is set to the lowest year, and the
                                // opening balance falls on January 1 of that year.
                                myCompany.ActualFinancialYear = _lowYear;
                                myCompany.DateOpenBalance = new DateTime(_lowYear,1,1);
                                myCompany.LowFinancialYear =  _lowYear;
                                myCompany.HighFinancialYear = _highYear;
                                allcompanies.Add(myCompany);
                            }
                        }
                    }

                    
                }
                // The list is cleared only after the scan, and it is refilled only if a connection
                // test has succeeded.
                _list.Clear();
                if (_testConnection)
                    foreach (VeniceCompany company in allcompanies)  
                        _list.Add(new VeniceCompanyProxy(company));
            }
        }
        /// <summary>
        /// Implement base class constructor
        /// </summary>
        public VeniceCompanyList()  {}
    }
}   
