using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Runtime.InteropServices;
using TALDAVIA.Base;

namespace TALDAVIA.DC
{
    /// <summary>
    ///     A Multivers Company representation.
    /// </summary>
    public class MultiVersCompany : Company
    {
        /// <summary>
        ///     Min Dimension value for finer grained data import.
        /// </summary>
        public const int DimensionMinValue = 0;

        /// <summary>
        ///     Max Dimension value for finer grained data import.
        /// </summary>
        public const int DimensionMaxValue = 2;

        public string DBOnline;
        public string DbName;
        public bool DbPutOnline;

        [DllImport("sqlwntm.dll")]
        public static extern int sqlcsv(ref int h, string s, string t);

        [DllImport("sqlwntm.dll")]
        public static extern int sqlind(int h, string s, int p);

        [DllImport("sqlwntm.dll")]
        public static extern int sqlded(int h, string s, int p);

        [DllImport("sqlwntm.dll")]
        public static extern int sqldsv(int h);

        [DllImport("sqlwntm.dll")]
        public static extern int sqlcnc(ref int h, string s, int p);

        [DllImport("sqlwntm.dll")]
        public static extern int sqlget(int h, int p, ref char[] q, int r);


        public override IList<string> DimensionNames
        {
            // Callers get a read-only view, so they cannot change the dimension list. The order
            // matches _DimensionFieldName from index 1 onwards.
            get { return _DimensionsNames.AsReadOnly(); }
        }

        /// <summary>
        /// Index 0 here is Kostenplaats, which pairs with _DimensionFieldName[1]; the field table
        /// is offset by one.
        /// </summary>
        private readonly List<string> _DimensionsNames = new List<string>
        {
            "Kostenplaats",
            "Dossier"
        };

        /// <summary>
        ///     Initializes a new MultiVersCompany instance.
        /// </summary>
        /// <param name="connection">Connector.</param>
        /// <param name="id">Identifier as known by the US Partner.</param>
        public MultiVersCompany(IConnection connection, string id)
        {
            ID = id;
            Connection = connection;
            // These start out empty or false, and the company list fills them in from the query.
            DBOnline = string.Empty;
            DbName = string.Empty;
            DbPutOnline = false;
            Periods = new List<Period>();
        }

        /// <summary>
        ///     <see cref="ICompany.Import(ISelection, ImportProgressCallback)" />
        /// </summary>
        public override ICompanyReader Import(ISelection selection, ImportProgressCallback progressCallback)
        {
            // The reader receives only the selection and the callback, not this company or its
            // connection.
            return new MultiVersCompanyReader(selection, progressCallback);
        }

        /// <summary>
        /// Calls the SQLWNTM.DLL to switch the specified company database ON-LINE.
        /// </summary>
        /// <param name="NewDbAccounting"></param>
        /// <param name="ServerName"></param>
        /// <returns></returns>

        public bool OnlineU4Database(string NewDbAccounting, string ServerName)
        {
            // The native library fills in the handle through the ref argument; it starts at 0 and
            // is passed by value to the later calls.
            int odbchandle = 0;
            int nullpointer = 0;
            // Each step runs only if the previous one returned 0; any nonzero result skips the
            // rest and the method returns false.
            if (sqlcsv(ref odbchandle, ServerName, "SYSADM") == 0)
            {
                // Database name and a zero integer are passed through to the native call as they
                // stand.
                if (sqlind(odbchandle, NewDbAccounting, nullpointer) == 0)
                {
                    // Returning true needs this disconnect to report 0 as well, even though the
                    // switch itself has already succeeded.
                    if (sqldsv(odbchandle) == 0)
                    {
                        return true;
                    }   
                }
            }

            return false;
        }

