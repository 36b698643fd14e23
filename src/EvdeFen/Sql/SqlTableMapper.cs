namespace EvdeFen.Sql{
	/// <summary>
	/// Maps the tables a rewriter meets to the tables it writes. The default mapping keeps each
	/// table as it is.
	/// </summary>
	public class SqlTableMapper{
		public static SqlTable qE(SqlTable table, int mode){
			return table;
		}
	}
}
