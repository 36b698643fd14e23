using System.Collections;
using System.Collections.Generic;

namespace HubSpotConnector
{
    /// <summary>
    /// Enumerator over a snapshot of a list's items.
    /// </summary>
    public sealed class ColumnEnumerator<T> : IEnumerator<T>
    {
        private readonly List<T> items;
        private int index = -1;

        public ColumnEnumerator(IEnumerable<T> source)
        {
            // Copies the source once, so changes to it after construction do not show in this
            // enumeration.
            items = new List<T>(source);
        }

        /// <summary>
        /// Valid only after MoveNext returned true; before that the index is -1 and the list
        /// indexer throws.
        /// </summary>
        public T Current => items[index];

        object IEnumerator.Current => Current;

        public bool MoveNext() => ++index < items.Count;

        public void Reset() => index = -1;

        public void Dispose()
        {
        }
    }
}
