namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// The ConstantColumn step: the constants of the outer select list lose their aliases and go
	/// by their values ("SELECT 'STR' c1, 0 c2, c5" becomes "SELECT 'STR', 0, c5").
	/// </summary>
	internal sealed class ConstantColumnVisitor : ChainedNormalizer
	{
		public ConstantColumnVisitor(ChainedNormalizer n, IList<Exception> exceptions) : base(n, exceptions)
		{
		}

		public override void VisitStatement(SqlStatement stmt, IDataMetadata dmeta)
		{
			new Unaliaser().Modify(new SqlParser(stmt));
		}

		private sealed class Unaliaser : SqlModifier
		{
			protected override SqlColumn Visit(SqlColumn column)
			{
				if (column is SqlConstantColumn && column.HasAlias() && _clause == CLAUSE_TYPE.COLUMNS && _statuses.Y() == null)
				{
					return new SqlConstantColumn(null, (SqlValueExpression)column.GetExpr());
				}
				return base.Visit(column);
			}
		}
	}
}
