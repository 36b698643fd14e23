using dgp220t;
using EvdeFen.Sql;

namespace MongoDriver
{
	/// <summary>
	/// Finds one table of the connection by name.
	/// </summary>
	internal static class TableInfoLookup
	{
		/// <summary>
		/// The table of that name, or null; views are looked at too when asked, and names match in
		/// any case unless caseSensitive is set.
		/// </summary>
		public static TableInfo GetTableInfo(IDataConnection connection, string catalog, string schema, string table, bool views, bool caseSensitive)
		{
			TableInfo[] tables = connection.GetTables(catalog, schema, null);
			if (views)
			{
				tables = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(tables, connection.GetViews(catalog, schema, null)));
			}
			foreach (TableInfo info in tables)
			{
				if (caseSensitive ? info.GetTableName() == table : StringUtil.wQ(info.GetTableName(), table))
				{
					return info;
				}
			}
			return null;
		}
	}
}
