using System;
using System.Collections;
using System.Collections.Generic;

namespace SharePointConnector {
  /// <summary>
  /// An untyped, ordered list that also serves as a stack (push on y, look at the top with w).
  /// </summary>
  internal class MessageList : IEnumerable {
    private readonly List<object> items;

    public MessageList() { items = new List<object>(); }
    public MessageList(int capacity) { items = new List<object>(Math.Max(capacity, 0)); }

    /// <summary>A copy of another list.</summary>
    public MessageList(MessageList other) { items = other == null ? new List<object>() : new List<object>(other.items); }

    public void Add(object item) { items.Add(item); }
    /// <summary>Pushes an item on the end.</summary>
    public void y(object item) { items.Add(item); }
    /// <summary>Inserts an item at index.</summary>
    public void D(object item, int index) { items.Insert(index, item); }
    /// <summary>Sets slot index to value, growing the list with null slots as needed.</summary>
    public void o(object value, int index) {
      while (items.Count <= index) items.Add(null);
      items[index] = value;
    }
    public void y(int index, object value) { o(value, index); }
    public object o(int index) { return items[index]; }
    /// <summary>Sets the number of items: truncates, or pads with null.</summary>
    public void D(int size) {
      if (items.Count > size) items.RemoveRange(size, items.Count - size);
      while (items.Count < size) items.Add(null);
    }
    /// <summary>Appends every item of another list.</summary>
    public void f(MessageList other) { items.AddRange(other.items); }

    public object this[int index] { get { return items[index]; } set { items[index] = value; } }
    public object T(int index) { return items[index]; }
    public object Get(int index) { return items[index]; }
    /// <summary>The last item (the top of the stack).</summary>
    public object w() { return items[items.Count - 1]; }

    public int o() { return items.Count; }
    public int Size() { return items.Count; }
    public int Count { get { return items.Count; } }

    /// <summary>Removes the item at index.</summary>
    public void h(int index) { items.RemoveAt(index); }
    public void RemoveAt(int index) { items.RemoveAt(index); }
    public bool Remove(object item) { return items.Remove(item); }
    public bool Contains(object item) { return items.Contains(item); }
    public void Clear() { items.Clear(); }
    /// <summary>True when the list is empty (its callers write a part only when !v()).</summary>
    public bool v() { return items.Count == 0; }

    public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
  }
}
