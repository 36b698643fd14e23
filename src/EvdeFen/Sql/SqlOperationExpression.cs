namespace EvdeFen.Sql{
	/// <summary>
	/// A binary operation: left op right (||, +, -, *, /, %, &amp;).
	/// </summary>
	public class SqlOperationExpression : SqlExpression{
		private readonly SqlOperationType _operator;
		private SqlExpression _left;
		private SqlExpression _right;

		public SqlOperationExpression(SqlOperationType op, SqlExpression left, SqlExpression right){
			_operator = op;
			_left = left;
			_right = right;
		}

		public SqlOperationType GetOperator(){ return _operator; }
		public SqlExpression GetLeft(){ return _left; }
		public SqlExpression GetRight(){ return _right; }

		public override bool IsEvaluatable(){
			// Evaluate repeats none of these null checks, so it relies on this test passing first.
			return _left != null && _right != null && _left.IsEvaluatable() && _right.IsEvaluatable();
		}

		public override SqlValue Evaluate(){
			return SqlUtilities.Operate(_operator, _left.Evaluate(), _right.Evaluate());
		}

		public override object Clone(){
			// Both sides are cloned, so the copy shares no subtree with this node.
			return new SqlOperationExpression(_operator, (SqlExpression)_left.Clone(), (SqlExpression)_right.Clone());
		}
	}
}
