/*
 * Builds the list of WinBooks companies found under a data folder. Refresh reads the 'datamap'
 * parameter from the main connection and treats every subdirectory as a candidate company. It
 * keeps only folders that have an <id>_param.dbf file and pass DatabaseOke. For each kept company,
 * GetCompanyInfo fills the private work fields, which Refresh copies onto the company right away.
 * These methods share the work fields, so _companyid must be set before either is called. The kept
 * companies then replace the list contents as proxies.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Text.RegularExpressions;
using TALDAVIA.DC;

namespace GALRENIA.Winbooks
{
    public class WinBooksCompanyList : ObjectList<WinBooksCompanyProxy>, IParameter
    {
        // work field
        private string _description;
        private string _location;
        /// <summary>
        /// Lowest and highest booking year found by GetCompanyInfo; 0 means none found yet.
        /// </summary>
        private int    _lowYear;
        private int    _highYear;
        /// <summary>
        /// Folder name of the company being processed; DatabaseOke and GetCompanyInfo put it before
        /// _param to name the table they query.
        /// </summary>
        private string _companyid;
        /// <summary>
        ///     Refresh om de lijst van bedrijven op te zoeken. Het oplijsten gebeurd helaas met een aparte OLEDB
        ///     connectie. Omdat deze afhankelijk is van het path en de gebruiker die opgegeven wordt bij het maken
        ///     van de connectie. Deze gebruiker kan nog andere rechten hebben (beperkte rechten) bij verder
        ///     dataconnectie naar de bedrijven die opgelijst zijn.
        /// </summary>
        /// <param name="arg">
        ///     De hoofdconnectie van het bedrijf. Er worden parameters met de naam 'datamap' in verwacht.
        /// </param>
        void IParameter.Refresh(object arg)
        {
            // Any other argument is ignored and leaves the list unchanged.
            if (!(arg is IConnection))
                return;

            var connection = arg as IConnection;

            // zoeken of Visual FoxPro OLE DB provider geïnstalleerd is
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\VFPOLEDB"))
            {
                if (key == null)
                {
                    throw new Exception("Microsoft OLE DB Provider for Visual FoxPro not found.\r\n" +
                                          "Please install this driver first.");
                }
            }

            // om alle bedrijven op te sporen, moet de aanroeper een parameter met als naam 'datamap' opgegeven
            // hebben.
            var datamap = string.Empty;
            foreach (IParameter par in connection.Parameters)
            {
                if (par.Name != "datamap")
                    continue;

                datamap = par.ValueString;
                break;
            }
            // Without a data folder the method returns before the list is cleared, so the previous
            // entries remain.
            if (string.IsNullOrEmpty(datamap))
                return;

            var companies = new List<WinBooksCompany>();
            var subdirectories = Directory.GetDirectories(datamap);
            foreach (var subdirectory in subdirectories)
            {
                _companyid = Path.GetFileName(subdirectory);
                // The object initializer runs after the constructor, so ID ends up as the folder
                // name rather than the full path passed in.
                var company = new WinBooksCompany(connection, subdirectory)
                {
                    ID = _companyid,
                    ConnectString = GetConnectString(subdirectory, _companyid)
                };

                // Folders without the parameter file get an empty connect string and are skipped,
                // as are those DatabaseOke rejects.
                if (string.IsNullOrEmpty(company.ConnectString) || !DatabaseOke(company.ConnectString))
                    continue;

                // afwerken gegevens t.b.v. bedrijfsproxy-class
                GetCompanyInfo(company.ConnectString);
                company.Description        = _description;
                company.Location           = _location;
                company.ActualFinancialYear = _lowYear;
                // The actual year and the opening-balance date both come from the lowest year,
                // e.g. 2019 gives 1 January 2019.
                company.DateOpenBalance    = new DateTime(_lowYear, 1, 1);
                company.LowFinancialYear   = _lowYear;
                company.HighFinancialYear  = _highYear;

                // year first for using parameters
                foreach (IParameter par in company.Connection.Parameters)
                {
                    // Every parameter named 'yearfirst' on the company's connection gets the
                    // highest year.
                    if (par.Name == "yearfirst")
                        par.Value = _highYear;
                }

                companies.Add(company);
            }

            // The list is replaced only after all folders are scanned; an exception from
            // GetDirectories leaves it untouched.
            _list.Clear();
            foreach (var company in companies)
            {
                _list.Add(new WinBooksCompanyProxy(company));
            }
        }

        private static bool IsSafeIdentifier(string name)
        {
            // Accepts only letters, digits and underscores, because the id is concatenated into
            // the SQL text; e.g. 'ABC_01' passes, 'A B' does not.
            return !string.IsNullOrEmpty(name) && Regex.IsMatch(name, @"^[A-Za-z0-9_]+$");
        }

        /// <summary>
        /// Returns true when the company has more than one BOOKYEAR*.STATUS row, or exactly one
        /// whose value is not 'Closed'. Zero rows, a rejected id or any exception give false.
        /// </summary>
        private bool DatabaseOke(string constr)
        {
            var rv = false;
            if (!IsSafeIdentifier(_companyid))
                return rv;
            try
            {
                var conn = new OleDbConnection(constr);
                _description = string.Empty;
                _location    = string.Empty;

                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = "select count(1) from " + _companyid + 
                                       "_param where id like 'BOOKYEAR%.STATUS'";
                    var cnt = Convert.ToInt16(cmd.ExecuteScalar());

                    if (cnt > 1) // not natural, so accept
                        rv = true;

                    if (cnt == 1)
                    {
                        cmd.CommandText = "select value from " + _companyid +
                                           "_param where id like 'BOOKYEAR%.STATUS'";
                        // TrimEnd removes trailing padding before comparing; a single booking year
                        // with status 'Closed' rejects the company.
                        if ((cmd.ExecuteScalar().ToString().TrimEnd()) != "Closed")
                            rv = true;
                    }
                }
                conn.Close();
            }
            catch (Exception)
            {
                // ignored
            }

            return rv;
        }

        /// <summary>
        /// Fills _description, _location, _lowYear and _highYear for the company in _companyid.
        /// Errors are swallowed, and the fields keep whatever values they held at that point.
        /// </summary>
        private void GetCompanyInfo(string constr)
        {
            try
            {
                var conn = new OleDbConnection(constr);
                _description = string.Empty;
                _location    = string.Empty;

                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = "select 'Socname' as partype,  value  from " + _companyid + "_param where id = 'Socname' \r\n" +
                                        "                                        union all\r\n" + 
                                        "                                        select 'SocCity',  value  from " + _companyid + "_param where id = 'SocCity'";
                    using (var dr = cmd.ExecuteReader())
                    {
                        if (dr != null)
                        {
                            while (dr.Read())
                            {
                                // Rows tagged 'Socname' give the description; any other row, here
                                // the 'SocCity' one, gives the location.
                                if (Convert.ToString(dr["partype"]) == "Socname")
                                    _description = Convert.ToString(dr["value"]).TrimEnd();
                                else
                                    _location = Convert.ToString(dr["value"]).TrimEnd();
                            }
                        }
                    }
                }

                // find active years and take the lowest and highest of them
                _lowYear  = 0;
                _highYear = 0;
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = "select id, value from " + _companyid + 
                                       "_param where id like 'BOOKYEAR%.PERLIB1'";
                    using (var dr = cmd.ExecuteReader())
                    {
                        if (dr != null)
                        {
                            while (dr.Read())
                            {
                                var year = 0;
                                // Takes the first run of digits from the value, e.g. 'FY 2021'
                                // yields 2021. Values without digits give 0 and are dropped by the
                                // range check.
                                var ys = Regex.Match(Convert.ToString(dr["value"]), @"\d+").Value;
                                int.TryParse(ys, out year);
                                if (year >= 2000 && year <= 2099)
                                {
                                    if (year > _highYear)
                                        _highYear = year;
                                    // _lowYear == 0 marks the first accepted year; e.g. 2021 then
                                    // 2019 give a low year of 2019 and a high year of 2021.
                                    if (year < _lowYear || _lowYear == 0)
                                        _lowYear = year;
                                }
                            }
                        }
                    }
                }

                // Fallbacks when no year in 2000..2099 was found: the low year becomes 2000 and
                // the high year becomes the current calendar year.
                if (_lowYear == 0)
                    _lowYear = 2000;
                if (_highYear == 0) 
                    _highYear = DateTime.Now.Year;

                conn.Close();
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Returns an empty string unless &lt;subdirectory&gt;\&lt;id&gt;_param.dbf exists; e.g.
        /// folder datamap\ABC with id ABC needs datamap\ABC\ABC_param.dbf. Otherwise it returns a
        /// Visual FoxPro OLE DB string whose data source is the folder itself.
        /// </summary>
        public string GetConnectString(string subdirectory, string id)
        {
            if (!File.Exists(subdirectory + @"\" + id + "_param.dbf"))
                return string.Empty;
            return "Provider=vfpoledb;Data Source=" + subdirectory + @"\;Collating Sequence=general;";
        }
    }
}
