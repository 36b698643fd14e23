using System;
using System.Collections.Generic;

namespace EvdeFen.Sql{
	/// <summary>
	/// Walks a statement and lets a subclass replace its parts: Modify visits the tables (joins,
	/// nested joins and nested queries), the select list, the WHERE condition, GROUP BY, HAVING
	/// and ORDER BY, and puts back what each Visit returns. _clause tells the clause being walked;
	/// inside a nested query _statuses.Y() gives its status. Modify returns whether anything was
	/// replaced.
	/// </summary>
	public abstract class SqlModifier{
		/// <summary>
		/// The statuses of the nested queries the walk is in; Y() is the innermost, or null at the top.
		/// </summary>
		public sealed class StatusStack{
			private readonly List<SqlModifierStatus> _items = new List<SqlModifierStatus>();

			public SqlModifierStatus Y(){
				return _items.Count == 0 ? null : _items[_items.Count - 1];
			}

			internal void Push(SqlModifierStatus status){
				_items.Add(status);
			}

			internal void Pop(){
				_items.RemoveAt(_items.Count - 1);
			}
		}

		protected CLAUSE_TYPE _clause = CLAUSE_TYPE.NONE;
		protected readonly StatusStack _statuses = new StatusStack();
		private bool _changed;

		protected SqlModifier(){
		}

		/// <summary>
		/// Walks the parser's statement.
		/// </summary>
		public bool Modify(SqlParser parser){
			return Modify(parser.GetStatement());
		}

		protected virtual bool Modify(SqlStatement statement){
			if (statement == null) {
				return false;
			}
			bool outer = _changed;
			_changed = false;
			CLAUSE_TYPE saved = _clause;
			SqlSelectUnionStatement union = statement as SqlSelectUnionStatement;
			if (union != null) {
				Nested(union.GetLeft());
				Nested(union.GetRight());
			} else {
				_clause = CLAUSE_TYPE.TABLE;
				if (statement.GetTable() != null) {
					statement.SetTable(Put(statement.GetTable(), Visit(statement.GetTable())));
				}
				_clause = CLAUSE_TYPE.COLUMNS;
				SqlCollection<SqlColumn> columns = statement.GetColumns();
				for (int i = 0; i < columns.Size(); i++) {
					columns.Set(i, Put(columns.Get(i), Visit(columns.Get(i))));
				}
				_clause = CLAUSE_TYPE.CRITERIA;
				statement.SetCriteria(Put(statement.GetCriteria(), Visit(statement.GetCriteria())));
				SqlQueryStatement query = statement as SqlQueryStatement;
				if (query != null) {
					_clause = CLAUSE_TYPE.GROUPBY;
					SqlCollection<SqlExpression> groupBy = query.GetGroupBy();
					for (int i = 0; i < groupBy.Size(); i++) {
						groupBy.Set(i, Put(groupBy.Get(i), Visit(groupBy.Get(i))));
					}
					_clause = CLAUSE_TYPE.HAVING;
					if (query.GetHavingClause() != null) {
						query.SetHavingClause(Put(query.GetHavingClause(), Visit(query.GetHavingClause())));
					}
					_clause = CLAUSE_TYPE.ORDERBY;
					SqlCollection<SqlOrderSpec> orderBy = query.GetOrderBy();
					for (int i = 0; i < orderBy.Size(); i++) {
						SqlExpression expr = Visit(orderBy.Get(i).GetExpr());
						if (!ReferenceEquals(expr, orderBy.Get(i).GetExpr())) {
							orderBy.Set(i, new SqlOrderSpec(expr, orderBy.Get(i).GetOrder()));
							_changed = true;
						}
					}
				}
				SqlInsertStatement insert = statement as SqlInsertStatement;
				if (insert != null && insert.GetSelect() != null) {
					Nested(insert.GetSelect());
				}
			}
			_clause = saved;
			bool changed = _changed;
			_changed = outer || changed;
			return changed;
		}

		protected virtual SqlCollection<SqlTable> Visit(SqlCollection<SqlTable> tables){
			for (int i = 0; i < tables.Size(); i++) {
				tables.Set(i, Put(tables.Get(i), Visit(tables.Get(i))));
			}
			return tables;
		}

		/// <summary>
		/// Walks into the table: its nested query, its nested join and the tables joined to it
		/// (with their ON conditions), rebuilding it when a part was replaced.
		/// </summary>
		protected virtual SqlTable Visit(SqlTable table){
			if (table == null) {
				return null;
			}
			if (table.IsNestedQueryTable()) {
				Nested(table.GetQuery());
			}
			SqlTable nested = table.GetNestedJoin();
			if (nested != null) {
				nested = Put(nested, Visit(nested));
			}
			SqlJoin join = table.GetJoin();
			if (join != null) {
				CLAUSE_TYPE saved = _clause;
				SqlTable joined = Put(join.GetTable(), Visit(join.GetTable()));
				_clause = CLAUSE_TYPE.CRITERIA;
				SqlConditionNode condition = join.GetCondition() == null ? null : Put(join.GetCondition(), Visit(join.GetCondition()));
				_clause = saved;
				if (!ReferenceEquals(joined, join.GetTable()) || !ReferenceEquals(condition, join.GetCondition())) {
					join = new SqlJoin(join.GetJoinType(), joined, condition, join.IsEach(), join.HasOuter());
				}
			}
			if (!ReferenceEquals(nested, table.GetNestedJoin()) || !ReferenceEquals(join, table.GetJoin())) {
				return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.HasAlias() ? table.GetAlias() : null, join, nested, table.GetQuery(), table.GetTableValueFunction(), table.GetCrossApply(), table.GetPivot());
			}
			return table;
		}

