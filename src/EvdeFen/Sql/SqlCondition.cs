namespace EvdeFen.Sql{
	/// <summary>
	/// Two conditions joined by AND or OR.
	/// </summary>
	public class SqlCondition : SqlConditionNode{
		private SqlExpression _left;
		private readonly SqlLogicalOperator _logicOp;
		private SqlExpression _right;

		public SqlCondition(SqlExpression left, SqlLogicalOperator logicOp, SqlExpression right){
			_left = left;
			_logicOp = logicOp;
			_right = right;
		}

		public SqlExpression GetLeft(){ return _left; }
		public SqlLogicalOperator GetLogicOp(){ return _logicOp; }
		public SqlExpression GetRight(){ return _right; }

		public override object Clone(){
			// This makes a deep copy of both sides, so both must be non-null here. The operator is
			// a value and is copied as is.
			return new SqlCondition((SqlExpression)_left.Clone(), _logicOp, (SqlExpression)_right.Clone());
		}
	}
}
