namespace EvdeFen.Sql{
	/// <summary>
	/// A comparison: left op right, with LIKE's ESCAPE, or a custom operator by name when op is CUSTOM.
	/// </summary>
	public class SqlCriteria : SqlConditionNode{
		private SqlExpression _left;
		private readonly ComparisonType _operator;
		private readonly string _customOp;
		private SqlExpression _right;
		private readonly SqlExpression _escape;

		public SqlCriteria(SqlExpression left, ComparisonType op, SqlExpression right) : this(left, op, null, right, null){
		}

		public SqlCriteria(SqlExpression left, ComparisonType op, string customOp, SqlExpression right, SqlExpression escape){
			_left = left;
			_operator = op;
			_customOp = customOp;
			_right = right;
			_escape = escape;
		}

		public SqlExpression GetLeft(){ return _left; }
		public ComparisonType GetOperator(){ return _operator; }
		public string GetCustomOp(){ return _customOp; }
		public SqlExpression GetRight(){ return _right; }
		public SqlExpression GetEscape(){ return _escape; }

		public string GetOperatorAsString(){
			return SqlBuilder.OperatorText(_operator, _customOp);
		}

		public string GetResolvedLeftName(){
			return ResolvedName(_left);
		}

		public string GetResolvedRightName(){
			return ResolvedName(_right);
		}

		public override object Clone(){
			// Any of left, right or escape may be null (escape is null without ESCAPE), so each
			// goes through CloneOf.
			return new SqlCriteria(CloneOf(_left), _operator, _customOp, CloneOf(_right), CloneOf(_escape));
		}

		private static SqlExpression CloneOf(SqlExpression expr){
			return expr == null ? null : (SqlExpression)expr.Clone();
		}

		/// <summary>
		/// A plain column gives its column name, any other column kind gives its alias, and a
		/// non-column or null gives null.
		/// </summary>
		private static string ResolvedName(SqlExpression expr){
			SqlColumn column = expr as SqlColumn;
			if (column is SqlGeneralColumn) {
				return column.GetColumnName();
			}
			return column != null ? column.GetAlias() : null;
		}
	}
}
