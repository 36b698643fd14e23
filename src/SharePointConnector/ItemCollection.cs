using System.Collections.Generic;

namespace SharePointConnector {
  /// <summary>
  /// A typed stack (the tokenizer keeps its open tags in one): K pushes, y pops, f empties it.
  /// </summary>
  internal class ItemCollection<T> {
    private readonly List<T> items = new List<T>();

    /// <summary>Empties the stack.</summary>
    public void f() { items.Clear(); }
    /// <summary>Pushes an item.</summary>
    public void K(T item) { items.Add(item); }
    /// <summary>Pops the top item; default(T) when the stack is empty.</summary>
    public T y() {
      if (items.Count == 0) return default(T);
      T top = items[items.Count - 1];
      items.RemoveAt(items.Count - 1);
      return top;
    }
  }
}
