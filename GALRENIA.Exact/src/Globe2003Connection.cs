/*
 * Turns the server, database and login values held by the base class into a SQL Server connection
 * string, and opens companies by id, passing each one this connection.
 */
namespace TALDAVIA.DC
{
    /// <summary/>
    public class Globe2003Connection : Connection
    {
        /// <inheritdoc/>
        public override string ConnectionString
        {
            get
            {
                // A new builder is filled on every read, so the string reflects the current
                // property values.
                return new System.Data.SqlClient.SqlConnectionStringBuilder
                {
                    DataSource = this.HostName,
                    InitialCatalog = this.Database,
                    IntegratedSecurity = this.IntegratedSecurity,
                    UserID = this.UserName,
                    Password = this.Password
                }.ToString();
            }
        }

        ///<inheritdoc/>
        public override string Version 
        {
            get
            {
                return string.Empty;
            }
        }

        /// <summary/>
        public Globe2003Connection(IConnector connector) : base(connector) { }

        /// <inheritdoc/>
        public override ICompany Open(string id)
        {
            // Each call returns a new company bound to this connection and id; nothing is cached.
            return new Globe2003Company(this, id);
        }
    }
}
