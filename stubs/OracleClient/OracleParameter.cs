// Stands in for System.Data.OracleClient.OracleParameter of Oracle's client (which needs OCI).
using System.Data.Common;

namespace System.Data.OracleClient
{
    /// <summary>A value bound by name to ":name" in the statement text.</summary>
    public sealed class OracleParameter : DbParameter
    {
        private string _name = string.Empty;

        public OracleParameter()
        {
        }

        public OracleParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;
        public override object Value { get; set; }

        /// <summary>The name without its colon, e.g. "p_ledger_id" for ":p_ledger_id".</summary>
        public override string ParameterName
        {
            get { return _name; }
            set { _name = (value ?? string.Empty).TrimStart(':'); }
        }

        public override void ResetDbType()
        {
            DbType = DbType.String;
        }
    }
}
