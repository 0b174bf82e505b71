// Stands in for System.Data.OracleClient.OracleException of Oracle's client (which needs OCI).
// Failures of the SQLite stand-in come back with the ORA code Oracle gives for the same failure.
using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using System.Text.RegularExpressions;

namespace System.Data.OracleClient
{
    /// <summary>
    /// An error of the (stand-in) Oracle server: <see cref="Code"/> is the ORA number, the message
    /// reads "ORA-00942: table or view does not exist".
    /// </summary>
    [Serializable]
    public sealed class OracleException : DbException
    {
        private readonly int _code;

        internal OracleException(int code, string text, Exception innerException = null)
            : base(code == 0 ? text : "ORA-" + code.ToString("00000") + ": " + text, innerException)
        {
            _code = code;
        }

        /// <summary>The ORA error number, e.g. 942 (0 for a SQLite failure that has no ORA number).</summary>
        public int Code
        {
            get { return _code; }
        }

        /// <summary>
        /// Maps an error of SQLite, raised while a statement runs, to the ORA error Oracle raises for
        /// the same fault.
        /// </summary>
        internal static OracleException FromSQLite(SQLiteException ex)
        {
            string message = ex.Message ?? string.Empty;
            // An Oracle function of the stand-in (OracleFunctions) names its ORA error in the message.
            Match ora = Regex.Match(message, @"ORA-(\d{5}): ([^\r\n]*)");
            if (ora.Success)
                return new OracleException(int.Parse(ora.Groups[1].Value, CultureInfo.InvariantCulture), ora.Groups[2].Value, ex);
            if (message.Contains("no such table"))
                return new OracleException(942, "table or view does not exist", ex);
            if (message.Contains("no such column") || message.Contains("no such function") || message.Contains("wrong number of arguments"))
                return new OracleException(904, "invalid identifier (" + LastLine(message) + ")", ex);
            if (message.Contains("syntax error") || message.Contains("incomplete input"))
                return new OracleException(900, "invalid SQL statement (" + LastLine(message) + ")", ex);
            // No ORA number fits: the code stays 0 and the message is SQLite's own.
            return new OracleException(0, LastLine(message), ex);
        }

        private static string LastLine(string message)
        {
            string[] lines = message.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            return lines.Length == 0 ? message : lines[lines.Length - 1];
        }
    }
}
