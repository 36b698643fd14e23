using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Field paths of a select on an array table: R holds the element columns, u the columns of
	/// the enclosing document (P_id, read from its _id). Each path is numbered by its position in
	/// the select.
	/// </summary>
	internal sealed class ArrayTableFields
	{
		public FieldPathNode[] R;

		public FieldPathNode[] u;

		public static ArrayTableFields k(SqlStatement statement)
		{
			ItemList<FieldPathNode> elementColumns = new ItemList<FieldPathNode>();
			ItemList<FieldPathNode> documentColumns = new ItemList<FieldPathNode>();
			SqlCollection<SqlColumn> columns = statement.GetColumns();
			for (int i = 0; i < columns.Size(); i++)
			{
				SqlColumn column = columns.Get(i);
				FieldPathNode path;
				if (StringUtil.wQ("P_id", column.GetColumnName()))
				{
					path = FieldPathNode.e("_id", column.GetAlias(), ",", '.');
					documentColumns.Add(path);
				}
				else
				{
					path = FieldPathNode.e(column.GetColumnName(), column.GetAlias(), ",", '.');
					elementColumns.Add(path);
				}
				path.ColumnIndex = i;
			}
			ArrayTableFields result = new ArrayTableFields();
			result.R = elementColumns.ToArray();
			result.u = documentColumns.ToArray();
			return result;
		}
	}
}
