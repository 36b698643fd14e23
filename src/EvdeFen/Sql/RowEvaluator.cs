using System;
using System.Collections.Generic;

namespace EvdeFen.Sql{
	/// <summary>
	/// Evaluates expressions and conditions over one row of a result: columns are found by name
	/// or alias (and table, when qualified), functions through the connection's resolver or the
	/// built-in ones, aggregates from the values computed for the row's group. Conditions follow
	/// SQL's three-valued logic; a row passes a WHERE only when it is true.
	/// </summary>
	internal sealed class RowEvaluator : ISqlExprEvaluator{
		private readonly ColumnInfo[] _metadata;
		private readonly IDataConnection _connection;
		private readonly Func<SqlQueryStatement, List<object[]>> _subQuery;
		/// <summary>
		/// Sub-query results are cached per statement for the evaluator's life. Each sub-query runs
		/// once, and its rows are reused for every row evaluated.
		/// </summary>
		private readonly Dictionary<SqlQueryStatement, List<object[]>> _subQueryRows = new Dictionary<SqlQueryStatement, List<object[]>>();
		private object[] _row;
		private IDictionary<string, object> _aggregates;

		internal RowEvaluator(ColumnInfo[] metadata, IDataConnection connection, Func<SqlQueryStatement, List<object[]>> subQuery){
			_metadata = metadata;
			_connection = connection;
			_subQuery = subQuery;
		}

		internal void SetRow(object[] row, IDictionary<string, object> aggregates){
			_row = row;
			_aggregates = aggregates;
		}

		public SqlValue Evaluate(SqlExpression expr){
			return Wrap(ValueOf(expr));
		}

		/// <summary>
		/// Whether the condition is true for the row (false or unknown give false).
		/// </summary>
		internal bool Test(SqlExpression condition){
			// A null condition passes every row.
			return condition == null || Truth(condition) == true;
		}

		/// <summary>
		/// The position of the column in the row's metadata, or -1.
		/// </summary>
		internal int IndexOf(SqlColumn column){
			string name = column.GetColumnName();
			SqlTable table = column.GetTable();
			string qualifier = table == null ? null : table.GetAlias();
			int found = -1;
			for (int i = 0; i < _metadata.Length; i++) {
				ColumnInfo info = _metadata[i];
				// A column matches by its alias or its name, ignoring case.
				if (!Same(name, info.GetColumnAlias()) && !Same(name, info.GetColumnName())) {
					continue;
				}
				// For a qualified reference, a column of the named table is returned at once, and
				// a column of another table is skipped. A column with no table information is
				// still a candidate.
				if (qualifier != null && (info.GetTableAlias() != null || info.GetTableName() != null)) {
					if (Same(qualifier, info.GetTableAlias()) || Same(qualifier, info.GetTableName())) {
						return i;
					}
					continue;
				}
				// Among several matches the first wins; ambiguity is not reported.
				if (found < 0) {
					found = i;
				}
			}
			return found;
		}

		internal object ValueAt(int index){
			return _row[index];
		}

		internal object ValueOf(SqlExpression expr){
			if (expr == null) {
				return null;
			}
			if (expr is SqlValueExpression) {
				SqlValueExpression value = (SqlValueExpression)expr;
				// An unbound parameter throws rather than evaluating as null.
				if (value.IsParameter() && !value.IsEvaluatable()) {
					throw new InvalidOperationException("No value is bound to the parameter " + value.GetParameterName() + ".");
				}
				return Plain(value.Evaluate());
			}
			if (expr is SqlConditionNode) {
				bool? truth = Truth(expr);
				// A condition used as a value gives true, false or null.
				return truth.HasValue ? (object)truth.Value : null;
			}
			if (expr is SqlFormulaColumn) {
				return Formula((SqlFormulaColumn)expr);
			}
			if (expr is SqlGeneralColumn) {
				SqlColumn column = (SqlColumn)expr;
				int index = IndexOf(column);
				if (index < 0) {
					throw new InvalidOperationException("Column '" + column.GetColumnName() + "' was not found.");
				}
				return _row[index];
			}
			if (expr is SqlOperationExpression) {
				SqlOperationExpression operation = (SqlOperationExpression)expr;
				return Plain(SqlUtilities.Operate(operation.GetOperator(), Wrap(ValueOf(operation.GetLeft())), Wrap(ValueOf(operation.GetRight()))));
			}
			if (expr is SqlColumn) {
				SqlExpression inner = ((SqlColumn)expr).GetExpr();
				if (inner != null) {
					return ValueOf(inner);
				}
			}
			if (expr is SqlSubQueryExpression) {
				List<object[]> rows = SubQueryRows(((SqlSubQueryExpression)expr).GetQuery());
				// A scalar sub-query gives the first column of its first row, or null when there
				// is none; further rows are ignored.
				return rows.Count == 0 || rows[0].Length == 0 ? null : rows[0][0];
			}
			throw new NotSupportedException("Cannot evaluate a " + expr.GetType().Name + ".");
		}

