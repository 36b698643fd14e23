namespace SharePointConnector
{
	using EvdeFen.Sql;

	/// <summary>
	/// Walks a statement and tells through v() whether it or a query in it is SELECT DISTINCT.
	/// </summary>
	internal sealed class DistinctDetector : ISqlQueryVisitor
	{
		private bool found;

		public bool v()
		{
			return found;
		}

		public void Visit(SqlStatement stmt)
		{
			found |= stmt is SqlQueryStatement && ((SqlQueryStatement)stmt).IsDistinct();
		}

		public void Visit(SqlTable table)
		{
			if (table.IsNestedQueryTable() && table.GetQuery() != null)
			{
				table.GetQuery().Accept(this);
			}
		}

		public void Visit(SqlColumn column)
		{
		}

		public void Visit(SqlConditionNode criteria)
		{
		}
	}
}
