namespace TALDAVIA.Base
{
    public static class QuoteExtensions
    {
        /// <summary>
        /// The text as an SQL string literal: in single quotes, a quote inside doubled, so
        /// O'Neil gives 'O''Neil'.
        /// </summary>
        public static string SingleQuotes(this string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        public static string SingleQuotes(this char value)
        {
            return value.ToString().SingleQuotes();
        }
    }
}
