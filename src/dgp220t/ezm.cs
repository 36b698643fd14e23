/*
 * Writes an insert command. When rows are given, each NamedRow becomes one document whose fields
 * are read by column alias; with no rows, one document is built from each selected column's value
 * expression, which may be a constant, a formula or an expression list. The "ordered" and
 * bypass-validation options follow when set, then U, and the serialized bytes are returned.
 */
namespace dgp220t {
	using System;
	using EvdeFen.Sql;
	internal sealed class ezm : CommandBuilder {
		// Fields

		private readonly NamedRow[] rows;

		// Constructors

		protected internal ezm (IDataConnection connection, EngineSettings statement, NamedRow[] insertRows, TextBuffer options) : base(connection, statement, options) {
			rows = insertRows;
		}

		// Methods

        protected internal override byte[] Di() {
			BsonWriter writer = new BsonWriter(this);
			writer.R();
			writer.BeginElement("insert", 2);
			writer.WriteValue((object)v.GetTableName());
			writer.EndElement();
			writer.BeginElement("documents", 4);
			// A null rows array and an empty one both fall to the single-document branch.
			if (null != rows && rows.Length > 0) {
				//multi-document insert
				int rowIndex;
				for (rowIndex = 0; rowIndex < rows.Length; rowIndex++) {
					BsonNode document = new BsonNode();
					// Each document is named by its row index as text, so the first row gives "0".
					document.a = String.Concat((object)rowIndex);
					document.n = 3;
					NamedRow row = rows[rowIndex];
					EvdeFen.Sql.SqlCollectionEnum<SqlColumn> columns = o.GetEnumerator();
					try {
						while(columns.MoveNext()) { SqlColumn column = columns.Current;
							{
							String text = "";
							// If row.Get throws, the exception is dropped and text stays "", so a
							// missing alias does not stop the insert.
							try {
								String alias = column.GetAlias();
								text = row.Get (alias);
							} catch(Exception) {
							}
							SqlValue value;
							if (false == CommandBuilderUtil.s (text)) {
								value = new SqlValue(SqlValueType.STRING, text);
							} else {
								value = SqlValue.GetNullValueInstance();
							}
							s(document, column, value);
							}
						}
						} finally {
						if (columns != null) {
							columns.Dispose();
						}
					}
					CommandBuilderUtil.R (document, writer);
				}
			} else {
				//single document insert and could contain formula/functions in the select fields
				BsonNode document = new BsonNode();
				document.a = "0";
				document.n = 3;
				int columnIndex;
				for (columnIndex = 0; columnIndex < o.Size(); columnIndex++) {
					SqlColumn column = o.Get(columnIndex);
					SqlExpression valueExpr = column.GetValueExpr();
					// Evaluable expressions are written through s with their value, formulas and
					// lists through U with their parameter expressions; any other expression kind
					// writes nothing for that column.
					if (valueExpr.IsEvaluatable()) {
						SqlValue value = valueExpr.Evaluate();
						s (document, column, value);
					} else if (valueExpr is SqlFormulaColumn) {
						U (document, column, ((SqlFormulaColumn)valueExpr).GetParameters().ToArray(typeof(SqlExpression)));
					} else if (valueExpr is SqlExpressionList) {
						U(document, column, ((SqlExpressionList)valueExpr).GetExprList());
					}
				}
				CommandBuilderUtil.R (document, writer);
			}
			writer.EndElement();
			// The "ordered" element is written only when O.cpy is set, and then always with the
			// text "false".
			if (O.cpy) {
				//ordered
				writer.BeginElement("ordered", 8);
				writer.WriteValue((object)"false");
				writer.EndElement();
			}
			if (O.cqp) {
				//bypassDocumentValidation
				Ec (writer, O.cqq, O.x, O.cqr);
			}
			U(writer);
			writer.d();
			byte[] result = writer.ToArray();
			return result;
		}
	}
}
