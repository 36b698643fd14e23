using System;
using System.Collections.Generic;

namespace HubSpotConnector {
    /// <summary>
    /// Ordered list of schema items: RK() is the count, hB(i) the item at i.
    /// </summary>
    public class SchemaList<T> : List<T> {
        public int RK() => Count;

        public int Size() => Count;

        public T hB(int index) => this[index];

        /// <summary>An enumerator over the items.</summary>
        public ColumnEnumerator<T> L() => new ColumnEnumerator<T>(this);

        /// <summary>Adds all the given items.</summary>
        public void f(IEnumerable<T> items) => AddRange(items);
    }
}
