// Stands in for Pervasive.Data.SqlClient.PsqlDataReader of the Pervasive PSQL client (neither the
// client nor its engine can be had here). It reads the rows of a SQLite statement.
using System;
using System.Data.SQLite;

namespace Pervasive.Data.SqlClient
{
    public sealed class PsqlDataReader : IDisposable
    {
        private readonly SQLiteCommand _command;
        private readonly SQLiteDataReader _reader;

        internal PsqlDataReader(SQLiteCommand command, SQLiteDataReader reader)
        {
            _command = command;
            _reader = reader;
        }

        public bool Read()
        {
            try
            {
                return _reader.Read();
            }
            catch (SQLiteException ex)
            {
                throw new PsqlException(ex.Message, ex);
            }
        }

        /// <summary>The value of the named column (any case); a name the statement has not throws IndexOutOfRangeException.</summary>
        public object this[string name]
        {
            get
            {
                int ordinal = _reader.GetOrdinal(name);
                if (ordinal < 0)
                    throw new IndexOutOfRangeException(name);
                return _reader.GetValue(ordinal);
            }
        }

        public void Dispose()
        {
            if (_reader.IsClosed)
                return;
            _reader.Close();
            _command.Dispose();
        }
    }
}
