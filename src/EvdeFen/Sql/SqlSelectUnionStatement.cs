namespace EvdeFen.Sql{
	/// <summary>
	/// left UNION [ALL] right (or EXCEPT, INTERSECT); its columns and table are the left query's.
	/// </summary>
	public class SqlSelectUnionStatement : SqlQueryStatement{
		private SqlQueryStatement _left;
		private SqlQueryStatement _right;
		private readonly UnionType _unionType;

		public SqlSelectUnionStatement(SqlQueryStatement left, UnionType unionType, SqlQueryStatement right, Dialect dialect) : base(dialect){
			_left = left;
			_unionType = unionType;
			_right = right;
		}

		public SqlQueryStatement GetLeft(){ return _left; }
		public SqlQueryStatement GetRight(){ return _right; }
		public UnionType GetUnionType(){ return _unionType; }

		/// <summary>
		/// For a chain like a UNION b UNION c, left is itself a union, so table, columns and
		/// criteria come from the first query, a.
		/// </summary>
		public override SqlTable GetTable(){
			return _left.GetTable();
		}

		public override SqlCollection<SqlColumn> GetColumns(){
			return _left.GetColumns();
		}

		public override SqlConditionNode GetCriteria(){
			return _left.GetCriteria();
		}

		public override void Accept(ISqlQueryVisitor visitor){
			// The visitor sees the union before either side, and the left side before the right.
			visitor.Visit(this);
			_left.Accept(visitor);
			_right.Accept(visitor);
		}

		protected override SqlStatement CloneTree(){
			// The base copy still points at this node's subqueries, so both are replaced by
			// clones.
			SqlSelectUnionStatement copy = (SqlSelectUnionStatement)base.CloneTree();
			copy._left = (SqlQueryStatement)_left.Clone();
			copy._right = (SqlQueryStatement)_right.Clone();
			return copy;
		}
	}
}
