using System;

namespace SharePointConnector {
    /// <summary>
    /// A class to create a Least Recently Used Cache to hold in memory a limited
    /// amount of values.
    /// </summary>
    internal class LruCache<TKey, TValue>
    {
        /// <summary>
        /// The number of values to cache.
        /// </summary>
        private int capacity;

        /// <summary>
        /// The current list of keys, in order from most recently used to
        /// least recently used.
        /// </summary>
        private ItemList<TKey> keys;

        /// <summary>
        /// The cached values, in the same order as the keys.
        /// </summary>
        private ItemList<TValue> values;

        /// <summary>
        /// Constructs a new LRU Cache with the default value cache size.
        /// </summary>
        public LruCache() : this(20)
        {
        }

        /// <summary>
        /// Constructs a new LRU Cache with the specified cache size.
        /// @param cacheSize The number of values to cache.
        /// </summary>
        public LruCache(int cacheSize)
        {
            // Capacity is only compared for equality with the key count in Put, so a zero or
            // negative size never evicts and the cache grows without bound.
            this.capacity = cacheSize;
            this.keys = new ItemList<TKey>(cacheSize);
            this.values = new ItemList<TValue>(cacheSize);
        }

        /// <summary>
        /// Determine if the key exists in the cache.
        /// @param key 
        /// 
        /// @return  true if the cache contains the key; otherwise, false.
        /// </summary>
        public bool ContainsKey(TKey key)
        {
            // Every method locks on the key list, so the key and value lists are always changed
            // together under one lock.
            lock (this.keys)
            {
                return this.keys.Contains(key);
            }
        }

        /// <summary>
        /// Get the value of the indicated key in the cache.
        /// @param key A key in the cache.
        /// @return The cached value for the indicated cache key.
        /// </summary>
        /// <exception cref="ParseException">Thrown if the key is not in the cache.</exception>
        public TValue Get(TKey key)
        {
            lock (this.keys)
            {
                // Lookup by key equality is a linear scan, so Get and Put cost time in proportion
                // to the number of cached entries.
                int index = this.keys.IndexOf(key);
                if (index < 0)
                {
                    throw new ParseException("LRUCache", "Invalid key.");
                }

                /*
                 * Remove the key from the LRU list and reinsert it first to indicate
                 * that it is the most recently used key.
                 */
                TValue value = this.values.T(index);
                // Both lists must drop and reinsert at the same index, or keys and values fall out
                // of step and later lookups return the wrong value.
                this.keys.J(index);
                this.values.J(index);
                this.keys.s(key, 0);
                this.values.s(value, 0);

                return value;
            }
        }

        /// <summary>
        /// Set a value for a particular cache key.
        /// @param key A cache key.
        /// @param value The cache key's value.
        /// </summary>
        public void Put(TKey key, TValue value)
        {
            lock (this.keys)
            {
                int index = this.keys.IndexOf(key);
                // An existing key is removed first so that reinserting it at the front neither
                // duplicates it nor evicts another entry.
                if (index >=  0)
                {
                    // Remove the existing key from the cache and the LRU list
                    this.keys.J(index);
                    this.values.J(index);
                }
                else if (this.keys.D() == this.capacity)
                {
                    // Remove the least recently used key (and value) from both lists
                    // since the LRU list has reached the size of the cache.
                    this.keys.J(this.keys.D() - 1);
                    this.values.J(this.values.D() - 1);
                }

                // Put the new key and value into the cache and put it in the LRU list.
                this.keys.s(key, 0);
                this.values.s(value, 0);
            }
        }

        /// <summary>
        /// Determine if the key exists in the cache and return the value if the key
        /// exists in the cache.
        /// @param key The cache key.
        /// @param value An array to store the value.
        /// @return    false if the requested key does not exist in the cache.
        ///            Otherwise returns true.
        /// </summary>
        /// <exception cref="ParseException">Thrown if the value array is null or empty.</exception>
        public bool TryGet(TKey key, TValue[] value)
        {
            // The caller passes a one-element array as the output slot, so a missing or empty
            // array is rejected before any lookup.
            if (value == null || value.Length < 1)
            {
                throw new ParseException("LRUCache", "No space to return value.");
            }

            // A common case, where multiple threads are racing into the function together
            if (!this.ContainsKey(key))
            {
                return false;
            }

            lock (this.keys)
            {
                if (!this.ContainsKey(key))
                {
                    return false;
                }
                // Get takes the same lock again, which is allowed because C# monitors are
                // reentrant for the thread that holds them.
                value[0] = this.Get(key);
            }

            return true;
        }

    }
}