		private bool? Truth(SqlExpression expr){
			if (expr is SqlCondition) {
				SqlCondition condition = (SqlCondition)expr;
				bool? left = Truth(condition.GetLeft());
				if (condition.GetLogicOp() == SqlLogicalOperator.Or) {
					// A true left side decides OR without evaluating the right; unknown OR false
					// is unknown.
					if (left == true) {
						return true;
					}
					bool? right = Truth(condition.GetRight());
					return right == true ? true : (left == null || right == null ? (bool?)null : false);
				}
				// A false left side decides AND without evaluating the right: NULL AND FALSE is
				// false, NULL AND TRUE is unknown.
				if (left == false) {
					return false;
				}
				bool? second = Truth(condition.GetRight());
				return second == false ? false : (left == null || second == null ? (bool?)null : true);
			}
			if (expr is SqlConditionNot) {
				bool? inner = Truth(((SqlConditionNot)expr).GetCondition());
				return inner.HasValue ? !inner.Value : (bool?)null;
			}
			if (expr is SqlCriteria) {
				return Compare((SqlCriteria)expr);
			}
			if (expr is SqlConditionExists) {
				return SubQueryRows(((SqlConditionExists)expr).GetSubQuery()).Count > 0;
			}
			if (expr is SqlConditionInSelect) {
				return InSelect((SqlConditionInSelect)expr);
			}
			object value = ValueOf(expr);
			return value == null ? (bool?)null : SqlValueComparer.ToBool(value);
		}

		private bool? Compare(SqlCriteria criteria){
			ComparisonType op = criteria.GetOperator();
			object left = ValueOf(criteria.GetLeft());
			if (op == ComparisonType.IS || op == ComparisonType.IS_NOT) {
				// IS and IS NOT are compared even when the left side is null.
				return SqlValueComparer.Default.Compare(left, null, op);
			}
			// Every other comparison with a null left side is unknown.
			if (left == null) {
				return null;
			}
			if (op == ComparisonType.IN || op == ComparisonType.NOT_IN) {
				SqlExpressionList list = criteria.GetRight() as SqlExpressionList;
				List<object> values = new List<object>();
				if (list != null) {
					foreach (SqlExpression item in list.GetExprList()) {
						values.Add(ValueOf(item));
					}
				} else {
					values.Add(ValueOf(criteria.GetRight()));
				}
				bool match = SqlValueComparer.Default.Compare(left, values, ComparisonType.IN);
				if (match) {
					return op == ComparisonType.IN;
				}
				// No match with a null in the list is unknown: 3 NOT IN (1, NULL) is neither true
				// nor false.
				return values.Contains(null) ? (bool?)null : op == ComparisonType.NOT_IN;
			}
			object right = ValueOf(criteria.GetRight());
			if (right == null) {
				return null;
			}
			object escape = criteria.GetEscape() == null ? null : ValueOf(criteria.GetEscape());
			if (op == ComparisonType.CUSTOM) {
				throw new NotSupportedException("The operator " + criteria.GetCustomOp() + " is not supported.");
			}
			return SqlValueComparer.Default.Compare(left, right, op, escape == null ? null : SqlValueComparer.ToText(escape));
		}

		private bool? InSelect(SqlConditionInSelect condition){
			object left = ValueOf(condition.GetLeft());
			List<object[]> rows = SubQueryRows(condition.GetRightQuery());
			ComparisonType op = condition.GetOperator();
			if (op == ComparisonType.IN || op == ComparisonType.NOT_IN) {
				if (left == null) {
					return null;
				}
				bool found = false;
				foreach (object[] row in rows) {
					// Rows with a null or no first column never match.
					if (row.Length > 0 && row[0] != null && SqlValueComparer.Order(left, row[0]) == 0) {
						found = true;
					}
				}
				return op == ComparisonType.IN ? found : !found;
			}
			bool all = condition.IsAll();
			foreach (object[] row in rows) {
				bool match = SqlValueComparer.Default.Compare(left, row.Length > 0 ? row[0] : null, op);
				if (all && !match) {
					return false;
				}
				if (!all && match) {
					return true;
				}
			}
			// With no rows, ALL gives true and ANY gives false.
			return all;
		}

