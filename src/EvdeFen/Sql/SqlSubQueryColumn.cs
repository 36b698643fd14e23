namespace EvdeFen.Sql{
	/// <summary>
	/// A select-list item that is a scalar sub-query: (SELECT ...) [AS alias].
	/// </summary>
	public class SqlSubQueryColumn : SqlColumn{
		private readonly SqlSubQueryExpression _expr;

		public SqlSubQueryColumn(string alias, SqlSubQueryExpression expr) : base(null, alias, alias, null){
			_expr = expr;
		}

		public override SqlExpression GetExpr(){
			return _expr;
		}
	}
}
