using System;
using System.Globalization;

namespace dgp220t
{
	/// <summary>
	/// Puts a value into a node tree at a field path, creating the documents on the way and
	/// replacing a value already there.
	/// </summary>
	internal static class FieldPathWriter
	{
		public static void R(FieldPathNode path, BsonNode document, int type, object value)
		{
			BsonNode node = document;
			FieldPathNode segment = path.N.Count > 0 ? path.N[0] : null;
			while (segment != null)
			{
				BsonNode child = null;
				for (int i = 0; i < node.ChildCount(); i++)
				{
					if (node.R(i).a == segment.Name)
					{
						child = node.R(i);
					}
				}
				bool last = segment.N.Count == 0;
				if (child == null)
				{
					child = new BsonNode();
					child.a = segment.Name;
					node.AddChild(child);
				}
				if (last)
				{
					child.g();
					child.n = type;
					child.Value = value;
					object[] items = value as object[];
					for (int i = 0; items != null && i < items.Length; i++)
					{
						BsonNode item = new BsonNode();
						item.a = i.ToString(CultureInfo.InvariantCulture);
						item.n = 2;
						item.Value = items[i];
						child.AddChild(item);
					}
				}
				else if (child.n != 3 && child.n != 4)
				{
					child.n = 3;
					child.Value = null;
				}
				node = child;
				segment = last ? null : segment.N[0];
			}
		}
	}
}
