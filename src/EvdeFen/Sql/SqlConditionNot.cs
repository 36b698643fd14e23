namespace EvdeFen.Sql{
	/// <summary>
	/// NOT condition.
	/// </summary>
	public class SqlConditionNot : SqlConditionNode{
		private readonly SqlExpression _condition;

		public SqlConditionNot(SqlExpression condition){
			_condition = condition;
		}

		public SqlExpression GetCondition(){
			return _condition;
		}

		/// <summary>
		/// Deep copy: the wrapped condition is cloned, not shared.
		/// </summary>
		public override object Clone(){
			return new SqlConditionNot((SqlExpression)_condition.Clone());
		}
	}
}
