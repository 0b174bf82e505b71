// Stands in for ERPConnect.Utils.ReadTable of the commercial ERPConnect library (SAP RFC for .NET),
// which no registry serves: a read of one SAP table through the function module RFC_READ_TABLE.
// Here the table is read from the connection's SQLite file: the fields asked for (all columns when
// none are), the where clause in ABAP's Open SQL form (EQ, NE, GT, GE, LT, LE, AND, OR, NOT,
// IN, BETWEEN, LIKE) with its literals bound as parameters, the logon client's rows only when the
// table has a MANDT column, RowSkip rows skipped and at most RowCount rows (0: all) returned as text,
// in the Result table or, with RaiseIncomingPackageEvent, in packages of PackageSize rows.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace ERPConnect.Utils
{
    public delegate void IncomingPackageHandler(ReadTable sender, DataTable package);

    public class ReadTableField
    {
        public ReadTableField(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; private set; }
    }

    public class ReadTable
    {
        private static readonly Regex Token = new Regex(@"'(?:[^']|'')*'|[A-Za-z_/][A-Za-z0-9_/]*|[0-9]+(?:\.[0-9]+)?|<>|<=|>=|[=<>(),]|\s+|.", RegexOptions.Compiled);

        private readonly R3Connection _connection;
        private readonly List<ReadTableField> _fields = new List<ReadTableField>();

        public ReadTable(R3Connection connection)
        {
            _connection = connection;
            WhereClause = string.Empty;
            Result = new DataTable();
        }

        public event IncomingPackageHandler IncomingPackage;

        public string TableName { get; set; }
        public string WhereClause { get; set; }
        public int RowCount { get; set; }
        public int RowSkip { get; set; }
        public int PackageSize { get; set; }
        public bool RaiseIncomingPackageEvent { get; set; }
        public DataTable Result { get; private set; }

        public List<ReadTableField> Fields
        {
            get { return _fields; }
        }

        public void AddField(string fieldName)
        {
            _fields.Add(new ReadTableField(fieldName));
        }

        /// <summary>Appends one line to the where clause.</summary>
        public void AddCriteria(string criteria)
        {
            WhereClause = WhereClause.Length == 0 ? criteria : WhereClause + " " + criteria;
        }

        public void Run()
        {
            SQLiteConnection sqlite = _connection.SQLite;
            if (string.IsNullOrEmpty(TableName))
                throw new ERPException("TABLE_NOT_AVAILABLE: no table name given.");
            List<string> columns = Columns(sqlite, TableName);
            if (columns.Count == 0)
                throw new ERPException("TABLE_NOT_AVAILABLE: table " + TableName + " does not exist.");
            if (_fields.Count == 0)
                columns.ForEach(AddField);
            foreach (ReadTableField field in _fields)
                if (!columns.Exists(c => string.Equals(c, field.FieldName, StringComparison.OrdinalIgnoreCase)))
                    throw new ERPException("FIELD_NOT_VALID: field " + field.FieldName + " is not in table " + TableName + ".");

            using (SQLiteCommand command = sqlite.CreateCommand())
            {
                var sql = new StringBuilder("SELECT ");
                sql.Append(string.Join(", ", _fields.ConvertAll(f => Quote(f.FieldName))));
                sql.Append(" FROM ").Append(Quote(TableName)).Append(" WHERE 1 = 1");
                if (columns.Exists(c => string.Equals(c, "MANDT", StringComparison.OrdinalIgnoreCase)))
                {
                    sql.Append(" AND MANDT = @mandt");
                    command.Parameters.AddWithValue("@mandt", _connection.Client);
                }
                if (WhereClause.Trim().Length > 0)
                    sql.Append(" AND (").Append(Translate(WhereClause, command)).Append(")");
                sql.Append(" ORDER BY rowid LIMIT @count OFFSET @skip");
                command.Parameters.AddWithValue("@count", RowCount > 0 ? RowCount : -1);
                command.Parameters.AddWithValue("@skip", RowSkip > 0 ? RowSkip : 0);
                command.CommandText = sql.ToString();

                Result = NewTable();
                int packageSize = PackageSize > 0 ? PackageSize : int.MaxValue;
                DataTable package = NewTable();
                try
                {
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            DataTable target = RaiseIncomingPackageEvent ? package : Result;
                            DataRow row = target.NewRow();
                            for (int i = 0; i < _fields.Count; i++)
                                row[i] = reader.IsDBNull(i) ? string.Empty : Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture);
                            target.Rows.Add(row);
                            if (RaiseIncomingPackageEvent && package.Rows.Count == packageSize)
                            {
                                OnIncomingPackage(package);
                                package = NewTable();
                            }
                        }
                    }
                }
                catch (SQLiteException ex)
                {
                    throw new ERPException("SAP_SQL_ERROR: " + ex.Message, ex);
                }
                if (package.Rows.Count > 0)
                    OnIncomingPackage(package);
            }
        }

        private void OnIncomingPackage(DataTable package)
        {
            IncomingPackageHandler handler = IncomingPackage;
            if (handler != null)
                handler(this, package);
        }

        private DataTable NewTable()
        {
            var table = new DataTable(TableName);
            foreach (ReadTableField field in _fields)
                table.Columns.Add(field.FieldName, typeof(string));
            return table;
        }

        private static List<string> Columns(SQLiteConnection sqlite, string table)
        {
            var columns = new List<string>();
            using (SQLiteCommand command = sqlite.CreateCommand())
            {
                command.CommandText = "PRAGMA table_info(" + Quote(table) + ")";
                using (SQLiteDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        columns.Add(reader.GetString(1));
            }
            return columns;
        }

        private static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        /// <summary>
        /// Rewrites an Open SQL condition for SQLite: the comparison words become operators, field
        /// names are quoted and literals become parameters. Text literals lose their trailing blanks,
        /// as SAP compares its fixed-length character fields without them.
        /// </summary>
        private static string Translate(string where, SQLiteCommand command)
        {
            var sql = new StringBuilder();
            foreach (Match match in Token.Matches(where))
            {
                string token = match.Value;
                string name = "@w" + command.Parameters.Count;
                if (token[0] == '\'')
                {
                    command.Parameters.AddWithValue(name, token.Substring(1, token.Length - 2).Replace("''", "'").TrimEnd(' '));
                    sql.Append(name);
                }
                else if (char.IsDigit(token[0]))
                {
                    command.Parameters.AddWithValue(name, token.Contains(".") ? (object)decimal.Parse(token, CultureInfo.InvariantCulture) : long.Parse(token, CultureInfo.InvariantCulture));
                    sql.Append(name);
                }
                else if (char.IsLetter(token[0]) || token[0] == '_' || token[0] == '/')
                {
                    switch (token.ToUpperInvariant())
                    {
                        case "EQ": sql.Append("="); break;
                        case "NE": sql.Append("<>"); break;
                        case "GT": sql.Append(">"); break;
                        case "GE": sql.Append(">="); break;
                        case "LT": sql.Append("<"); break;
                        case "LE": sql.Append("<="); break;
                        case "AND":
                        case "OR":
                        case "NOT":
                        case "IN":
                        case "BETWEEN":
                        case "LIKE":
                        case "IS":
                        case "NULL":
                            sql.Append(token.ToUpperInvariant());
                            break;
                        default:
                            sql.Append(Quote(token));
                            break;
                    }
                }
                else
                {
                    sql.Append(token);
                }
                if (!char.IsWhiteSpace(token[0]))
                    sql.Append(' ');
            }
            return sql.ToString();
        }
    }
}
