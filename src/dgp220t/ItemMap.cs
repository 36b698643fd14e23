using System.Collections.Generic;

namespace dgp220t
{
	/// <summary>
	/// Key to value map; T gives the default value for a missing key.
	/// </summary>
	internal class ItemMap<K, TValue> : Dictionary<K, TValue>
	{
		public void O(K key, TValue value)
		{
			this[key] = value;
		}

		public TValue T(K key)
		{
			TValue value;
			TryGetValue(key, out value);
			return value;
		}

		public TValue V(K key)
		{
			TValue value;
			if (TryGetValue(key, out value))
			{
				Remove(key);
			}
			return value;
		}
	}
}
