// Part of the stand-in for Oracle's client (System.Data.OracleClient, which needs OCI): the Oracle
// functions the connectors' SQL calls, added to each SQLite connection. Dates are held as text,
// "yyyy-MM-dd" or "yyyy-MM-dd HH:mm:ss", so that they compare in date order.
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.Text;

namespace System.Data.OracleClient
{
    internal static class OracleFunctions
    {
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        private sealed class Scalar : SQLiteFunction
        {
            private readonly Func<object[], object> _body;

            public Scalar(Func<object[], object> body)
            {
                _body = body;
            }

            public override object Invoke(object[] args)
            {
                try
                {
                    return _body(args) ?? DBNull.Value;
                }
                catch (Exception ex)
                {
                    // An exception returned (not thrown) becomes the statement's error in SQLite.
                    return ex;
                }
            }
        }

        /// <summary>Adds NVL, DECODE, TO_DATE and TO_CHAR to the connection.</summary>
        public static void Bind(SQLiteConnection connection)
        {
            Add(connection, "nvl", 2, Nvl);
            Add(connection, "decode", -1, Decode);
            Add(connection, "to_date", -1, ToDate);
            Add(connection, "to_char", -1, ToChar);
        }

        private static void Add(SQLiteConnection connection, string name, int arguments, Func<object[], object> body)
        {
            var attribute = new SQLiteFunctionAttribute(name, arguments, FunctionType.Scalar);
            attribute.FuncFlags = SQLiteFunctionFlags.SQLITE_DETERMINISTIC;
            connection.BindFunction(attribute, new Scalar(body));
        }

        /// <summary>Oracle's NULL: SQL NULL or the empty string.</summary>
        private static bool IsNull(object value)
        {
            return value == null || value is DBNull || (value is string && ((string)value).Length == 0);
        }

        private static Exception Error(int code, string text)
        {
            // SQLite reports the message; OracleException.FromSQLite reads the ORA number back from it.
            return new InvalidOperationException("ORA-" + code.ToString("00000", Invariant) + ": " + text);
        }

        #region NVL and DECODE

        private static object Nvl(object[] args)
        {
            return IsNull(args[0]) ? args[1] : args[0];
        }

        /// <summary>DECODE(expr, search1, result1, ..., [default]); NULL matches NULL.</summary>
        private static object Decode(object[] args)
        {
            if (args.Length < 3)
                throw Error(938, "not enough arguments for function");
            int i = 1;
            for (; i + 1 < args.Length; i += 2)
                if (Same(args[0], args[i]))
                    return args[i + 1];
            return i < args.Length ? args[i] : null;
        }

        private static bool Same(object a, object b)
        {
            if (IsNull(a) || IsNull(b))
                return IsNull(a) && IsNull(b);
            double x, y;
            if ((IsNumber(a) || IsNumber(b)) && TryNumber(a, out x) && TryNumber(b, out y))
                return x == y;
            return string.Equals(Convert.ToString(a, Invariant), Convert.ToString(b, Invariant), StringComparison.Ordinal);
        }

        private static bool IsNumber(object value)
        {
            return value is long || value is int || value is double || value is decimal;
        }

        private static bool TryNumber(object value, out double number)
        {
            if (IsNumber(value))
            {
                number = Convert.ToDouble(value, Invariant);
                return true;
            }
            return double.TryParse(Convert.ToString(value, Invariant), NumberStyles.Float, Invariant, out number);
        }

        #endregion

        #region dates as text

        private static readonly string[] DateTextFormats =
        {
            "yyyy-MM-dd", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm", "yyyy-MM-dd HH:mm:ss.FFFFFFF",
            "yyyy-MM-ddTHH:mm:ss", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ssK", "yyyy-MM-ddTHH:mm:ss.FFFFFFFK"
        };

        /// <summary>A date as the data files hold it: "yyyy-MM-dd", with " HH:mm:ss" when it has a time.</summary>
        public static string DateText(DateTime date)
        {
            return date.TimeOfDay == TimeSpan.Zero ? date.ToString("yyyy-MM-dd", Invariant) : date.ToString("yyyy-MM-dd HH:mm:ss", Invariant);
        }

        public static bool TryParseDateText(string text, out DateTime date)
        {
            return DateTime.TryParseExact((text ?? string.Empty).Trim(), DateTextFormats, Invariant, DateTimeStyles.None, out date);
        }

        public static DateTime ParseDateText(string text)
        {
            DateTime date;
            if (!TryParseDateText(text, out date))
                throw new FormatException("Not a date: " + text);
            return date;
        }

