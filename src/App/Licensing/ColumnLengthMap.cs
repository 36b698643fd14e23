using System.Collections.Generic;

namespace App.Licensing
{
	internal class ColumnLengthMap<K, V> : Dictionary<K, V>
	{
		public void Put(K key, V value) {
			this[key] = value;
		}

		/// <summary>
		/// The value under key, or the default of V when there is none.
		/// </summary>
		public V Lookup(K key) {
			V value;
			return TryGetValue(key, out value) ? value : default(V);
		}
	}
}
