/*
 * Generic wrapper around a Dictionary that offers only a key-presence test and a store operation.
 */
using System.Collections.Generic;

namespace rxo150M
{
    internal class Qio<TKey, TValue>
    {
        private Dictionary<TKey, TValue> entries;

        public Qio()
        {
            this.entries = new Dictionary<TKey, TValue>();
        }

        public bool C(TKey key)
        {
            bool found = this.entries.ContainsKey(key);
            return found;
        }

        /// <summary>
        /// Assigning through the indexer overwrites on a duplicate key instead of throwing.
        /// </summary>
        public void V(TKey key, TValue value)
        {
            this.entries[key] = value;
        }
    }
}
