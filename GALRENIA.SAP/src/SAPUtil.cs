/*
 * Conversion helpers for values read from SAP table rows: null and DBNull become empty or zero
 * defaults, numbers and dates are parsed with the invariant culture, and text is quoted for use in
 * table-read criteria.
 */
using System;
using System.Globalization;
using System.Text;

namespace TALDAVIA.DC
{
    public class SAPUtil
    {
        public static DateTime GetDateTime(object value)
        {
            // Null, DBNull or empty text returns a fixed 1900 fallback; any other text must match
            // yyyyMMdd exactly, or ParseExact throws FormatException.
            if (value == null || global::System.Convert.IsDBNull(value) || (string.IsNullOrEmpty((string)value)))
            {
                return new DateTime(1900,1,1);
            }
            return DateTime.ParseExact(GetString(value), @"yyyyMMdd", CultureInfo.InvariantCulture);
        }

        public static decimal GetDecimal(object value)
        {
            if (value == null || global::System.Convert.IsDBNull(value))
            {
                return 0m;
            }
            return decimal.Parse(global::System.Convert.ToString(value), CultureInfo.InvariantCulture);
        }

        public static int GetInteger(object value)
        {
            if (value == null || global::System.Convert.IsDBNull(value))
            {
                return 0;
            }
            return int.Parse(global::System.Convert.ToString(value), CultureInfo.InvariantCulture);
        }

        public static string GetString(object value)
        {
            if (value == null || global::System.Convert.IsDBNull(value))
            {
                return string.Empty;
            }
            return global::System.Convert.ToString(value);    
        }

        public static string SingleQuotes<T>(T value)
        {
            // Embedded quotes are doubled, so a'b becomes 'a''b', and null becomes ''.
            var text = global::System.Convert.ToString(value) ?? string.Empty;
            return "'" + text.Replace("'", "''") + "'";
        }

        public static string SanitizeDecimal(string text)
        {
            var stringBuilder = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                // Drops control characters, symbol characters such as currency or plus signs, and
                // asterisks, while keeping digits, separators and minus, so 1,234.50* becomes
                // 1,234.50.
                if (!Char.IsControl(c) && !Char.IsSymbol(c) && c.ToString() != "*")
                    stringBuilder.Append(c);
            }
            return stringBuilder.ToString();
        }
    }
}
