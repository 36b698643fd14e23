namespace EvdeFen.Sql{
	/// <summary>
	/// Where a SqlModifier is in the statement it walks: the clause of the outer statement that
	/// led it into a nested query (NESTED_QUERY for a derived table or sub-query).
	/// </summary>
	public class SqlModifierStatus{
		public CLAUSE_TYPE Clause;

		public SqlModifierStatus(CLAUSE_TYPE clause){
			Clause = clause;
		}
	}
}
