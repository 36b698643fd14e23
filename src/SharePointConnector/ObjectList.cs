using System;
using System.Collections;
using System.Collections.Generic;

namespace SharePointConnector {
  /// <summary>
  /// An untyped list addressed by index; D(n) sizes it, f(i, v) sets a slot.
  /// </summary>
  internal class ObjectList : IEnumerable {
    private readonly List<object> items;

    public ObjectList() { items = new List<object>(); }
    public ObjectList(int capacity) { items = new List<object>(Math.Max(capacity, 0)); }

    public void Add(object item) { items.Add(item); }
    public object T(int index) { return items[index]; }
    public void f(int index, object value) {
      while (items.Count <= index) items.Add(null);
      items[index] = value;
    }
    /// <summary>Sets the number of slots, filling new ones with null.</summary>
    public void D(int size) {
      if (items.Count > size) items.RemoveRange(size, items.Count - size);
      while (items.Count < size) items.Add(null);
    }
    public int o() { return items.Count; }
    public int Count { get { return items.Count; } }
    public void Clear() { items.Clear(); }
    /// <summary>True when the list is empty (its callers write a part only when !v()).</summary>
    public bool v() { return items.Count == 0; }
    public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
  }
}
