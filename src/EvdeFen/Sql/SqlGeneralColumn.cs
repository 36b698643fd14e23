namespace EvdeFen.Sql{
	/// <summary>
	/// A plain column reference, [table.]name [AS alias], or a SET/INSERT target with its value.
	/// </summary>
	public class SqlGeneralColumn : SqlColumn{
		public SqlGeneralColumn(string name) : base(null, name, null, null){
		}

		public SqlGeneralColumn(string name, string alias) : base(null, name, alias, null){
		}

		public SqlGeneralColumn(string name, SqlExpression valueExpr) : base(null, name, null, valueExpr){
		}

		public SqlGeneralColumn(SqlTable table, string name) : base(table, name, null, null){
		}

		public SqlGeneralColumn(SqlTable table, string name, string alias) : base(table, name, alias, null){
		}

		public SqlGeneralColumn(SqlTable table, string name, SqlExpression valueExpr) : base(table, name, null, valueExpr){
		}

		public SqlGeneralColumn(SqlTable table, string name, string alias, SqlExpression valueExpr) : base(table, name, alias, valueExpr){
		}

		/// <summary>
		/// A column whose alias counts as given only when hasAlias is set.
		/// </summary>
		public SqlGeneralColumn(SqlTable table, string name, string alias, SqlExpression valueExpr, bool hasAlias) : base(table, name, hasAlias ? alias : null, valueExpr){
		}
	}
}
