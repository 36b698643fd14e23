namespace EvdeFen.Sql{
	/// <summary>
	/// DELETE FROM table [WHERE condition].
	/// </summary>
	public class SqlDeleteStatement : SqlStatement{
		public SqlDeleteStatement(Dialect dialect) : base(dialect){
		}

		/// <summary>
		/// The rows the delete removes, as SELECT * FROM table WHERE condition.
		/// </summary>
		public SqlSelectStatement GetSelect(){
			return SqlUtilities.SelectOf(this);
		}
	}
}
