using System.Text;
using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Field path tree: a root whose children are the path segments; x marks a segment that ends a
	/// selected column and ColumnIndex is that column's position in the row.
	/// </summary>
	internal sealed class FieldPathNode
	{
		public string Name;

		public int ColumnIndex;

		public string Alias;

		public FieldPathNode Parent;

		public ItemList<FieldPathNode> N = new ItemList<FieldPathNode>();

		public bool x;

		public FieldPathNode I(string name)
		{
			foreach (FieldPathNode child in N)
			{
				if (child.Name == name)
				{
					return child;
				}
			}
			return null;
		}

		/// <summary>
		/// The column number of the selected path with this name, or -1.
		/// </summary>
		public int V(string name)
		{
			foreach (FieldPathNode leaf in R())
			{
				if (leaf.Name == name)
				{
					return leaf.ColumnIndex;
				}
			}
			return -1;
		}

		/// <summary>
		/// The selected segments below this node, in tree order.
		/// </summary>
		public eLd R()
		{
			eLd leaves = new eLd();
			Collect(this, leaves);
			return leaves;
		}

		private static void Collect(FieldPathNode node, eLd leaves)
		{
			if (node.x)
			{
				leaves.Add(node);
			}
			foreach (FieldPathNode child in node.N)
			{
				Collect(child, leaves);
			}
		}

		/// <summary>
		/// Adds the segments of one path below this node, sharing segments already present, and
		/// marks the last one as column <paramref name="index"/>.
		/// </summary>
		private void Append(object[] segments, int index)
		{
			FieldPathNode node = this;
			foreach (object segment in segments)
			{
				string name = segment.ToString();
				FieldPathNode child = node.I(name);
				if (child == null)
				{
					child = new FieldPathNode();
					child.Name = name;
					child.Parent = node;
					node.N.Add(child);
				}
				node = child;
			}
			node.x = true;
			node.ColumnIndex = index;
		}

		/// <summary>
		/// One tree holding every comma-separated path; empty entries keep their position.
		/// </summary>
		public static FieldPathNode g(string paths, string aliases)
		{
			FieldPathNode root = new FieldPathNode();
			string[] names = StringUtil.ua(paths, true, ",");
			for (int i = 0; i < names.Length; i++)
			{
				if (names[i].Length > 0)
				{
					root.Append(StringUtil.ul(names[i], '.', false), i);
				}
			}
			return root;
		}

		/// <summary>
		/// One tree holding the columns' names split at the delimiter, numbered by position.
		/// </summary>
		public static FieldPathNode m(SqlCollection<SqlColumn> columns, char delimiter)
		{
			FieldPathNode root = new FieldPathNode();
			for (int i = 0; i < columns.Size(); i++)
			{
				root.Append(StringUtil.ul(columns.Get(i).GetColumnName(), delimiter, false), i);
			}
			return root;
		}

		/// <summary>
		/// One tree per comma-separated path, each numbered by its position.
		/// </summary>
		public static FieldPathNode[] k(string paths, string aliases)
		{
			string[] names = StringUtil.ua(paths, true, ",");
			string[] alias = StringUtil.ua(aliases, true, ",");
			FieldPathNode[] result = new FieldPathNode[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				result[i] = e(names[i], i < alias.Length ? alias[i] : names[i], ",", '.');
				result[i].ColumnIndex = i;
			}
			return result;
		}

		/// <summary>
		/// The tree of one column name split at the delimiter.
		/// </summary>
		public static FieldPathNode e(string name, string alias, string separator, char delimiter)
		{
			FieldPathNode root = new FieldPathNode();
			root.Name = name;
			root.Alias = alias;
			if (!StringUtil.pv(name))
			{
				root.Append(StringUtil.ul(name, delimiter, false), 0);
			}
			return root;
		}

		/// <summary>
		/// The column's segments joined with the separator.
		/// </summary>
		public static string B(FieldPathNode path, string separator)
		{
			StringBuilder text = new StringBuilder();
			FieldPathNode node = path.N.Count > 0 ? path.N[0] : null;
			while (node != null)
			{
				if (text.Length > 0)
				{
					text.Append(separator);
				}
				text.Append(node.Name);
				node = node.N.Count > 0 ? node.N[0] : null;
			}
			return text.ToString();
		}
	}
}
