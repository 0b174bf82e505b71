using System;
using System.Collections.Generic;
using System.Text;

namespace TALDAVIA.Base.DynamicSQL
{
    /// <summary>
    /// Turns the builders' tables and columns into SQL text. The default dialect writes SQL that
    /// SQLite, SQL Server and the Visual FoxPro ODBC driver all read: names are written as they
    /// are, and only a name that could not stand bare (one with a space or another sign, or a
    /// reserved word) is put in brackets, e.g. [User Role]. Visual FoxPro takes brackets for a
    /// string, so its table names (contact.dbf, pay_cond) must stay bare.
    /// </summary>
    public class Dialect
    {
        /// <summary>
        /// The dialect of every builder made without one.
        /// </summary>
        public static readonly Dialect Default = new Dialect();

        /// <summary>
        /// Words that SQLite or SQL Server reserve, so that a column or table of that name must be
        /// quoted.
        /// </summary>
        private static readonly HashSet<string> ReservedWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ADD", "ALL", "ALTER", "AND", "ANY", "AS", "ASC", "AUTHORIZATION", "AUTOINCREMENT", "BACKUP",
            "BEGIN", "BETWEEN", "BREAK", "BROWSE", "BULK", "BY", "CASCADE", "CASE", "CAST", "CHECK",
            "CHECKPOINT", "CLOSE", "CLUSTERED", "COALESCE", "COLLATE", "COLUMN", "COMMIT", "COMPUTE",
            "CONSTRAINT", "CONTAINS", "CONTAINSTABLE", "CONTINUE", "CONVERT", "CREATE", "CROSS",
            "CURRENT", "CURRENT_DATE", "CURRENT_TIME", "CURRENT_TIMESTAMP", "CURRENT_USER", "CURSOR",
            "DATABASE", "DBCC", "DEALLOCATE", "DECLARE", "DEFAULT", "DEFERRABLE", "DELETE", "DENY",
            "DESC", "DISK", "DISTINCT", "DISTRIBUTED", "DOUBLE", "DROP", "DUMP", "ELSE", "END",
            "ERRLVL", "ESCAPE", "EXCEPT", "EXEC", "EXECUTE", "EXISTS", "EXIT", "EXTERNAL", "FETCH",
            "FILE", "FILLFACTOR", "FOR", "FOREIGN", "FREETEXT", "FREETEXTTABLE", "FROM", "FULL",
            "FUNCTION", "GLOB", "GOTO", "GRANT", "GROUP", "HAVING", "HOLDLOCK", "IDENTITY",
            "IDENTITY_INSERT", "IDENTITYCOL", "IF", "IN", "INDEX", "INDEXED", "INNER", "INSERT",
            "INTERSECT", "INTO", "IS", "ISNULL", "JOIN", "KEY", "KILL", "LEFT", "LIKE", "LIMIT",
            "LINENO", "LOAD", "MERGE", "NATIONAL", "NATURAL", "NOCHECK", "NONCLUSTERED", "NOT",
            "NOTHING", "NOTNULL", "NULL", "NULLIF", "OF", "OFF", "OFFSETS", "ON", "OPEN",
            "OPENDATASOURCE", "OPENQUERY", "OPENROWSET", "OPENXML", "OPTION", "OR", "ORDER", "OUTER",
            "OVER", "PERCENT", "PIVOT", "PLAN", "PRECISION", "PRIMARY", "PRINT", "PROC", "PROCEDURE",
            "PUBLIC", "RAISERROR", "READ", "READTEXT", "RECONFIGURE", "REFERENCES", "REGEXP",
            "REPLICATION", "RESTORE", "RESTRICT", "RETURN", "RETURNING", "REVERT", "REVOKE", "RIGHT",
            "ROLLBACK", "ROWCOUNT", "ROWGUIDCOL", "RULE", "SAVE", "SCHEMA", "SELECT", "SESSION_USER",
            "SET", "SETUSER", "SHUTDOWN", "SOME", "STATISTICS", "SYSTEM_USER", "TABLE", "TABLESAMPLE",
            "TEXTSIZE", "THEN", "TO", "TOP", "TRAN", "TRANSACTION", "TRIGGER", "TRUNCATE", "TSEQUAL",
            "UNION", "UNIQUE", "UNPIVOT", "UPDATE", "UPDATETEXT", "USE", "USER", "USING", "VALUES",
            "VARYING", "VIEW", "WAITFOR", "WHEN", "WHERE", "WHILE", "WITH", "WRITETEXT"
        };

        /// <summary>
        /// A table or column name as SQL text: each dot-separated part is quoted if it has to be,
        /// so "contact.dbf" and "SL.jrnID" stay as they are. A name that is already quoted, the
        /// star and an expression such as "DISTINCT(prodID)" are written as given.
        /// </summary>
        public virtual string Quote(string name)
        {
            if (string.IsNullOrEmpty(name) || name == "*" || name.IndexOf('(') >= 0
                || name.StartsWith("[") || name.StartsWith("\""))
                return name;

            string[] parts = name.Split('.');
            for (int i = 0; i < parts.Length; i++)
            {
                if (MustQuote(parts[i]))
                    parts[i] = "[" + parts[i] + "]";
            }
            return string.Join(".", parts);
        }

        /// <summary>
        /// A column of a select list: a computed column gives its expression as it is, any other
        /// column its name; an alias follows after AS.
        /// </summary>
        public virtual string SelectColumn(Column column)
        {
            string text = column is ComputedColumn ? column.Name : Quote(column.Name);
            if (!string.IsNullOrEmpty(column.Alias))
                text += " AS " + Quote(column.Alias);
            return text;
        }

        /// <summary>
        /// A table of a FROM clause, its alias after a space (the one form all three accept).
        /// </summary>
        public virtual string FromTable(Table table)
        {
            string text = Quote(table.Name.Name);
            if (!string.IsNullOrEmpty(table.Name.Alias))
                text += " " + Quote(table.Name.Alias);
            return text;
        }

        /// <summary>
        /// A table and the tables joined to it.
        /// </summary>
        public virtual string FromJoin(Join join)
        {
            StringBuilder text = new StringBuilder(FromTable(join.Source));
            foreach (Join.Clause clause in join.Clauses)
            {
                text.Append(clause.Type == Join.JoinType.LeftOuter ? " LEFT OUTER JOIN " : " LEFT JOIN ");
                text.Append(FromTable(clause.Target));
                if (!string.IsNullOrEmpty(clause.Expression))
                    text.Append(" ON ").Append(clause.Expression);
            }
            return text.ToString();
        }

        /// <summary>
        /// The column type that a CREATE TABLE gives a column, taken from the kind of its Value:
        /// a whole number gives INTEGER, any other number NUMERIC, anything else (the empty string
        /// a column starts with, a date) TEXT. A column whose Value is null gets no type.
        /// </summary>
        public virtual string ColumnType(object value)
        {
            if (value == null || value is DBNull)
                return null;

            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Boolean:
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return "INTEGER";
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return "NUMERIC";
                default:
                    return "TEXT";
            }
        }

        /// <summary>
        /// A name part can stand bare when it starts with a letter or underscore, holds only
        /// letters, digits and underscores, and is no reserved word.
        /// </summary>
        protected virtual bool MustQuote(string part)
        {
            if (part.Length == 0 || !(char.IsLetter(part[0]) || part[0] == '_'))
                return true;

            foreach (char c in part)
            {
                if (!(char.IsLetterOrDigit(c) || c == '_'))
                    return true;
            }

            return ReservedWords.Contains(part);
        }
    }
}
