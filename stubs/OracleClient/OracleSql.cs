// Part of the stand-in for Oracle's client (System.Data.OracleClient, which needs OCI): rewrites the
// Oracle SQL the connectors send into SQL that SQLite runs. Functions (NVL, DECODE, TO_DATE,
// TO_CHAR) are added to SQLite by OracleFunctions.
using System.Collections.Generic;
using System.Text;

namespace System.Data.OracleClient
{
    internal static class OracleSql
    {
        internal sealed class Statement
        {
            /// <summary>The SQL for SQLite.</summary>
            public string Text;

            /// <summary>The bind names (":name" without the colon) in order of first use.</summary>
            public List<string> Binds = new List<string>();
        }

        /// <summary>
        /// Rewrites one Oracle statement, leaving string literals, quoted names and comments as they are:
        /// <list type="bullet">
        /// <item>a schema or table prefix before a table of the data file is dropped: "apps.fnd_product_groups"
        /// and "PRODDTA.F0010" read "fnd_product_groups" and "F0010" (a name the file lacks keeps its
        /// prefix, and SQLite's "no such table" becomes ORA-00942);</item>
        /// <item>a name holding "$" (v$instance) is quoted, so a table of that name is found;</item>
        /// <item>":name" binds stay (SQLite binds them by name) and are collected.</item>
        /// </list>
        /// A ";" outside literals gives ORA-00911 as on Oracle, which runs one statement at a time.
        /// </summary>
        public static Statement Rewrite(string sql, ICollection<string> tables)
        {
            var statement = new Statement();
            List<Token> tokens = Tokenize(sql ?? string.Empty);
            var text = new StringBuilder(sql == null ? 0 : sql.Length + 16);

            for (int i = 0; i < tokens.Count; i++)
            {
                Token token = tokens[i];
                if (token.Kind == Kind.Other && token.Text == ";")
                    throw new OracleException(911, "invalid character");

                if (token.Kind == Kind.Bind)
                {
                    string name = token.Text.Substring(1);
                    if (!statement.Binds.Exists(b => string.Equals(b, name, StringComparison.OrdinalIgnoreCase)))
                        statement.Binds.Add(name);
                    text.Append(token.Text);
                    continue;
                }

                if (token.Kind != Kind.Word)
                {
                    text.Append(token.Text);
                    continue;
                }

                // prefix.table: drop "prefix." when the data file has the table
                if (i + 2 < tokens.Count && tokens[i + 1].Text == "." && (tokens[i + 2].Kind == Kind.Word || tokens[i + 2].Kind == Kind.QuotedName)
                    && (i == 0 || tokens[i - 1].Text != ".")
                    && tables != null && tables.Contains(NameOf(tokens[i + 2])))
                {
                    i++;
                    continue;
                }

                if (token.Text.IndexOf('$') >= 0)
                {
                    text.Append('"').Append(token.Text).Append('"');
                    continue;
                }

                text.Append(token.Text);
            }

            statement.Text = text.ToString();
            return statement;
        }

        private static string NameOf(Token token)
        {
            return token.Kind == Kind.QuotedName ? token.Text.Substring(1, token.Text.Length - 2).Replace("\"\"", "\"") : token.Text;
        }

        private enum Kind { Space, Comment, Literal, QuotedName, Word, Number, Bind, Other }

        private struct Token
        {
            public Kind Kind;
            public string Text;
        }

        private static bool IsWordStart(char c)
        {
            return char.IsLetter(c) || c == '_';
        }

        private static bool IsWordPart(char c)
        {
            return char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';
        }

        private static List<Token> Tokenize(string sql)
        {
            var tokens = new List<Token>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                int start = i;
                Kind kind;

                if (char.IsWhiteSpace(c))
                {
                    while (i < sql.Length && char.IsWhiteSpace(sql[i])) i++;
                    kind = Kind.Space;
                }
                else if (c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
                {
                    while (i < sql.Length && sql[i] != '\n') i++;
                    kind = Kind.Comment;
                }
                else if (c == '/' && i + 1 < sql.Length && sql[i + 1] == '*')
                {
                    int end = sql.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    i = end < 0 ? sql.Length : end + 2;
                    kind = Kind.Comment;
                }
                else if (c == '\'' || c == '"')
                {
                    // 'it''s' and "a""b": a doubled quote stays inside
                    i++;
                    while (i < sql.Length)
                    {
                        if (sql[i] == c)
                        {
                            if (i + 1 < sql.Length && sql[i + 1] == c) { i += 2; continue; }
                            i++;
                            break;
                        }
                        i++;
                    }
                    kind = c == '\'' ? Kind.Literal : Kind.QuotedName;
                }
                else if (IsWordStart(c))
                {
                    while (i < sql.Length && IsWordPart(sql[i])) i++;
                    kind = Kind.Word;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < sql.Length && char.IsDigit(sql[i + 1])))
                {
                    while (i < sql.Length && (char.IsDigit(sql[i]) || sql[i] == '.')) i++;
                    kind = Kind.Number;
                }
                else if (c == ':' && i + 1 < sql.Length && IsWordStart(sql[i + 1]))
                {
                    i++;
                    while (i < sql.Length && IsWordPart(sql[i])) i++;
                    kind = Kind.Bind;
                }
                else
                {
                    i++;
                    kind = Kind.Other;
                }

                tokens.Add(new Token { Kind = kind, Text = sql.Substring(start, i - start) });
            }
            return tokens;
        }
    }
}
