/*
 * Builds an Oracle client connection string from the host, port and credentials plus the
 * "protocol" and "servicename" parameters, and reads data over short-lived connections. Each fetch
 * opens its own OracleConnection and runs a fixed or embedded-resource query. Failures while
 * connecting, creating the command, executing it or reading a field are rethrown as
 * OracleFinancialsException, carrying a resource message and either the connection string or the
 * SQL text. LedgerInfos yields one object per ledger row. The BalancingSegmentValueSet of such a
 * row is what BalancingSegmentInfos binds, together with the Language kept up to date by
 * SetParameter. Open binds a company to this connection without touching the database.
 */
using System;
using System.Collections.Generic;
using System.Data.OracleClient;
using System.Linq;
using GALRENIA.Oracle;
using TALDAVIA.DC;
using Parameter = TALDAVIA.DC.Parameter;
using Properties = GALRENIA.Oracle.Properties;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Representation of a connection to an Oracle Financials 12 by Oracle database (where the data we try to get at is stored).
    /// </summary>
    public class Oracle12Connection : Connection
    {
        #region properties

        /// <summary>
        /// Language code passed to the queries. Defaults to <c>US</c>.
        /// </summary>
        public string Language { get; set; }

        #region IConnection

        /// <summary>
        /// Rebuilt on every read, so parameter changes show up at the next use. A null or empty
        /// HostName yields an empty string rather than an exception.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                // Build <c>hostname</c><c>hostport</c><c>username</c> and <c>password</c> to the connection string.
                if (string.IsNullOrEmpty(HostName))
                    return string.Empty;

                var builder = new OracleConnectionStringBuilder();
                var server = HostName;
                var port = HostPort;
                // The connector declares "tcp" and an empty string as the starting values of these
                // two parameters.
                var protocol = GetParameter("protocol").ValueString;
                var servicename = GetParameter("servicename").ValueString;

                // See http://ora-00972.ora-code.com/ - "The identifier is too long"
                try
                {
                    // Example: protocol tcp, host db1, port 4000 and service svc give
                    // "(description=(address=(protocol=tcp)(host=db1)(port=4000))(connect_data=(service_name=svc)))".
                    // Any exception from these assignments is rethrown as a plain Exception that
                    // blames the total length, with the original kept as inner exception.
                    builder.DataSource = string.Format("(description=(address=(protocol={0})(host={1})(port={2}))(connect_data=(service_name={3})))", protocol, server, port, servicename);
                    builder.UserID = UserName;
                    builder.Password = Password;

                    // Set the Unicode property to true to enable the client to send all character data
                    // in UCS-2 format to the server. The client sends all NChar, NVarChar, and NClob data in UTF-16 format. 
                    // Setting Unicode to true enables the client to send character data to the server in UCS-2 format instead of UTF-8 format. 
                    // The server converts the data from UCS-2 format to the character set of the database as described in Character Maptypes and Performance. 
                    // Data loss can occur when data sent from the client in UCS-2 cannot be converted to the character set of the database by the server. 
                    builder.Unicode = true;
                }
                catch (Exception ex)
                {
                    // ex.InnerExeption.Message == "OracleConnectionStringBuilder does not support parsing the value for the key: 'descri p'"
                    throw new Exception("All the specified parameters add up to a connection string of more than 128 characters which is not allowed.", ex);
                }

                // The builder serialises the data source, user, password and Unicode flag into one
                // string.
                return builder.ConnectionString;
            }
        }

        /// <summary>
        /// Each read opens a new connection and runs two scalar queries on one command, changing
        /// only CommandText in between. A release value R and a version value V give "Oracle
        /// eBusiness suite R | database V".
        /// </summary>
        public override string Version
        {
            get
            {
                using (var conn = new OracleConnection(ConnectionString))
                {
                    // Retrieve release name...
                    try
                    {
                        conn.Open();
                    }
                    catch (Exception ex)
                    {
                        // The connection string is attached as extra info so the failing target
                        // can be identified.
                        throw new OracleFinancialsException(Properties.Resource.MSG_SQL_CONNECT_ERROR, ex, ConnectionString);
                    }

                    OracleCommand cmd;

                    try
                    {
                        cmd = conn.CreateCommand();
                        // CommandTimeout is in seconds, so each statement may run for up to 20
                        // minutes before the client gives up.
                        cmd.CommandTimeout = 1200;
                    }
                    catch (Exception ex)
                    {
                        throw new OracleFinancialsException(Properties.Resource.MSG_CREATE_COMMAND_ERROR, ex, ConnectionString);
                    }
                    cmd.CommandText = @"SELECT 
                                            release_name 
                                        FROM 
                                            applsys.fnd_product_groups";

                    string release = string.Empty;
                    try
                    {
                        // ExecuteScalar returns the first column of the first row. With no rows it
                        // returns null, which Convert.ToString turns into an empty string.
                        release = Convert.ToString(cmd.ExecuteScalar());
                    }
                    catch (OracleFinancialsException)
                    {
                        // Rethrown unchanged so only foreign exceptions get wrapped with the SQL
                        // text.
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new OracleFinancialsException(Properties.Resource.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }

                    // Retrieve database version...
                    cmd.CommandText = @"SELECT 
                                            version 
                                        FROM 
                                            v$instance";

                    string dbversion = string.Empty;
                    try
                    {
                        // The command is reused with new text; it has no bound parameters, so
                        // nothing has to be cleared first.
                        dbversion = Convert.ToString(cmd.ExecuteScalar());
                    }
                    catch (OracleFinancialsException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new OracleFinancialsException(Properties.Resource.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }
                    
                    return "Oracle eBusiness suite " + release + " | database " + dbversion;
                }
            }
        }

        #endregion

        #endregion

        #region constructors/destructors

        /// <summary>
        /// Language starts as "US" so the segment queries have a value even before any language
        /// parameter is applied.
        /// </summary>
        public Oracle12Connection(IConnector connector): base(connector)
        {
            Language = "US";
        }

        #endregion

        #region methods
        #region fetchers

        #region balance segment

        /// <summary>
        /// An iterator, so nothing runs until the result is enumerated, and every error surfaces
        /// during MoveNext. The connection stays open while the caller is between rows. A null
        /// aLedgerInfo fails when the parameter is built, and that failure is reported as a
        /// command-creation error.
        /// </summary>
        public IEnumerable<BalancingSegmentInfo> BalancingSegmentInfos(LedgerInfo aLedgerInfo)
        {
            using (var con = new OracleConnection(ConnectionString))
            {
                try
                {
                    con.Open();
                }
                catch (Exception ex)
                {
                    throw new OracleFinancialsException(Properties.Resource.MSG_SQL_CONNECT_ERROR, ex, ConnectionString);
                }

                OracleCommand cmd;

                try
                {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200;
                    // A missing resource makes GetQueryResource throw ArgumentException, which the
                    // catch below reports as a command-creation error.
                    cmd.CommandText = Oracle12Connector.GetQueryResource("Q01.b. Ledgers and Balance codes.sql");

                    // The parameter names must match the placeholders in the embedded SQL.
                    cmd.Parameters.Add(new OracleParameter("p_balancing_segment_value_Set", aLedgerInfo.BalancingSegmentValueSet));
                    cmd.Parameters.Add(new OracleParameter("p_language", Language));
                }
                catch (Exception ex)
                {
                    throw new OracleFinancialsException(Properties.Resource.MSG_CREATE_COMMAND_ERROR, ex, ConnectionString);
                }

                OracleDataReader rdr;

                try
                {
                    rdr = cmd.ExecuteReader();
                }
                catch (Exception ex)
                {
                    throw new OracleFinancialsException(Properties.Resource.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                }

                // Each row becomes a new object. A column name absent from the result makes the
                // reader indexer throw, and that is wrapped with the SQL text.
                while (rdr.Read())
                {
                    var info = new BalancingSegmentInfo();

                    try
                    {
                        info.BalancingSegmentCode = Convert.ToString(rdr["BalancingSegmentCode"]);
                        info.BalancingSegmentDescription = Convert.ToString(rdr["BalancingSegmentDescription"]);
                    }
                    catch (OracleFinancialsException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new OracleFinancialsException(Properties.Resource.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }

                    // Execution pauses here with the reader open until the caller asks for the
                    // next item.
                    yield return info;
                }

                // These run only after the last row has been read. If enumeration stops early,
                // disposing the enumerator still closes the connection through the using block.
                rdr.Dispose();
                cmd.Dispose();
            }
        }

        #endregion

        #region ledger

        /// <summary>
        /// Uses the same open, create, execute and read sequence as BalancingSegmentInfos, but the
        /// query takes no bound parameters.
        /// </summary>
        public IEnumerable<LedgerInfo> LedgerInfos()
        {
            using (var con = new OracleConnection(ConnectionString))
            {
                try
                {
                    con.Open();
                }
                catch (Exception ex)
                {
                    throw new OracleFinancialsException(Properties.Resource.MSG_SQL_CONNECT_ERROR, ex, ConnectionString);
                }

                OracleCommand cmd;

                try
                {
                    cmd = con.CreateCommand();
                    cmd.CommandTimeout = 1200;
                    cmd.CommandText = Oracle12Connector.GetQueryResource("Q01.a. Ledgers and Balance codes.sql");
                }
                catch (Exception ex)
                {
                    throw new OracleFinancialsException(Properties.Resource.MSG_CREATE_COMMAND_ERROR, ex, ConnectionString);
                }

                OracleDataReader rdr;

                try
                {
                    rdr = cmd.ExecuteReader();
                }
                catch (Exception ex)
                {
                    throw new OracleFinancialsException(Properties.Resource.MSG_EXECUTE_READER_ERROR, ex, cmd.CommandText);
                }

                while (rdr.Read())
                {
                    var info = new LedgerInfo();

                    try
                    {
                        // Reads five aliased columns per row; BalancingSegmValueSet becomes the
                        // input for BalancingSegmentInfos.
                        info.LedgerID = Convert.ToString(rdr["LedgerId"]);
                        info.LedgerName = Convert.ToString(rdr["LedgerName"]);
                        info.BalancingSegmentColumnName = Convert.ToString(rdr["BalancingSegmColumn"]);
                        info.BalancingSegmentValueSet = Convert.ToString(rdr["BalancingSegmValueSet"]);
                        info.AccountSegmentColumnName = Convert.ToString(rdr["AccountSegmColumn"]);
                    }
                    catch (OracleFinancialsException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        throw new OracleFinancialsException(Properties.Resource.MSG_GET_FIELD_ERROR, ex, cmd.CommandText);
                    }

                    yield return info;
                }
            }
        }

        #endregion
        #endregion

        #region IConnection
       /// <summary>
       /// Only builds the company object for id; no query runs here.
       /// </summary>
       public override ICompany Open(string id)
        {
            return new Oracle12Company(this, id);
        }

        /// <summary>
        /// A global parameter named "language" updates Language, upper-cased with invariant rules,
        /// so "us" becomes "US" and a null value becomes an empty string. Every parameter, that one
        /// included, is then passed on to the base class.
        /// </summary>
        public override void SetParameter(IParameter parameter)
        {
            if (parameter == null) throw new ArgumentNullException("parameter");

            if (parameter.Scope == ParameterScope.Global)
                switch (parameter.Name)
                {
                    case "language":
                        Language = Convert.ToString(parameter.Value).ToUpperInvariant();
                        break;
                }

            base.SetParameter(parameter);
        }
        #endregion

        #region helper classes

        /// <summary>
        /// Holds one row of BalancingSegmentInfos; the constructor makes both strings empty, so
        /// unread fields are never null.
        /// </summary>
        public class BalancingSegmentInfo
        {
            /// <summary>
            /// One shared instance, created once when the type is first used.
            /// </summary>
            public static readonly BalancingSegmentInfo Empty = new BalancingSegmentInfo();
            public BalancingSegmentInfo()
            {
                BalancingSegmentCode = string.Empty;
                BalancingSegmentDescription = string.Empty;
            }
            public string BalancingSegmentCode { get; set; }
            public string BalancingSegmentDescription { get; set; }
        }

        /// <summary>
        /// Holds one row of LedgerInfos; every string starts empty instead of null.
        /// </summary>
        public class LedgerInfo
        {
            public static readonly LedgerInfo Empty = new LedgerInfo();
            public LedgerInfo()
            {
                LedgerID = string.Empty;
                LedgerName = string.Empty;
                BalancingSegmentColumnName = string.Empty;
                BalancingSegmentValueSet = string.Empty;
                AccountSegmentColumnName = string.Empty;
            }
            public string LedgerID { get; set; }
            public string LedgerName { get; set; }
            public string BalancingSegmentColumnName { get; set; }
            public string BalancingSegmentValueSet { get; set; }
            public string AccountSegmentColumnName { get; set; }
        }

        #endregion
        #endregion
    }
}
