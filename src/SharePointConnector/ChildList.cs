/*
 * Holds an ordered, growable list of CompositeElement children, with count, append, indexed read
 * and indexed replace. Indices are not range-checked here, so an out-of-range index fails in the
 * underlying List.
 */
using System.Runtime.CompilerServices;
using System.Collections;

namespace SharePointConnector{
	internal class ChildList : PgpKeyComponent {
		private System.Collections.Generic.IList<CompositeElement> items = new System.Collections.Generic.List<CompositeElement>();

		public ChildList() { }

		public void Clear() {
			this.items.Clear();
		}
		public int GetCount() {
			return this.items.Count;
		}
		public void Add(CompositeElement a) {
			this.items.Add(a);
		}
		public CompositeElement GetAt(int a) {
			return this.items [a];
		}
		public void SetAt(CompositeElement a, int b) {
			this.items [b] = a;
		}
	}
}
