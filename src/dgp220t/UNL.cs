/*
 * Streams rows out of each top-level document by walking arrayPath one segment at a time. When DM
 * sees a null name, it takes the parser's newest document, resets the index counter and calls Walk
 * with the first segment of arrayPath. Walk follows matching names down through nested documents
 * and arrays. At a segment whose x flag is set, it emits one row for each child of the matched
 * node. The document is removed from the parser afterwards.
 */
using System;
using System.Collections.Generic;
using System.Data.CData.MongoDB;
namespace dgp220t
{
	using Dialect = EvdeFen.Sql.Dialect;
	using SqlColumn = EvdeFen.Sql.SqlColumn;


	internal sealed class UNL : dgp220t.ReplyParser, IBsonHandler
	{
		private readonly BsonTreeReader parser;

		private readonly FieldPathNode arrayPath;

		private FieldPathNode[] parentColumns;

		private FieldPathNode[] childColumns;

		/// <summary>
		/// A single _index node is created lazily. The same instance is attached to every item that
		/// becomes a row, and its Value is overwritten each time.
		/// </summary>
		private BsonNode indexNode;

		/// <summary>
		/// The counter runs across every matched array in one document and is reset only in DM: two
		/// matched arrays of 2 and 3 items get _index values 1 to 5.
		/// </summary>
		private int nextIndex = 1;

		private BsonNode currentDocument = null;

		public UNL( EngineSettings settings, IRowTable sink, FieldPathNode arrayPath, FieldPathNode[] childColumns, FieldPathNode[] parentColumns ) : base(settings, sink)
		{
			this.arrayPath = arrayPath;
			this.parentColumns = parentColumns;
			this.childColumns = childColumns;
			parser = new BsonTreeReader(this);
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
			if (name != null)
			{
				return;
			}
			if (indexNode == null)
			{
				indexNode = new BsonNode();
				indexNode.n = 16;
				indexNode.a = "_index";
			}
			int count = parser.Di().Mx();
			currentDocument = parser.Di().lb(count - 1);
			nextIndex = 1;
			Walk(currentDocument, arrayPath.N.lb(0));
			currentDocument.g();
			parser.Di().Remove(currentDocument);
		}

		private void Walk( BsonNode node, FieldPathNode path )
		{
			// A node with no name is passed through, and its children are walked with the same
			// path segment.
			if (node.a == null)
			{
				for (int i = 0; i < node.ChildCount(); i++)
				{
					BsonNode child = node.R(i);
					Walk(child, path);
				}
				return;
			}
			// A node whose name differs from the segment is dropped together with everything below
			// it.
			if (node.a.Equals(path.Name))
			{
				if (path.x)
				{
					for (int i = 0; i < node.ChildCount(); i++)
					{
						BsonNode item = node.R(i);
						// Each row is a new array sized for both column sets. Parent values come
						// from currentDocument, not from the item.
						object[] row = new object[childColumns.Length + parentColumns.Length];
						for (int k = 0; k < parentColumns.Length; k++)
						{
							FieldPathReader.R(row, currentDocument, parentColumns[k], base.B.cpw, base.B.cqi, base.B.cqs);
						}
						indexNode.Value = nextIndex++;
						item.AddChild(indexNode);
						// For an item whose type code is not 3, each child column is filled
						// directly at its ColumnIndex: a column whose first segment is "_index"
						// gets the counter, and any other column gets item.Value.
						if (item.n != 3)
						{
							for (int k = 0; k < childColumns.Length; k++)
							{
								FieldPathNode column = childColumns[k];
								FieldPathNode first = column.N.lb(0);
								if (first.Name.Equals("_index"))
								{
									row[column.ColumnIndex] = indexNode.Value;
									continue;
								}
								row[column.ColumnIndex] = item.Value;
							}
						}
						else
						{
							for (int k = 0; k < childColumns.Length; k++)
							{
								FieldPathReader.R(row, item, childColumns[k], base.B.cpw, base.B.cqi, base.B.cqs);
							}
						}
						base.n.AddRow(row);
					}
					return;
				}
				// Without x, the walk goes one segment deeper. For a type-3 node it visits the
				// node's children; for a type-4 node it visits the children of each entry. Any
				// other type ends the walk here.
				FieldPathNode childPath = path.N.lb(0);
				if (node.n == 3)
				{
					for (int i = 0; i < node.ChildCount(); i++)
					{
						Walk(node.R(i), childPath);
					}
				}
				else if (node.n == 4)
				{
					for (int i = 0; i < node.ChildCount(); i++)
					{
						BsonNode inner = node.R(i);
						for (int k = 0; k < inner.ChildCount(); k++)
						{
							Walk(inner.R(k), childPath);
						}
					}
				}
			}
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
