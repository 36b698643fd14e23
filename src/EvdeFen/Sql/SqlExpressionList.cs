namespace EvdeFen.Sql{
	/// <summary>
	/// A parenthesised list of values, as the right side of IN.
	/// </summary>
	public class SqlExpressionList : SqlExpression{
		private readonly SqlExpression[] _exprList;

		public SqlExpressionList(SqlExpression[] exprList){
			// A null list becomes empty, and an empty list counts as evaluatable because the loop
			// finds nothing to reject.
			_exprList = exprList ?? new SqlExpression[0];
		}

		public SqlExpression[] GetExprList(){
			return _exprList;
		}

		public override bool IsEvaluatable(){
			foreach (SqlExpression expr in _exprList) {
				if (!expr.IsEvaluatable()) {
					return false;
				}
			}
			return true;
		}

		public override object Clone(){
			SqlExpression[] copy = new SqlExpression[_exprList.Length];
			for (int i = 0; i < copy.Length; i++) {
				copy[i] = (SqlExpression)_exprList[i].Clone();
			}
			return new SqlExpressionList(copy);
		}
	}
}
