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
				error.Set(UNe.c, Convert.ToString(reader.Dx(0), CultureInfo.InvariantCulture));
				error.Set(UNe.w, Convert.ToString(reader.Dx(1), CultureInfo.InvariantCulture));
				error.Set(UNe.R, Convert.ToString(reader.Dx(2), CultureInfo.InvariantCulture));
				errors.Add(error);
				session.ih(ErrorFormatter.n("Write error {0} at row {1}: {2}", reader.Dx(1), reader.Dx(0), reader.Dx(2)), 1);
			}
		}

		/// <summary>
		/// Stores LastResultInfo: one row per written record with its error code and message, empty
		/// when it was written.
		/// </summary>
		public static void C(mo store, NamedRow[] records, ItemList<NamedRow> errors)
		{
			store.j("LastResultInfo");
			for (int i = 0; i < records.Length; i++)
			{
				NamedRow row = kie.s();
				row.Set("_id", records[i].Get("_id"));
				foreach (NamedRow error in errors)
				{
					if (error.Get(UNe.c) == i.ToString(CultureInfo.InvariantCulture))
					{
						row.Set(UNe.w, error.Get(UNe.w));
						row.Set(UNe.R, error.Get(UNe.R));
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
				int index = int.Parse(error.Get(UNe.c), CultureInfo.InvariantCulture);
				counts[index] = 0;
				failures[index] = ErrorFormatter.R(null, "Error code: [{0}] - \"{1}\".", error.Get(UNe.w), error.Get(UNe.R));
			}
		}
	}
}
