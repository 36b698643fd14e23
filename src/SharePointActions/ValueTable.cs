using System;
using System.Collections.Generic;
using SharePointConnector;

namespace SharePointActions
{
    /// <summary>
    /// The name/value table behind IDataTable. Names are matched without regard to case and keep
    /// the order they were first set in; each name holds a list of values addressed by index.
    /// </summary>
    internal class ValueTable : IDataTable
    {
        private readonly List<string> names = new List<string>();
        /// <summary>
        /// Names are matched ignoring case. Only the first spelling of a name goes into names, so a
        /// later Put("ID", ...) after Put("id", ...) reuses the same list and GetColumnNames still
        /// reports "id".
        /// </summary>
        private readonly Dictionary<string, List<string>> values = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly List<IDataTable> rows = new List<IDataTable>();
        private bool hasNext = true;
        private string columns = "*";

        public string GetValue(string name)
        {
            return GetValue(name, 0);
        }

        public string GetValue(string name, int index)
        {
            List<string> list;
            // A null name, an unknown name and an index outside the list all give null instead of
            // throwing. A stored null looks the same to the caller.
            if (name == null || !values.TryGetValue(name, out list) || index < 0 || index >= list.Count)
            {
                return null;
            }
            return list[index];
        }

        public int GetValueCount(string name)
        {
            List<string> list;
            return name != null && values.TryGetValue(name, out list) ? list.Count : 0;
        }

        public void Put(string name, string value)
        {
            List<string> list = GetList(name);
            // Put replaces every value the name had with this one. AddValue keeps the others.
            list.Clear();
            list.Add(value);
        }

        public void AddValue(string name, string value, int index)
        {
            List<string> list = GetList(name);
            // Missing slots are padded with null. On an empty name, AddValue(name, v, 3) gives
            // [null, null, null, v] and a count of 4. A negative index skips the loop and throws
            // ArgumentOutOfRangeException at the assignment.
            while (list.Count <= index)
            {
                list.Add(null);
            }
            list[index] = value;
        }

        public string[] GetColumnNames()
        {
            return names.ToArray();
        }

        /// <summary>
        /// A pattern is a column name, or a name with "*" at its start or end ("*name" matches
        /// every column that ends in "name"); the match ignores case.
        /// </summary>
        public string[] GetColumnNames(string pattern)
        {
            List<string> found = new List<string>();
            foreach (string name in names)
            {
                if (Matches(name, pattern))
                {
                    found.Add(name);
                }
            }
            return found.ToArray();
        }

        public void SetHasNext(bool hasNext)
        {
            this.hasNext = hasNext;
        }

        public bool IsEmpty()
        {
            return names.Count == 0;
        }

        /// <summary>
        /// Replaces this table's values with the row's entries.
        /// </summary>
        public void SetRow(PropertyDictionary row)
        {
            // Only the name/value pairs are replaced. Rows, hasNext and columns keep their values.
            names.Clear();
            values.Clear();
            foreach (object name in row)
            {
                object value = row.Get(name);
                Put(name.ToString(), value == null ? null : value.ToString());
            }
        }

        public void SetColumns(string columns)
        {
            this.columns = columns;
        }

        public int GetRowCount()
        {
            return rows.Count;
        }

        public IDataTable GetRow(int index)
        {
            // Unlike GetValue, an index outside the rows throws ArgumentOutOfRangeException.
            return rows[index];
        }

        public void AddRow(IDataTable row)
        {
            rows.Add(row);
        }

        public void Clear()
        {
            names.Clear();
            values.Clear();
            rows.Clear();
            // hasNext goes back to true. columns is left as it was.
            hasNext = true;
        }

        private List<string> GetList(string name)
        {
            List<string> list;
            // A null name throws ArgumentNullException from the dictionary, so Put and AddValue
            // need a name.
            if (!values.TryGetValue(name, out list))
            {
                list = new List<string>();
                values[name] = list;
                names.Add(name);
            }
            return list;
        }

        private static bool Matches(string name, string pattern)
        {
            if (pattern == null || pattern == "*")
            {
                return true;
            }
            // Only one "*" counts. A pattern starting with "*" is checked as a suffix first, so
            // "*ab*" matches only names ending in the literal "ab*".
            if (pattern.StartsWith("*"))
            {
                return name.EndsWith(pattern.Substring(1), StringComparison.OrdinalIgnoreCase);
            }
            if (pattern.EndsWith("*"))
            {
                return name.StartsWith(pattern.Substring(0, pattern.Length - 1), StringComparison.OrdinalIgnoreCase);
            }
            return string.Equals(name, pattern, StringComparison.OrdinalIgnoreCase);
        }
    }
}
