using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// A column of a select list, SET list or INSERT column list: its name, alias, table, and the
	/// value expression it is given (INSERT/UPDATE) or stands for.
	/// </summary>
	public abstract class SqlColumn : SqlExpression, ISqlElement{
		protected SqlTable _table;
		protected string _name;
		protected string _alias;
		protected SqlExpression _valueExpr;
		protected SqlColumnMeta _metadata;

		protected SqlColumn(SqlTable table, string name, string alias, SqlExpression valueExpr){
			_table = table;
			_name = name;
			_alias = alias;
			_valueExpr = valueExpr;
		}

		public virtual string GetColumnName(){
			return _name;
		}

		/// <summary>
		/// The alias, or the column name when it has none.
		/// </summary>
		public virtual string GetAlias(){
			return string.IsNullOrEmpty(_alias) ? GetColumnName() : _alias;
		}

		public bool HasAlias(){
			return !string.IsNullOrEmpty(_alias);
		}

		public SqlTable GetTable(){
			return _table;
		}

		public void SetTable(SqlTable table){
			_table = table;
		}

		public string GetTableName(){
			return _table == null ? null : _table.GetName();
		}

		public SqlExpression GetValueExpr(){
			return _valueExpr;
		}

		public void SetValueExpr(SqlExpression valueExpr){
			_valueExpr = valueExpr;
		}

		/// <summary>
		/// The expression this column is made of (operation, sub-query, constant); the value
		/// expression for a plain column.
		/// </summary>
		public virtual SqlExpression GetExpr(){
			return _valueExpr;
		}

		public SqlColumnMeta GetMetadata(){
			return _metadata;
		}

		public void SetMetadata(SqlColumnMeta metadata){
			_metadata = metadata;
		}

		public SqlValue EvaluateValue(){
			return _valueExpr == null ? SqlValue.GetNullValueInstance() : _valueExpr.Evaluate();
		}

		public bool IsValueNull(){
			return _valueExpr == null || (_valueExpr.IsEvaluatable() && _valueExpr.Evaluate().IsNull());
		}

		public bool IsValueParameter(){
			SqlValueExpression value = _valueExpr as SqlValueExpression;
			return value != null && value.IsParameter();
		}

		public virtual void Accept(ISqlQueryVisitor visitor){
			visitor.Visit(this);
		}

		public override object Clone(){
			SqlColumn copy = (SqlColumn)MemberwiseClone();
			copy._valueExpr = _valueExpr == null ? null : (SqlExpression)_valueExpr.Clone();
			return copy;
		}
	}
}
