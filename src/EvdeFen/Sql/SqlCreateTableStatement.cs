namespace EvdeFen.Sql{
	/// <summary>
	/// CREATE TABLE [IF NOT EXISTS] table (column definitions).
	/// </summary>
	public class SqlCreateTableStatement : SqlStatement{
		private SqlCollection<SqlColumnDefinition> _columnDefinitions = new SqlCollection<SqlColumnDefinition>();
		private bool _createIfNotExists;

		public SqlCreateTableStatement() : base(null){
		}

		public SqlCollection<SqlColumnDefinition> GetColumnDefinitions(){ return _columnDefinitions; }
		/// <summary>
		/// A null list becomes an empty one, so GetColumnDefinitions never returns null.
		/// </summary>
		public void SetColumnDefinitions(SqlCollection<SqlColumnDefinition> definitions){ _columnDefinitions = definitions ?? new SqlCollection<SqlColumnDefinition>(); }
		public bool GetCreateIfNotExists(){ return _createIfNotExists; }
		public void SetCreateIfNotExists(bool createIfNotExists){ _createIfNotExists = createIfNotExists; }
	}
}
