/*
 * Builds the connection string for SQL Server, Oracle or DB2, choosing by the connector's runtime
 * type name, and opens companies as SOLRORELCompany bound to this connection. The string is
 * rebuilt on every read of ConnectionString from the current host, credentials and parameters, so
 * those must be applied before it is read. SetParameter also captures the connection-scope
 * "tableprefix" value into TablePrefix and then passes every parameter on to the base class.
 */
using System;
using System.Data.SqlClient;
using System.Data.OracleClient;

namespace TALDAVIA.DC
{
    public class SOLRORELConnection : Connection
    {
        /// <summary>
        /// Starts empty in the constructor and changes only when a connection-scope "tableprefix"
        /// parameter arrives through SetParameter.
        /// </summary>
        public string TablePrefix { get; set; }

        /// <summary>
        /// Builds the connection string for the database type of the connector
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                // A null or empty host name returns an empty string for every connector type,
                // before the connector type is even checked.
                if (string.IsNullOrEmpty(this.HostName))
                {
                    // Empty connectionstring?
                    return string.Empty;
                }
                else if (this.Connector.GetType().ToString() == "TALDAVIA.DC.SOLRORELConnectorMSSQL")
                {
                    // MS SQL Server
                    SqlConnectionStringBuilder connStrBuilder = new SqlConnectionStringBuilder()
                                                    {
                                                        DataSource = this.HostName,
                                                        InitialCatalog = this.Database,
                                                        IntegratedSecurity = this.IntegratedSecurity,
                                                        UserID = this.UserName,
                                                        Password = this.Password
                                                    };
                    // The builder escapes values itself, so a host or database name that contains
                    // a semicolon is quoted rather than splitting the string.
                    return connStrBuilder.ConnectionString;
                }
                else if (this.Connector.GetType().ToString() == "TALDAVIA.DC.SOLRORELConnectorOracle")
                {
                    // Oracle (Oracle provided connectionstring)
                    OracleConnectionStringBuilder _oraConnBuilder = new OracleConnectionStringBuilder();
                    // Oracle database format:
                    string _hostName = this.HostName;
                    int _hostPort = this.HostPort;
                    // "protocol" and "servicename" are looked up by name, so they must match the
                    // parameter names declared by SOLRORELConnectorOracle.
                    string _protocol = GetParameter("protocol").ValueString;
                    string _serviceName = GetParameter("servicename").ValueString;
                    try
                    {
                        // Oracle housekeeps strictly the set of connectionstring properties (out standing of 128 characters)
                        _oraConnBuilder.DataSource = $"(description=(address=(protocol={_protocol})(host={_hostName})(port={_hostPort}))(connect_data=(service_name={_serviceName})))" ;
                        _oraConnBuilder.UserID = this.UserName;
                        _oraConnBuilder.Password = this.Password;
                        _oraConnBuilder.Unicode = true;
                        return _oraConnBuilder.ConnectionString;
                    }
                    catch (Exception ex)
                    {
                        // Any exception raised while the builder is filled is rewrapped with a
                        // length message, and the original is kept as the inner exception.
                        throw new Exception("All the specified parameters add up to a connection string of more than 128 characters which is not allowed.", ex);
                    }
                }
                else if (this.Connector.GetType().ToString() == "TALDAVIA.DC.SOLRORELConnectorDB2")
                {
                    //IBM DB2 (IBM SDK-DotNet Driver provided connectionstring)
                    string _connString = $"Server={this.HostName}:{this.HostPort};Database={this.Database};UID={this.UserName};PWD={this.Password};";

                    // Host and port are joined with a colon. For example, host h with port 50000
                    // gives "Server=h:50000;Database=…;UID=…;PWD=…;".
                    return _connString;
                }

                // Reached when the connector is none of the three known types, which gives the
                // same empty result as a missing host name.
                return string.Empty;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="connector"></param>
        public SOLRORELConnection(IConnector connector) : base(connector)
        {
            // Keeps TablePrefix non-null from construction onward, even if no "tableprefix"
            // parameter is ever set.
            this.TablePrefix = string.Empty;
        }

        /// <summary>
        /// Opens the specified company
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public override ICompany Open(string id)
        {
            // No database access happens here; the id and this connection are handed to
            // SOLRORELCompany.
            return new SOLRORELCompany(this, id);
        }

        public override void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException("parameter");
            }

            // Only connection-scope parameters are inspected, and only the name "tableprefix" is
            // captured; a selection-scope parameter with that name is ignored here.
            if (parameter.Scope == ParameterScope.Connection)
            {
                switch (parameter.Name)
                {
                    // store
                    case "tableprefix":
                        this.TablePrefix = parameter.ValueString;
                        break;
                }
            }

            // Runs for every parameter, including "tableprefix", so the base class handling still
            // applies after the local capture.
            base.SetParameter(parameter);
        }
    }
}
