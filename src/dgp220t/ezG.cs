/*
 * Extends the ezY select builder for a table reached through an ArrayTable. DD always places the
 * table's key column (nestedTable.L()) first in the projection, and when the statement has a join
 * it also adds columns qualified by another table. MZ rewrites criteria before they are written: a
 * column named P_id becomes _id, and a criterion on a column whose table resolves to an ArrayTable
 * is nested under that table's path inside $elemMatch. Every other criterion goes to the base MZ
 * unchanged.
 */
namespace dgp220t {
	using System;
	using EvdeFen.Sql;
	internal sealed class ezG : ezY {
		// Fields

		private readonly ArrayTable nestedTable;

		// Constructors

		public ezG (IDataConnection connection, EngineSettings statement, ArrayTable table) : base(connection, statement, new TextBuffer()) {
			nestedTable = table;
		}

		// Methods

        protected internal override ItemList<ezx> DD (SqlCollection<SqlColumn> columns) {
			SqlCollection<SqlColumn> selected = new SqlCollection<SqlColumn>();
			// The key column is added first whether or not there is a join, so the projection is
			// never built from an empty set.
			SqlGeneralColumn keyColumn = new SqlGeneralColumn(nestedTable.L());
			selected.Add (keyColumn);
			if (p.HasJoin ()	) {
				for (int i = 0; i < columns.Size(); i++) {
					SqlColumn column = columns.Get(i);
					Boolean include = false;
					// Unqualified columns (no table) are skipped, as are columns for which
					// StringUtil.wQ(p.GetAlias(), table name) is true; only columns of some other
					// table join the key column.
					if (!(null == column.GetTable() || true == StringUtil.wQ(p.GetAlias(), column.GetTableName()))) {
						include = true;
					}
					if (true == include) {
						selected.Add (column);
					}
				}
			}
			return base.DD (selected);
		}

		protected internal override void MZ (BsonWriter writer, SqlCriteria criteria) {
			SqlExpression left = criteria.GetLeft();
			SqlExpression right = criteria.GetRight();
			if (!(left is SqlColumn)) {
				base.MZ (writer, criteria);
				return;
			}
			SqlColumn column = (SqlColumn)left;
			if (null == column.GetTable()) {
				if(true == StringUtil.wQ( "P_id",column.GetColumnName())) {
					SqlColumn idColumn = new SqlGeneralColumn("_id");
					SqlColumnMeta idMeta = null;
					// Any failure while looking up P_id's metadata is dropped; idMeta then stays
					// null and the criterion is still written against _id, just without metadata.
					try {
						String tableSchema = StatementUtil.T (p, O);
						ColumnFinder tableInfo = mC.g (q, (String)null, tableSchema, p.GetName());
						ColumnInfo idInfo = tableInfo.A("P_id");
						idMeta = new SqlColumnMeta(idInfo);
					} catch (Exception) {
					}
					
					idColumn.SetMetadata(idMeta);

					SqlCriteria idCriteria = new SqlCriteria(idColumn,criteria.GetOperator(),criteria.GetRight());
					base.MZ (writer, idCriteria);
				} else {
					base.MZ (writer, criteria);
				}
				return;
			}
			// A qualified column whose table ArrayTable.R cannot resolve is written by the base as
			// an ordinary criterion.
			ArrayTable childTable = ArrayTable.R (column.GetTable (), q);
			if (null == childTable) {
				base.MZ (writer, criteria);
				return;
			}
			String path = childTable.f();
			// The criterion is nested two levels deep, an element named by the array path and then
			// $elemMatch inside it; the two EndElement calls at the end close them in reverse
			// order.
			writer.BeginElement(path, 3);

			if(true == StringUtil.wQ("P_id",column.GetColumnName())) {
				column = new SqlGeneralColumn("_id");
			}
			int valueType;
			if (right.IsEvaluatable ()) {
				SqlValue value = right.Evaluate ();
				valueType = value.GetDataType ();
			} else {
				// A right side that cannot be evaluated gets valueType 16, which is used only by
				// the type lookup below.
				valueType = 16;
			}
			String schema;
			if (column.GetTable () != null) {
				schema = StatementUtil.T (column.GetTable (), O);
			} else {
				schema = StatementUtil.T (p, O);
			}
			String tableName = column.GetTable () != null ? column.GetTable ().GetName () : p.GetValidName ();
			int dataType;
			// Column metadata takes precedence; the schema/table/column lookup, and with it
			// valueType, is used only when the column has none.
			if (column.GetMetadata () != null) {
				dataType = ColumnReader.V (column.GetMetadata ().GetInfo ().GetDataType ());
			} else {
				dataType = CommandBuilderUtil.R (q, schema, tableName, column.GetColumnName (), valueType);
			}
			writer.BeginElement("$elemMatch", 3);
			CommandBuilderUtil.K(column.GetColumnName(), criteria.GetOperator(), right, dataType, writer, O);
			writer.EndElement();
			writer.EndElement();
		}
	}
}
