using System;
using System.Collections;
using System.Collections.Generic;

namespace TALDAVIA.Base.DynamicSQL
{
    /// <summary>
    /// The columns of a statement in the order they were added, found by name. A column is known
    /// by its alias, or by its name when it has none, without regard to case as SQL does; adding a
    /// column whose name is already there keeps the first one, so a statement never names a
    /// column twice.
    /// </summary>
    public class ColumnMap : IEnumerable<Column>
    {
        private readonly List<Column> _columns = new List<Column>();
        private readonly Dictionary<string, Column> _byName = new Dictionary<string, Column>(StringComparer.OrdinalIgnoreCase);

        public int Count { get { return _columns.Count; } }

        /// <summary>
        /// Throws KeyNotFoundException for a name that is not in the map.
        /// </summary>
        public Column this[string name] { get { return _byName[name]; } }

        public bool Contains(string name)
        {
            return _byName.ContainsKey(name);
        }

        public void Add(Column column)
        {
            string key = KeyOf(column);
            if (_byName.ContainsKey(key))
                return;

            _byName.Add(key, column);
            _columns.Add(column);
        }

        public void Add(params Column[] columns)
        {
            Add((IEnumerable<Column>)columns);
        }

        public void Add(IEnumerable<Column> columns)
        {
            foreach (Column column in columns)
                Add(column);
        }

        /// <summary>
        /// Adds a new column for each name.
        /// </summary>
        public void Add(string[] names)
        {
            foreach (string name in names)
                Add(new Column(name));
        }

        public void Clear()
        {
            _columns.Clear();
            _byName.Clear();
        }

        public IEnumerator<Column> GetEnumerator()
        {
            return _columns.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private static string KeyOf(Column column)
        {
            return string.IsNullOrEmpty(column.Alias) ? column.Name : column.Alias;
        }
    }
}
