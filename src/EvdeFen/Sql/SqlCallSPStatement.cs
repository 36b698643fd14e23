namespace EvdeFen.Sql{
	/// <summary>
	/// A stored-procedure call, CALL name(args) or {call name(args)}: the procedure is the table,
	/// the arguments (literals and parameter markers) are the parameter list.
	/// </summary>
	public class SqlCallSPStatement : SqlStatement{
		public SqlCallSPStatement(Dialect dialect) : base(dialect){
		}

		public void SetTableName(string name){
			SetTable(new SqlTable(name));
		}

		protected override SqlStatement CloneTree(){
			SqlCallSPStatement copy = (SqlCallSPStatement)base.CloneTree();
			SqlCollection<SqlValueExpression> arguments = new SqlCollection<SqlValueExpression>();
			foreach (SqlValueExpression argument in GetParameterList()) {
				arguments.Add((SqlValueExpression)argument.Clone());
			}
			copy._parameters = arguments;
			return copy;
		}
	}
}
