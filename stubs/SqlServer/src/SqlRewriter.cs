// Stands in for Microsoft SQL Server: rewrites the T-SQL that the connectors send into SQLite's
// dialect: [db].dbo.[t], db..t and dbo.t names, sys.databases, TOP n, ISNULL, '+' joining
// strings, and 'yyyyMMdd' literals compared with datetime values (stored as
// 'yyyy-MM-dd HH:mm:ss' text). GETDATE, LEN, DAY, MONTH and YEAR are SQLite functions (SqlFunctions).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
  internal sealed class SqlRewriter
  {
    private static readonly HashSet<string> BoundaryWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
      "SELECT", "FROM", "WHERE", "AND", "OR", "NOT", "ON", "AS", "WHEN", "THEN", "ELSE", "END", "CASE", "IN",
      "LIKE", "BETWEEN", "IS", "BY", "HAVING", "SET", "VALUES", "JOIN", "UNION", "ALL", "DISTINCT", "TOP",
      "ORDER", "GROUP", "INTO", "INNER", "OUTER", "LEFT", "RIGHT", "FULL", "CROSS", "EXCEPT", "INTERSECT",
      "ASC", "DESC", "WITH", "INSERT", "UPDATE", "DELETE", "EXISTS",
    };

    private static readonly HashSet<string> StringFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
    {
      "LTRIM", "RTRIM", "LEFT", "RIGHT", "SUBSTRING", "UPPER", "LOWER", "REPLACE", "STR", "CHAR", "NCHAR", "SPACE",
      "REPLICATE",
    };

    private static readonly HashSet<string> Comparisons = new HashSet<string> { "=", "<", ">", "<=", ">=", "<>", "!=", "!<", "!>" };

    private readonly Catalog _catalog;
    private readonly string _database;

    /// <summary>Other databases the statement names; the executor attaches them.</summary>
    public readonly HashSet<string> Attach = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

    public bool UsesSysDatabases;

    public SqlRewriter(Catalog catalog, string database)
    {
      _catalog = catalog;
      _database = database;
    }

    public static string SysObjectsView(string database)
    {
      return "sysobjects@" + database;
    }

    public string Rewrite(List<Token> tokens)
    {
      var t = new List<Token>(tokens);
      Names(t);
      Top(t);
      for (int i = 0; i + 1 < t.Count; i++)
        if (t[i].Is("ISNULL") && t[i + 1].Is("("))
          t[i].Text = "IFNULL";
      Plus(t, 0, t.Count);
      DateLiterals(t);
      foreach (Token token in t)
      {
        if (token.Kind == TokenKind.Quoted && token.Text[0] == '[' && token.Name.IndexOf(']') >= 0)
          token.Text = "\"" + token.Name.Replace("\"", "\"\"") + "\"";
        if (token.Kind == TokenKind.Word && string.Equals(token.Text, "sysdatabases", StringComparison.OrdinalIgnoreCase))
          UsesSysDatabases = true;
      }
      return SqlLexer.Join(t);
    }

    private static bool IsName(Token token)
    {
      return token.Kind == TokenKind.Word || token.Kind == TokenKind.Quoted;
    }

    /// <summary>Multi-part names: db.schema.object, db..object, dbo.object, sys.databases.</summary>
    private void Names(List<Token> t)
    {
      for (int i = 0; i < t.Count; i++)
      {
        if (!IsName(t[i]) || (i > 0 && t[i - 1].Is(".")))
          continue;
        // Collect the parts: name ('.' name?)*, where an empty part is db..object; ends[n] is
        // the index after the tokens of the first n + 1 parts.
        var parts = new List<Token> { t[i] };
        var ends = new List<int> { i + 1 };
        int j = i + 1;
        while (j < t.Count && t[j].Is("."))
        {
          if (j + 1 < t.Count && IsName(t[j + 1]))
          {
            parts.Add(t[j + 1]);
            j += 2;
          }
          else if (j + 1 < t.Count && t[j + 1].Is("."))
          {
            parts.Add(null);
            j += 1;
          }
          else
            break;
          ends.Add(j);
        }
        if (parts.Count < 2 || parts[parts.Count - 1] == null)
          continue;
        List<Token> replacement = null;
        int replaced = 0;
        if (parts[0].Name.Equals("dbo", StringComparison.OrdinalIgnoreCase) && parts[1] != null)
        {
          replacement = new List<Token> { parts[1] };
          replaced = 2;
        }
        else if (parts.Count == 2 && parts[0].Name.Equals("sys", StringComparison.OrdinalIgnoreCase) &&
                 parts[1].Name.Equals("databases", StringComparison.OrdinalIgnoreCase))
        {
          replacement = new List<Token> { new Token(TokenKind.Word, "sysdatabases") };
          replaced = 2;
        }
        else if (parts.Count >= 3 && parts[2] != null && (parts[1] == null || parts[1].Name.Equals("dbo", StringComparison.OrdinalIgnoreCase)))
        {
          replacement = Resolve(parts[0], parts[1], parts[2]);
          replaced = 3;
        }
        if (replacement == null)
          continue;
        // Parts after the object (a column) stay as they are.
        replacement[0] = new Token(replacement[0].Kind, replacement[0].Text) { Lead = t[i].Lead };
        t.RemoveRange(i, ends[replaced - 1] - i);
        t.InsertRange(i, replacement);
      }
    }

    private List<Token> Resolve(Token database, Token schema, Token obj)
    {
      string db = database.Name;
      if (!_catalog.Exists(db))
        throw new SqlServerError(208, 16, "Invalid object name '" + db + "." + (schema == null ? "" : schema.Name) + "." + obj.Name + "'.");
      db = _catalog.Canonical(db);
      bool system = obj.Name.Equals("sysdatabases", StringComparison.OrdinalIgnoreCase);
      if (db.Equals(_database, StringComparison.OrdinalIgnoreCase) || (system && db.Equals("master", StringComparison.OrdinalIgnoreCase)))
        return new List<Token> { obj };
      Attach.Add(db);
      if (obj.Name.Equals("sysobjects", StringComparison.OrdinalIgnoreCase))
        return new List<Token> { new Token(TokenKind.Quoted, "\"" + SysObjectsView(db).Replace("\"", "\"\"") + "\"") };
      return new List<Token>
      {
        new Token(TokenKind.Quoted, "\"" + db.Replace("\"", "\"\"") + "\""),
        new Token(TokenKind.Symbol, "."),
        obj,
      };
    }

    /// <summary>SELECT [DISTINCT] TOP n ... becomes SELECT [DISTINCT] ... LIMIT n at the end of
    /// that SELECT (before its closing parenthesis or at the end of the statement).</summary>
    private static void Top(List<Token> t)
    {
      for (int i = t.Count - 1; i >= 0; i--)
      {
        if (!t[i].Is("SELECT"))
          continue;
        int j = i + 1;
        if (j < t.Count && (t[j].Is("DISTINCT") || t[j].Is("ALL")))
          j++;
        if (j + 1 >= t.Count || !t[j].Is("TOP"))
          continue;
        List<Token> count;
        int end;
        if (t[j + 1].Is("("))
        {
          end = Match(t, j + 1);
          count = t.GetRange(j + 1, end - j);
        }
        else
        {
          end = j + 1;
          count = new List<Token> { t[j + 1] };
        }
        t.RemoveRange(j, end - j + 1);
        int depth = 0;
        int k = j;
        for (; k < t.Count; k++)
        {
          if (t[k].Is("("))
            depth++;
          else if (t[k].Is(")"))
          {
            if (depth == 0)
              break;
            depth--;
          }
        }
        var limit = new List<Token> { new Token(TokenKind.Word, "LIMIT") { Lead = " " } };
        count[0] = new Token(count[0].Kind, count[0].Text) { Lead = " " };
        limit.AddRange(count);
        t.InsertRange(k, limit);
      }
    }

    /// <summary>The index of the ')' that closes the '(' at <paramref name="open"/>.</summary>
    private static int Match(List<Token> t, int open)
    {
      int depth = 0;
      for (int k = open; k < t.Count; k++)
      {
        if (t[k].Is("("))
          depth++;
        else if (t[k].Is(")") && --depth == 0)
          return k;
      }
      throw new SqlServerError(102, 15, "Incorrect syntax near '('.");
    }

    /// <summary>In an expression that holds a string (a literal, a string function, a string
    /// made in parentheses) '+' joins strings: SQLite's '||'. Returns whether the range, as a
    /// whole, yields a string.</summary>
    private static bool Plus(List<Token> t, int from, int to)
    {
      bool anyString;
      return Plus(t, from, to, out anyString);
    }

    /// <param name="anyString">Whether any comma-separated part yields a string (for the
    /// arguments of ISNULL and COALESCE).</param>
    private static bool Plus(List<Token> t, int from, int to, out bool anyString)
    {
      anyString = false;
      bool rangeIsString = false;
      int segmentStart = from;
      bool stringy = false;
      var pluses = new List<int>();
      for (int k = from; k <= to; k++)
      {
        bool boundary = k == to || t[k].Is(",") || Comparisons.Contains(t[k].Text) && t[k].Kind == TokenKind.Symbol ||
                        (t[k].Kind == TokenKind.Word && BoundaryWords.Contains(t[k].Text) && !(k + 1 < to && t[k + 1].Is("(")));
        if (boundary)
        {
          if (stringy)
            foreach (int p in pluses)
              t[p].Text = "||";
          if (stringy && pluses.Count > 0 || (stringy && segmentStart == from && k == to))
            rangeIsString = true;
          anyString |= stringy;
          if (k == to)
            break;
          segmentStart = k + 1;
          stringy = false;
          pluses.Clear();
          continue;
        }
        Token token = t[k];
        if (token.Kind == TokenKind.String)
          stringy = true;
        else if (token.Is("+"))
          pluses.Add(k);
        else if (token.Is("("))
        {
          int close = Match(t, k);
          bool innerAny;
          bool inner = Plus(t, k + 1, close, out innerAny);
          bool isCall = k > from && t[k - 1].Kind == TokenKind.Word;
          if (!isCall && inner)
            stringy = true;
          else if (isCall && (t[k - 1].Is("IFNULL") || t[k - 1].Is("COALESCE")) && innerAny)
            stringy = true;
          else if (isCall && StringFunctions.Contains(t[k - 1].Text))
            stringy = true;
          else if (isCall && t[k - 1].Is("CAST") && CastsToString(t, k + 1, close))
            stringy = true;
          k = close;
        }
      }
      return rangeIsString;
    }

    private static bool CastsToString(List<Token> t, int from, int to)
    {
      for (int k = to - 1; k > from; k--)
        if (t[k].Is("AS"))
          return k + 1 < to && t[k + 1].Text.IndexOf("char", StringComparison.OrdinalIgnoreCase) >= 0;
      return false;
    }

    /// <summary>'yyyyMMdd' compared with a value becomes 'yyyy-MM-dd 00:00:00', the text form
    /// in which datetime values are stored, so text comparison orders them as SQL Server does.</summary>
    private static void DateLiterals(List<Token> t)
    {
      for (int k = 0; k < t.Count; k++)
      {
        if (t[k].Kind != TokenKind.String || !Regex.IsMatch(t[k].Text, @"^'\d{8}'$"))
          continue;
        DateTime date;
        if (!DateTime.TryParseExact(t[k].Value, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
          continue;
        bool compared = (k > 0 && t[k - 1].Kind == TokenKind.Symbol && Comparisons.Contains(t[k - 1].Text)) ||
                        (k + 1 < t.Count && t[k + 1].Kind == TokenKind.Symbol && Comparisons.Contains(t[k + 1].Text)) ||
                        (k > 0 && t[k - 1].Is("BETWEEN"));
        if (!compared && k > 0 && t[k - 1].Is("AND"))
          for (int b = k - 2; b >= 0 && b >= k - 8 && !t[b].Is("AND"); b--)
            if (t[b].Is("BETWEEN"))
              compared = true;
        if (compared)
          t[k].Text = "'" + date.ToString("yyyy-MM-dd 00:00:00", CultureInfo.InvariantCulture) + "'";
      }
    }
  }
}
