using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// Base of SELECT and UNION: DISTINCT, GROUP BY, HAVING, ORDER BY and LIMIT/OFFSET. GetLimit
	/// and GetOffset give -1 when the clause is absent.
	/// </summary>
	public abstract class SqlQueryStatement : SqlStatement{
		protected bool _distinct;
		protected SqlCollection<SqlExpression> _groupBy = new SqlCollection<SqlExpression>();
		protected SqlConditionNode _having;
		protected SqlCollection<SqlOrderSpec> _orderBy = new SqlCollection<SqlOrderSpec>();
		protected SqlValueExpression _limitExpr;
		protected SqlValueExpression _offsetExpr;

		protected SqlQueryStatement(Dialect dialect) : base(dialect){
		}

		public bool IsDistinct(){ return _distinct; }
		public void SetDistinct(bool distinct){ _distinct = distinct; }
		public SqlCollection<SqlExpression> GetGroupBy(){ return _groupBy; }
		public void SetGroupBy(SqlCollection<SqlExpression> groupBy){ _groupBy = groupBy ?? new SqlCollection<SqlExpression>(); }
		public SqlConditionNode GetHavingClause(){ return _having; }
		public void SetHavingClause(SqlConditionNode having){ _having = having; }
		public SqlCollection<SqlOrderSpec> GetOrderBy(){ return _orderBy; }
		public void SetOrderBy(SqlCollection<SqlOrderSpec> orderBy){ _orderBy = orderBy ?? new SqlCollection<SqlOrderSpec>(); }
		public SqlValueExpression GetLimitExpr(){ return _limitExpr; }
		public void SetLimitExpr(SqlValueExpression limitExpr){ _limitExpr = limitExpr; }
		public SqlValueExpression GetOffsetExpr(){ return _offsetExpr; }
		public void SetOffsetExpr(SqlValueExpression offsetExpr){ _offsetExpr = offsetExpr; }

		/// <summary>
		/// The row limit, or -1 when there is none or its parameter is not bound yet.
		/// </summary>
		public int GetLimit(){
			return ValueOf(_limitExpr);
		}

		/// <summary>
		/// The rows to skip, or -1 when there is no OFFSET.
		/// </summary>
		public int GetOffset(){
			return ValueOf(_offsetExpr);
		}

		/// <summary>
		/// Whether the select list has a * or table.*.
		/// </summary>
		public bool IsAsteriskQuery(){
			foreach (SqlColumn column in GetColumns()) {
				if (column is SqlWildcardColumn) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The joins of the FROM clause, in order.
		/// </summary>
		public SqlCollection<SqlJoin> GetJoins(){
			SqlCollection<SqlJoin> joins = new SqlCollection<SqlJoin>();
			SqlTable table = GetTable();
			while (table != null && table.HasJoin()) {
				joins.Add(table.GetJoin());
				table = table.GetJoin().GetTable();
			}
			return joins;
		}

		/// <summary>
		/// ANDs condition to the WHERE clause.
		/// </summary>
		public void AddCondition(SqlConditionNode condition){
			SqlConditionNode criteria = GetCriteria();
			SetCriteria(criteria == null ? condition : new SqlCondition(criteria, SqlLogicalOperator.And, condition));
		}

		public override void Accept(ISqlQueryVisitor visitor){
			base.Accept(visitor);
			SqlUtilities.AcceptCondition(_having, visitor);
		}

		protected override SqlStatement CloneTree(){
			SqlQueryStatement copy = (SqlQueryStatement)base.CloneTree();
			copy._groupBy = new SqlCollection<SqlExpression>();
			foreach (SqlExpression expr in _groupBy) {
				copy._groupBy.Add((SqlExpression)expr.Clone());
			}
			copy._having = _having == null ? null : (SqlConditionNode)_having.Clone();
			copy._orderBy = new SqlCollection<SqlOrderSpec>();
			foreach (SqlOrderSpec spec in _orderBy) {
				copy._orderBy.Add((SqlOrderSpec)spec.Clone());
			}
			copy._limitExpr = _limitExpr == null ? null : (SqlValueExpression)_limitExpr.Clone();
			copy._offsetExpr = _offsetExpr == null ? null : (SqlValueExpression)_offsetExpr.Clone();
			return copy;
		}

		private static int ValueOf(SqlValueExpression expr){
			if (expr == null || !expr.IsEvaluatable()) {
				return -1;
			}
			return expr.Evaluate().GetValueAsInt(-1);
		}
	}
}
