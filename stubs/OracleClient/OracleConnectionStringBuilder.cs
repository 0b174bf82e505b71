// Stands in for System.Data.OracleClient.OracleConnectionStringBuilder of Oracle's client (which needs OCI).
using System.Data.Common;

namespace System.Data.OracleClient
{
    /// <summary>
    /// Builds and reads "Data Source=...;User ID=...;Password=...;Unicode=True". The password stays in
    /// <see cref="DbConnectionStringBuilder.ConnectionString"/>.
    /// </summary>
    public sealed class OracleConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OracleConnectionStringBuilder()
        {
        }

        public OracleConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>A TNS name or a full descriptor "(description=(address=...)(connect_data=...))".</summary>
        public string DataSource
        {
            get { return Get("Data Source"); }
            set { this["Data Source"] = value; }
        }

        public string UserID
        {
            get { return Get("User ID"); }
            set { this["User ID"] = value; }
        }

        public string Password
        {
            get { return Get("Password"); }
            set { this["Password"] = value; }
        }

        public bool Unicode
        {
            get
            {
                string value = Get("Unicode");
                return value.Length != 0 && (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "yes", StringComparison.OrdinalIgnoreCase));
            }
            set { this["Unicode"] = value; }
        }

        private string Get(string keyword)
        {
            object value;
            return TryGetValue(keyword, out value) && value != null ? Convert.ToString(value) : string.Empty;
        }
    }
}