        #endregion

        #region format models

        private struct Element
        {
            public string Code;     // upper-case element such as "YYYY", or null for literal text
            public string Text;     // the element as written, or the literal text
        }

        private static readonly string[] Codes =
        {
            "YYYY", "RRRR", "HH24", "HH12", "YY", "RR", "MM", "DD", "HH", "MI", "SS", "FM"
        };

        private static List<Element> ParseModel(string model)
        {
            var elements = new List<Element>();
            int i = 0;
            while (i < model.Length)
            {
                if (model[i] == '"')
                {
                    int end = model.IndexOf('"', i + 1);
                    if (end < 0) end = model.Length;
                    elements.Add(new Element { Text = model.Substring(i + 1, Math.Max(0, end - i - 1)) });
                    i = end + 1;
                    continue;
                }
                string code = null;
                foreach (string candidate in Codes)
                    if (string.Compare(model, i, candidate, 0, candidate.Length, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        code = candidate;
                        break;
                    }
                if (code != null)
                {
                    elements.Add(new Element { Code = code, Text = model.Substring(i, code.Length) });
                    i += code.Length;
                }
                else
                {
                    if (char.IsLetter(model[i]))
                        throw Error(1821, "date format not recognized");
                    elements.Add(new Element { Text = model[i].ToString() });
                    i++;
                }
            }
            return elements;
        }

        /// <summary>The .NET exact-parse format for an Oracle date model (strict, or with 1-digit fields).</summary>
        private static string ParseFormat(string model, bool lenient)
        {
            var format = new StringBuilder();
            foreach (Element element in ParseModel(model))
            {
                switch (element.Code)
                {
                    case null:
                        foreach (char c in element.Text)
                            format.Append('\\').Append(c);
                        break;
                    case "FM": break;
                    case "YYYY": case "RRRR": format.Append("yyyy"); break;
                    case "YY": case "RR": format.Append("yy"); break;
                    case "MM": format.Append(lenient ? "M" : "MM"); break;
                    case "DD": format.Append(lenient ? "d" : "dd"); break;
                    case "HH24": format.Append(lenient ? "H" : "HH"); break;
                    case "HH": case "HH12": format.Append(lenient ? "h" : "hh"); break;
                    case "MI": format.Append(lenient ? "m" : "mm"); break;
                    case "SS": format.Append(lenient ? "s" : "ss"); break;
                }
            }
            return format.ToString();
        }

        #endregion

        #region TO_DATE, TO_CHAR

        /// <summary>TO_DATE(text [, model]): the date as date text. Without a model: date text.</summary>
        private static object ToDate(object[] args)
        {
            if (args.Length < 1 || args.Length > 3)
                throw Error(909, "invalid number of arguments");
            if (IsNull(args[0]))
                return null;
            string text = Convert.ToString(args[0], Invariant).Trim();
            DateTime date;
            string model = args.Length > 1 && !IsNull(args[1]) ? Convert.ToString(args[1], Invariant) : null;
            if ((model != null && DateTime.TryParseExact(text, new[] { ParseFormat(model, false), ParseFormat(model, true) }, Invariant, DateTimeStyles.AllowWhiteSpaces, out date))
                || TryParseDateText(text, out date))
                return DateText(date);
            throw Error(1861, "literal does not match format string");
        }

        /// <summary>TO_CHAR(text or number): the text, or the number as text.</summary>
        private static object ToChar(object[] args)
        {
            if (args.Length != 1)
                throw Error(909, "invalid number of arguments");
            object value = args[0];
            if (IsNull(value) || value is string)
                return IsNull(value) ? null : value;
            double number;
            if (!TryNumber(value, out number))
                throw Error(1722, "invalid number");
            return NumberText(number);
        }

        /// <summary>A number as Oracle writes it without a model: 12.5 gives "12.5", 0.5 ".5".</summary>
        private static string NumberText(double number)
        {
            string text = Math.Abs(number) < 7.9e28 ? ((decimal)number).ToString(Invariant) : number.ToString("R", Invariant);
            if (text.Contains(".") && !text.Contains("E"))
                text = text.TrimEnd('0').TrimEnd('.');
            if (text.StartsWith("0.", StringComparison.Ordinal)) text = text.Substring(1);
            else if (text.StartsWith("-0.", StringComparison.Ordinal)) text = "-" + text.Substring(2);
            return text;
        }

        #endregion
    }
}
