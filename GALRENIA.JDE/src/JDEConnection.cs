using System;

namespace TALDAVIA.DC
{
    /// <summary>
    /// Connection class as a subclass of TALDAVIA.DC.Connection used by the JDEConnector.
    /// </summary>
    public class JDEConnection : Connection
    {
        /// <summary>
        /// Optional table name prefix
        /// </summary>
        public string TablePrefix { get; set; }

        /// <summary>
        /// Gets the database-specific connection string. Except for DB2, an empty string is returned when the host name is missing.<br />
        /// [MSSQL]: Uses the <c>SqlConnectionStringBuilder</c> to compose a standard SQL connection. Handles host name (Data Source), database (InitialCatalog), integrated security, username and password parameters
        /// and returns its composed <c>ConnectionString</c> property.<br />
        /// [Oracle]: There is no database name parameter in Oracle, the DataSource property is used instead. It holds a description string made of protocol, host, port and service name.<br />
        /// [DB2]: Uses a fixed ODBC data source name together with the username and password.
        /// </summary>
        public override string ConnectionString
        {
            get
            {
                // Connector type is matched by full type name string, so renaming or moving a
                // connector class silently changes which branch runs. DB2 is exempt from the host
                // check because its connection string uses a fixed data source name and never
                // reads HostName.
                if ((Connector.GetType().ToString() != "TALDAVIA.DC.JDEConnectorDB2") && string.IsNullOrEmpty(HostName))
                {
                    return string.Empty;
                }

                // Each branch compares the full type name, so a subclass of a connector falls
                // through to the final throw.
                if (Connector.GetType().ToString() == "TALDAVIA.DC.JDEConnectorMSSQL")
                {
                    System.Data.SqlClient.SqlConnectionStringBuilder sb = new System.Data.SqlClient.SqlConnectionStringBuilder();
                    sb.DataSource = HostName;
                    sb.InitialCatalog = Database;
                    // When IntegratedSecurity is true the user name and password are still written
                    // into the builder; SqlClient then uses the Windows identity instead of them.
                    sb.IntegratedSecurity = IntegratedSecurity;
                    sb.UserID = UserName;
                    sb.Password = Password;

                    return sb.ConnectionString;
                }
                else if (Connector.GetType().ToString() == "TALDAVIA.DC.JDEConnectorOracle")
                {
                    System.Data.OracleClient.OracleConnectionStringBuilder ocsb = new System.Data.OracleClient.OracleConnectionStringBuilder();

                    // Protocol and service name come from supplementary parameters; the Oracle
                    // connector defaults protocol to "tcp" and port to 0.
                    string Server = HostName;
                    int Port = HostPort;
                    string Protocol = GetParameter(nameof(SupplementaryParameters.protocol)).ValueString;
                    string ServiceName = GetParameter(nameof(SupplementaryParameters.servicename)).ValueString;
                    //Connection string must not be longer than 128 characters. We use the DATA SOURCE to compose it.
                    try
                    {
                        // The whole connect descriptor goes into DataSource instead of a database
                        // name. The catch below assumes a failure here comes from the
                        // 128-character limit, so any other builder error is reported with the
                        // same message.
                        ocsb.DataSource = string.Format("(description=(address=(protocol={0})(host={1})(port={2}))(connect_data=(service_name={3})))",
                            Protocol,
                            Server,
                            Port,
                            ServiceName);

                        ocsb.UserID = UserName;
                        ocsb.Password = Password;
                        // Unicode is set on every Oracle connection string produced here.
                        ocsb.Unicode = true;
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("All the specified parameters add up to a connection string of more than 128 characters which is not allowed.", ex);
                    }

                    return ocsb.ConnectionString;
                }
                else if (Connector.GetType().ToString() == "TALDAVIA.DC.JDEConnectorDB2")
                {
                    // The ODBC data source name is fixed, so the host, port and database
                    // parameters have no effect for DB2; only the user name and password vary.
                    return string.Format("DSN=TALDAVIA_JDE_DB2;Protocol=TCPIP;Uid={0};Pwd={1};", UserName, Password);
                }
                else
                {
                    // Reached only for a connector type other than the three named above.
                    throw (new JDEdwardsException("Unable to setp up a connection", (Exception)null, null));
                }
            }
        }

        public JDEConnection(TALDAVIA.DC.IConnector connector) : base(connector)
        {
            // Starts as an empty string rather than null, so code that builds table names from the
            // prefix gets no prefix until a tableprefix parameter is applied.
            TablePrefix = string.Empty;
        }

        /// <summary>
        /// Creates and returns a company object: <c>TALDAVIA.DC.JDECompany</c>
        /// </summary>
        /// <param name="id">Unique company identifier</param>
        /// <returns>A new <c>TALDAVIA.DC.JDECompany</c> object initialized with this connection and the given identifier</returns>
        public override ICompany Open(string id)
        {
            return new JDECompany(this, id);
        }

        /// <summary>
        /// Applies a parameter. A connection-scoped table prefix parameter sets <see cref="TablePrefix"/>.
        /// </summary>
        /// <example>
        /// Setting up a table prefix property:
        /// <code>
            /// IParameter p = new Parameter()
            /// {
                /// Name = "tableprefix",
                /// Scope = ParameterScope.Connection,
                /// Type = ParameterType.String,
                /// Optional = true,
                /// Default = null,
                /// DisplayName = "Table prefix"
            /// };
        /// </code>
        /// </example>
        /// <param name="parameter">Parameter to apply</param>
        public override void SetParameter(IParameter parameter)
        {
            if (parameter == null)
            {
                throw new ArgumentNullException(nameof(parameter));
            }

            // Only connection-scoped parameters can set the prefix; any other scope, or any other
            // name, is left to the base class.
            if (parameter.Scope == ParameterScope.Connection)
            {
                switch (parameter.Name)
                {
                    case nameof(SupplementaryParameters.tableprefix):
                        TablePrefix = parameter.ValueString;
                        break;
                }
            }
            // The base class is called for every parameter, including tableprefix, so the base
            // connection still records the value.
            base.SetParameter(parameter);
        }
    }
}
