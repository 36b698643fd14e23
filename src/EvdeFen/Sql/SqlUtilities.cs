using System;
using System.Collections.Generic;
using System.Globalization;

namespace EvdeFen.Sql{
	/// <summary>
	/// Helpers over the syntax tree: finding tables, columns and parameters, table-name
	/// conventions (temporary tables end in #TEMP, cache tables in #CACHE), and the arithmetic of
	/// SqlOperationExpression.
	/// </summary>
	public static class SqlUtilities{
		private static readonly string[] Aggregations = { "COUNT", "SUM", "AVG", "MIN", "MAX" };
		private static readonly string[] NoTableNames = { "DUAL", "DUMMY", "SYS_DUMMY" };

		/// <summary>
		/// The tables the statement reads from the source, through joins and nested queries.
		/// </summary>
		public static SqlCollection<SqlTable> GetSourceTables(SqlStatement statement){
			SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();
			AddSourceTables(statement, tables);
			return tables;
		}

		/// <summary>
		/// The tables of the statement that match accepts (searching nested queries and joins), as
		/// match creates them.
		/// </summary>
		public static SqlCollection<SqlTable> GetTables(SqlStatement statement, ITableMatch match){
			SqlCollection<SqlTable> tables = new SqlCollection<SqlTable>();
			// A null statement gives an empty collection.
			AddTables(statement == null ? null : statement.GetTable(), match, tables);
			return tables;
		}

		/// <summary>
		/// Whether name stands for no table (null, empty, or a dummy table such as DUAL).
		/// </summary>
		public static bool IsNoTable(string name){
			if (string.IsNullOrEmpty(name)) {
				return true;
			}
			foreach (string noTable in NoTableNames) {
				if (string.Equals(name, noTable, StringComparison.OrdinalIgnoreCase)) {
					return true;
				}
			}
			return false;
		}

