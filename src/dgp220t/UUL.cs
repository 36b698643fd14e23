using System;
using System.Globalization;

namespace dgp220t
{
	/// <summary>
	/// Write errors of batch writes: reading them from a reply and recording them as the last
	/// result.
	/// </summary>
	internal static class UUL
	{
		/// <summary>
		/// Reads the write error rows (index, code, errmsg) of a reply.
		/// </summary>
		public static void H(ServerConnection session, IReplyCursor reader, ItemList<NamedRow> errors)
		{
			while (reader.DP())
			{
				if (reader.Dx(0) == null)
				{
					continue;
				}
				NamedRow error = kie.s();
				error.Set(MemoryResultSet.c, Convert.ToString(reader.Dx(0), CultureInfo.InvariantCulture));
				error.Set(MemoryResultSet.w, Convert.ToString(reader.Dx(1), CultureInfo.InvariantCulture));
				error.Set(MemoryResultSet.R, Convert.ToString(reader.Dx(2), CultureInfo.InvariantCulture));
				errors.Add(error);
				session.ih(ErrorFormatter.n("Write error {0} at row {1}: {2}", reader.Dx(1), reader.Dx(0), reader.Dx(2)), 1);
			}
		}

		/// <summary>
		/// Stores LastResultInfo: one row per written record with its error code and message, empty
		/// when it was written.
		/// </summary>
		public static void C(ResultStore store, NamedRow[] records, ItemList<NamedRow> errors)
		{
			store.j("LastResultInfo");
			for (int i = 0; i < records.Length; i++)
			{
				NamedRow row = kie.s();
				row.Set("_id", records[i].Get("_id"));
				foreach (NamedRow error in errors)
				{
					if (error.Get(MemoryResultSet.c) == i.ToString(CultureInfo.InvariantCulture))
					{
						row.Set(MemoryResultSet.w, error.Get(MemoryResultSet.w));
						row.Set(MemoryResultSet.R, error.Get(MemoryResultSet.R));
					}
				}
				store.O("LastResultInfo", row);
			}
		}

		/// <summary>
		/// Fills the per-statement results of a batch: 1 row affected, or the write error of that
		/// statement.
		/// </summary>
		public static void m(int[] counts, Exception[] failures, ItemList<NamedRow> errors)
		{
			for (int i = 0; i < counts.Length; i++)
			{
				counts[i] = 1;
			}
			foreach (NamedRow error in errors ?? new ItemList<NamedRow>())
			{
				int index = int.Parse(error.Get(MemoryResultSet.c), CultureInfo.InvariantCulture);
				counts[index] = 0;
				failures[index] = ErrorFormatter.R(null, "Error code: [{0}] - \"{1}\".", error.Get(MemoryResultSet.w), error.Get(MemoryResultSet.R));
			}
		}
	}
}
