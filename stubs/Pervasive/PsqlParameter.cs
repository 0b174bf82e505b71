// Stands in for Pervasive.Data.SqlClient.PsqlParameter and PsqlParameterCollection of the Pervasive
// PSQL client (neither the client nor its engine can be had here).
using System.Collections;
using System.Collections.Generic;

namespace Pervasive.Data.SqlClient
{
    /// <summary>A value for one "?" marker; the name only labels it.</summary>
    public sealed class PsqlParameter
    {
        public PsqlParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    /// <summary>The parameters of a command, bound to its "?" markers in this order.</summary>
    public sealed class PsqlParameterCollection : IEnumerable
    {
        private readonly List<PsqlParameter> _items = new List<PsqlParameter>();

        internal PsqlParameterCollection()
        {
        }

        public PsqlParameter Add(PsqlParameter value)
        {
            _items.Add(value);
            return value;
        }

        public IEnumerator GetEnumerator()
        {
            return _items.GetEnumerator();
        }
    }
}
