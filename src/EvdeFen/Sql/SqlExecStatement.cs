namespace EvdeFen.Sql{
	/// <summary>
	/// EXEC[UTE] name [@param =] value, ...: each argument is also a column named by its parameter
	/// with the value as its value expression.
	/// </summary>
	public class SqlExecStatement : SqlCallSPStatement{
		public SqlExecStatement(Dialect dialect) : base(dialect){
		}
	}
}
