using System.Collections.Generic;
using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Columns of an array table ("orders.items"): P_id (the document's _id, of its type), _index (the
	/// element's 1-based position) and the fields of the elements; an array of plain values gives
	/// one column named after the array.
	/// </summary>
	internal class UNR : SampledColumnReader
	{
		private string path = "";

		private int idType = 2;

		public UNR(ServerConnection session, string catalog) : base(session, catalog)
		{
		}

		protected internal override ColumnInfo[] iy(string database, string table)
		{
			int dot = table.IndexOf(Y.cpx);
			string collection = dot < 0 ? table : table.Substring(0, dot);
			path = dot < 0 ? "" : table.Substring(dot + Y.cpx.Length);
			if (coj == null)
			{
				coj = new UNm(o, database, collection);
			}
			ColumnInfo[] fields = base.iy(database, collection);
			ColumnInfo[] columns = new ColumnInfo[fields.Length + 2];
			columns[0] = Column(0, database, table, "P_id", new int[] { SqlType(idType), idType });
			columns[1] = new ColumnInfo(1, l, database, table, "_index", 11, 0, DataTypeSizes.DisplaySize(11), 0, 0, false, false, false, false, true, true, false, null, null, null);
			for (int i = 0; i < fields.Length; i++)
			{
				ColumnInfo field = fields[i];
				columns[i + 2] = new ColumnInfo(i + 2, l, database, table, field.GetColumnName(), field.GetDataType(), 0, field.GetColumnSize(), field.GetPrecision(), field.GetScale(), false, false, false, true, false, false, false, null, null, null);
			}
			return columns;
		}

		/// <summary>
		/// The elements of the array at the table's path.
		/// </summary>
		protected internal override IEnumerable<BsonNode> Documents(BsonNode document)
		{
			BsonNode id = FieldPathReader.f(document, FieldPathNode.e("_id", "_id", ",", '.'));
			if (id != null)
			{
				idType = id.n;
			}
			BsonNode array = FieldPathReader.f(document, FieldPathNode.e(path, path, ",", Y.cpx[0]));
			for (int i = 0; array != null && array.n == 4 && i < array.ChildCount(); i++)
			{
				BsonNode element = array.R(i);
				if (element.n == 3)
				{
					yield return element;
				}
				else
				{
					BsonNode wrapper = new BsonNode();
					BsonNode value = new BsonNode();
					value.a = array.a;
					value.n = element.n;
					value.Value = element.Value;
					wrapper.AddChild(value);
					yield return wrapper;
				}
			}
		}
	}
}
