// Stands in for Microsoft SQL Server: splits T-SQL text into tokens so that SqlRewriter can turn
// it into SQLite's dialect without touching string literals.
using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStandIn
{
  internal enum TokenKind
  {
    Word,
    Quoted,
    String,
    Number,
    Parameter,
    Symbol,
  }

  internal sealed class Token
  {
    public TokenKind Kind;
    public string Text;
    /// <summary>Whitespace and comments before the token.</summary>
    public string Lead = "";

    public Token(TokenKind kind, string text)
    {
      Kind = kind;
      Text = text;
    }

    public bool Is(string word)
    {
      return (Kind == TokenKind.Word || Kind == TokenKind.Symbol) && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The identifier without its [] or "" quotes.</summary>
    public string Name
    {
      get
      {
        if (Kind != TokenKind.Quoted)
          return Text;
        string inner = Text.Substring(1, Text.Length - 2);
        return Text[0] == '[' ? inner.Replace("]]", "]") : inner.Replace("\"\"", "\"");
      }
    }

    /// <summary>The string literal's value.</summary>
    public string Value
    {
      get { return Text.Substring(1, Text.Length - 2).Replace("''", "'"); }
    }

    public override string ToString()
    {
      return Lead + Text;
    }
  }

  internal static class SqlLexer
  {
    private static readonly string[] TwoCharSymbols = { "<=", ">=", "<>", "!=", "!<", "!>", "||" };

    public static List<Token> Tokenize(string sql)
    {
      var tokens = new List<Token>();
      var lead = new StringBuilder();
      int i = 0;
      while (i < sql.Length)
      {
        char c = sql[i];
        int start = i;
        if (char.IsWhiteSpace(c))
        {
          while (i < sql.Length && char.IsWhiteSpace(sql[i]))
            i++;
          lead.Append(sql, start, i - start);
          continue;
        }
        if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
        {
          while (i < sql.Length && sql[i] != '\n')
            i++;
          lead.Append(' ');
          continue;
        }
        if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
        {
          int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
          i = end < 0 ? sql.Length : end + 2;
          lead.Append(' ');
          continue;
        }
        Token token;
        if ((c == 'N' || c == 'n') && i + 1 < sql.Length && sql[i + 1] == '\'')
        {
          i++; // N'...' is a plain string literal in SQLite
          token = new Token(TokenKind.String, ReadQuoted(sql, ref i, '\'', '\''));
        }
        else if (c == '\'')
          token = new Token(TokenKind.String, ReadQuoted(sql, ref i, '\'', '\''));
        else if (c == '[')
          token = new Token(TokenKind.Quoted, ReadQuoted(sql, ref i, '[', ']'));
        else if (c == '"')
          token = new Token(TokenKind.Quoted, ReadQuoted(sql, ref i, '"', '"'));
        else if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
        {
          while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '.' ||
                 ((sql[i] == '+' || sql[i] == '-') && (sql[i - 1] == 'e' || sql[i - 1] == 'E') && char.IsDigit(sql[start]) && !sql.Substring(start, i - start).StartsWith("0x", StringComparison.OrdinalIgnoreCase))))
            i++;
          token = new Token(TokenKind.Number, sql.Substring(start, i - start));
        }
        else if (c == '@')
        {
          i++;
          while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '@' || sql[i] == '#' || sql[i] == '$'))
            i++;
          // SQL Server matches parameter names without case, SQLite with case.
          token = new Token(TokenKind.Parameter, sql.Substring(start, i - start).ToLowerInvariant());
        }
        else if (char.IsLetter(c) || c == '_' || c == '#')
        {
          while (i < sql.Length && (char.IsLetterOrDigit(sql[i]) || sql[i] == '_' || sql[i] == '#' || sql[i] == '$' || sql[i] == '@'))
            i++;
          token = new Token(TokenKind.Word, sql.Substring(start, i - start));
        }
        else
        {
          string two = i + 1 < sql.Length ? sql.Substring(i, 2) : null;
          if (two != null && Array.IndexOf(TwoCharSymbols, two) >= 0)
            i += 2;
          else
            i++;
          token = new Token(TokenKind.Symbol, sql.Substring(start, i - start));
        }
        token.Lead = lead.ToString();
        lead.Clear();
        tokens.Add(token);
      }
      return tokens;
    }

    private static string ReadQuoted(string sql, ref int i, char open, char close)
    {
      int start = i;
      i++; // opening quote
      while (i < sql.Length)
      {
        if (sql[i] == close)
        {
          if (i + 1 < sql.Length && sql[i + 1] == close)
          {
            i += 2;
            continue;
          }
          i++;
          return sql.Substring(start, i - start);
        }
        i++;
      }
      throw new SqlServerError(105, 15, "Unclosed quotation mark after the character string '" + sql.Substring(start + 1) + "'.");
    }

    public static string Join(IEnumerable<Token> tokens)
    {
      var sb = new StringBuilder();
      foreach (Token token in tokens)
        sb.Append(token.Lead).Append(token.Text);
      return sb.ToString();
    }
  }
}
