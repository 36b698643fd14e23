using System.Collections.Generic;

namespace dgp220t
{
	/// <summary>
	/// Stack; Y and d give null (default) when it is empty.
	/// </summary>
	internal sealed class epk<T>
	{
		private readonly List<T> items = new List<T>();

		public void p(T item)
		{
			items.Add(item);
		}

		public T Y()
		{
			return items.Count == 0 ? default(T) : items[items.Count - 1];
		}

		public int O()
		{
			return items.Count;
		}

		/// <summary>
		/// The item at a position counted from the bottom.
		/// </summary>
		public T A(int index)
		{
			return items[index];
		}

		public T d()
		{
			T top = Y();
			if (items.Count > 0)
			{
				items.RemoveAt(items.Count - 1);
			}
			return top;
		}
	}
}