		public static bool IsTempTable(string name){
			return name != null && name.EndsWith("#TEMP", StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsTempTable(SqlTable table){
			return table != null && IsTempTable(table.GetName());
		}

		public static bool IsCacheTable(string name){
			return name != null && name.EndsWith("#CACHE", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The temporary table that holds rows for table: the same name with #TEMP.
		/// </summary>
		public static SqlTable BuildTempTable(SqlTable table){
			// Keeps an existing suffix so it is never doubled: ORDERS#TEMP stays ORDERS#TEMP.
			string name = IsTempTable(table.GetName()) ? table.GetName() : table.GetName() + "#TEMP";
			return new SqlTable(table.GetCatalog(), table.GetSchema(), name);
		}

		public static bool IsKnownAggragation(string name){
			// Upper-casing makes the match case-insensitive, so count and Count are both accepted.
			return name != null && Array.IndexOf(Aggregations, name.ToUpperInvariant()) >= 0;
		}

		/// <summary>
		/// Whether the column is a value that needs no row: a literal, or a scalar function of literals.
		/// </summary>
		public static bool IsConstantColumn(SqlColumn column){
			if (column is SqlConstantColumn) {
				return true;
			}
			SqlFormulaColumn formula = column as SqlFormulaColumn;
			// A scalar function with no arguments is not treated as constant.
			if (formula != null && formula.IsScalarFunction() && formula.GetParameters().Size() > 0) {
				foreach (SqlExpression parameter in formula.GetParameters()) {
					// A parameter marker makes the column non-constant, because its value comes
					// from binding.
					if (!(parameter is SqlValueExpression) || ((SqlValueExpression)parameter).IsParameter()) {
						return false;
					}
				}
				return true;
			}
			return column is SqlOperationColumn && column.IsEvaluatable();
		}

		/// <summary>
		/// Checks what the parser cannot: a grouped or aggregate query selects only grouped
		/// columns and aggregates, and ORDER BY positions fall within the select list.
		/// </summary>
		public static void CheckQuerySemantic(SqlQueryStatement query){
			// Unions are skipped, and their branches are not checked here.
			if (query == null || query is SqlSelectUnionStatement) {
				return;
			}
			bool hasAggregate = false;
			foreach (SqlColumn column in query.GetColumns()) {
				SqlFormulaColumn formula = column as SqlFormulaColumn;
				if (formula != null && IsKnownAggragation(formula.GetColumnName())) {
					hasAggregate = true;
				}
			}
			if (hasAggregate || query.GetGroupBy().Size() > 0) {
				foreach (SqlColumn column in query.GetColumns()) {
					// Only general columns are checked; formula and constant columns pass.
					if (column is SqlGeneralColumn && !IsGrouped((SqlGeneralColumn)column, query.GetGroupBy())) {
						throw new ParseException("SqlParser", "Column '" + column.GetColumnName() + "' must be in the GROUP BY clause or used in an aggregate.");
					}
				}
			}
			foreach (SqlOrderSpec spec in query.GetOrderBy()) {
				SqlValueExpression position = spec.GetExpr() as SqlValueExpression;
				// Asterisk queries are skipped, because the select list size is unknown.
				if (position != null && !position.IsParameter() && position.Evaluate().GetValueType() == SqlValueType.NUMBER && !query.IsAsteriskQuery()) {
					int index = position.Evaluate().GetValueAsInt(0);
					// Positions are 1-based: with three columns, ORDER BY 0 or 4 throws.
					if (index < 1 || index > query.GetColumns().Size()) {
						throw new ParseException("SqlParser", "ORDER BY position " + index + " is not in the select list.");
					}
				}
			}
		}

		/// <summary>
		/// Adds a QueryParameter for each parameter marker of the statement, named without its
		/// marker ("?" markers by their position from 1), with the value bound to it, if any.
		/// </summary>
		public static void CollectParameters(SqlStatement statement, List<QueryParameter> parameters){
			int position = 1;
			foreach (SqlValueExpression marker in statement.GetParameterList()) {
				if (!marker.IsParameter()) {
					continue;
				}
				string name = marker.GetParameterName();
				// "?" markers are numbered only among themselves: "?, @id, ?" gives 1, id, 2.
				if (name == "?") {
					name = (position++).ToString(CultureInfo.InvariantCulture);
				} else if (name.Length > 1 && (name[0] == '@' || name[0] == ':')) {
					name = name.Substring(1);
				}
				SqlValue value = marker.IsEvaluatable() ? marker.Evaluate() : null;
				// An unbound marker is reported as VARCHAR with a null value.
				parameters.Add(new QueryParameter(name, value == null ? (int)DataType.VARCHAR : value.GetDataType(), value == null ? null : value.GetOriginalValue()));
			}
		}

		/// <summary>
		/// Adds to found every element of source the comparer matches (CompareTo gives 0).
		/// </summary>
		public static void FetchElement<T>(SqlCollection<T> source, SqlCollection<T> found, ISqlElementComparable<T> comparer) where T : ISqlElement{
			foreach (T element in source) {
				if (comparer.CompareTo(element) == 0) {
					found.Add(element);
				}
			}
		}

		public static object GetObjectFromSqlValue(SqlValue value){
			// A missing value and SQL null both map to null.
			return value == null || value.IsNull() ? null : value.GetOriginalValue();
		}

		/// <summary>
		/// The parameter markers of a statement in the order they stand in its text.
		/// </summary>
		internal static SqlCollection<SqlValueExpression> CollectMarkers(SqlStatement statement){
			SqlCollection<SqlValueExpression> markers = new SqlCollection<SqlValueExpression>();
			AddMarkers(statement, markers);
			return markers;
		}

		/// <summary>
		/// Markers must come out in text order, because CollectParameters numbers "?" markers by
		/// that order.
		/// </summary>
		private static void AddMarkers(SqlStatement statement, SqlCollection<SqlValueExpression> markers){
			if (statement == null) {
				return;
			}
			// WITH comes first in the text, so CTE markers come before the body's.
			foreach (SqlCommonTableExpression cte in statement.GetWithClause()) {
				AddMarkers(cte.GetQuery(), markers);
			}
			SqlSelectUnionStatement union = statement as SqlSelectUnionStatement;
			if (union != null) {
				AddMarkers(union.GetLeft(), markers);
				AddMarkers(union.GetRight(), markers);
			} else if (statement is SqlInsertStatement) {
				SqlInsertStatement insert = (SqlInsertStatement)statement;
				// An INSERT carries its values either as VALUES rows or as column value
				// expressions, never walked both ways.
				if (insert.GetValues().Size() > 0) {
					foreach (SqlExpression[] row in insert.GetValues()) {
						foreach (SqlExpression expr in row) {
							AddMarkers(expr, markers);
						}
					}
				} else {
					foreach (SqlColumn column in insert.GetColumns()) {
						AddMarkers(column.GetValueExpr(), markers);
					}
				}
				AddMarkers(insert.GetSelect(), markers);
				return;
			} else if (statement is SqlSelectIntoStatement) {
				AddMarkers(((SqlSelectIntoStatement)statement).GetSelectStatement(), markers);
				return;
			} else if (statement is SqlCallSPStatement && !(statement is SqlExecStatement)) {
				foreach (SqlValueExpression argument in statement.GetParameterList()) {
					markers.Add(argument);
				}
				return;
			} else if (statement is SqlReplicateStatement) {
				AddMarkers(((SqlReplicateStatement)statement).GetSelect(), markers);
				return;
			} else {
				foreach (SqlColumn column in statement.GetColumns()) {
					// Query columns are themselves expressions; for other statements the marker
					// sits in the assigned value, as in SET col = ?.
					AddMarkers(statement is SqlQueryStatement ? column : column.GetValueExpr(), markers);
				}
				// FROM follows the select list, and WHERE follows FROM.
				AddTableMarkers(statement.GetTable(), markers);
				if (statement is SqlUpdateStatement) {
					foreach (SqlTable table in ((SqlUpdateStatement)statement).GetFromClause()) {
						AddTableMarkers(table, markers);
					}
				}
				AddMarkers(statement.GetCriteria(), markers);
			}
			SqlQueryStatement query = statement as SqlQueryStatement;
			if (query != null) {
				// Trailing clauses follow text order: GROUP BY, HAVING, ORDER BY, LIMIT, OFFSET.
				foreach (SqlExpression expr in query.GetGroupBy()) {
					AddMarkers(expr, markers);
				}
				AddMarkers(query.GetHavingClause(), markers);
				foreach (SqlOrderSpec spec in query.GetOrderBy()) {
					AddMarkers(spec.GetExpr(), markers);
				}
				AddMarkers(query.GetLimitExpr(), markers);
				AddMarkers(query.GetOffsetExpr(), markers);
			}
		}

		private static void AddTableMarkers(SqlTable table, SqlCollection<SqlValueExpression> markers){
			if (table == null) {
				return;
			}
			AddTablePartMarkers(table, markers);
			// Each joined table's markers come before its ON condition.
			while (table.HasJoin()) {
				SqlJoin join = table.GetJoin();
				table = join.GetTable();
				AddTablePartMarkers(table, markers);
				AddMarkers(join.GetCondition(), markers);
			}
		}

		private static void AddTablePartMarkers(SqlTable table, SqlCollection<SqlValueExpression> markers){
			if (table.IsNestedQueryTable()) {
				AddMarkers(table.GetQuery(), markers);
			} else if (table.IsNestedJoinTable()) {
				AddTableMarkers(table.GetNestedJoin(), markers);
			} else if (table.IsFunctionValueTable()) {
				foreach (SqlExpression value in table.GetTableValueFunction().GetValues()) {
					AddMarkers(value, markers);
				}
			}
		}

		private static void AddMarkers(SqlExpression expr, SqlCollection<SqlValueExpression> markers){
			if (expr == null) {
				return;
			}
			if (expr is SqlValueExpression) {
				if (((SqlValueExpression)expr).IsParameter()) {
					markers.Add((SqlValueExpression)expr);
				}
			} else if (expr is SqlFormulaColumn) {
				foreach (SqlExpression parameter in ((SqlFormulaColumn)expr).GetParameters()) {
					AddMarkers(parameter, markers);
				}
			} else if (expr is SqlColumn) {
				AddMarkers(((SqlColumn)expr).GetExpr(), markers);
			} else if (expr is SqlOperationExpression) {
				AddMarkers(((SqlOperationExpression)expr).GetLeft(), markers);
				AddMarkers(((SqlOperationExpression)expr).GetRight(), markers);
			} else if (expr is SqlExpressionList) {
				foreach (SqlExpression item in ((SqlExpressionList)expr).GetExprList()) {
					AddMarkers(item, markers);
				}
			} else if (expr is SqlSubQueryExpression) {
				AddMarkers(((SqlSubQueryExpression)expr).GetQuery(), markers);
			} else if (expr is SqlCondition) {
				AddMarkers(((SqlCondition)expr).GetLeft(), markers);
				AddMarkers(((SqlCondition)expr).GetRight(), markers);
			} else if (expr is SqlConditionNot) {
				AddMarkers(((SqlConditionNot)expr).GetCondition(), markers);
			} else if (expr is SqlCriteria) {
				AddMarkers(((SqlCriteria)expr).GetLeft(), markers);
				AddMarkers(((SqlCriteria)expr).GetRight(), markers);
				AddMarkers(((SqlCriteria)expr).GetEscape(), markers);
			} else if (expr is SqlConditionInSelect) {
				AddMarkers(((SqlConditionInSelect)expr).GetLeft(), markers);
				AddMarkers(((SqlConditionInSelect)expr).GetRightQuery(), markers);
			} else if (expr is SqlConditionExists) {
				AddMarkers(((SqlConditionExists)expr).GetSubQuery(), markers);
			}
		}

		/// <summary>
		/// Visits condition and, through AND, OR and NOT, each condition under it.
		/// </summary>
		internal static void AcceptCondition(SqlExpression condition, ISqlQueryVisitor visitor){
			SqlConditionNode node = condition as SqlConditionNode;
			if (node == null) {
				return;
			}
			// Pre-order: the parent is visited before its left and right children.
			node.Accept(visitor);
			if (node is SqlCondition) {
				AcceptCondition(((SqlCondition)node).GetLeft(), visitor);
				AcceptCondition(((SqlCondition)node).GetRight(), visitor);
			} else if (node is SqlConditionNot) {
				AcceptCondition(((SqlConditionNot)node).GetCondition(), visitor);
			}
		}

		/// <summary>
		/// SELECT * FROM the statement's table WHERE its condition.
		/// </summary>
		internal static SqlSelectStatement SelectOf(SqlStatement statement){
			SqlSelectStatement select = new SqlSelectStatement(statement.GetDialect());
			select.SetTable(statement.GetTable());
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			columns.Add(new SqlWildcardColumn());
			select.SetColumns(columns);
			select.SetCriteria(statement.GetCriteria());
			return select;
		}

		/// <summary>
		/// left op right: || joins text; the others are arithmetic on numbers (dates plus days for
		/// + and -). A null operand gives null.
		/// </summary>
		internal static SqlValue Operate(SqlOperationType op, SqlValue left, SqlValue right){
			// Null propagates before the operator is checked, so even NULL || 'a' is null.
			if (left == null || right == null || left.IsNull() || right.IsNull()) {
				return SqlValue.GetNullValueInstance();
			}
			if (op == SqlOperationType.CONCAT) {
				return new SqlValue(SqlValueType.STRING, left.GetValueAsString("") + right.GetValueAsString(""));
			}
			// Only a date on the left counts as a date; days may be fractional, so adding 1.5 adds
			// 36 hours.
			if (left.GetOriginalValue() is DateTime && (op == SqlOperationType.PLUS || op == SqlOperationType.MINUS)) {
				double days = right.GetValueAsDouble(0);
				return new SqlValue(SqlValueType.DATETIME, (object)((DateTime)left.GetOriginalValue()).AddDays(op == SqlOperationType.PLUS ? days : -days));
			}
			// With a string operand, + concatenates unless both sides parse as numbers: '2' + 3
			// gives 5, but 'a' + 3 gives "a3".
			if (op == SqlOperationType.PLUS && (left.GetValueType() == SqlValueType.STRING || right.GetValueType() == SqlValueType.STRING) && !(IsNumber(left) && IsNumber(right))) {
				return new SqlValue(SqlValueType.STRING, left.GetValueAsString("") + right.GetValueAsString(""));
			}
			// DIVIDE never takes the integer path, so 7 / 2 gives 3.5 rather than 3.
			bool integral = IsIntegral(left) && IsIntegral(right);
			if (integral && op != SqlOperationType.DIVIDE) {
				// Values pass through double, so longs beyond 2^53 lose precision before the
				// integer arithmetic.
				long a = (long)left.GetValueAsDouble(0);
				long b = (long)right.GetValueAsDouble(0);
				switch (op) {
					// Long arithmetic runs unchecked, so overflow wraps instead of throwing.
					case SqlOperationType.PLUS: return Number(a + b);
					case SqlOperationType.MINUS: return Number(a - b);
					case SqlOperationType.MULTIPLY: return Number(a * b);
					case SqlOperationType.MODULUS: return b == 0 ? SqlValue.GetNullValueInstance() : Number(a % b);
					// Every operator not listed above is computed as bitwise AND.
					default: return Number(a & b);
				}
			}
			double x = left.GetValueAsDouble(0);
			double y = right.GetValueAsDouble(0);
			switch (op) {
				case SqlOperationType.PLUS: return new SqlValue(SqlValueType.NUMBER, (object)(x + y));
				case SqlOperationType.MINUS: return new SqlValue(SqlValueType.NUMBER, (object)(x - y));
				case SqlOperationType.MULTIPLY: return new SqlValue(SqlValueType.NUMBER, (object)(x * y));
				// Division or modulus by zero yields SQL null rather than infinity, NaN or an
				// exception.
				case SqlOperationType.DIVIDE: return y == 0 ? SqlValue.GetNullValueInstance() : new SqlValue(SqlValueType.NUMBER, (object)(x / y));
				case SqlOperationType.MODULUS: return y == 0 ? SqlValue.GetNullValueInstance() : new SqlValue(SqlValueType.NUMBER, (object)(x % y));
				// Operands are truncated to long before the AND, so 5.9 AND 3 is 5 & 3 = 1.
				default: return Number((long)x & (long)y);
			}
		}

		private static SqlValue Number(long value){
			// A result that fits in int is boxed as int, otherwise as long; 3000000000 stays long.
			return value >= int.MinValue && value <= int.MaxValue ? new SqlValue(SqlValueType.NUMBER, (object)(int)value) : new SqlValue(SqlValueType.NUMBER, (object)value);
		}

		private static bool IsNumber(SqlValue value){
			double d;
			object original = value.GetOriginalValue();
			// A non-string original counts as a number without parsing.
			return !(original is string) || double.TryParse((string)original, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
		}

		private static bool IsIntegral(SqlValue value){
			object original = value.GetOriginalValue();
			if (original is int || original is long || original is short || original is byte) {
				return true;
			}
			long l;
			// Integer strings such as "12" count as integral; "12.0" does not and takes the double
			// path.
			return original is string && long.TryParse((string)original, NumberStyles.Integer, CultureInfo.InvariantCulture, out l);
		}

		private static bool IsGrouped(SqlGeneralColumn column, SqlCollection<SqlExpression> groupBy){
			foreach (SqlExpression expr in groupBy) {
				SqlColumn grouped = expr as SqlColumn;
				// A grouped expression matches by column name or alias, ignoring case.
				if (grouped != null && (string.Equals(grouped.GetColumnName(), column.GetColumnName(), StringComparison.OrdinalIgnoreCase) || string.Equals(grouped.GetColumnName(), column.GetAlias(), StringComparison.OrdinalIgnoreCase))) {
					return true;
				}
			}
			return false;
		}

		private static void AddSourceTables(SqlStatement statement, SqlCollection<SqlTable> tables){
			if (statement == null) {
				return;
			}
			SqlSelectUnionStatement union = statement as SqlSelectUnionStatement;
			if (union != null) {
				AddSourceTables(union.GetLeft(), tables);
				AddSourceTables(union.GetRight(), tables);
				return;
			}
			SqlInsertStatement insert = statement as SqlInsertStatement;
			// For INSERT ... SELECT, both the target table and the tables the select reads are
			// included.
			if (insert != null && insert.GetSelect() != null) {
				AddChain(insert.GetTable(), tables);
				AddSourceTables(insert.GetSelect(), tables);
				return;
			}
			// For other statements the table chain, including a DML target, is taken as the
			// source.
			AddChain(statement.GetTable(), tables);
		}

		private static void AddChain(SqlTable table, SqlCollection<SqlTable> tables){
			for (; table != null; table = table.HasJoin() ? table.GetJoin().GetTable() : null) {
				if (table.IsNestedQueryTable()) {
					AddSourceTables(table.GetQuery(), tables);
				} else if (table.IsNestedJoinTable()) {
					AddChain(table.GetNestedJoin(), tables);
				} else if (table.IsSourceTable() && !IsNoTable(table.GetName())) {
					tables.Add(table);
				}
			}
		}

		private static void AddTables(SqlTable table, ITableMatch match, SqlCollection<SqlTable> tables){
			for (; table != null; table = table.HasJoin() ? table.GetJoin().GetTable() : null) {
				TablePartType type = table.IsNestedQueryTable() ? TablePartType.NestedQuery : table.IsNestedJoinTable() ? TablePartType.NestedJoin : table.IsFunctionValueTable() ? TablePartType.TVF : TablePartType.SimpleTable;
				// Accept and Unwind are independent, so a nested query can be both collected and
				// searched.
				if (match.Accept(table, type)) {
					tables.Add(match.Create(table, type));
				}
				if (match.Unwind(table, type)) {
					if (type == TablePartType.NestedQuery) {
						// Only the nested query's FROM chain is searched, not subqueries in its
						// conditions.
						AddTables(table.GetQuery().GetTable(), match, tables);
					} else if (type == TablePartType.NestedJoin) {
						AddTables(table.GetNestedJoin(), match, tables);
					}
				}
			}
		}
	}
}
