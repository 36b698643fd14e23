using System.Collections.Generic;

namespace dgp220t
{
	/// <summary>
	/// Comparer base: CompareItems orders two items and SortKey gives an item's sort key.
	/// </summary>
	internal abstract class KeyedComparer<T> : IComparer<T>
	{
		public abstract int CompareItems(T left, T right);

		protected internal abstract string SortKey(T item);

		public int Compare(T left, T right)
		{
			return CompareItems(left, right);
		}
	}
}
