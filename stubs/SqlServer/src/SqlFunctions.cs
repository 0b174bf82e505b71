// Stands in for Microsoft SQL Server: the T-SQL functions SQLite lacks (GETDATE, DAY, MONTH,
// YEAR), bound to each SQLite connection of the stand-in.
using System;
using System.Data.SQLite;
using System.Globalization;

namespace SqlServerStandIn
{
  internal static class SqlFunctions
  {
    public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

    public static void Bind(SQLiteConnection connection)
    {
      connection.BindFunction(new SQLiteFunctionAttribute("GETDATE", 0, FunctionType.Scalar), new GetDate());
      connection.BindFunction(new SQLiteFunctionAttribute("DAY", 1, FunctionType.Scalar), new DatePart(d => d.Day));
      connection.BindFunction(new SQLiteFunctionAttribute("MONTH", 1, FunctionType.Scalar), new DatePart(d => d.Month));
      connection.BindFunction(new SQLiteFunctionAttribute("YEAR", 1, FunctionType.Scalar), new DatePart(d => d.Year));
    }

    /// <summary>A datetime as the stand-in stores it: 'yyyy-MM-dd HH:mm:ss[.fff]'.</summary>
    public static string Format(DateTime value)
    {
      return value.ToString(value.Millisecond == 0 ? DateTimeFormat : DateTimeFormat + ".fff", CultureInfo.InvariantCulture);
    }

    public static bool TryParseDate(string text, out DateTime value)
    {
      text = (text ?? "").Trim();
      if (DateTime.TryParseExact(text, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out value))
        return true;
      return DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out value);
    }

    private sealed class GetDate : SQLiteFunction
    {
      public override object Invoke(object[] args)
      {
        return Format(DateTime.Now);
      }
    }

    private sealed class DatePart : SQLiteFunction
    {
      private readonly Func<DateTime, int> _part;

      public DatePart(Func<DateTime, int> part)
      {
        _part = part;
      }

      public override object Invoke(object[] args)
      {
        if (args[0] == null || args[0] is DBNull)
          return null;
        DateTime date;
        if (args[0] is DateTime)
          date = (DateTime)args[0];
        else if (!TryParseDate(Convert.ToString(args[0], CultureInfo.InvariantCulture), out date))
          throw new SqlServerError(241, 16, "Conversion failed when converting date and/or time from character string.");
        return (long)_part(date);
      }
    }
  }
}
