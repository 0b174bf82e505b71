// Stands in for Microsoft SQL Server: runs a session's statements on the SQLite file of its
// database and gives the rows SQL Server types; master..sysdatabases / sys.databases list the
// databases, each database's sysobjects lists its tables (xtype 'U').
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
  internal sealed class Executor : IDisposable
  {
    private readonly Catalog _catalog;
    private readonly string _database;
    private SQLiteConnection _connection;
    private bool _formatOnly;
    private bool _noCount;

    public Executor(Catalog catalog, string database)
    {
      _catalog = catalog;
      _database = database;
    }

    /// <summary>Opens the database's file for one batch (so a file replaced between batches is
    /// read anew and an idle session holds no file open).</summary>
    private void Open()
    {
      string file = _catalog.FileOf(_database);
      if (file == null && !string.Equals(_database, "master", StringComparison.OrdinalIgnoreCase))
        throw new SqlServerError(911, 16, "Database '" + _database + "' does not exist. Make sure that the name is entered correctly.");
      var builder = new SQLiteConnectionStringBuilder { DataSource = file ?? ":memory:", Pooling = false };
      _connection = new SQLiteConnection(builder.ConnectionString);
      // Values come as text with their storage class (GetFieldAffinity); types are SQL Server's.
      _connection.Flags |= SQLiteConnectionFlags.GetAllAsText;
      _connection.Open();
      SqlFunctions.Bind(_connection);
      NonQuery("CREATE TEMP VIEW sysobjects AS " + SysObjectsSelect("main"));
      NonQuery("CREATE TEMP TABLE sysdatabases (name nvarchar(128) COLLATE NOCASE, dbid int, database_id int)");
    }

    private static string SysObjectsSelect(string schema)
    {
      return "SELECT name COLLATE NOCASE AS name, rowid AS id, CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS xtype, " +
             "CASE type WHEN 'view' THEN 'V' ELSE 'U' END AS type FROM " + Quote(schema) + ".sqlite_master " +
             "WHERE type IN ('table', 'view') AND substr(name, 1, 7) <> 'sqlite_'";
    }

    private static string Quote(string name)
    {
      return "\"" + name.Replace("\"", "\"\"") + "\"";
    }

    private void NonQuery(string sql, params object[] values)
    {
      using (var command = _connection.CreateCommand())
      {
        command.CommandText = sql;
        for (int i = 0; i < values.Length; i++)
          command.Parameters.AddWithValue("@p" + i, values[i]);
        command.ExecuteNonQuery();
      }
    }

    /// <summary>A pooled connection handed to a new user: session options as after login.</summary>
    public void Reset()
    {
      _formatOnly = false;
      _noCount = false;
    }

    public void Dispose()
    {
      if (_connection != null)
        _connection.Dispose();
      _connection = null;
    }

    /// <summary>Runs the statements of a batch (split at ';'), stopping at the first error.</summary>
    public List<StatementResult> Execute(string sql, Dictionary<string, object> parameters, out SqlServerError error)
    {
      var results = new List<StatementResult>();
      error = null;
      var attached = new List<string>();
      try
      {
        Open();
        List<Token> tokens = SqlLexer.Tokenize(sql);
        foreach (List<Token> statement in Split(tokens))
        {
          List<Token> rest = SetOptions(statement);
          if (rest.Count == 0)
            continue;
          var rewriter = new SqlRewriter(_catalog, _database);
          string text = rewriter.Rewrite(rest);
          foreach (string db in rewriter.Attach)
            if (!attached.Contains(db))
            {
              NonQuery("ATTACH DATABASE @p0 AS " + Quote(db), _catalog.FileOf(db) ?? ":memory:");
              attached.Add(db);
              NonQuery("CREATE TEMP VIEW " + Quote(SqlRewriter.SysObjectsView(db)) + " AS " + SysObjectsSelect(db));
            }
          if (rewriter.UsesSysDatabases)
            FillSysDatabases();
          results.Add(Run(text, parameters));
        }
      }
      catch (SqlServerError e)
      {
        error = e;
      }
      catch (SQLiteException e)
      {
        error = Translate(e);
      }
      catch (Exception e)
      {
        error = new SqlServerError(50000, 16, e.Message);
      }
      finally
      {
        Dispose(); // closing the connection drops the attached databases and temp objects
      }
      return results;
    }

    /// <summary>Statements end at ';' and before a SET that is not part of an UPDATE (SqlClient
    /// appends " SET FMTONLY OFF;" and the like to the command text without a ';').</summary>
    private static IEnumerable<List<Token>> Split(List<Token> tokens)
    {
      var statement = new List<Token>();
      int depth = 0;
      bool update = false;
      foreach (Token token in tokens)
      {
        if (token.Is("("))
          depth++;
        else if (token.Is(")"))
          depth--;
        bool set = depth == 0 && token.Is("SET") && !update && statement.Count > 0 && !statement[0].Is("SET");
        if (token.Is(";") || set)
        {
          if (statement.Count > 0)
            yield return statement;
          statement = new List<Token>();
          update = false;
          if (!set)
            continue;
        }
        if (depth == 0 && token.Is("UPDATE"))
          update = true;
        statement.Add(token);
      }
      if (statement.Count > 0)
        yield return statement;
    }

    /// <summary>SET option ON|OFF (NOCOUNT and FMTONLY act, the others are taken as set);
    /// returns what follows the SET statements.</summary>
    private List<Token> SetOptions(List<Token> statement)
    {
      int i = 0;
      while (i < statement.Count && statement[i].Is("SET") && i + 1 < statement.Count && !statement[i + 1].Is("@"))
      {
        int j = i + 1;
        while (j < statement.Count && !statement[j].Is("ON") && !statement[j].Is("OFF"))
          j++;
        if (j >= statement.Count)
        {
          // SET option value (e.g. DATEFORMAT ymd, LOCK_TIMEOUT 10): option plus one value
          j = Math.Min(statement.Count - 1, i + 2);
        }
        else
        {
          bool on = statement[j].Is("ON");
          for (int k = i + 1; k < j; k++)
          {
            if (statement[k].Is("NOCOUNT"))
              _noCount = on;
            else if (statement[k].Is("FMTONLY"))
              _formatOnly = on;
          }
        }
        i = j + 1;
      }
      return statement.GetRange(i, statement.Count - i);
    }

    private void FillSysDatabases()
    {
      NonQuery("DELETE FROM temp.sysdatabases");
      List<string> names = _catalog.DatabaseNames();
      for (int i = 0; i < names.Count; i++)
        NonQuery("INSERT INTO temp.sysdatabases (name, dbid, database_id) VALUES (@p0, @p1, @p1)", names[i], i + 1);
    }

    private StatementResult Run(string sql, Dictionary<string, object> parameters)
    {
      using (var command = _connection.CreateCommand())
      {
        command.CommandText = sql;
        foreach (var parameter in parameters)
          if (Regex.IsMatch(sql, Regex.Escape(parameter.Key.ToLowerInvariant()) + @"(?![\w@#$])"))
            command.Parameters.AddWithValue(parameter.Key.ToLowerInvariant(), Bindable(parameter.Value));
        using (SQLiteDataReader reader = command.ExecuteReader())
        {
          var result = new StatementResult();
          if (reader.FieldCount == 0)
          {
            while (reader.NextResult())
            {
            }
            result.RecordsAffected = _noCount ? -1 : reader.RecordsAffected;
            return result;
          }
          var columns = new List<ColumnReader>();
          for (int i = 0; i < reader.FieldCount; i++)
            columns.Add(new ColumnReader(ColumnName(reader.GetName(i)), reader.GetDataTypeName(i)));
          var raw = new List<object[]>();
          while (!_formatOnly && reader.Read())
          {
            var row = new object[columns.Count];
            for (int i = 0; i < columns.Count; i++)
              row[i] = columns[i].Read(reader, i);
            raw.Add(row);
          }
          result.Columns = new List<Column>();
          for (int i = 0; i < columns.Count; i++)
            result.Columns.Add(columns[i].Settle());
          result.Rows = new List<object[]>();
          foreach (object[] row in raw)
          {
            for (int i = 0; i < columns.Count; i++)
              row[i] = columns[i].Convert(row[i]);
            result.Rows.Add(row);
          }
          return result;
        }
      }
    }

    /// <summary>A column of a subquery that SQLite names by its text, table.column, is named by the
    /// column, as SQL Server names a column reference.</summary>
    private static string ColumnName(string name)
    {
      Match m = Regex.Match(name, @"^(?:[A-Za-z_][\w$#@]*|""[^""]+"")\.(?:([A-Za-z_][\w$#@]*)|""([^""]+)"")$");
      return !m.Success ? name : m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
    }

    /// <summary>A parameter value as the stand-in stores it (datetime as text, decimal as real).</summary>
    private static object Bindable(object value)
    {
      if (value == null)
        return DBNull.Value;
      if (value is DateTime)
        return SqlFunctions.Format((DateTime)value);
      if (value is decimal)
        return (double)(decimal)value;
      if (value is bool)
        return (bool)value ? 1L : 0L;
      return value;
    }

    private static SqlServerError Translate(SQLiteException e)
    {
      string[] lines = e.Message.Replace("\r", "").Split('\n');
      string message = lines[lines.Length - 1];
      Match m;
      if ((m = Regex.Match(message, @"no such table: (?:\S+\.)?(\S+)")).Success)
        return new SqlServerError(208, 16, "Invalid object name '" + m.Groups[1].Value + "'.");
      if ((m = Regex.Match(message, @"no such column: (\S+)")).Success)
        return new SqlServerError(207, 16, "Invalid column name '" + m.Groups[1].Value + "'.");
      if ((m = Regex.Match(message, "near \"(.*)\": syntax error")).Success)
        return new SqlServerError(102, 15, "Incorrect syntax near '" + m.Groups[1].Value + "'.");
      return new SqlServerError(50000, 16, message);
    }

    /// <summary>One result column: reads the raw SQLite values and then settles on a SQL Server
    /// type from the declared type or, for expressions, from the values.</summary>
    private sealed class ColumnReader
    {
      private static readonly Regex StoredDateTime = new Regex(@"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}(\.\d{1,7})?$");

      private readonly string _name;
      private readonly string _declared;
      private readonly List<object> _values = new List<object>();
      private Column _column;

      public ColumnReader(string name, string declared)
      {
        _name = name;
        _declared = (declared ?? "").Trim().ToLowerInvariant();
      }

      /// <summary>Null, byte[] for a blob, else a Raw (storage class and text).</summary>
      public object Read(SQLiteDataReader reader, int i)
      {
        TypeAffinity affinity = reader.GetFieldAffinity(i);
        object value;
        if (affinity == TypeAffinity.Null || reader.IsDBNull(i))
          value = null;
        else if (affinity == TypeAffinity.Blob)
        {
          var bytes = new byte[reader.GetBytes(i, 0, null, 0, 0)];
          reader.GetBytes(i, 0, bytes, 0, bytes.Length);
          value = bytes;
        }
        else
          value = new Raw { Affinity = affinity, Text = System.Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture) };
        _values.Add(value);
        return value;
      }

      public Column Settle()
      {
        _column = new Column { Name = _name, Type = Declared() ?? Inferred(), Precision = _columnPrecision, Scale = _columnScale };
        if (_column.Type == SqlType.Decimal && _column.Precision == 0)
        {
          int scale = 0;
          foreach (object v in _values)
          {
            var raw = v as Raw;
            int dot = raw == null ? -1 : raw.Text.IndexOf('.');
            if (dot >= 0 && raw.Text.IndexOf('e') < 0 && raw.Text.IndexOf('E') < 0)
              scale = Math.Max(scale, raw.Text.Length - dot - 1);
          }
          _column.Precision = 38;
          _column.Scale = (byte)Math.Min(scale, 10);
        }
        // Values that do not fit the type widen it (integers) or turn the column into text.
        while (true)
        {
          bool fits = true;
          foreach (object v in _values)
          {
            if (v == null)
              continue;
            try
            {
              ConvertTo(_column.Type, v);
            }
            catch (Exception)
            {
              fits = false;
              break;
            }
          }
          if (fits)
            break;
          switch (_column.Type)
          {
            case SqlType.TinyInt: _column.Type = SqlType.SmallInt; break;
            case SqlType.SmallInt: _column.Type = SqlType.Int; break;
            case SqlType.Int: _column.Type = SqlType.BigInt; break;
            case SqlType.BigInt: _column.Type = SqlType.Decimal; _column.Precision = 38; _column.Scale = 0; break;
            default: _column.Type = SqlType.NVarChar; break;
          }
        }
        foreach (object v in _values)
        {
          if (_column.Type == SqlType.NVarChar && v != null && ((string)ConvertTo(SqlType.NVarChar, v)).Length > 4000)
            _column.Max = true;
          if (_column.Type == SqlType.VarBinary && v != null && ((byte[])ConvertTo(SqlType.VarBinary, v)).Length > 8000)
            _column.Max = true;
        }
        return _column;
      }

      public object Convert(object value)
      {
        return value == null ? null : ConvertTo(_column.Type, value);
      }

      private SqlType? Declared()
      {
        string d = _declared;
        if (d.Length == 0)
          return null;
        if (d.Contains("bigint")) return SqlType.BigInt;
        if (d.Contains("smallint")) return SqlType.SmallInt;
        if (d.Contains("tinyint")) return SqlType.TinyInt;
        if (d.Contains("int")) return SqlType.Int;
        if (d.StartsWith("bit") || d.StartsWith("bool")) return SqlType.Bit;
        if (d.Contains("money")) return SqlType.Money;
        if (d.StartsWith("decimal") || d.StartsWith("numeric"))
        {
          Match m = Regex.Match(d, @"\(\s*(\d+)\s*(?:,\s*(\d+)\s*)?\)");
          if (m.Success)
          {
            _columnPrecision = (byte)Math.Min(38, int.Parse(m.Groups[1].Value));
            _columnScale = (byte)(m.Groups[2].Success ? int.Parse(m.Groups[2].Value) : 0);
          }
          return SqlType.Decimal;
        }
        if (d.Contains("float") || d.Contains("real") || d.Contains("double")) return SqlType.Float;
        if (d.Contains("date") || d.Contains("time")) return SqlType.DateTime;
        if (d.Contains("char") || d.Contains("text") || d.Contains("clob") || d.Contains("uniqueidentifier") || d.Contains("guid")) return SqlType.NVarChar;
        if (d.Contains("blob") || d.Contains("binary") || d.Contains("image")) return SqlType.VarBinary;
        return null;
      }

      private byte _columnPrecision;
      private byte _columnScale;

      private SqlType Inferred()
      {
        bool any = false, text = false, real = false, blob = false, integer = false, dates = true;
        foreach (object v in _values)
        {
          if (v == null)
            continue;
          any = true;
          var raw = v as Raw;
          if (raw == null)
            blob = true;
          else if (raw.Affinity == TypeAffinity.Int64)
            integer = true;
          else if (raw.Affinity == TypeAffinity.Double)
            real = true;
          else
          {
            text = true;
            dates &= StoredDateTime.IsMatch(raw.Text);
          }
        }
        if (!any)
          return SqlType.Int;
        if (text)
          return dates && !integer && !real && !blob ? SqlType.DateTime : SqlType.NVarChar;
        if (blob)
          return integer || real ? SqlType.NVarChar : SqlType.VarBinary;
        return real ? SqlType.Float : SqlType.Int;
      }

      private object ConvertTo(SqlType type, object value)
      {
        var bytes = value as byte[];
        var raw = value as Raw;
        string s = raw != null ? raw.Text : null;
        CultureInfo inv = CultureInfo.InvariantCulture;
        switch (type)
        {
          case SqlType.Int: return checked((int)Integer(raw));
          case SqlType.BigInt: return Integer(raw);
          case SqlType.SmallInt: return checked((short)Integer(raw));
          case SqlType.TinyInt: return checked((byte)Integer(raw));
          case SqlType.Bit:
            if (raw.Affinity != TypeAffinity.Text)
              return double.Parse(s, NumberStyles.Float, inv) != 0;
            if (s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
            if (s == "0" || s.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
            throw new FormatException(s);
          case SqlType.Decimal:
            {
              decimal d = decimal.Parse(s, NumberStyles.Float, inv);
              decimal rounded = decimal.Round(d, _column.Scale, MidpointRounding.AwayFromZero);
              int digits = decimal.Truncate(Math.Abs(rounded)).ToString(inv).TrimStart('0').Length;
              if (digits > _column.Precision - _column.Scale)
                throw new OverflowException(s);
              return rounded;
            }
          case SqlType.Money:
            {
              decimal d = decimal.Parse(s, NumberStyles.Float, inv);
              if (Math.Abs(d) > 922337203685477m)
                throw new OverflowException(s);
              return decimal.Round(d, 4, MidpointRounding.AwayFromZero);
            }
          case SqlType.Float: return double.Parse(s, NumberStyles.Float, inv);
          case SqlType.DateTime:
            {
              DateTime date;
              if (raw.Affinity != TypeAffinity.Text || !SqlFunctions.TryParseDate(s, out date) || date.Year < 1753)
                throw new FormatException(s);
              return date;
            }
          case SqlType.NVarChar: return bytes != null ? Encoding.UTF8.GetString(bytes) : s;
          case SqlType.VarBinary: return bytes ?? Encoding.UTF8.GetBytes(s);
        }
        throw new NotSupportedException(type.ToString());
      }

      private static long Integer(Raw raw)
      {
        if (raw.Affinity == TypeAffinity.Int64)
          return long.Parse(raw.Text, CultureInfo.InvariantCulture);
        if (raw.Affinity == TypeAffinity.Double)
        {
          double d = double.Parse(raw.Text, CultureInfo.InvariantCulture);
          if (d != Math.Floor(d))
            throw new FormatException(raw.Text);
          return checked((long)d);
        }
        return long.Parse(raw.Text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
      }
    }

    private sealed class Raw
    {
      public TypeAffinity Affinity;
      public string Text;
    }
  }
}
