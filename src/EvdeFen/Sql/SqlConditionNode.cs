namespace EvdeFen.Sql{
	/// <summary>
	/// Base of the condition tree of WHERE, HAVING and ON clauses.
	/// </summary>
	public abstract class SqlConditionNode : SqlExpression, ISqlElement{
		public virtual void Accept(ISqlQueryVisitor visitor){
			visitor.Visit(this);
		}
	}
}
