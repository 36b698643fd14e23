using System;
using System.Collections.Generic;

namespace SharePointConnector {
  /// <summary>
  /// Walks the items of an ItemList (or any sequence) once.
  /// </summary>
  internal class ItemEnumerator<T> : IDisposable {
    private readonly IEnumerator<T> inner;

    public ItemEnumerator(IEnumerable<T> items) { inner = items.GetEnumerator(); }

    public bool MoveNext() { return inner.MoveNext(); }
    public T Current { get { return inner.Current; } }
    public void Dispose() { inner.Dispose(); }
  }
}
