namespace EvdeFen.Sql{
	/// <summary>
	/// The join of a table to the one before it: type, the joined table and the ON condition.
	/// </summary>
	public class SqlJoin : ISqlCloneable{
		private readonly JoinType _joinType;
		private readonly SqlTable _table;
		private readonly SqlConditionNode _condition;
		private readonly bool _isEach;
		private readonly bool _hasOuter;

		public SqlJoin(JoinType joinType, SqlTable table, SqlConditionNode condition, bool isEach, bool hasOuter){
			_joinType = joinType;
			_table = table;
			_condition = condition;
			_isEach = isEach;
			_hasOuter = hasOuter;
		}

		public JoinType GetJoinType(){ return _joinType; }
		public SqlTable GetTable(){ return _table; }
		public SqlConditionNode GetCondition(){ return _condition; }
		public bool IsEach(){ return _isEach; }
		public bool HasOuter(){ return _hasOuter; }

		public object Clone(){
			return new SqlJoin(_joinType, _table == null ? null : (SqlTable)_table.Clone(), _condition == null ? null : (SqlConditionNode)_condition.Clone(), _isEach, _hasOuter);
		}
	}
}
