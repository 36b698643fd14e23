namespace EvdeFen.Sql{
	/// <summary>
	/// INSERT INTO table (columns) VALUES (...)[, (...)] or INSERT INTO table (columns) SELECT ....
	/// Each column's value expression holds the value of the first row; GetValues holds every row.
	/// </summary>
	public class SqlInsertStatement : SqlStatement{
		private SqlCollection<SqlExpression[]> _values = new SqlCollection<SqlExpression[]>();
		private SqlQueryStatement _select;

		public SqlInsertStatement() : base(null){
		}

		public SqlInsertStatement(Dialect dialect) : base(dialect){
		}

		public SqlCollection<SqlExpression[]> GetValues(){
			return _values;
		}

		public void SetValues(SqlCollection<SqlExpression[]> values){
			_values = values ?? new SqlCollection<SqlExpression[]>();
		}

		/// <summary>
		/// The SELECT the rows come from, or null for VALUES.
		/// </summary>
		public SqlQueryStatement GetSelect(){
			return _select;
		}

		public void SetSelect(SqlQueryStatement select){
			_select = select;
		}

		protected override SqlStatement CloneTree(){
			SqlInsertStatement copy = (SqlInsertStatement)base.CloneTree();
			copy._select = _select == null ? null : (SqlQueryStatement)_select.Clone();
			copy._values = new SqlCollection<SqlExpression[]>();
			foreach (SqlExpression[] row in _values) {
				SqlExpression[] rowCopy = new SqlExpression[row.Length];
				for (int i = 0; i < row.Length; i++) {
					rowCopy[i] = (SqlExpression)row[i].Clone();
				}
				copy._values.Add(rowCopy);
			}
			if (_values.Size() > 0) {
				for (int i = 0; i < _columns.Size() && i < _values.Get(0).Length; i++) {
					if (ReferenceEquals(_columns.Get(i).GetValueExpr(), _values.Get(0)[i])) {
						copy._columns.Get(i).SetValueExpr(copy._values.Get(0)[i]);
					}
				}
			}
			return copy;
		}
	}
}
