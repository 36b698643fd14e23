using System.Collections.Generic;

namespace dgp220t
{
	/// <summary>
	/// Row table kept in memory.
	/// </summary>
	internal sealed class MemoryRowTable : IRowTable
	{
		private readonly List<object[]> rows = new List<object[]>();

		public int RowCount()
		{
			return rows.Count;
		}

		/// <summary>
		/// Returns the stored array itself, so changing it changes the table's row.
		/// </summary>
		public object[] GetRow(int index)
		{
			return rows[index];
		}

		public void AddRow(object[] row)
		{
			// The row is kept by reference, not copied.
			rows.Add(row);
		}

		public void Clear()
		{
			rows.Clear();
		}
	}
}
