/*
 * Builds the binary command documents for delete, update, add-to-set update, drop, insert, eval
 * and find requests from parsed SQL statements, each through a CommandBuilder subclass whose Di
 * method opens a BsonWriter, writes named elements in a fixed order and returns the writer's
 * bytes. The row-based builders emit one numbered entry per NamedRow, and ezq and ezW refill
 * shared value expressions before writing each entry; with no rows they fall back to o and cof.
 * ezV and its subclass ezo turn a select into a find command, and Dt must run before Di so order,
 * limit and offset are in place. Utt writes a text-search clause, Ute holds the state of a batch,
 * and UtU and Utx list the collections of a database as TableInfo entries.
 */
using System;
using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Builds a delete command that removes documents by _id, with one entry per row, or a single
	/// entry matching cof when there are no rows.
	/// </summary>
	internal sealed class ezH : CommandBuilder
	{

		/// <summary>
		/// Rows whose _id values select the documents to delete; a null or empty array means the
		/// cof criteria is used instead.
		/// </summary>
		private readonly NamedRow[] rows;

		protected internal ezH(IDataConnection connection, EngineSettings settings, NamedRow[] rows) : base(connection, settings, new TextBuffer())
		{
			this.rows = rows;
		}

		protected internal override sealed byte[] Di()
		{
			BsonWriter @out = new BsonWriter(null);
			@out.R();
			@out.BeginElement("delete", 2);
			@out.WriteValue(p.GetName());
			@out.EndElement();
			@out.BeginElement("deletes", 4);
			// A null array and an empty array both take the else branch, which writes exactly one
			// entry keyed "0".
			if (rows != null && (rows.Length > 0))
			{
				for (int i = 0; i < rows.Length; i++)
				{
					// If the _id lookup throws, the row still produces an entry, matched against
					// the empty string, so the entry count equals rows.Length.
					System.String id = "";
					try
					{
						id = rows[i].Get("_id");
					}
					catch (System.Exception)
					{
					}
					// Entry keys are the loop index as text, so three rows give keys "0", "1" and
					// "2".
					@out.BeginElement(i.ToString(), 3);
					@out.BeginElement("q", 3);
					SqlCriteria sqlCriteria = new SqlCriteria(new SqlGeneralColumn("_id"), ComparisonType.EQUAL, new SqlValueExpression(new SqlValue(SqlValueType.STRING, id)));
					R(@out, sqlCriteria);
					@out.EndElement();
					@out.BeginElement("limit", 1);
					// limit is written as 1 when O.W is set and 0 otherwise; the no-row branch
					// makes the same choice.
					if (O.W)
					{
						@out.WriteValue("1");
					}
					else
					{
						@out.WriteValue("0");
					}
					@out.EndElement();
					@out.EndElement();
				}
			}
			else
			{
				@out.BeginElement("0", 3);
				@out.BeginElement("q", 3);
				R(@out, cof);
				@out.EndElement();
				@out.BeginElement("limit", 1);
				if (O.W)
				{
					@out.WriteValue("1");
				}
				else
				{
					@out.WriteValue("0");
				}
				@out.EndElement();
				@out.EndElement();
			}
			@out.EndElement();
			// When O.cqp is set, Ec adds its element after the closed deletes array; U then writes
			// before d finishes the document.
			if (O.cqp)
			{
				Ec(@out, O.cqq, O.x, O.cqr);
			}
			U(@out);
			@out.d();
			byte[] bytes = @out.ToArray();
			return bytes;
		}
	}



	/// <summary>
	/// Builds an update command keyed by _id, one entry per row, where each entry matches the row's
	/// _id and sets the remaining columns through $set.
	/// </summary>
	internal sealed class ezq : CommandBuilder
	{

		private readonly NamedRow[] rows;

		protected internal ezq(IDataConnection connection, EngineSettings settings, NamedRow[] rows) : base(connection, settings, new TextBuffer())
		{
			this.rows = rows;
		}

		protected internal override sealed byte[] Di()
		{
			BsonWriter @out = new BsonWriter(null);
			@out.R();
			@out.BeginElement("update", 2);
			@out.WriteValue(p.GetName());
			@out.EndElement();
			@out.BeginElement("updates", 4);
			if (rows != null && (rows.Length > 0))
			{
				// Stays null unless o has an _id column; it then becomes the right side of the
				// criteria shared by every entry.
				SqlValueExpression sqlValueExpression = null;
				SqlCollection<SqlColumn> sqlColumns = new SqlCollection<SqlColumn>();
				// One placeholder column is built per non-_id column of o, each with its own null
				// value expression; the same placeholder objects are refilled for every row rather
				// than rebuilt.
				for (int i = 0; i < o.Size(); i++)
				{
					SqlColumn field = o.Get(i);
					SqlValueExpression expr = new SqlValueExpression(SqlValue.GetNullValueInstance());
					if (StringUtil.wQ("_id", field.GetColumnName()))
					{
						sqlValueExpression = expr;
					}
					else
					{
						SqlColumn sqlColumn = new SqlGeneralColumn(field.GetColumnName(), expr);
						sqlColumns.Add(sqlColumn);
					}
				}
				SqlCriteria sqlCriteria = null;
				if (sqlValueExpression != null)
				{
					SqlGeneralColumn sqlGeneralColumn = new SqlGeneralColumn("_id");
					sqlCriteria = new SqlCriteria(sqlGeneralColumn, ComparisonType.EQUAL, sqlValueExpression);
				}
				// For each row the placeholders receive that row's values and the _id expression
				// its id, and the entry is written before the next row overwrites them, so writing
				// has to stay inside this loop.
				for (int i = 0; i < rows.Length; i++)
				{
					SqlCollectionEnum<SqlColumn> eNum = sqlColumns.GetEnumerator();
					try
					{
						while (eNum.MoveNext())
						{
							SqlColumn sqlColumn = eNum.Current;
							System.String value = (rows[i].Get((System.String)(sqlColumn.GetColumnName())));
							SqlValueExpression sqlValueExpression2 = ((SqlValueExpression)(sqlColumn.GetValueExpr()));
							// Values that CommandBuilderUtil.s flags are sent as null rather than as strings.
							if (CommandBuilderUtil.s(value))
							{
								sqlValueExpression2.UpdateValue(SqlValue.GetNullValueInstance());
							}
							else
							{
								sqlValueExpression2.UpdateValue(new SqlValue(SqlValueType.STRING, value));
							}
						}
					}
					finally
					{
						if (eNum != null)
						{
							((System.IDisposable) eNum).Dispose();
						}
					}
					if (sqlValueExpression != null)
					{
						// The id goes into the expression that sqlCriteria holds, so the entry's q
						// element matches this row's document.
						System.String id = (rows[i].Get((System.String)("_id")));
						if (CommandBuilderUtil.s(id))
						{
							sqlValueExpression.UpdateValue(SqlValue.GetNullValueInstance());
						}
						else
						{
							sqlValueExpression.UpdateValue(new SqlValue(SqlValueType.STRING, id));
						}
					}
					WriteUpdate(@out, i, sqlColumns, sqlCriteria);
				}
			}
			else
			{
				// Without rows, o and cof are written as they stand, giving one entry at index 0.
				WriteUpdate(@out, 0, o, cof);
			}
			@out.EndElement();
			if (O.cqp)
			{
				Ec(@out, O.cqq, O.x, O.cqr);
			}
			U(@out);
			@out.d();
			byte[] bytes = @out.ToArray();
			return bytes;
		}

		/// <summary>
		/// Writes one entry: q from the criteria through R, u as a $set document, then multi and
		/// upsert taken from O.D and O.f and written as text.
		/// </summary>
		private void WriteUpdate(BsonWriter writer, int index, SqlCollection<SqlColumn> columns, SqlExpression criteria)
		{
			writer.BeginElement(index.ToString(), 3);
			writer.BeginElement("q", 3);
			R(writer, criteria);
			writer.EndElement();
			writer.BeginElement("u", 3);
			WriteSet(writer, columns);
			writer.EndElement();
			writer.BeginElement("multi", 8);
			writer.WriteValue(O.D.ToString());
			writer.EndElement();
			writer.BeginElement("upsert", 8);
			writer.WriteValue(O.f.ToString());
			writer.EndElement();
			writer.EndElement();
		}

		/// <summary>
		/// Gathers every column under one $set node, each value evaluated at this moment, so it
		/// reflects the row Di filled in last; CommandBuilderUtil.R then writes the node to writer.
		/// </summary>
		private void WriteSet(BsonWriter writer, SqlCollection<SqlColumn> columns)
		{
			BsonNode setItem = new BsonNode();
			setItem.n = 3;
			setItem.a = "$set";
			SqlCollectionEnum<SqlColumn> eNum = columns.GetEnumerator();
			try
			{
				while (eNum.MoveNext())
				{
					SqlColumn column = eNum.Current;
					s(setItem, column, column.GetValueExpr().Evaluate(), true);
				}
			}
			finally
			{
				if (eNum != null)
				{
					((System.IDisposable) eNum).Dispose();
				}
			}
			CommandBuilderUtil.R(setItem, writer);
		}
	}


	/// <summary>
	/// Builds an update command that adds row values into an array through $addToSet, with upsert
	/// always on; the target names come from ArrayTable.Parse(p).
	/// </summary>
	internal sealed class ezW : CommandBuilder
	{

		private readonly NamedRow[] rows;

		public ezW(IDataConnection connection, EngineSettings settings, NamedRow[] rows) : base(connection, settings, new TextBuffer())
		{
			this.rows = rows;
		}

		protected internal override sealed byte[] Di()
		{
			// source.s is written as the update target, while p.GetName() is still used below to
			// look up column metadata.
			ArrayTable source = ArrayTable.Parse(p);
			BsonWriter @out = new BsonWriter(null);
			@out.R();
			@out.BeginElement("update", 2);
			@out.WriteValue(source.s);
			@out.EndElement();
			@out.BeginElement("updates", 4);
			System.String schema = StatementUtil.T(p, O);
			// Column metadata is fetched once; a failing lookup for one column is swallowed below
			// and leaves that column without metadata.
			ColumnFinder tableColumns = mC.g(q, null, schema, p.GetName());
			SqlCollection<SqlColumn> sqlColumns = new SqlCollection<SqlColumn>();
			SqlCriteria sqlCriteria = null;
			// Maps column names to the value expressions refilled per row; only P_id and the
			// columns of o lacking their own value expression get an entry.
			ItemMap<System.String, SqlValueExpression> map = new ItemMap<System.String, SqlValueExpression>();
			SqlCollectionEnum<SqlColumn> eNum = o.GetEnumerator();
			try
			{
				while (eNum.MoveNext())
				{
					SqlColumn field = eNum.Current;
					ColumnInfo info = null;
					try
					{
						info = tableColumns.A(field.GetColumnName());
					}
					catch (System.Exception)
					{
					}
					// The P_id column becomes the _id criteria instead of a value to add; without
					// its own value expression it starts as null and is filled per row.
					if (StringUtil.wQ("P_id", field.GetColumnName()))
					{
						SqlValueExpression expr = null;
						SqlGeneralColumn column = new SqlGeneralColumn("_id");
						if (field.GetValueExpr() != null)
						{
							expr = ((SqlValueExpression)(field.GetValueExpr()));
						}
						else
						{
							expr = new SqlValueExpression(SqlValue.GetNullValueInstance());
						}
						if (info != null)
						{
							column.SetMetadata(new SqlColumnMeta(info));
						}
						sqlCriteria = new SqlCriteria(column, ComparisonType.EQUAL, expr);
						map.O(field.GetColumnName(), expr);
					}
					else
					{
						SqlColumn column = null;
						// A column that already has a value expression is sent as it is, and since
						// it gets no map entry, row values never replace it.
						if (field.GetValueExpr() != null)
						{
							column = field;
						}
						else
						{
							SqlValueExpression expr = new SqlValueExpression(SqlValue.GetNullValueInstance());
							column = new SqlGeneralColumn(field.GetColumnName(), expr);
							if (info != null)
							{
								column.SetMetadata(new SqlColumnMeta(tableColumns.A(field.GetColumnName())));
							}
							map.O(field.GetColumnName(), expr);
						}
						sqlColumns.Add(column);
					}
				}
			}
			finally
			{
				if (eNum != null)
				{
					((System.IDisposable) eNum).Dispose();
				}
			}
			// With an empty rows array, one entry at index 0 is written from the expressions as
			// they currently stand.
			if (rows.Length == 0)
			{
				WriteUpdate(@out, 0, sqlCriteria, sqlColumns, source);
			}
			else
			{
				for (int i = 0; i < rows.Length; i++)
				{
					eNum = o.GetEnumerator();
					try
					{
						while (eNum.MoveNext())
						{
							SqlColumn field = eNum.Current;
							// The row value is read under the name returned by StringUtil.pd, which can
							// differ from the column name used as the map key.
							System.String fieldName = StringUtil.pd(field.GetColumnName());
							System.String value = (rows[i].Get((System.String)(fieldName)));
							SqlValue sqlValue = null;
							// A value flagged by CommandBuilderUtil.s becomes null; otherwise the
							// column's metadata type converts it using
							// SqlValue.DEFAULTDATETIMEFORMATS; without metadata it stays a string.
							if (CommandBuilderUtil.s(value))
							{
								sqlValue = SqlValue.GetNullValueInstance();
							}
							else if (field.GetMetadata() != null)
							{
								sqlValue = new SqlValue(field.GetMetadata().GetInfo().GetDataType(), (System.Object)(value), SqlValue.DEFAULTDATETIMEFORMATS);
							}
							else
							{
								sqlValue = new SqlValue(SqlValueType.STRING, (System.String)(value));
							}
							// Columns missing from map get a value computed here that is then
							// dropped, so their written value is the same for every row.
							SqlValueExpression mapped = map.T(field.GetColumnName());
							if (mapped != null)
							{
								mapped.UpdateValue(sqlValue);
							}
						}
					}
					finally
					{
						if (eNum != null)
						{
							((System.IDisposable) eNum).Dispose();
						}
					}
					WriteUpdate(@out, i, sqlCriteria, sqlColumns, source);
				}
			}
			@out.EndElement();
			if (O.cqp)
			{
				Ec(@out, O.cqq, O.x, O.cqr);
			}
			U(@out);
			@out.d();
			byte[] bytes = @out.ToArray();
			return bytes;
		}

		/// <summary>
		/// Same entry layout as ezq's WriteUpdate, except that u holds $addToSet and upsert is
		/// always written as true, while multi still follows O.D.
		/// </summary>
		private void WriteUpdate(BsonWriter writer, int index, SqlCriteria criteria, SqlCollection<SqlColumn> columns, ArrayTable source)
		{
			writer.BeginElement(index.ToString(), 3);
			writer.BeginElement("q", 3);
			R(writer, criteria);
			writer.EndElement();
			writer.BeginElement("u", 3);
			WriteAddToSet(writer, columns, source);
			writer.EndElement();
			writer.BeginElement("multi", 8);
			writer.WriteValue(O.D.ToString());
			writer.EndElement();
			writer.BeginElement("upsert", 8);
			writer.WriteValue("true");
			writer.EndElement();
			writer.EndElement();
		}

		private void WriteAddToSet(BsonWriter writer, SqlCollection<SqlColumn> columns, ArrayTable source)
		{
			BsonNode addToSet = new BsonNode();
			addToSet.n = 3;
			addToSet.a = "$addToSet";
			BsonNode target = new BsonNode();
			// Every column is written inside one sub-document, named by source.f(), under
			// $addToSet; a column named as the array itself (an array of plain values) is its
			// element, added as it is.
			target.a = source.f();
			target.n = 3;
			SqlCollectionEnum<SqlColumn> eNum = columns.GetEnumerator();
			try
			{
				while (eNum.MoveNext())
				{
					SqlColumn column = eNum.Current;
					// Example: if source.f() returns items, a column named items is added straight
					// under $addToSet, while a column named qty is placed inside target.
					BsonNode into = StringUtil.wQ(target.a, column.GetColumnName()) ? addToSet : target;
					// List-valued columns are written through U with all of their items; any other
					// column is written through s with its single evaluated value.
					if (column.GetValueExpr() is SqlExpressionList)
					{
						U(into, column, ((SqlExpressionList)(column.GetValueExpr())).GetExprList());
					}
					else
					{
						s(into, column, column.GetValueExpr().Evaluate());
					}
				}
			}
			finally
			{
				if (eNum != null)
				{
					((System.IDisposable) eNum).Dispose();
				}
			}
			// Example: with only an items column, addToSet has one child and target none, so
			// target is left out; with no columns at all, the empty target is still attached.
			if (addToSet.ChildCount() == 0 || target.ChildCount() > 0)
			{
				addToSet.AddChild(target);
			}
			CommandBuilderUtil.R(addToSet, writer);
		}
	}


	/// <summary>
	/// Writes a drop command naming p.GetName(); it needs no rows, criteria or columns.
	/// </summary>
	internal sealed class ezS : CommandBuilder
	{

		protected internal ezS(IDataConnection connection, EngineSettings settings) : base(connection, settings, new TextBuffer())
		{
		}

		protected internal override sealed byte[] Di()
		{
			BsonWriter @out = new BsonWriter(null);
			@out.R();
			@out.BeginElement("drop", 2);
			@out.WriteValue(p.GetName());
			@out.EndElement();
			U(@out);
			@out.d();
			byte[] bytes = @out.ToArray();
			return bytes;
		}
	}


	/// <summary>
	/// Writes an insert command from the statement's parameters: the first, evaluated as text,
	/// names the collection, and the second is parsed from text by BsonNode.U into the single
	/// document at index 0.
	/// </summary>
	internal sealed class ezF : CommandBuilder
	{

		protected internal ezF(IDataConnection connection, EngineSettings settings) : base(connection, settings, new TextBuffer())
		{
		}

		protected internal override sealed byte[] Di()
		{
			BsonWriter @out = new BsonWriter(null);
			@out.R();
			@out.BeginElement("insert", 2);
			SqlValueExpression par = v.GetParameterList().Get(0);
			@out.WriteValue(par.Evaluate().GetValueAsString(""));
			@out.EndElement();
			@out.BeginElement("documents", 4);
			SqlValueExpression par2 = v.GetParameterList().Get(1);
			@out.BeginElement("0", 3);
			BsonNode doc = null;
			doc = BsonNode.U(par2.Evaluate().GetValueAsString(""));
			BsonNodeWriter bo = new BsonNodeWriter(@out);
			bo.Write(doc);
			@out.EndElement();
			@out.EndElement();
			U(@out);
			@out.d();
			byte[] bytes = @out.ToArray();
			return bytes;
		}
	}


	/// <summary>
	/// Writes a $eval command whose value is the statement's first parameter evaluated as text.
	/// </summary>
	internal sealed class ezd : CommandBuilder
	{

		protected internal ezd(IDataConnection connection, EngineSettings settings) : base(connection, settings, new TextBuffer())
		{
		}

		protected internal override sealed byte[] Di()
		{
			BsonWriter @out = new BsonWriter(null);
			@out.R();
			@out.BeginElement("$eval", 13);
			SqlValueExpression par = v.GetParameterList().Get(0);
			@out.WriteValue(par.Evaluate().GetValueAsString(""));
			@out.EndElement();
			U(@out);
			@out.d();
			byte[] bytes = @out.ToArray();
			return bytes;
		}
	}


	/// <summary>
	/// Turns a select statement into a find command; Dt copies order, limit and offset from the
	/// statement, and Di then writes them.
	/// </summary>
	internal class ezV : CommandBuilder
	{

		/// <summary>
		/// Starts empty and is replaced in Dt by the statement's order list; Di also accepts a null
		/// list here.
		/// </summary>
		private SqlCollection<SqlOrderSpec> orderBy = new SqlCollection<SqlOrderSpec>();

		public ezV(IDataConnection connection, EngineSettings settings) : base(connection, settings, new TextBuffer())
		{
		}

		/// <summary>
		/// Must run before Di; it relies on base.Dt having set v, which is cast to
		/// SqlSelectStatement, so a statement of any other type fails with an InvalidCastException.
		/// </summary>
		protected internal override void Dt(SqlStatement statement)
		{
			base.Dt(statement);
			SqlSelectStatement select = (SqlSelectStatement)(v);
			SetOrderBy(select.GetOrderBy());
			cog = select.GetLimit();
			this.e = select.GetOffset();
		}

		protected internal override sealed byte[] Di()
		{
			BsonWriter @out = new BsonWriter(null);
			@out.R();
			@out.BeginElement("find", 2);
			@out.WriteValue(p.GetName());
			@out.EndElement();
			if (cof != null)
			{
				@out.BeginElement("filter", 3);
				R(@out, cof);
				@out.EndElement();
			}
			// Sort keys keep the order of the ORDER BY list; ascending maps to 1 and any other
			// order to -1.
			if ((orderBy != null) && (orderBy.Size() > 0))
			{
				@out.BeginElement("sort", 3);
				SqlCollectionEnum<SqlOrderSpec> eNum = orderBy.GetEnumerator();
				try
				{
					while (eNum.MoveNext())
					{
						SqlOrderSpec order = (SqlOrderSpec)(eNum.Current);
						@out.BeginElement(order.GetResolvedColumnName(), 16);
						if (order.GetOrder() == SortOrder.Asc)
						{
							@out.WriteValue("1");
						}
						else
						{
							@out.WriteValue("-1");
						}
						@out.EndElement();
					}
				}
				finally
				{
					if (eNum != null)
					{
						((System.IDisposable) eNum).Dispose();
					}
				}
				@out.EndElement();
			}
			// projection is written unconditionally, unlike filter, sort, skip and limit, which
			// each depend on a condition.
			@out.BeginElement("projection", 3);
			CommandBuilderUtil.f(@out, DD(o));
			@out.EndElement();
			// skip and limit are omitted when zero or negative, so a select without an offset or
			// limit writes neither element.
			if (this.e > 0)
			{
				@out.BeginElement("skip", 16);
				@out.WriteValue(this.e.ToString());
				@out.EndElement();
			}
			if (cog > 0)
			{
				@out.BeginElement("limit", 16);
				@out.WriteValue(cog.ToString());
				@out.EndElement();
			}
			U(@out);
			@out.d();
			byte[] bytes = @out.ToArray();
			return bytes;
		}

		private void SetOrderBy(SqlCollection<SqlOrderSpec> orderBy)
		{
			this.orderBy = orderBy;
		}
	}


	/// <summary>
	/// Find over an array source: the projection is the source's L() column plus, for joins,
	/// columns from other tables, and criteria go through an ezG generator for the same source.
	/// </summary>
	internal sealed class ezo : ezV
	{

		private readonly ArrayTable source;

		public ezo(IDataConnection connection, EngineSettings settings, ArrayTable source) : base(connection, settings)
		{
			this.source = source;
		}

		protected internal override void Dt(SqlStatement statement)
		{
			base.Dt(statement);
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			// The L() column is always the first projected column.
			SqlGeneralColumn ID = new SqlGeneralColumn(source.L());
			columns.Add(ID);
			SqlTable table = statement.GetTable();
			if (table.HasJoin())
			{
				for (int i = 0; i < statement.GetColumns().Size(); i++)
				{
					SqlColumn column = statement.GetColumns().Get(i);
					bool fromOtherTable = false;
					// A column counts as from another table when it has a table and its table name
					// differs from the main table's alias; columns with no table stay out.
					if (!((column.GetTable() == null) || StringUtil.wQ(table.GetAlias(), column.GetTableName())))
					{
						fromOtherTable = true;
					}
					if (fromOtherTable)
					{
						columns.Add(column);
					}
				}
			}
			// The target becomes source.s in the statement table's schema, so find names the array
			// source's collection instead of the table in the statement.
			base.p = new SqlTable(null, table.GetSchema(), source.s);
			o = columns;
			cof = statement.GetCriteria();
			v = statement;
			cog = ((SqlSelectStatement)(statement)).GetLimit();
			this.e = ((SqlSelectStatement)(statement)).GetOffset();
		}

		/// <summary>
		/// Each call builds a new ezG and prepares it with v before delegating, so Dt must already
		/// have set v.
		/// </summary>
		protected internal override void MZ(BsonWriter writer, SqlCriteria criteria)
		{
			ezG sqlGenerator = new ezG(q, O, source);
			sqlGenerator.Dt(v);
			sqlGenerator.MZ(writer, criteria);
		}
	}

	/// <summary>
	/// Base for functions written into a query: K holds the call arguments in order, and Do writes
	/// the function's element to the writer.
	/// </summary>
	internal abstract class ezz
	{

		protected internal readonly SqlCollection<SqlExpression> K;

		internal abstract void Do(BsonWriter writer);

		protected internal ezz(SqlCollection<SqlExpression> arguments)
		{
			K = arguments;
		}
	}


	/// <summary>
	/// Writes a $text element whose options come from the arguments by position: search, language,
	/// case sensitivity and diacritic sensitivity, each evaluated as text. Missing trailing
	/// arguments are omitted; for example, two arguments give only $search and $language.
	/// </summary>
	internal sealed class Utt : ezz
	{

		public Utt(SqlCollection<SqlExpression> arguments) : base(arguments)
		{
		}

		internal override sealed void Do(BsonWriter writer)
		{
			writer.BeginElement("$text", 3);
			if (K.Size() > 0)
			{
				writer.BeginElement("$search", 2);
				writer.WriteValue(K.Get(0).Evaluate().GetValueAsString(""));
				writer.EndElement();
			}
			if (K.Size() > 1)
			{
				writer.BeginElement("$language", 2);
				writer.WriteValue(K.Get(1).Evaluate().GetValueAsString(""));
				writer.EndElement();
			}
			if (K.Size() > 2)
			{
				writer.BeginElement("$caseSensitive", 8);
				writer.WriteValue(K.Get(2).Evaluate().GetValueAsString(""));
				writer.EndElement();
			}
			if (K.Size() > 3)
			{
				writer.BeginElement("$diacriticSensitive", 8);
				writer.WriteValue(K.Get(3).Evaluate().GetValueAsString(""));
				writer.EndElement();
			}
			writer.EndElement();
		}
	}

	/// <summary>
	/// B returns a Utt for the name TEXT as matched by StringUtil.wQ and null for any other name,
	/// so callers must handle null.
	/// </summary>
	internal sealed class Utk
	{

		internal static ezz B(System.String name, SqlCollection<SqlExpression> arguments)
		{
			ezz function = null;
			if (StringUtil.wQ("TEXT", name))
			{
				function = new Utt(arguments);
			}
			return function;
		}
	}

	/// <summary>
	/// Batch state: N receives the query parts, B and L hold per-entry row counts and errors read
	/// by index, and coo is the batch count that ClearBatch resets.
	/// </summary>
	internal abstract class Ute : eoF
	{

		protected internal BsonWriter N;

		protected internal readonly IDataConnection S;

		protected internal readonly EngineSettings y;

		protected internal readonly ServerConnection n;

		protected internal System.String Y;

		protected internal SqlTable G;

		protected internal int[] B;

		protected internal System.Exception[] L;

		protected internal int coo = 0;

		protected internal Ute(IDataConnection connection, ServerConnection context)
		{
			S = connection;
			y = context.Y();
			n = context;
		}

		/// <summary>
		/// Writes the q element for a criteria that compares _id with a value on either side; any
		/// other shape raises the not-supported error. An evaluatable value is written through
		/// CommandBuilderUtil.K; otherwise the parameter named by the expression supplies the value
		/// as a string.
		/// </summary>
		protected internal void R(SqlStatement statement, QueryParameterCollection parameters)
		{
			SqlConditionNode node = statement.GetCriteria();
			if (!(node is SqlCriteria))
			{
				throw ErrorFormatter.R(null, "The query '{0}' is not supported.", statement.ToString());
			}
			SqlCriteria criteria = (SqlCriteria)(statement.GetCriteria());
			SqlValueExpression expr = null;
			SqlGeneralColumn column = null;
			if (((criteria.GetLeft() is SqlGeneralColumn)) && StringUtil.wQ("_id", criteria.GetResolvedLeftName()) && ((criteria.GetRight() is SqlValueExpression)))
			{
				column = (SqlGeneralColumn)(criteria.GetLeft());
				expr = ((SqlValueExpression)(criteria.GetRight()));
			}
			else if (((criteria.GetRight() is SqlGeneralColumn)) && StringUtil.wQ("_id", criteria.GetResolvedRightName()) && ((criteria.GetLeft() is SqlValueExpression)))
			{
				column = (SqlGeneralColumn)(criteria.GetRight());
				expr = ((SqlValueExpression)(criteria.GetLeft()));
			}
			else
			{
				throw ErrorFormatter.R(null, "The query '{0}' is not supported.", statement.ToString());
			}
			N.BeginElement("q", 3);
			// The _id type is looked up using Y, the table name and the column's metadata type,
			// and it is passed to whichever writer runs below.
			int type = CommandBuilderUtil.R(S, Y, statement.GetTable().GetName(), "_id", column.GetMetadata().GetInfo().GetDataType());
			if (expr.IsEvaluatable())
			{
				CommandBuilderUtil.K("_id", ComparisonType.EQUAL, expr, type, N, y);
			}
			else
			{
				// Null is written when parameters is null, when no matching parameter is found, or
				// when its original value is null.
				SqlValue sqlValue = SqlValue.GetNullValueInstance();
				if (parameters != null)
				{
					QueryParameter par = mC.j(parameters, expr.GetParameterName());
					if ((par != null) && (par.GetOriginalValue() != null))
					{
						sqlValue = new SqlValue(SqlValueType.STRING, par.GetOriginalValue().ToString());
					}
				}
				CommandBuilderUtil.W("_id", sqlValue, type, false, N);
			}
			N.EndElement();
		}

		/// <summary>
		/// Ignores index and throws message as a plain exception.
		/// </summary>
		public void Mc(int index, System.String message)
		{
			throw new System.Exception(message);
		}

		/// <summary>
		/// There is no bounds check, so an index outside B throws IndexOutOfRangeException;
		/// GetBatchError behaves the same for L.
		/// </summary>
		public int GetBatchAffectedRows(int index)
		{
			int i = B[index];
			return i;
		}

		public System.Exception GetBatchError(int index)
		{
			System.Exception exception = L[index];
			return exception;
		}

		public int GetBatchCount()
		{
			int i = coo;
			return i;
		}

		/// <summary>
		/// Resets only the count and the writer; B and L keep their arrays.
		/// </summary>
		public void ClearBatch()
		{
			coo = 0;
			N = null;
		}
	}

	/// <summary>
	/// Base for catalog listers: T picks the implementation from the schema mode text, and U, Q and
	/// H set the catalog, connection and J, all of which Db uses.
	/// </summary>
	internal abstract class UtU
	{

		protected internal string J;

		/// <summary>
		/// Default catalog name used until U replaces it.
		/// </summary>
		protected internal System.String cop = "EvdeFen";

		protected internal ServerConnection Y;

		public abstract TableInfo[] Db();

		public void U(System.String catalog)
		{
			cop = catalog;
		}

		public void Q(ServerConnection context)
		{
			Y = context;
		}
		public void H(System.String schema)
		{
			J = schema;
		}

		/// <summary>
		/// Only Relational, as matched by StringUtil.wQ, gives UtN; any other text gives Utx.
		/// </summary>
		public static UtU T(System.String schemaMode)
		{
			UtU result = null;
			if (StringUtil.wQ("Relational", schemaMode))
			{
				result = new UtN();
			}
			else
			{
				result = new Utx();
			}
			return result;
		}
	}

	/// <summary>
	/// Lists the collections of database J as TableInfo entries, choosing the listing method by
	/// server version.
	/// </summary>
	internal class Utx : UtU
	{

		/// <summary>
		/// Names shared by every TableInfo this class builds; the static constructor adds two.
		/// </summary>
		public static ItemList<System.String> M = new ItemList<System.String>();

		private static FieldPathNode nameColumn = FieldPathNode.g("name", "name");

		static Utx()
		{
			M.Add("____INTERNAL_TYPE");
			M.Add("____SOURCE_COLLECTION");
		}

		/// <summary>
		/// Reads system.namespaces with an empty query document and keeps the names starting with
		/// the database prefix, cut after the first dot; entries ending in .$_id_ are skipped.
		/// Errors go to Y.ih, and the names gathered so far are returned.
		/// </summary>
		private ItemList<System.String> ListNamespaceCollections(System.String database)
		{
			System.String collection = "system.namespaces";
			QueryRequest request = new QueryRequest(database, collection, Y.Y().y);
			ItemList<System.String> names = new ItemList<System.String>();
			try
			{
				BsonWriter @out = new BsonWriter(null);
				@out.R();
				@out.d();
				byte[] bytes = @out.ToArray();
				request.U = bytes;
				UxY reader = new UxY(Y, request, new Uxm(Y.Y(), nameColumn));
				System.String prefix = database + ".";
				while (reader.DP())
				{
					System.String fullName = (System.String)(reader.Dx(nameColumn.V("name")));
					if (fullName.EndsWith(".$_id_"))
					{
						continue;
					}
					if (fullName.StartsWith(prefix))
					{
						// Example: in database shop, shop.orders gives orders, and shop.a.b gives
						// a.b, because only the first dot is cut.
						names.Add(SubstringUtil.T((System.String)(fullName), fullName.IndexOf(".") + 1));
					}
				}
				reader.Dt();
			}
			catch (System.Exception e)
			{
				Y.ih(StringUtil.dY(e), 0);
			}
			return names;
		}

		/// <summary>
		/// Runs the listing command through a cursor reader that reads cursor.firstBatch and then
		/// cursor.nextBatch, skipping entries of type VIEW; a row whose ok field fails
		/// ColumnReader.A is reported through Y.ih instead of being added.
		/// </summary>
		private ItemList<System.String> ListCollections(System.String database)
		{
			ItemList<System.String> names = new ItemList<System.String>();
			QueryRequest request = new QueryRequest(database, WireMessageBuilder.cpr, Y.Y().y);
			// Chooses the request built by WireMessageBuilder.Q when ServerVersion.Major is below 5, or is 5 with Minor below 3.
			// Otherwise WireMessageBuilder.A builds it for the database.
			if (Y.Y().ServerVersion.Major <= 5 && (Y.Y().ServerVersion.Major != 5 || Y.Y().ServerVersion.Minor < 3))
			{
				request.U = WireMessageBuilder.Q(Y.Y().ServerVersion.Major);
			}
			else
			{
				request.U = WireMessageBuilder.A(Y.Y().ServerVersion.Major, database);
			}
			request.j = -1;
			try
			{
				FieldPathNode[] statusColumns = FieldPathNode.k("ok, code, errmsg, cursor.id", "ok, code, errmsg, cursor.id");
				FieldPathNode firstBatchColumn = FieldPathNode.g("cursor.firstBatch", "cursor.firstBatch");
				FieldPathNode nextBatchColumn = FieldPathNode.g("cursor.nextBatch", "cursor.nextBatch");
				// The empty leading fields put name and type at positions 4 and 5, after the four
				// status fields, which is why Dx(4) and Dx(5) are read below.
				FieldPathNode[] collectionColumns = FieldPathNode.k(",,,,name,type", ",,,,name,type");
				UxH firstBatchReader = new UxH(Y.Y(), firstBatchColumn, collectionColumns, statusColumns);
				UxH nextBatchReader = new UxH(Y.Y(), nextBatchColumn, collectionColumns, statusColumns);
				// statusColumns.Length - 1 is 3, the position of cursor.id in statusColumns.
				UtL reader = new UtL(Y, request, firstBatchReader, nextBatchReader, statusColumns.Length - 1);
				while (reader.DP())
				{
					if (!ColumnReader.A(reader, 0))
					{
						Y.ih(ErrorFormatter.n("Error code: [{0}] - \"{1}\".", reader.Dx(1), reader.Dx(2)), 0);
					}
					else
					{
						System.String type = (System.String)(reader.Dx(5));
						if (!StringUtil.wQ("VIEW", type))
						{
							names.Add((System.String)(reader.Dx(4)));
						}
					}
				}
			}
			catch (System.Exception e)
			{
				Y.ih(StringUtil.dY(e), 0);
			}
			return names;
		}

		protected internal ItemList<System.String> U()
		{
			// Servers at or above ServerVersion.d use the listing command; older ones read
			// system.namespaces.
			if (Y.Y().ServerVersion.Major >= ServerVersion.d.Major)
			{
				return ListCollections(J);
			}
			else
			{
				return ListNamespaceCollections(J);
			}
		}

		/// <summary>
		/// Builds one TableInfo per name, with catalog cop, schema J and type TABLE; a null list
		/// gives an empty array, and both listing methods return a list even when they fail.
		/// </summary>
		public override TableInfo[] Db()
		{
			ItemList<System.String> names = U();
			if (names == null)
			{
				return new TableInfo[0];
			}
			else
			{
				TableInfo[] tables = new TableInfo[names.Mx()];
				for (int i = 0; i < names.Mx(); i++)
				{
					System.String name = names.lb(i);
					TableInfo table = new TableInfo(cop, J, name, "TABLE", null, null, false, M);
					tables[i] = table;
				}
				return tables;
			}
		}
	}

}
