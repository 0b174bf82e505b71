using System;
using System.Data.SQLite;
using System.Globalization;
using System.Linq;

namespace RENVAFEN.Tests
{
    /// <summary>Hand-made tables for the SQL Server stand-in's databases.</summary>
    internal static class SQLiteTables
    {
        /// <summary>
        /// Creates table <paramref name="name"/> with the columns "Name[:type]" of
        /// <paramref name="columns"/> (type i int, n <paramref name="decimalType"/>, d datetime, else
        /// text) and one row per "|"-separated line of values; an empty value is NULL, but for a
        /// text column where <paramref name="emptyText"/> is set.
        /// </summary>
        internal static void Table(SQLiteConnection db, string decimalType, bool emptyText, string name, string columns, params string[] rows)
        {
            string[] cols = columns.Split('|');
            string[] names = cols.Select(c => c.Split(':')[0]).ToArray();
            string[] types = cols.Select(c => c.Contains(':') ? c.Split(':')[1] : "").ToArray();
            Func<string, string> sqlType = t => t == "i" ? "int" : t == "n" ? decimalType : t == "d" ? "datetime" : "nvarchar(50)";
            using (SQLiteCommand cmd = db.CreateCommand())
            {
                cmd.CommandText = "CREATE TABLE [" + name + "] (" + string.Join(", ", names.Select((n, i) => "[" + n + "] " + sqlType(types[i]))) + ")";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "INSERT INTO [" + name + "] VALUES (" + string.Join(", ", names.Select((n, i) => "@p" + i)) + ")";
                foreach (string row in rows)
                {
                    string[] values = row.Split('|');
                    cmd.Parameters.Clear();
                    for (int i = 0; i < names.Length; i++)
                    {
                        object value = values[i];
                        if (values[i] == "" && !(emptyText && types[i] == ""))
                            value = DBNull.Value;
                        else if (types[i] == "i")
                            value = long.Parse(values[i], CultureInfo.InvariantCulture);
                        else if (types[i] == "n")
                            value = double.Parse(values[i], CultureInfo.InvariantCulture);
                        else if (types[i] == "d")
                            value = values[i] + " 00:00:00";
                        cmd.Parameters.AddWithValue("@p" + i, value);
                    }
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
