namespace EvdeFen.Sql{
	/// <summary>
	/// The kind of a parsed statement.
	/// </summary>
	public enum StatementType{
		SELECT,
		INSERT,
		UPDATE,
		DELETE,
		EXEC,
		CALL,
		SELECTINTO,
		SP,
		CREATE,
		DROP,
		OTHER
	}
}
