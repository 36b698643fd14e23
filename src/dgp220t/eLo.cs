using System;
using System.Collections.Generic;

namespace dgp220t
{
	/// <summary>
	/// Forward enumerator over a list's items.
	/// </summary>
	internal sealed class eLo<T> : IDisposable
	{
		private IEnumerator<T> items;

		public eLo(IEnumerator<T> items)
		{
			this.items = items;
		}

		public T Current;

		public bool MoveNext()
		{
			bool moved = items.MoveNext();
			// Once the items run out, Current falls back to the default value, so no stale item
			// stays readable.
			Current = moved ? items.Current : default(T);
			return moved;
		}

		public T get_Current()
		{
			return Current;
		}

		public void Dispose()
		{
			// Disposing this also disposes the wrapped enumerator.
			items.Dispose();
		}
	}
}
