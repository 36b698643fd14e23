using System;
using System.Collections.Generic;

namespace dgp220t
{
	/// <summary>
	/// Ordered item list.
	/// </summary>
	internal class ItemList<T> : List<T>
	{
		/// <summary>
		/// An index outside 0..Count-1 throws ArgumentOutOfRangeException, as the indexer does.
		/// </summary>
		public T lb(int index)
		{
			return this[index];
		}

		public int Mx()
		{
			return Count;
		}

		public void R(IEnumerable<T> items)
		{
			AddRange(items);
		}

		public T[] W(Type type)
		{
			return ToArray();
		}

		public eLo<T> f()
		{
			return new eLo<T>(GetEnumerator());
		}
	}
}
