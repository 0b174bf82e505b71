// Stands in for Pervasive.Data.SqlClient.PsqlCommand of the Pervasive PSQL client (neither the client
// nor its engine can be had here). The statement runs on the connection's SQLite file; its "?"
// markers take the parameters in the order they were added, as on Pervasive.
using System;
using System.Data.SQLite;
using System.Text.RegularExpressions;

namespace Pervasive.Data.SqlClient
{
    public sealed class PsqlCommand : IDisposable
    {
        /// <summary>An ODBC date escape, {d'2024-03-05'}: Pervasive SQL's date literal.</summary>
        private static readonly Regex DateEscape = new Regex(@"\{\s*d\s*('[^']*')\s*\}", RegexOptions.IgnoreCase);

        private readonly PsqlParameterCollection _parameters = new PsqlParameterCollection();

        public PsqlConnection Connection { get; set; }

        public string CommandText { get; set; }

        public int CommandTimeout { get; set; } = 30;

        public PsqlParameterCollection Parameters
        {
            get { return _parameters; }
        }

        /// <summary>
        /// Runs the statement. The one thing SQLite reads otherwise is the date escape, which becomes
        /// the date text 'yyyy-mm-dd' that the data file holds.
        /// </summary>
        public PsqlDataReader ExecuteReader()
        {
            if (Connection == null)
                throw new InvalidOperationException("The command has no connection.");
            SQLiteCommand command = Connection.SQLite.CreateCommand();
            command.CommandText = DateEscape.Replace(CommandText ?? string.Empty, "$1");
            command.CommandTimeout = CommandTimeout;
            foreach (PsqlParameter parameter in _parameters)
                command.Parameters.Add(new SQLiteParameter { Value = parameter.Value ?? DBNull.Value });
            try
            {
                return new PsqlDataReader(command, command.ExecuteReader());
            }
            catch (SQLiteException ex)
            {
                command.Dispose();
                throw new PsqlException(ex.Message, ex);
            }
        }

        public void Dispose()
        {
        }
    }
}
