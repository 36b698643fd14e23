using System.Collections.Generic;

namespace dgp220t
{
	/// <summary>
	/// Row sets a connection keeps by name: temporary tables (name#TEMP) filled by INSERT and read
	/// by INSERT ... SELECT, and LastResultInfo, the outcome of the last batch write.
	/// </summary>
	internal sealed class mo
	{
		private readonly Dictionary<string, ItemList<eAG>> sets = new Dictionary<string, ItemList<eAG>>(System.StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Starts the named set anew, empty.
		/// </summary>
		public void j(string name)
		{
			sets[name] = new ItemList<eAG>();
		}

		/// <summary>
		/// Adds a row to the named set, creating it when needed.
		/// </summary>
		public void O(string name, eAG row)
		{
			ItemList<eAG> rows;
			if (!sets.TryGetValue(name, out rows))
			{
				rows = new ItemList<eAG>();
				sets[name] = rows;
			}
			rows.Add(row);
		}

		/// <summary>
		/// The rows of the named set; none when it was never filled.
		/// </summary>
		public eAG[] s(string name)
		{
			ItemList<eAG> rows;
			return sets.TryGetValue(name, out rows) ? rows.ToArray() : new eAG[0];
		}
	}
}
