using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// Base of every parsed statement: its table, columns, WHERE condition, the parameter markers
	/// it holds and its WITH clause.
	/// </summary>
	public abstract class SqlStatement : ISqlElement, ISqlCloneable{
		protected Dialect _dialect;
		protected SqlTable _table;
		protected SqlCollection<SqlColumn> _columns = new SqlCollection<SqlColumn>();
		protected SqlConditionNode _criteria;
		protected SqlCollection<SqlValueExpression> _parameters = new SqlCollection<SqlValueExpression>();
		protected SqlCollection<SqlCommonTableExpression> _withClause = new SqlCollection<SqlCommonTableExpression>();

		protected SqlStatement(Dialect dialect){
			_dialect = dialect;
		}

		public Dialect GetDialect(){
			return _dialect;
		}

		public virtual SqlTable GetTable(){
			return _table;
		}

		public virtual void SetTable(SqlTable table){
			_table = table;
		}

		public virtual string GetTableName(){
			SqlTable table = GetTable();
			return table == null ? null : table.GetName();
		}

		public virtual SqlCollection<SqlColumn> GetColumns(){
			return _columns;
		}

		public virtual void SetColumns(SqlCollection<SqlColumn> columns){
			_columns = columns ?? new SqlCollection<SqlColumn>();
		}

		/// <summary>
		/// The names of the statement's columns, in order.
		/// </summary>
		public SqlCollection<string> GetColumnNames(){
			SqlCollection<string> names = new SqlCollection<string>();
			foreach (SqlColumn column in GetColumns()) {
				names.Add(column.GetColumnName());
			}
			return names;
		}

		public virtual SqlConditionNode GetCriteria(){
			return _criteria;
		}

		public virtual void SetCriteria(SqlConditionNode criteria){
			_criteria = criteria;
		}

		public virtual bool IsJoinQuery(){
			SqlTable table = GetTable();
			return table != null && (table.HasJoin() || table.IsNestedJoinTable());
		}

		/// <summary>
		/// The parameter markers of the statement, in the order they stand in the text.
		/// </summary>
		public SqlCollection<SqlValueExpression> GetParameterList(){
			return _parameters;
		}

		public void SetParameterList(SqlCollection<SqlValueExpression> parameters){
			_parameters = parameters ?? new SqlCollection<SqlValueExpression>();
		}

		public SqlCollection<SqlCommonTableExpression> GetWithClause(){
			return _withClause;
		}

		public void SetWithClause(SqlCollection<SqlCommonTableExpression> withClause){
			_withClause = withClause ?? new SqlCollection<SqlCommonTableExpression>();
		}

		/// <summary>
		/// Visits the statement, then its table, its columns and each node of its condition.
		/// </summary>
		public virtual void Accept(ISqlQueryVisitor visitor){
			visitor.Visit(this);
			SqlTable table = GetTable();
			if (table != null) {
				table.Accept(visitor);
			}
			foreach (SqlColumn column in GetColumns()) {
				column.Accept(visitor);
			}
			SqlUtilities.AcceptCondition(GetCriteria(), visitor);
		}

		/// <summary>
		/// A deep copy; its parameter list holds the copy's own markers.
		/// </summary>
		public object Clone(){
			SqlStatement copy = CloneTree();
			copy._parameters = SqlUtilities.CollectMarkers(copy);
			return copy;
		}

		/// <summary>
		/// A copy of the statement's tree, to which subclasses add their own parts.
		/// </summary>
		protected virtual SqlStatement CloneTree(){
			SqlStatement copy = (SqlStatement)MemberwiseClone();
			copy._withClause = new SqlCollection<SqlCommonTableExpression>();
			foreach (SqlCommonTableExpression cte in _withClause) {
				copy._withClause.Add(new SqlCommonTableExpression(cte.GetName(), (SqlQueryStatement)cte.GetQuery().Clone()));
			}
			copy._table = _table == null ? null : (SqlTable)_table.Clone();
			copy._columns = new SqlCollection<SqlColumn>();
			foreach (SqlColumn column in _columns) {
				copy._columns.Add((SqlColumn)column.Clone());
			}
			copy._criteria = _criteria == null ? null : (SqlConditionNode)_criteria.Clone();
			return copy;
		}

		/// <summary>
		/// The statement as SQL text.
		/// </summary>
		public override string ToString(){
			SqlBuilder builder = SqlBuilder.CreateBuilder(_dialect);
			return builder.BuildStatement(this);
		}
	}
}
