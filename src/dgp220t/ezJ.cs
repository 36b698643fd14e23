/*
 * Writes an insert command for a batch of NamedRow values into the BsonWriter passed to the
 * constructor. Each selected column in o is first mapped to its index in the row values, using the
 * alias table of the first row, and to a FieldPathNode; each row then becomes one document whose
 * values pass through AppendValue. The "ordered" and bypass-validation options follow when set,
 * then U. The command is left in commandWriter, while Di itself returns an empty array.
 */
namespace dgp220t {
	using System;
	using System.Collections;
	using EvdeFen.Sql;
	internal sealed class ezJ : CommandBuilder {
		// Fields

		private readonly NamedRow[] rows;
		private readonly BsonWriter commandWriter;

		// Constructors

		public ezJ (IDataConnection connection, EngineSettings statement, NamedRow[] insertRows, TextBuffer options, BsonWriter writer) : base(connection, statement, options) {
			rows = insertRows;
			commandWriter = writer;
		}

		// Methods

        protected internal override byte[] Di() {
			// With no rows nothing is written to commandWriter, not even the collection name.
			if (null == rows || rows.Length == 0) {
				return new byte[0];
			}
			commandWriter.R();
			commandWriter.BeginElement("insert", 2);
			commandWriter.WriteValue((object)v.GetTableName());
			commandWriter.EndElement();
			commandWriter.BeginElement("documents", 4);
			// positions and paths are indexed like o, so the columnIndex lookups in the row loop
			// line up with them.
			int[] positions = new int[o.Size()];
			// Positions come from the first row only, so every row is read with that layout; an
			// alias missing from the table yields null and the unboxing cast to int throws.
			Hashtable columnIndexes = rows[0].vZ();
			int count = 0;
			FieldPathNode[] paths = new FieldPathNode[o.Size()];
			EvdeFen.Sql.SqlCollectionEnum<SqlColumn> columns = o.GetEnumerator();
			try {
				while(columns.MoveNext()) { SqlColumn column = columns.Current;
					{
					// Aliases are lower-cased before the lookup, so only lower-case keys in the
					// table can match.
					String alias = column.GetAlias().ToLower();
					positions[count] = (int)columnIndexes[(object)alias];
					paths[count] = FieldPathNode.e (column.GetColumnName(), column.GetColumnName(), ",", O.cpx [0]);
					count++;
					}
				}
				} finally {
				if (columns != null) {
					columns.Dispose();
				}
			}
			BsonNode document = new BsonNode();
			document.n = 3;
			for (int rowIndex = 0; rowIndex < rows.Length; rowIndex++) {
				// The document is named by the row index as text, so the third row gives "2".
				document.a = String.Concat( (object)rowIndex);
				NamedRow row = rows[rowIndex];
				ArrayList values = row.ty();
				for (int columnIndex = 0; columnIndex < o.Size(); columnIndex++) {
					SqlColumn column = o.Get(columnIndex);
					int position = positions[columnIndex];
					// Row values are cast to String, so a non-string entry throws
					// InvalidCastException.
					String text = (String)values [position]; 
					SqlValue value;
					// When CommandBuilderUtil.s(text) is true the value is the shared null
					// instance; otherwise the text is kept as a STRING value.
					if (false == CommandBuilderUtil.s ( text)) {
						value = new SqlValue(SqlValueType.STRING, text);
					} else {
						value = SqlValue.GetNullValueInstance();
					}
					AppendValue (document, column, value, paths [columnIndex]);
				}
				CommandBuilderUtil.R (document, commandWriter);
			}
			commandWriter.EndElement();
			if (O.cpy) {
				//ordered
				commandWriter.BeginElement("ordered", 8);
				commandWriter.WriteValue((object)"false");
				commandWriter.EndElement();
			}
			if (O.cqp) {
				//bypassDocumentValidation
				Ec (commandWriter, O.cqq, O.x, O.cqr);
			}
			U(commandWriter);
			commandWriter.d();
			return new byte[0];
		}

		private void AppendValue (BsonNode document, SqlColumn column, SqlValue value, FieldPathNode path) {
			String schema = StatementUtil.T (p, O);
			int dataType;
			// Null values take code 10 directly and skip both metadata and lookup; the reference
			// test catches the shared instance and GetValueType catches any other null value.
			if ((object)value == (object)SqlValue.GetNullValueInstance() || value.GetValueType() == SqlValueType.NULL) {
				dataType = 10;
			} else {
				if (column.GetMetadata() != null) {
					dataType = ColumnReader.V( column.GetMetadata().GetInfo().GetDataType());
				} else {
					dataType = CommandBuilderUtil.R (q, schema, p.GetName (), column.GetColumnName (), value.GetDataType ());
				}
				// A lookup result of 10 for a non-null value is retried with a null connection and
				// the same schema, table, column and value type.
				if (dataType == 10) {
					dataType = CommandBuilderUtil.R ((IDataConnection)null, schema, p.GetName (), column.GetColumnName (), value.GetDataType ());
				}
			}
			// Type code 7 gets a second pass through CommandBuilderUtil.X using option O.cqj.
			if (dataType == 7) {
				dataType = CommandBuilderUtil.X (dataType, value, O.cqj);
			}
			// The text form is produced for the final type code and written at the column's field
			// path inside the row document.
			String text = CommandBuilderUtil.Q (value, dataType, false);
			FieldPathWriter.R (path, document, dataType, text);
		}
	}
}
