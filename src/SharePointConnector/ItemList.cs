using System;
using System.Collections;
using System.Collections.Generic;

namespace SharePointConnector {
  /// <summary>
  /// An ordered, index-addressed list (also called ItemList2 by some callers).
  /// </summary>
  internal class ItemList<TItem> : IEnumerable<TItem> {
    protected readonly List<TItem> items;

    public ItemList() { items = new List<TItem>(); }
    /// <summary>
    /// A negative capacity becomes 0, so it gives an empty list instead of the exception
    /// List&lt;TItem&gt; would throw.
    /// </summary>
    public ItemList(int capacity) { items = new List<TItem>(Math.Max(capacity, 0)); }
    /// <summary>
    /// The source is copied, so later changes to it are not seen here.
    /// </summary>
    public ItemList(IEnumerable<TItem> source) { items = new List<TItem>(source); }

    /// <summary>Wraps a list; the ItemList works on the same items.</summary>
    public static implicit operator ItemList<TItem>(List<TItem> list) { return new ItemList<TItem>(list, true); }
    private ItemList(List<TItem> list, bool share) { items = list; }

    /// <summary>
    /// Virtual, and AddAll, L and f(other) all go through it, so an override sees every added item.
    /// </summary>
    public virtual void Add(TItem item) { items.Add(item); }
    public void AddAll(IEnumerable<TItem> source) { foreach (TItem item in source) Add(item); }
    public void L(IEnumerable<TItem> source) { AddAll(source); }
    public void Insert(int index, TItem item) { items.Insert(index, item); }
    public void s(TItem item, int index) { Insert(index, item); }

    public TItem this[int index] { get { return items[index]; } set { items[index] = value; } }
    public TItem Get(int index) { return items[index]; }
    public TItem o(int index) { return items[index]; }
    public TItem T(int index) { return items[index]; }
    /// <summary>Replaces the item at index.</summary>
    public void f(int index, TItem item) { items[index] = item; }
    public void Set(int index, TItem item) { items[index] = item; }
    /// <summary>Sets the item at index, growing the list with default items as needed.</summary>
    public void y(int index, TItem item) {
      while (items.Count <= index) items.Add(default(TItem));
      items[index] = item;
    }
    public TItem[] f() { return items.ToArray(); }

    public int Count { get { return items.Count; } }
    public int D() { return items.Count; }
    public int Size() { return items.Count; }
    public int GetCount() { return items.Count; }

    public int IndexOf(TItem item) { return items.IndexOf(item); }
    public bool Contains(TItem item) { return items.Contains(item); }
    public bool Remove(TItem item) { return items.Remove(item); }
    public void RemoveAt(int index) { items.RemoveAt(index); }
    public void h(int index) { items.RemoveAt(index); }
    /// <summary>Removes the item at a position and returns it.</summary>
    public TItem J(int index) { TItem item = items[index]; items.RemoveAt(index); return item; }
    /// <summary>
    /// other must not be this list, because adding to a List&lt;TItem&gt; while enumerating it
    /// throws InvalidOperationException.
    /// </summary>
    public void f(ItemList<TItem> other) { AddAll(other); }
    public void Clear() { items.Clear(); }

    /// <summary>Copies the items into an array of the given element type.</summary>
    public TItem[] q(Type elementType) {
      // The cast on return works only when elementType is TItem or, for reference types, derives
      // from it. SetValue throws for an item that is not an elementType.
      Array result = Array.CreateInstance(elementType, items.Count);
      for (int i = 0; i < items.Count; i++) result.SetValue(items[i], i);
      return (TItem[])result;
    }
    public TItem[] ToArray() { return items.ToArray(); }

    public ItemEnumerator<TItem> v() { return new ItemEnumerator<TItem>(items); }
    public ItemEnumerator<TItem> GetItemEnumerator() { return new ItemEnumerator<TItem>(items); }
    public ItemEnumerator<TItem> Iterate() { return new ItemEnumerator<TItem>(items); }
    public IEnumerable<TItem> Enumerate() { return items; }
    public IEnumerator<TItem> GetEnumerator() { return items.GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
  }
}
