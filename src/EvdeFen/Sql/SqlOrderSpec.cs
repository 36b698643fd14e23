namespace EvdeFen.Sql{
	/// <summary>
	/// One ORDER BY item: the expression and its direction.
	/// </summary>
	public class SqlOrderSpec : ISqlCloneable{
		private readonly SqlExpression _expr;
		private readonly SortOrder _order;

		public SqlOrderSpec(SqlExpression expr, SortOrder order){
			_expr = expr;
			_order = order;
		}

		public SqlExpression GetExpr(){
			return _expr;
		}

		public SortOrder GetOrder(){
			return _order;
		}

		/// <summary>
		/// The name of the column ordered by (its alias for a formula), or the expression's text.
		/// </summary>
		public string GetResolvedColumnName(){
			SqlColumn column = _expr as SqlColumn;
			if (column is SqlGeneralColumn) {
				return column.GetColumnName();
			}
			if (column != null) {
				return column.GetAlias();
			}
			return SqlBuilder.CreateBuilder().BuildExpression(_expr);
		}

		public object Clone(){
			return new SqlOrderSpec((SqlExpression)_expr.Clone(), _order);
		}
	}
}
