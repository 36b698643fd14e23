using System.Collections.Generic;

namespace dgp220t
{
	/// <summary>
	/// Row table kept in memory.
	/// </summary>
	internal sealed class Ukt : UtW
	{
		private readonly List<object[]> rows = new List<object[]>();

		public int Do()
		{
			return rows.Count;
		}

		public object[] Du(int index)
		{
			return rows[index];
		}

		public void Dr(object[] row)
		{
			rows.Add(row);
		}

		public void Dx()
		{
			rows.Clear();
		}
	}
}
