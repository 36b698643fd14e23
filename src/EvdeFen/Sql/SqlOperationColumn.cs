namespace EvdeFen.Sql{
	/// <summary>
	/// A select-list item that is an operation, such as a + b [AS alias].
	/// </summary>
	public class SqlOperationColumn : SqlColumn{
		private readonly SqlOperationExpression _expr;

		public SqlOperationColumn(SqlOperationExpression expr) : this(null, expr){
		}

		public SqlOperationColumn(string alias, SqlOperationExpression expr) : base(null, alias, alias, null){
			_expr = expr;
		}

		public override string GetColumnName(){
			return _name ?? SqlBuilder.CreateBuilder().BuildExpression(_expr);
		}

		public override SqlExpression GetExpr(){
			return _expr;
		}

		public override bool IsEvaluatable(){
			return _expr.IsEvaluatable();
		}

		public override SqlValue Evaluate(){
			return _expr.Evaluate();
		}
	}
}