		/// <summary>
		/// Walks into the column: a function's arguments, an operation's operands, a sub-query.
		/// </summary>
		protected virtual SqlColumn Visit(SqlColumn column){
			if (column is SqlFormulaColumn) {
				SqlCollection<SqlExpression> parameters = ((SqlFormulaColumn)column).GetParameters();
				for (int i = 0; i < parameters.Size(); i++) {
					parameters.Set(i, Put(parameters.Get(i), Visit(parameters.Get(i))));
				}
			} else if (column is SqlSubQueryColumn) {
				Nested(((SqlSubQueryExpression)column.GetExpr()).GetQuery());
			} else if (column is SqlOperationColumn) {
				Visit(column.GetExpr());
			}
			return column;
		}

		/// <summary>
		/// Walks into the condition: both sides of AND/OR, the inside of NOT, the operands of a
		/// comparison and the queries of EXISTS and IN (SELECT ...).
		/// </summary>
		protected virtual SqlConditionNode Visit(SqlConditionNode condition){
			if (condition is SqlCondition) {
				SqlCondition node = (SqlCondition)condition;
				SqlExpression left = Visit(node.GetLeft());
				SqlExpression right = Visit(node.GetRight());
				if (!ReferenceEquals(left, node.GetLeft()) || !ReferenceEquals(right, node.GetRight())) {
					_changed = true;
					return new SqlCondition(left, node.GetLogicOp(), right);
				}
			} else if (condition is SqlConditionNot) {
				SqlExpression inner = Visit(((SqlConditionNot)condition).GetCondition());
				if (!ReferenceEquals(inner, ((SqlConditionNot)condition).GetCondition())) {
					_changed = true;
					return new SqlConditionNot(inner);
				}
			} else if (condition is SqlCriteria) {
				SqlCriteria criteria = (SqlCriteria)condition;
				SqlExpression left = Visit(criteria.GetLeft());
				SqlExpression right = Visit(criteria.GetRight());
				if (!ReferenceEquals(left, criteria.GetLeft()) || !ReferenceEquals(right, criteria.GetRight())) {
					_changed = true;
					return new SqlCriteria(left, criteria.GetOperator(), criteria.GetCustomOp(), right, criteria.GetEscape());
				}
			} else if (condition is SqlConditionExists) {
				Nested(((SqlConditionExists)condition).GetSubQuery());
			} else if (condition is SqlConditionInSelect) {
				SqlConditionInSelect inSelect = (SqlConditionInSelect)condition;
				SqlExpression left = Visit(inSelect.GetLeft());
				Nested(inSelect.GetRightQuery());
				if (!ReferenceEquals(left, inSelect.GetLeft())) {
					_changed = true;
					return new SqlConditionInSelect(left, inSelect.GetRightQuery(), inSelect.IsAll(), inSelect.GetOperator());
				}
			}
			return condition;
		}

		/// <summary>
		/// Passes a column to Visit(SqlColumn), a condition to Visit(SqlConditionNode), and walks
		/// into operations, lists and sub-queries.
		/// </summary>
		protected virtual SqlExpression Visit(SqlExpression expr){
			if (expr is SqlColumn) {
				return Visit((SqlColumn)expr);
			}
			if (expr is SqlConditionNode) {
				return Visit((SqlConditionNode)expr);
			}
			if (expr is SqlOperationExpression) {
				SqlOperationExpression operation = (SqlOperationExpression)expr;
				SqlExpression left = Visit(operation.GetLeft());
				SqlExpression right = Visit(operation.GetRight());
				if (!ReferenceEquals(left, operation.GetLeft()) || !ReferenceEquals(right, operation.GetRight())) {
					_changed = true;
					return new SqlOperationExpression(operation.GetOperator(), left, right);
				}
			} else if (expr is SqlExpressionList) {
				SqlExpression[] list = ((SqlExpressionList)expr).GetExprList();
				for (int i = 0; i < list.Length; i++) {
					list[i] = Put(list[i], Visit(list[i]));
				}
			} else if (expr is SqlSubQueryExpression) {
				Nested(((SqlSubQueryExpression)expr).GetQuery());
			}
			return expr;
		}

		private void Nested(SqlStatement statement){
			_statuses.Push(new SqlModifierStatus(CLAUSE_TYPE.NESTED_QUERY));
			try {
				if (Modify(statement)) {
					_changed = true;
				}
			} finally {
				_statuses.Pop();
			}
		}

		private T Put<T>(T old, T replacement) where T : class{
			if (!ReferenceEquals(old, replacement)) {
				_changed = true;
			}
			return replacement;
		}
	}
}
