namespace EvdeFen.Sql{
	/// <summary>
	/// The metadata a column of the syntax tree was resolved to.
	/// </summary>
	public class SqlColumnMeta{
		private readonly ColumnInfo _info;
		public string OriginalName;
		public string ExtensionType;

		public SqlColumnMeta(ColumnInfo info){
			_info = info;
			OriginalName = info == null ? null : info.GetColumnName();
		}

		public ColumnInfo GetInfo(){
			return _info;
		}
	}
}
