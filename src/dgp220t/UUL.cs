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
		public static void H(ServerConnection session, Uti reader, ItemList<eAG> errors)
		{
			while (reader.DP())
			{
				if (reader.Dx(0) == null)
				{
					continue;
				}
				eAG error = kie.s();
				error.Mb(UNe.c, Convert.ToString(reader.Dx(0), CultureInfo.InvariantCulture));
				error.Mb(UNe.w, Convert.ToString(reader.Dx(1), CultureInfo.InvariantCulture));
				error.Mb(UNe.R, Convert.ToString(reader.Dx(2), CultureInfo.InvariantCulture));
				errors.Add(error);
				session.ih(ErrorFormatter.n("Write error {0} at row {1}: {2}", reader.Dx(1), reader.Dx(0), reader.Dx(2)), 1);
			}
		}

		/// <summary>
		/// Stores LastResultInfo: one row per written record with its error code and message, empty
		/// when it was written.
		/// </summary>
		public static void C(mo store, eAG[] records, ItemList<eAG> errors)
		{
			store.j("LastResultInfo");
			for (int i = 0; i < records.Length; i++)
			{
				eAG row = kie.s();
				row.Mb("_id", records[i].va("_id"));
				foreach (eAG error in errors)
				{
					if (error.va(UNe.c) == i.ToString(CultureInfo.InvariantCulture))
					{
						row.Mb(UNe.w, error.va(UNe.w));
						row.Mb(UNe.R, error.va(UNe.R));
					}
				}
				store.O("LastResultInfo", row);
			}
		}

		/// <summary>
		/// Fills the per-statement results of a batch: 1 row affected, or the write error of that
		/// statement.
		/// </summary>
		public static void m(int[] counts, Exception[] failures, ItemList<eAG> errors)
		{
			for (int i = 0; i < counts.Length; i++)
			{
				counts[i] = 1;
			}
			foreach (eAG error in errors ?? new ItemList<eAG>())
			{
				int index = int.Parse(error.va(UNe.c), CultureInfo.InvariantCulture);
				counts[index] = 0;
				failures[index] = ErrorFormatter.R(null, "Error code: [{0}] - \"{1}\".", error.va(UNe.w), error.va(UNe.R));
			}
		}
	}
}
