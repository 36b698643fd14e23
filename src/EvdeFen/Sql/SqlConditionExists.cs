namespace EvdeFen.Sql{
	/// <summary>
	/// EXISTS (SELECT ...).
	/// </summary>
	public class SqlConditionExists : SqlConditionNode{
		private readonly SqlQueryStatement _subQuery;

		public SqlConditionExists(SqlQueryStatement subQuery){
			_subQuery = subQuery;
		}

		public SqlQueryStatement GetSubQuery(){
			return _subQuery;
		}

		/// <summary>
		/// The subquery is cloned too, so the copy shares no statement with this node.
		/// </summary>
		public override object Clone(){
			return new SqlConditionExists((SqlQueryStatement)_subQuery.Clone());
		}
	}
}
