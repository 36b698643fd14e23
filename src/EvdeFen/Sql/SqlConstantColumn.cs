namespace EvdeFen.Sql{
	/// <summary>
	/// A select-list item that is a literal or parameter, such as 'x' AS name.
	/// </summary>
	public class SqlConstantColumn : SqlColumn{
		private readonly SqlValueExpression _expr;

		public SqlConstantColumn(string alias, SqlValueExpression expr) : base(null, alias, alias, expr){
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
