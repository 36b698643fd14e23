using System;
using System.Collections.Generic;

namespace HubSpotConnector {
    /// <summary>
    /// Keyed table: Get returns the value or default when the key is absent; Put sets it.
    /// </summary>
    public class LookupTable<TKey, TValue> {
        private Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

        public bool ContainsKey(TKey key) => items.ContainsKey(key);

        public bool Contains(TKey key) => ContainsKey(key);

        public TValue Get(TKey key) {
            TValue value;
            return items.TryGetValue(key, out value) ? value : default(TValue);
        }

        public void Put(TKey key, TValue value) => items[key] = value;

        /// <summary>The keys, to enumerate either way.</summary>
        public KeyList Keys() => new KeyList(new List<TKey>(items.Keys));

        /// <summary>The number of keys.</summary>
        public int Count() => items.Count;

        /// <summary>An enumerator over the keys.</summary>
        public IKeyEnumerator GetKeyEnumerator() {
            return new KeyList(new List<TKey>(items.Keys));
        }

        public sealed class KeyList : IKeyEnumerator, IEnumerable<TKey> {
            private readonly List<TKey> keys;
            private int next;

            public KeyList(List<TKey> keys) {
                this.keys = keys;
            }

            public bool HasMoreElements() => next < keys.Count;

            public object NextElement() => keys[next++];

            public IEnumerator<TKey> GetEnumerator() => keys.GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
