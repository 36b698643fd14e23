using System.Collections.Generic;

namespace dgp220t
{
	/// <summary>
	/// Comparer base: wv orders two items and hG gives an item's sort key.
	/// </summary>
	internal abstract class HC<T> : IComparer<T>
	{
		public abstract int wv(T left, T right);

		protected internal abstract string hG(T item);

		public int Compare(T left, T right)
		{
			return wv(left, right);
		}
	}
}
