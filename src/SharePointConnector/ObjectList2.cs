using System.Collections.Generic;

namespace SharePointConnector
{
    /// <summary>
    /// An untyped list of the stream parsers (group paths, wildcard paths, sibling names and counts).
    /// </summary>
    internal class ObjectList2
    {
        private readonly List<object> items = new List<object>();

        public void Add(object item) { items.Add(item); }
        /// <summary>The item at index.</summary>
        public object D(int index) { return items[index]; }
        public object this[int index] { get { return items[index]; } set { items[index] = value; } }
        /// <summary>The number of items.</summary>
        public int D() { return items.Count; }
        public bool Contains(object item) { return items.Contains(item); }
        public int IndexOf(object item) { return items.IndexOf(item); }
    }
}
