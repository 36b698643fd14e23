/*
 * Maps a stream of BSON events onto fixed-column rows, one row per top-level document, using a
 * FieldPathNode tree that gives each mapped path a column index. MG descends the tree as elements
 * open, and the scalar callbacks keep the last value. DM stores that value into the row and climbs
 * back up, while a stack keeps the node of each open document or array. When a container lands on
 * a node whose x flag is set, its whole content is captured as JSON text and stored in that node's
 * column. A finished top-level document is added to the inherited table n.
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class UtH : ReplyParser, IBsonHandler
	{
		/// <summary>
		/// Row being filled, sized to columns.p() at the start of each top-level document.
		/// </summary>
		private object[] row;

		/// <summary>
		/// Last scalar seen; DM copies it into the column when the element ends.
		/// </summary>
		private object value;

		/// <summary>
		/// Node for the element being read; it is null when the path has no mapped node.
		/// </summary>
		private FieldPathNode column;

		private readonly eLd columns;

		private readonly ColumnStack columnStack;

		private readonly BsonEventReader reader;

		private readonly FieldPathNode rootColumn;

		private readonly JsonValueWriter formatter;

		private readonly TextBuffer jsonBuilder = new TextBuffer();

		/// <summary>
		/// True while a container on an x node is being turned into JSON text.
		/// </summary>
		private bool capturing = false;

		public UtH(EngineSettings settings, IRowTable rows, FieldPathNode root, eod options) : base(settings, rows)
		{
			this.columnStack = new ColumnStack();
			this.columns = root.R();
			this.reader = new BsonEventReader(this, options);
			this.rootColumn = root;
			this.formatter = new JsonValueWriter(this.B.cpw, this.B.cqi, this.B.cqs);
		}

		public override void hM(byte[] buffer, int offset, int count)
		{
			this.reader.Y(buffer, offset, count);
		}

		public void MS(int type, string name)
		{
		}

		public void Dl(string text)
		{
			this.value = text;
			// Type 7 is ObjectId in BSON numbering. With ObjectIdFormat.M, the stored value is the
			// JsonValueWriter.d form instead of the raw text.
			if (this.reader.B() == 7 && this.B.cqj == ObjectIdFormat.M)
			{
				this.value = JsonValueWriter.d(JsonValueWriter.F, text, true);
			}
			if (this.capturing)
			{
				this.formatter.Y(this.jsonBuilder, this.reader.B(), this.reader.U(), text, true);
			}
		}

		public void DM(string name)
		{
			if (this.capturing)
			{
				// Types 3 and 4 are embedded document and array, so any container closing during a
				// capture writes its closing bracket.
				if (this.reader.B() == 3)
				{
					this.jsonBuilder.Append("}");
				}
				else if (this.reader.B() == 4)
				{
					this.jsonBuilder.Append("]");
				}
			}
			if (this.column != null && this.column.x)
			{
				// Ending the captured container itself stores the collected JSON and resets the
				// builder, while a scalar on an x node stores its value.
				if (this.capturing && (this.reader.B() == 3 || this.reader.B() == 4))
				{
					this.row[this.column.ColumnIndex] = this.jsonBuilder.ToString();
					this.capturing = false;
					this.jsonBuilder.n(0);
				}
				else
				{
					this.row[this.column.ColumnIndex] = this.value;
				}
			}
			if (name != null)
			{
				int type = this.reader.B();
				// Closing a container pops its stack entry and moves to that node's parent, while
				// a scalar simply moves to its parent.
				if (type == 3 || type == 4)
				{
					this.column = this.columnStack.Pop();
					if (this.column != null)
					{
						this.column = this.column.Parent;
					}
				}
				else if (this.column != null)
				{
					this.column = this.column.Parent;
				}
				// When the path had no node, the enclosing container's node is recovered from the
				// stack top.
				if (this.column == null)
				{
					this.column = this.columnStack.Peek();
				}
			}
			else if (this.n != null)
			{
				this.n.AddRow(this.row);
			}
		}

		public void MG(string name, int type)
		{
			// A null name marks a new top-level document, which gets a fresh row and starts at the
			// root node.
			if (name == null)
			{
				this.row = new object[this.columns.p()];
				this.column = this.rootColumn;
				this.columnStack.Push(this.column);
			}
			else
			{
				if (this.column != null)
				{
					this.column = this.column.I(name);
				}
				if (type == 3 || type == 4)
				{
					// Every container is pushed, even with a null node, so DM can pop exactly one
					// entry per container.
					this.columnStack.Push(this.column);
					if (this.column != null && this.column.x)
					{
						this.capturing = true;
						if (type == 3)
						{
							this.jsonBuilder.Append("{");
						}
						else
						{
							this.jsonBuilder.Append("[");
						}
						// The opening bracket is already written, so the general capture code
						// below is skipped for this element.
						return;
					}
				}
				if (this.capturing)
				{
					// Inside a capture, a separator and a quoted name are written as reader.Y()
					// and reader.m() decide, followed by a bracket for a nested container.
					if (!this.reader.Y())
					{
						this.jsonBuilder.Append(", ");
					}
					if (this.reader.m())
					{
						this.jsonBuilder.Append("\"").Append(name).Append("\"")
							.Append(": ");
					}
					if (type == 3)
					{
						this.jsonBuilder.Append("{");
					}
					else if (type == 4)
					{
						this.jsonBuilder.Append("[");
					}
				}
			}
		}

		public void Di(long number)
		{
			this.value = number;
			if (this.capturing)
			{
				this.formatter.Y(this.jsonBuilder, this.reader.B(), this.reader.U(), this.value, true);
			}
		}

		public void DN(int number)
		{
			this.value = number;
			if (this.capturing)
			{
				this.formatter.Y(this.jsonBuilder, this.reader.B(), this.reader.U(), this.value, true);
			}
		}

		public void Db(decimal? number)
		{
			this.value = number;
			if (this.capturing)
			{
				this.formatter.Y(this.jsonBuilder, this.reader.B(), this.reader.U(), this.value, true);
			}
		}

		public void DP(double? number)
		{
			this.value = number;
			if (this.capturing)
			{
				this.formatter.Y(this.jsonBuilder, this.reader.B(), this.reader.U(), this.value, true);
			}
		}

		public void Dv(bool flag)
		{
			this.value = flag;
			if (this.capturing)
			{
				this.formatter.Y(this.jsonBuilder, this.reader.B(), this.reader.U(), this.value, true);
			}
		}

		/// <summary>
		/// Stack of nodes for open containers; null entries stand for containers that have no
		/// mapped node.
		/// </summary>
		private sealed class ColumnStack
		{
			private epk<FieldPathNode> items;

			public ColumnStack()
			{
				this.items = new epk<FieldPathNode>();
			}

			public FieldPathNode Peek()
			{
				FieldPathNode result = this.items.Y();
				return result;
			}

			public FieldPathNode Pop()
			{
				FieldPathNode result = this.items.d();
				return result;
			}

			public void Push(FieldPathNode item)
			{
				this.items.p(item);
			}
		}
	}
}
