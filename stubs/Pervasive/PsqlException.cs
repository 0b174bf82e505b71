// Stands in for Pervasive.Data.SqlClient.PsqlException of the Pervasive PSQL client (neither the
// client nor its engine can be had here): the error of a connection or statement.
using System;
using System.Data.Common;

namespace Pervasive.Data.SqlClient
{
    public sealed class PsqlException : DbException
    {
        public PsqlException(string message) : base(message)
        {
        }

        public PsqlException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
