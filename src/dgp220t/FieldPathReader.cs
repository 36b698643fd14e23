namespace dgp220t
{
	/// <summary>
	/// Finds values in node trees by field path and copies them into rows.
	/// </summary>
	internal static class FieldPathReader
	{
		/// <summary>
		/// The node the path names below the node, the node itself for "$ROOT", or null; an empty
		/// path names nothing.
		/// </summary>
		public static BsonNode f(BsonNode node, FieldPathNode path)
		{
			if (path.N.Count == 0)
			{
				return "$ROOT" == path.Name ? node : null;
			}
			FieldPathNode segment = path.N.Count > 0 ? path.N[0] : null;
			while (segment != null && node != null)
			{
				BsonNode found = null;
				for (int i = 0; i < node.ChildCount() && found == null; i++)
				{
					if (node.R(i).a == segment.Name)
					{
						found = node.R(i);
					}
				}
				node = found;
				segment = segment.N.Count > 0 ? segment.N[0] : null;
			}
			return node;
		}

		/// <summary>
		/// Puts the value the column names into row[column.ColumnIndex]: a scalar as it is, a document or
		/// array as JSON text.
		/// </summary>
		public static void R(object[] row, BsonNode node, FieldPathNode column, bool extended, string dateFormat, kqi zone)
		{
			BsonNode value = f(node, column);
			if (value == null)
			{
				return;
			}
			if (value.n == 3 || value.n == 4)
			{
				TextBuffer json = new TextBuffer();
				Write(json, value, new JsonValueWriter(extended, dateFormat, zone));
				row[column.ColumnIndex] = json.ToString();
			}
			else
			{
				row[column.ColumnIndex] = value.Value;
			}
		}

		private static void Write(TextBuffer json, BsonNode node, JsonValueWriter formatter)
		{
			if (node.n != 3 && node.n != 4)
			{
				formatter.Y(json, node.n, 0, node.Value, true);
				return;
			}
			json.Append(node.n == 3 ? "{" : "[");
			for (int i = 0; i < node.ChildCount(); i++)
			{
				if (i > 0)
				{
					json.Append(", ");
				}
				if (node.n == 3)
				{
					json.Append(StringUtil.wv(node.R(i).a, true)).Append(": ");
				}
				Write(json, node.R(i), formatter);
			}
			json.Append(node.n == 3 ? "}" : "]");
		}
	}
}
