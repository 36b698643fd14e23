using System.Collections.Generic;
using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Infers a collection's columns from sampled documents: nested documents are flattened into
	/// columns named by their path, arrays become one text column, and a field whose values have
	/// different types takes the widest, or text when they can't be joined.
	/// </summary>
	internal class SampledColumnReader : ColumnReader
	{
		public SampledColumnReader(ServerConnection session, string catalog) : base(session, catalog)
		{
		}

		protected internal override ColumnInfo[] iy(string database, string table)
		{
			IDocumentSource source = coj ?? new UNm(o, database, table);
			List<string> names = new List<string>();
			Dictionary<string, int[]> types = new Dictionary<string, int[]>();
			while (source.MoveNext())
			{
				Collect(Documents(source.Current()), names, types);
			}
			ColumnInfo[] columns = new ColumnInfo[names.Count];
			for (int i = 0; i < columns.Length; i++)
			{
				columns[i] = Column(i, database, table, names[i], types[names[i]]);
			}
			return columns;
		}

		/// <summary>
		/// The table's columns that the statement selects, in its order; a wildcard selects them
		/// all.
		/// </summary>
		protected internal override ColumnInfo[] iE(string database, object query)
		{
			SqlStatement statement = (SqlStatement)query;
			ColumnInfo[] all = iy(database, statement.GetTableName());
			List<ColumnInfo> selected = new List<ColumnInfo>();
			foreach (SqlColumn column in statement.GetColumns())
			{
				if (column is SqlWildcardColumn)
				{
					selected.AddRange(all);
					continue;
				}
				ColumnInfo found = null;
				foreach (ColumnInfo info in all)
				{
					if (StringUtil.wQ(info.GetColumnName(), column.GetColumnName()))
					{
						found = info;
					}
				}
				selected.Add(found ?? new ColumnInfo(selected.Count, l, database, statement.GetTableName(), column.GetColumnName(), 16, 0, DataTypeSizes.DisplaySize(16), 0, 0, false, false, false, true, false, false, false, null, null, null));
			}
			return selected.ToArray();
		}

		/// <summary>
		/// The documents whose fields are columns: the document itself here; array readers give
		/// the array's elements.
		/// </summary>
		protected internal virtual IEnumerable<BsonNode> Documents(BsonNode document)
		{
			yield return document;
		}

		private void Collect(IEnumerable<BsonNode> documents, List<string> names, Dictionary<string, int[]> types)
		{
			foreach (BsonNode document in documents)
			{
				Collect(document, "", names, types);
			}
		}

		private void Collect(BsonNode node, string prefix, List<string> names, Dictionary<string, int[]> types)
		{
			for (int i = 0; i < node.ChildCount(); i++)
			{
				BsonNode field = node.R(i);
				string name = prefix + field.a;
				if (field.n == 3 && field.ChildCount() > 0)
				{
					Collect(field, name + Y.cpx, names, types);
					continue;
				}
				int[] type;
				if (!types.TryGetValue(name, out type))
				{
					type = new int[] { 0, field.n };
					names.Add(name);
					types[name] = type;
				}
				type[0] = Join(type[0], SqlType(field.n), Y.cqo);
				if (field.n != 10)
				{
					type[1] = field.n;
				}
			}
		}

		protected internal static int SqlType(int bsonType)
		{
			switch (bsonType)
			{
			case 1: return 8;
			case 8: return 3;
			case 9: return 6;
			case 10: return 0;
			case 16: return 11;
			case 18: return 12;
			case 19: return 7;
			default: return 16;
			}
		}

		/// <summary>
		/// The type of a column seen with both types: integers widen to longs and doubles; other
		/// mixes become text. With SINGLE the first type seen is kept.
		/// </summary>
		private static int Join(int known, int seen, TypeDetectionScheme mode)
		{
			if (known == 0 || known == seen)
			{
				return seen == 0 ? known : seen;
			}
			if (seen == 0 || mode == TypeDetectionScheme.SINGLE)
			{
				return known;
			}
			bool numbers = (known == 11 || known == 12 || known == 8) && (seen == 11 || seen == 12 || seen == 8);
			if (numbers)
			{
				return known == 8 || seen == 8 ? 8 : 12;
			}
			return 16;
		}

		protected internal ColumnInfo Column(int index, string database, string table, string name, int[] type)
		{
			int dataType = type[0] == 0 ? 16 : type[0];
			ItemList<string> extra = new ItemList<string>();
			extra.Add("__SOURCE_BSON_TYPE_NAME");
			extra.Add("bson:" + BsonName(type[1]));
			bool key = name == "_id";
			return new ColumnInfo(index, l, database, table, name, dataType, 0, DataTypeSizes.DisplaySize(dataType), dataType == 7 ? 38 : 0, dataType == 7 ? 10 : 0, false, false, false, !key, false, key, false, null, null, extra);
		}

		private static string BsonName(int bsonType)
		{
			switch (bsonType)
			{
			case 1: return "Double";
			case 2: return "String";
			case 3: return "Document";
			case 4: return "Array";
			case 5: return "Binary";
			case 7: return "ObjectId";
			case 8: return "Boolean";
			case 9: return "Date";
			case 16: return "Int32";
			case 17: return "Timestamp";
			case 18: return "Int64";
			case 19: return "Decimal128";
			default: return "Null";
			}
		}
	}
}
