using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// A table read from an array inside a collection: "orders.items" is the items array of the
	/// orders collection. s is the collection, ArrayPath the array's field path.
	/// </summary>
	internal sealed class ArrayTable
	{
		public string s;

		public FieldPathNode ArrayPath;

		private string path;

		private bool arrayOfArrays;

		/// <summary>
		/// Splits the table name at its first dot into collection and array path.
		/// </summary>
		public static ArrayTable Parse(SqlTable table)
		{
			ArrayTable result = new ArrayTable();
			string name = table.GetName();
			int dot = name.IndexOf('.');
			result.s = dot < 0 ? name : name.Substring(0, dot);
			result.path = dot < 0 ? "" : name.Substring(dot + 1);
			result.ArrayPath = FieldPathNode.g(result.path, result.path);
			return result;
		}

		/// <summary>
		/// The array table behind a table of the connection, or null for a plain collection. A
		/// table whose listing marks it as an array of arrays reads its elements as rows too.
		/// </summary>
		public static ArrayTable R(SqlTable table, IDataConnection connection)
		{
			if (table == null || table.GetName() == null || table.GetName().IndexOf('.') < 0)
			{
				return null;
			}
			ArrayTable result = Parse(table);
			TableInfo[] tables = connection == null ? new TableInfo[0] : connection.GetTables(null, table.GetSchema(), table.GetName());
			foreach (TableInfo info in tables)
			{
				if (StringUtil.wQ(info.GetTableName(), table.GetName()) && "____RELATIONAL_DATAMODEL_ARRAY_OF_ARRAY" == info.GetExtraInfo("____INTERNAL_TYPE"))
				{
					result.arrayOfArrays = true;
				}
			}
			return result;
		}

		public bool IsArrayOfArrays()
		{
			return arrayOfArrays;
		}

		/// <summary>
		/// The field a find of the array's rows asks for: the array itself.
		/// </summary>
		public string L()
		{
			return path;
		}

		public string f()
		{
			return path;
		}
	}
}
