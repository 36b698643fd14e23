/*
 * Generic wrapper over a Dictionary that offers only key lookup and store, and Store overwrites
 * any existing value for the same key.
 */
namespace SharePointConnector {
	using System.Collections.Generic;


	internal class SimpleMap<TKey, TValue> {
		private Dictionary<TKey, TValue> entries;

		public SimpleMap() {
			entries = new Dictionary<TKey, TValue>();
		}

		public bool Contains(TKey key) {
			return entries.ContainsKey(key);
		}

		public void Store(TKey key, TValue value) {
			entries[key] = value;
		}
	}
}