        /// <summary>
        /// Calls the SQLWNTM.DLL to switch the specified company database OFF-LINE.
        /// </summary>
        /// <param name="NewDbAccounting"></param>
        /// <param name="ServerName"></param>
        /// <returns></returns>
        public bool OfflineU4Database(string NewDbAccounting, string ServerName)
        {
            int odbchandle = 0;
            int nullpointer = 0;
            // Same sequence as OnlineU4Database, with sqlded in place of sqlind; a nonzero result
            // at any step returns false.
            if (sqlcsv(ref odbchandle, ServerName, "SYSADM") == 0)
            {
                if (sqlded(odbchandle, NewDbAccounting, nullpointer) == 0)
                {
                    if (sqldsv(odbchandle) == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static string GetDimensionName(int index)
        {
            // Index 0 ("<undefined>"), negatives and anything past the last entry all yield the
            // SQL literal '' instead of a field name, so callers can splice the result into a
            // query without a range check.
            return index <= DimensionMinValue || index >= _DimensionFieldName.Length ? "''" : _DimensionFieldName[index];
        }

        /// <summary>
        ///     Table and field names used to isolate Dimension information for a Dimension enumeration value.
        /// </summary>
        public static readonly string[] _DimensionFieldName = new[]
        {
            "<undefined>",
            "G.CDKOSTENPLAATS",
            "G.CDDOSSIER"
        };

        /// <summary>
        ///     Returns the Connection String that will be used to connect to MultiVers or its replicated company databases.
        /// </summary>
        /// <param name="parameters">The User Input Form Parameters.</param>
        /// <param name="package">The Package name.</param>
        /// <param name="dbname">The database to connect to.</param>
        /// <param name="username">The user name.</param>
        /// <param name="password">The user password.</param>
        /// <returns></returns>
        internal static string ConnectionStringDetail(IEnumerable<IParameter> parameters, string package, string dbname,
            string username, string password)
        {
            // The "Multivers" package connects through the local ODBC driver by way of MSDASQL;
            // the service parameters are ignored. Any other package name takes the online driver
            // branch.
            if (package == "Multivers")
            {
                return string.Format(
                    "Provider=MSDASQL;OLE DB Services = -4;Driver=Multivers for Windows (*.dbs);Uid={1};Pwd={2};Database={0};",
                    dbname, username, password);
            }

            string host = string.Empty;
            string svcuid = string.Empty;
            string svcpwd = string.Empty;
            // Parameters with other names are ignored. If a name appears more than once, the last
            // value wins; a missing one leaves an empty string in the connection string.
            foreach (IParameter parameter in parameters)
            {
                switch (parameter.Name)
                {
                    case "server":
                        host = parameter.ValueString;
                        break;

                    case "svcuid":
                        svcuid = parameter.ValueString;
                        break;

                    case "svcpwd":
                        svcpwd = parameter.ValueString;
                        break;
                }
            }

            // The password fills ODBCPWD only; in this branch the user name is not used.
            return string.Format(
                "DRIVER=UNIT4 Multivers Online ODBC Driver;SVCURL={0};SVCUID={1};SVCPWD={2};Database={3};ODBCPWD={4};",
                host, svcuid, svcpwd, dbname, password);
        }
    }

    /// <summary>
    /// Represents a company read from Unit4 MultiVers, but independent of any Connection instance.
    /// </summary>
    public class MultiVersCompanyProxy : ICompanyProxy
    {
        /// <summary>
        /// The proxy wraps the company as given, and ToCompany returns that same instance rather
        /// than a copy.
        /// </summary>
        internal readonly ICompany _company;

        #region ICompanyProxy Members

        public string ID
        {
            get { return _company.ID; }
        }

        public string Description
        {
            get { return _company.Description; }
        }

        public string Location
        {
            get { return _company.Location; }
        }

        public MultiVersCompanyProxy(ICompany company)
        {
            _company = company;
        }

        public ICompany ToCompany()
        {
            return _company;
        }

        #endregion

        public override string ToString()
        {
            return _company.ToString();
        }
    }


    /// <summary>
    /// List of  Multivers Companies  with IParameterStub implemented.
    /// </summary>
     public class MultiVersCompanyList : ObjectList<MultiVersCompanyProxy>, IParameter
    {
        #region IParameter Members

        void IParameter.Refresh(object arg)
        {
            // Any argument that is not an IConnection, including null, does nothing.
            if (arg is IConnection)
            {
                IConnection connection = arg as IConnection;
                // With no host name the refresh returns at once and the current list is left
                // unchanged.
                if (string.IsNullOrEmpty(connection.HostName))
                {
                    return;
                }

                var companies = new List<MultiVersCompany>();

#region Collect Companies Residing In The MultiVers Online Instance
               
                // The company list is read from the MVLMAIN database with the entered user and password.
                using (OdbcConnection conn = new OdbcConnection(MultiVersCompanyList.ConnectionStringBuild(connection.Parameters, connection.Connector.Package, "MVLMAIN", connection.UserName, connection.Password)))
                {
                    conn.Open();
                    using (OdbcCommand cmd = conn.CreateCommand())
                    {
                        cmd.CommandTimeout = 1200;
                        // Only rows whose DBONLINE is 'O', 'W' or 'A' and whose PREFIX is 'MVL'
                        // are listed. The timeout is 1200 seconds, i.e. 20 minutes.
                        cmd.CommandText = "SELECT ADMINNR as Id, OMSCHRIJVING as Name, DBNAME as Database, DBONLINE as Online  \r\n                                FROM ADMINISTRATIES\r\n                                 WHERE (DBONLINE = 'O' OR DBONLINE = 'W' OR DBONLINE = 'A') AND PREFIX = 'MVL' \r\n                                ORDER BY ADMINISTRATIE";
                        using (OdbcDataReader reader = cmd.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // The "database" and "Database" lookups read the same column, so
                                // Location and DbName always hold the same value.
                                var company = new MultiVersCompany(connection, Convert.ToString(reader["Id"]))
                                {
                                    ID = Convert.ToString(reader["Id"]),
                                    Description = Convert.ToString(reader["Name"]),
                                    Location = Convert.ToString(reader["database"]),
                                    DBOnline = Convert.ToString(reader["Online"]),
                                    DbName = Convert.ToString(reader["Database"])
                                };

                                companies.Add(company);
                            }
                        }
                    }
                    conn.Close();
                }
#endregion

                // The list is cleared only after the query has fully succeeded; if opening or
                // reading throws, the earlier entries stay in place.
                _list.Clear();

                foreach (MultiVersCompany company in companies)
                {
                    _list.Add(new MultiVersCompanyProxy(company));
                }
            }
        }
#endregion


        /// <summary>
        ///     Returns the Connection String that will be used to connect to MultiVers or its replicated company databases.
        /// </summary>
        /// <param name="parameters">The User Input Form Parameters.</param>
        /// <param name="package">The Package name.</param>
        /// <param name="dbname">The database to connect to.</param>
        /// <param name="username">The user name.</param>
        /// <param name="password">The user password.</param>
        /// <returns></returns>
        private static string ConnectionStringBuild(IEnumerable<IParameter> parameters, string package, string dbname,
         string username, string password)
        {
            // Same rules as MultiVersCompany.ConnectionStringDetail: the "Multivers" package uses
            // the local driver, and anything else builds the online service string from the
            // "server", "svcuid" and "svcpwd" parameters.
            if (package == "Multivers")
            {
                return string.Format(
                    "Provider=MSDASQL;OLE DB Services = -4;Driver=Multivers for Windows (*.dbs);Uid={1};Pwd={2};Database={0};",
                    dbname, username, password);
            }

            string host = string.Empty;
            string svcuid = string.Empty;
            string svcpwd = string.Empty;
            foreach (IParameter parameter in parameters)
            {
                switch (parameter.Name)
                {
                    case "server":
                        host = parameter.ValueString;
                        break;

                    case "svcuid":
                        svcuid = parameter.ValueString;
                        break;

                    case "svcpwd":
                        svcpwd = parameter.ValueString;
                        break;
                }
            }

            return string.Format(
                "DRIVER=UNIT4 Multivers Online ODBC Driver;SVCURL={0};SVCUID={1};SVCPWD={2};Database={3};ODBCPWD={4};",
                host, svcuid, svcpwd, dbname, password);
        }
    }
}
