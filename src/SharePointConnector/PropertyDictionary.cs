using System;
using System.Collections;
using System.Collections.Generic;

namespace SharePointConnector {
  /// <summary>
  /// An untyped name/value map that keeps its keys in insertion order.
  /// </summary>
  internal class PropertyDictionary : IEnumerable {
    /// <summary>
    /// map holds the values and order holds each key once, in the order it was first put. Put,
    /// Remove and Clear keep the two in step, so order.Count equals map.Count.
    /// </summary>
    private readonly Dictionary<object, object> map = new Dictionary<object, object>();
    private readonly List<object> order = new List<object>();

    public PropertyDictionary() { }
    public PropertyDictionary(int capacity) { }
    /// <summary>
    /// A null source yields an empty dictionary.
    /// </summary>
    public PropertyDictionary(PropertyDictionary source) { if (source != null) PutAll(source); }

    public void Put(object key, object value) {
      // Only a key not yet present is appended, so overwriting a value keeps the key's first
      // position. A null key reaches Dictionary, which throws ArgumentNullException.
      if (!map.ContainsKey(key)) order.Add(key);
      map[key] = value;
    }
    public void Set(object key, object value) { Put(key, value); }
    public void J(object key, object value) { Put(key, value); }
    public void Add(object key, object value) { Put(key, value); }
    /// <summary>
    /// Copies in the other dictionary's key order. Keys already here keep their position and take
    /// the new value.
    /// </summary>
    public void PutAll(PropertyDictionary other) { foreach (object k in other.order) Put(k, other.map[k]); }

    /// <summary>
    /// Null and absent keys both give null, so a stored null value cannot be told apart from a
    /// missing key.
    /// </summary>
    public object Get(object key) { object v; return key != null && map.TryGetValue(key, out v) ? v : null; }
    public bool ContainsKey(object key) { return key != null && map.ContainsKey(key); }
    public bool Contains(object key) { return ContainsKey(key); }
    public object Remove(object key) {
      object v = Get(key);
      if (map.Remove(key)) order.Remove(key);
      return v;
    }
    public void Clear() { map.Clear(); order.Clear(); }

    public int D() { return map.Count; }
    public int Size() { return map.Count; }
    public int Count { get { return map.Count; } }

    /// <summary>Iterates the keys in insertion order.</summary>
    public IDataValueProvider GetKeys() { return new Cursor(order.ToArray()); }
    /// <summary>The values, in the order their keys were first put.</summary>
    public object[] L() { object[] v = new object[order.Count]; for (int i = 0; i < v.Length; i++) v[i] = map[order[i]]; return v; }
    /// <summary>
    /// Shallow copy: keys and values are shared, and only the two containers are new.
    /// </summary>
    public PropertyDictionary Clone() { return new PropertyDictionary(this); }
    /// <summary>
    /// Enumerates the live key list, so adding or removing a key inside a foreach makes List's
    /// enumerator throw InvalidOperationException.
    /// </summary>
    public IEnumerator GetEnumerator() { return order.GetEnumerator(); }

    private sealed class Cursor : IDataValueProvider {
      private readonly object[] values;
      private int next;
      /// <summary>
      /// Works on the array GetKeys took, so later changes to the dictionary do not affect an open
      /// cursor.
      /// </summary>
      public Cursor(object[] values) { this.values = values; }
      public bool HasValue() { return next < values.Length; }
      public object GetValue() { return values[next++]; }
    }
  }
}
