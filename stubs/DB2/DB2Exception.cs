// Stands in for IBM.Data.DB2.DB2Exception of IBM's DB2 client (which needs IBM's native DB2 client
// library): the error of a connection or statement, its message led by DB2's SQL message code.
using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace IBM.Data.DB2
{
    public sealed class DB2Exception : DbException
    {
        public DB2Exception(string message) : base(message)
        {
        }

        public DB2Exception(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// DB2's message for a SQLite error: a missing table is SQL0204N (undefined name), a missing
        /// column SQL0206N, a syntax error SQL0104N; anything else keeps SQLite's text after SQL0901N.
        /// </summary>
        internal static DB2Exception FromSQLite(SQLiteException ex)
        {
            Match match = Regex.Match(ex.Message, @"no such table: (\S+)");
            if (match.Success)
                return new DB2Exception("SQL0204N  \"" + match.Groups[1].Value.ToUpperInvariant() + "\" is an undefined name.  SQLSTATE=42704", ex);
            match = Regex.Match(ex.Message, @"no such column: (\S+)");
            if (match.Success)
                return new DB2Exception("SQL0206N  \"" + match.Groups[1].Value.ToUpperInvariant() + "\" is not valid in the context where it is used.  SQLSTATE=42703", ex);
            match = Regex.Match(ex.Message, @"near ""([^""]*)"": syntax error");
            if (match.Success)
                return new DB2Exception("SQL0104N  An unexpected token \"" + match.Groups[1].Value + "\" was found.  SQLSTATE=42601", ex);
            return new DB2Exception("SQL0901N  The SQL statement failed: " + ex.Message + "  SQLSTATE=58004", ex);
        }
    }
}
