/*
 * Turns each top-level reply document into rows, one row per element of the array found at
 * arrayPath. Bytes arrive through hM and go to a BsonTreeReader that calls back into this object.
 * When DM sees a null name, it takes the parser's newest document and fills the shared rowValues
 * with the parent columns through C. It then hands each array element to r, which builds one row
 * and adds it to the sink. Documents without the array add no rows, and each document is removed
 * from the parser once handled.
 */
using System;
using System.Collections.Generic;
using System.Data.CData.MongoDB;
namespace dgp220t
{
	using Dialect = EvdeFen.Sql.Dialect;
	using SqlColumn = EvdeFen.Sql.SqlColumn;

	internal class UNG : dgp220t.ReplyParser, IBsonHandler
	{
		private readonly object[] rowValues;

		private readonly BsonTreeReader parser;

		private readonly FieldPathNode arrayPath;

		private FieldPathNode[] parentColumns;

		private FieldPathNode[] childColumns;

		public UNG( EngineSettings settings, IRowTable sink, FieldPathNode arrayPath, FieldPathNode[] childColumns, FieldPathNode[] parentColumns ) : base(settings, sink)
		{
			this.arrayPath = arrayPath;
			this.parser = new BsonTreeReader(this);
			this.childColumns = childColumns;
			this.parentColumns = parentColumns;
			// r sizes every output row from this array's length, so each row has room for both the
			// child and the parent column sets.
			rowValues = new object[this.childColumns.Length + this.parentColumns.Length];
		}

		public override void hM( byte[] buffer, int offset, int count )
		{
			parser.B(buffer, offset, count);
		}

		public void Dl( string name )
		{
		}

		public void DM( string name )
		{
			// Only a null name goes on; any other name returns at once with nothing done.
			if (name != null)
			{
				return;
			}
			int count = parser.Di().Mx();
			// count - 1 picks the last entry, the document the parser has just finished.
			BsonNode document = parser.Di().lb(count - 1);
			BsonNode array = FieldPathReader.f(document, arrayPath);
			if (null != array)
			{
				C(document, parentColumns, rowValues);
				for (int i = 0; i < array.ChildCount(); i++)
				{
					BsonNode item = array.R(i);
					// i is zero-based here; r stores index + 1, so the first element is numbered
					// 1.
					r(item, i, base.n, childColumns, rowValues);
				}
			}
			// The finished document is taken out of the parser's list before the next one arrives.
			document.g();
			parser.Di().Remove(document);
		}

		public void C( BsonNode node, FieldPathNode[] columns, object[] values )
		{
			// Every slot is cleared, including those only child columns use, so nothing carries
			// over from the previous document.
			for (int i = 0; i < values.Length; i++)
			{
				values[i] = null;
			}
			for (int i = 0; i < columns.Length; i++)
			{
				FieldPathReader.R(values, node, columns[i], base.B.cpw, base.B.cqi, base.B.cqs);
			}
		}

		public virtual void r( BsonNode item, int index, IRowTable sink, FieldPathNode[] columns, object[] parentValues )
		{
			object[] row = new object[parentValues.Length];
			eLA.L(parentValues, 0, row, 0, row.Length);
			// columns must hold at least one entry, since columns[0] is read. Unless that column
			// is "$ROOT", the item gets an "_index" child valued index + 1.
			if (!"$ROOT".Equals(columns[0].Name))
			{
				BsonNode indexNode = new BsonNode();
				indexNode.n = 16;
				indexNode.a = "_index";
				indexNode.Value = index + 1;
				item.AddChild(indexNode);
			}
			// An item whose type code is neither 3 nor 4 gets a child copying its own type and
			// value, named by item.o.a; both additions change the item in place.
			if (item.n != 3 && item.n != 4)
			{
				BsonNode valueNode = new BsonNode();
				valueNode.n = item.n;
				valueNode.a = item.o.a;
				valueNode.Value = item.Value;
				item.AddChild(valueNode);
			}
			for (int i = 0; i < columns.Length; i++)
			{
				FieldPathReader.R(row, item, columns[i], base.B.cpw, base.B.cqi, base.B.cqs);
			}
			sink.AddRow(row);
		}

		public void MS( int type, string name )
		{
		}

		public void MG( string name, int type )
		{
		}

		public void Di( long value )
		{
		}

		public void DN( int value )
		{
		}

		public void Db(decimal? value)
		{
		}

		public void DP(double? value)
		{
		}

		public void Dv(bool value)
		{
		}
	}
}
