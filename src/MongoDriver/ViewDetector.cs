using dgp220t;
using EvdeFen.Sql;

namespace MongoDriver
{
	/// <summary>
	/// Tells whether a collection name is a view.
	/// </summary>
	internal static class ViewDetector
	{
		/// <summary>
		/// True when the database lists a view of that name; names match in any case when
		/// ignoreCase is set.
		/// </summary>
		public static bool IsView(IDataConnection connection, bool ignoreCase, string schema, string name)
		{
			foreach (TableInfo view in connection.GetViews(null, schema, null))
			{
				if (ignoreCase ? StringUtil.wQ(view.GetTableName(), name) : view.GetTableName() == name)
				{
					return true;
				}
			}
			return false;
		}
	}
}
