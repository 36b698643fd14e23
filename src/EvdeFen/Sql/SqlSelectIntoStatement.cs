namespace EvdeFen.Sql{
	/// <summary>
	/// SELECT ... INTO [database.]table FROM ...: the query and the table (and database) it fills.
	/// </summary>
	public class SqlSelectIntoStatement : SqlStatement{
		private readonly SqlSelectStatement _select;
		private readonly SqlTable _intoTable;
		private readonly string _intoDatabase;

		public SqlSelectIntoStatement(SqlSelectStatement select, SqlTable intoTable, string intoDatabase) : base(select.GetDialect()){
			_select = select;
			_intoTable = intoTable;
			_intoDatabase = intoDatabase;
			_table = select.GetTable();
			_columns = select.GetColumns();
			_criteria = select.GetCriteria();
		}

		public SqlSelectStatement GetSelectStatement(){ return _select; }
		public SqlTable GetSelectIntoTable(){ return _intoTable; }
		public string GetSelectIntoDatabase(){ return _intoDatabase; }
	}
}
