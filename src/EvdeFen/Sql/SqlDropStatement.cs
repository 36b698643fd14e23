namespace EvdeFen.Sql{
	/// <summary>
	/// DROP TABLE [IF EXISTS] table.
	/// </summary>
	public class SqlDropStatement : SqlStatement{
		private bool _dropIfExists;

		public SqlDropStatement(Dialect dialect) : base(dialect){
		}

		public bool GetDropIfExists(){ return _dropIfExists; }
		public void SetDropIfExists(bool dropIfExists){ _dropIfExists = dropIfExists; }
	}
}
