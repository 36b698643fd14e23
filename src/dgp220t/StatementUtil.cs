using System;
using System.Threading;
using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Statement tests and naming helpers of the handlers.
	/// </summary>
	internal static class StatementUtil
	{
		/// <summary>Aggregate functions.</summary>
		public static readonly string[] E = { "COUNT", "COUNT_DISTINCT", "COUNT_BIG", "SUM", "MIN", "MAX", "AVG" };

		/// <summary>The function that selects whole documents.</summary>
		public static readonly string[] cqy = { "DOCUMENT" };

		private static int counter = new Random().Next();

		private static readonly byte[] machine = Guid.NewGuid().ToByteArray();

		/// <summary>
		/// True when a selected column is a function with one of the names.
		/// </summary>
		public static bool R(SqlQueryStatement query, string[] names)
		{
			foreach (SqlColumn column in query.GetColumns())
			{
				if (column is SqlFormulaColumn && Array.Exists(names, name => StringUtil.wQ(name, column.GetColumnName())))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// True when every selected column is a plain field.
		/// </summary>
		public static bool f(SqlQueryStatement query)
		{
			foreach (SqlColumn column in query.GetColumns())
			{
				if (!(column is SqlGeneralColumn))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// The database of a table: its schema, else the default database.
		/// </summary>
		public static string T(SqlTable table, EngineSettings settings)
		{
			return table == null || StringUtil.pv(table.GetSchema()) ? settings.u : table.GetSchema();
		}

		/// <summary>
		/// A new object id: seconds since 1970, five random machine bytes and a 3-byte counter.
		/// </summary>
		public static string U()
		{
			int seconds = (int)((DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerSecond);
			int count = Interlocked.Increment(ref counter);
			byte[] id = new byte[12];
			id[0] = (byte)(seconds >> 24);
			id[1] = (byte)(seconds >> 16);
			id[2] = (byte)(seconds >> 8);
			id[3] = (byte)seconds;
			Array.Copy(machine, 0, id, 4, 5);
			id[9] = (byte)(count >> 16);
			id[10] = (byte)(count >> 8);
			id[11] = (byte)count;
			return BitConverter.ToString(id).Replace("-", "").ToLowerInvariant();
		}
	}
}
