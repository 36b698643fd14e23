/*
 * Walks the table references of a statement in the TABLE clause. It calls visitor.QS with a null
 * first argument on each table, before the base SqlModifier visit continues into that table.
 */
using EvdeFen.Sql;
namespace SharePointConnector
{
	internal sealed class TableReferenceVisitor : SqlModifier
	{
		private LSW visitor;

		public TableReferenceVisitor(LSW tableVisitor)
		{
			visitor = tableVisitor;
		}

		public void Walk(SqlStatement statement)
		{
			base._clause = CLAUSE_TYPE.TABLE;
			// A select visits its whole table collection; any other statement visits only its
			// single table, and nothing when that table is null.
			if (statement is SqlSelectStatement)
			{
				SqlSelectStatement sqlSelectStatement = (SqlSelectStatement)statement;
				Visit(sqlSelectStatement.GetTables());
			}
			else if (statement.GetTable() != null)
			{
				Visit(statement.GetTable());
			}
		}

		protected override SqlTable Visit(SqlTable table)
		{
			visitor.QS(null, table);
			return base.Visit(table);
		}
	}
}
