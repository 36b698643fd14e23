using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Remembers, per table, the rows last written and when.
	/// </summary>
	internal sealed class zW
	{
		private readonly Dictionary<string, KeyValuePair<long, NamedRow[]>> tables = new Dictionary<string, KeyValuePair<long, NamedRow[]>>(StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// The current time in milliseconds since 1970.
		/// </summary>
		public long lZ()
		{
			return (DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond;
		}

		/// <summary>
		/// Records the first count rows as the table's last written rows at the given time.
		/// </summary>
		public void R(SqlTable table, long time, ItemList<NamedRow> rows, int count)
		{
			tables[table.GetFullName()] = new KeyValuePair<long, NamedRow[]>(time, rows.GetRange(0, count).ToArray());
		}

	}
}
