/*
 * Lists the tables of a database: one per collection name, plus one for each array field found by
 * scanning the collections' documents. Each array table is named by joining its path with the
 * separator from Y.Y().cpx. It gets one of two fixed column lists, depending on whether the array
 * sits directly inside another array.
 */
using System;
using EvdeFen.Sql;
using System.Security;

namespace dgp220t
{
	internal sealed class UtN : Utx
	{
		private static ItemList<string> arrayTableColumns;
        private static ItemList<string> nestedArrayTableColumns;

        /// <summary>
        /// Filled from U() on first use or whenever it is empty, then reused.
        /// </summary>
        private ItemList<string> tableNames;

        private IDocumentSource documentReader;

        private TextBuffer pathBuilder = new TextBuffer();

        static UtN()
        {
            arrayTableColumns = new ItemList<string>();
            nestedArrayTableColumns = new ItemList<string>();

            arrayTableColumns.Add("____INTERNAL_TYPE");
            arrayTableColumns.Add("____RELATIONAL_DATAMODEL_ARRAY");

            nestedArrayTableColumns.Add("____INTERNAL_TYPE");
            nestedArrayTableColumns.Add("____RELATIONAL_DATAMODEL_ARRAY_OF_ARRAY");
        }

        public override TableInfo[] Db()
		{
			ItemMap<string, string> arrayTables = new ItemMap<string, string>();
			if (tableNames == null || tableNames.Mx() == 0)
			{
				tableNames = U();
			}
			epk<string> path = new epk<string>();
			for (int i = 0; i < tableNames.Mx(); i++)
			{
				string tableName = tableNames.lb(i);
				IDocumentSource reader = null;
				if (documentReader != null)
				{
					reader = documentReader;
				}
				else
				{
					reader = new UkS(Y, J, tableName);
				}
				// A failure on one collection is logged through Y.ih, and the scan moves on to the
				// next collection. The finally block removes the collection name from path.
				try
				{
					path.p(tableName);
					this.ScanDocuments(arrayTables, reader, path);
				}
				catch (Exception ex)
				{
					Y.ih(StringUtil.dY(ex), 0);
				}
				finally
				{
					path.d();
				}
			}
			kiF tables = new kiF();
			eLo<string> enumerator = tableNames.f();
			try
			{
				while (enumerator.MoveNext())
				{
					string current = enumerator.get_Current();
					tables.U(new TableInfo(cop, J, current, "TABLE", null, null, false, Utx.M));
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
			eLq entries = StringUtil.dX<string, string>(arrayTables);
			while (entries.tv())
			{
				string key = (string)entries.tP();
				string value = arrayTables.T(key);
				// Values prefixed with "__" mark arrays nested in arrays.
				if (value.StartsWith("__"))
				{
					tables.U(new TableInfo(cop, J, key, "TABLE", null, null, false, nestedArrayTableColumns));
				}
				else
				{
					tables.U(new TableInfo(cop, J, key, "TABLE", null, null, false, arrayTableColumns));
				}
			}
			TableInfo[] array = tables.B();
			return array;
		}

		private void ScanDocuments(ItemMap<string, string> arrayTables, IDocumentSource reader, epk<string> path)
		{
			while (reader.MoveNext())
			{
				BsonNode document = reader.Current();
				CollectArrayTables(document, arrayTables, path);
			}
		}

		/// <summary>
		/// Example: in collection c, a field items holding documents that each have an array tags
		/// gives tables c&lt;sep&gt;items and c&lt;sep&gt;items&lt;sep&gt;tags. Only the first
		/// element of an array is inspected, and only its direct array children are followed, so
		/// arrays that appear only in later elements are not found.
		/// </summary>
		private void CollectArrayTables(BsonNode node, ItemMap<string, string> arrayTables, epk<string> path)
		{
			if (node.n == 4)
			{
				// Empty arrays produce no table.
				if (node.ChildCount() == 0)
				{
					return;
				}
				pathBuilder.n(0);
				for (int i = 0; i < path.O(); i++)
				{
					string segment = path.A(i);
					if (pathBuilder.s() > 0)
					{
						pathBuilder.Append(Y.Y().cpx);
					}
					pathBuilder.Append(segment);
				}
				if (pathBuilder.s() > 0)
				{
					pathBuilder.Append(Y.Y().cpx);
				}
				pathBuilder.Append(node.a);
				string tableName = pathBuilder.ToString();
				// The first occurrence of a path decides its entry; later duplicates are ignored.
				if (!arrayTables.ContainsKey(tableName))
				{
					if (node.o.o != null && node.o.o.n == 4)
					{
						arrayTables.O(tableName, "__" + tableName);
					}
					else
					{
						arrayTables.O(tableName, tableName);
					}
				}
				BsonNode firstElement = node.R(0);
				for (int i = 0; i < firstElement.ChildCount(); i++)
				{
					BsonNode child = firstElement.R(i);
					if (child.n == 4)
					{
						path.p(node.a);
						this.CollectArrayTables(child, arrayTables, path);
						path.d();
					}
				}
			}
			else
			{
				int count = node.ChildCount();
				if (count == 0)
				{
					return;
				}
				// Unnamed nodes add no path segment.
				if (node.a != null)
				{
					path.p(node.a);
				}
				for (int k = 0; k < count; k++)
				{
					this.CollectArrayTables(node.R(k), arrayTables, path);
				}
				if (node.a != null)
				{
					path.d();
				}
			}
		}
	}
}