		private List<object[]> SubQueryRows(SqlQueryStatement query){
			List<object[]> rows;
			if (!_subQueryRows.TryGetValue(query, out rows)) {
				if (_subQuery == null) {
					throw new NotSupportedException("Sub-queries are not supported here.");
				}
				rows = _subQuery(query);
				_subQueryRows[query] = rows;
			}
			return rows;
		}

		private object Formula(SqlFormulaColumn formula){
			string name = (formula.GetColumnName() ?? "").ToUpperInvariant();
			// A name written with a leading FN and a space is resolved without it.
			if (name.StartsWith("FN ", StringComparison.Ordinal)) {
				name = name.Substring(3).Trim();
			}
			if (formula.IsAggregate()) {
				object value;
				string key = SqlBuilder.CreateBuilder().BuildExpression(formula);
				if (_aggregates != null && _aggregates.TryGetValue(key, out value)) {
					return value;
				}
				// Aggregates exist only once grouping has computed them, so an aggregate in WHERE
				// throws here.
				throw new InvalidOperationException("The aggregate " + key + " is not available here.");
			}
			SqlCollection<SqlExpression> parameters = formula.GetParameters();
			if (name == "CASE") {
				return Case(parameters);
			}
			// Every argument is evaluated before the function is chosen, even one the function
			// never uses.
			object[] args = new object[parameters.Size()];
			for (int i = 0; i < args.Length; i++) {
				args[i] = ValueOf(parameters.Get(i));
			}
			// The connection's resolver is tried first, then the built-in functions.
			IFunction function = ResolveFunction(formula);
			if (function != null) {
				return function.Evaluate(new FunctionEvaluationContext(_connection, null, null), args);
			}
			if (ScalarFunctions.Has(name)) {
				return ScalarFunctions.Evaluate(name, args);
			}
			throw new NotSupportedException("The function " + formula.GetColumnName() + " is not supported.");
		}

		private IFunction ResolveFunction(SqlFormulaColumn formula){
			if (_connection == null) {
				return null;
			}
			IFunctionResolver resolver = _connection.GetFunctionResolver(null);
			return resolver == null ? null : resolver.ResolveFunction(formula);
		}

		private object Case(SqlCollection<SqlExpression> parameters){
			SqlExpression subject = parameters.Get(0);
			object subjectValue = subject == null ? null : ValueOf(subject);
			int last = parameters.Size() - 1;
			// The layout is subject, then WHEN/THEN pairs, then ELSE. For subject, w1, t1, w2, t2,
			// else, last is 5 and i takes 1 and 3.
			for (int i = 1; i + 1 < last; i += 2) {
				// With no subject, each WHEN is a condition. With a subject whose value is null,
				// no WHEN matches and ELSE applies.
				bool match = subject == null ? Truth(parameters.Get(i)) == true : subjectValue != null && SqlValueComparer.Default.Compare(subjectValue, ValueOf(parameters.Get(i)), ComparisonType.EQUAL);
				if (match) {
					return ValueOf(parameters.Get(i + 1));
				}
			}
			// A null ELSE gives null.
			return parameters.Get(last) == null ? null : ValueOf(parameters.Get(last));
		}

		internal static object Plain(SqlValue value){
			if (value == null || value.IsNull()) {
				return null;
			}
			object original = value.GetOriginalValue();
			// A number held as text is converted to its data type.
			if (value.GetValueType() == SqlValueType.NUMBER && original is string) {
				return SqlValueComparer.ConvertTo(original, value.GetDataType());
			}
			if (value.GetValueType() == SqlValueType.BOOLEAN && !(original is bool)) {
				return value.GetValueAsBool(false);
			}
			return original;
		}

		private static SqlValue Wrap(object value){
			if (value == null) {
				return SqlValue.GetNullValueInstance();
			}
			return new SqlValue(DataTypeOf(value), value, SqlValue.DEFAULTDATETIMEFORMATS);
		}

		internal static int DataTypeOf(object value){
			// All small whole types map to INT; any type not listed here maps to VARCHAR.
			if (value is int || value is short || value is byte) {
				return (int)DataType.INT;
			}
			if (value is long) {
				return (int)DataType.BIGINT;
			}
			if (value is double || value is float) {
				return (int)DataType.DOUBLE;
			}
			if (value is decimal) {
				return (int)DataType.DECIMAL;
			}
			if (value is bool) {
				return (int)DataType.BIT;
			}
			if (value is DateTime) {
				return (int)DataType.TIMESTAMP;
			}
			if (value is byte[]) {
				return (int)DataType.BINARY;
			}
			return (int)DataType.VARCHAR;
		}

		private static bool Same(string a, string b){
			// A null never matches anything, not even another null.
			return a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}
	}
}
