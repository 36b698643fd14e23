namespace EvdeFen.Sql{
	/// <summary>
	/// left [NOT] IN (SELECT ...), or left op ANY/ALL (SELECT ...).
	/// </summary>
	public class SqlConditionInSelect : SqlConditionNode{
		private readonly SqlExpression _left;
		private readonly SqlQueryStatement _rightQuery;
		/// <summary>
		/// The reader passes true only for op ALL (...); IN, NOT IN, ANY and SOME get false.
		/// </summary>
		private readonly bool _isAll;
		private readonly ComparisonType _operator;

		public SqlConditionInSelect(SqlExpression left, SqlQueryStatement rightQuery, bool isAll, ComparisonType op){
			_left = left;
			_rightQuery = rightQuery;
			_isAll = isAll;
			_operator = op;
		}

		public SqlExpression GetLeft(){ return _left; }
		public SqlQueryStatement GetRightQuery(){ return _rightQuery; }
		public bool IsAll(){ return _isAll; }
		public ComparisonType GetOperator(){ return _operator; }

		/// <summary>
		/// Each call wraps the subquery in a new expression object, so two calls never return the
		/// same instance.
		/// </summary>
		public SqlExpression GetRight(){
			return new SqlSubQueryExpression(_rightQuery);
		}

		public override object Clone(){
			return new SqlConditionInSelect((SqlExpression)_left.Clone(), (SqlQueryStatement)_rightQuery.Clone(), _isAll, _operator);
		}
	}
}
