using System.Collections.Generic;

namespace dgp220t
{
	/// <summary>
	/// Row sets a connection keeps by name: temporary tables (name#TEMP) filled by INSERT and read
	/// by INSERT ... SELECT, and LastResultInfo, the outcome of the last batch write.
	/// </summary>
	internal sealed class ResultStore
	{
		private readonly Dictionary<string, ItemList<NamedRow>> sets = new Dictionary<string, ItemList<NamedRow>>(System.StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Starts the named set anew, empty.
		/// </summary>
		public void j(string name)
		{
			sets[name] = new ItemList<NamedRow>();
		}

		/// <summary>
		/// Adds a row to the named set, creating it when needed.
		/// </summary>
		public void O(string name, NamedRow row)
		{
			ItemList<NamedRow> rows;
			if (!sets.TryGetValue(name, out rows))
			{
				rows = new ItemList<NamedRow>();
				sets[name] = rows;
			}
			rows.Add(row);
		}

		/// <summary>
		/// The rows of the named set; none when it was never filled.
		/// </summary>
		public NamedRow[] s(string name)
		{
			ItemList<NamedRow> rows;
			return sets.TryGetValue(name, out rows) ? rows.ToArray() : new NamedRow[0];
		}
	}
}
