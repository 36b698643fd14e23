using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Gives the columns of a statement, and those compared in its condition, the metadata the
	/// connection has for its table.
	/// </summary>
	internal sealed class UUo : ISqlQueryVisitor
	{
		private readonly ColumnFinder columns;

		public UUo(IDataConnection connection, string schema, string table)
		{
			columns = mC.g(connection, null, schema, table);
		}

		public void Visit(SqlTable table)
		{
		}

		public void Visit(SqlStatement statement)
		{
		}

		public void Visit(SqlColumn column)
		{
			if (column.GetMetadata() == null && !(column is SqlWildcardColumn))
			{
				column.SetMetadata(new SqlColumnMeta(columns.A(column.GetColumnName())));
			}
		}

		public void Visit(SqlConditionNode criteria)
		{
			SqlCriteria comparison = criteria as SqlCriteria;
			if (comparison == null)
			{
				return;
			}
			if (comparison.GetLeft() is SqlColumn)
			{
				Visit((SqlColumn)comparison.GetLeft());
			}
			if (comparison.GetRight() is SqlColumn)
			{
				Visit((SqlColumn)comparison.GetRight());
			}
		}
	}
}
