using System.Collections.Generic;

namespace App.Licensing
{
	/// <summary>
	/// A List whose Size() returns the element count, the same as Count.
	/// </summary>
	internal class ColumnList<T> : List<T>
	{
		public int Size() {
			return Count;
		}
	}
}
