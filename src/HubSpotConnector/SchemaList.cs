using System;
using System.Collections.Generic;

namespace HubSpotConnector {
    /// <summary>
    /// Ordered list of schema items: Size() is the count, Get(i) the item at i.
    /// </summary>
    public class SchemaList<T> : List<T> {
        public int Size() => Count;

        public T Get(int index) => this[index];

        /// <summary>An enumerator over the items.</summary>
        public ColumnEnumerator<T> Elements() => new ColumnEnumerator<T>(this);

        /// <summary>Adds all the given items.</summary>
        public void AddAll(IEnumerable<T> items) => AddRange(items);
    }
}
