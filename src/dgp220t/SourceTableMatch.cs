/*
 * Decides which table parts count as source tables and makes copies of them. Accept rejects
 * pivots, function-value tables without an alias and, when unwinding is on, simple tables for
 * which IsUnwindableAlias is true. Unwind is true for exactly those simple tables. Create copies a
 * part according to its kind, without passing on the join.
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class SourceTableMatch : ITableMatch
	{
		public SourceTableMatch(bool unwindTables)
		{
			this.unwindTables = unwindTables;
		}

		public SqlTable Create(SqlTable table, TablePartType partType)
		{
			if (TablePartType.SimpleTable == partType)
			{
				return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias());
			}
			if (TablePartType.NestedJoin == partType)
			{
				return new SqlTable(table.GetAlias(), table.GetNestedJoin());
			}
			if (TablePartType.NestedQuery == partType)
			{
				return new SqlTable(table.GetQuery(), table.GetAlias());
			}
			if (TablePartType.JoinPart == partType)
			{
				return new SqlTable(table.GetCatalog(), table.GetSchema(), table.GetName(), table.GetAlias());
			}
			// Any other part type keeps only its name and alias.
			return new SqlTable(table.GetName(), table.GetAlias());
		}

		public bool Accept(SqlTable table, TablePartType partType)
		{
			return (TablePartType.SimpleTable != partType || !this.unwindTables || !SourceTableMatch.IsUnwindableAlias(table.GetAlias())) && TablePartType.Pivot != partType && (!table.IsFunctionValueTable() || table.HasAlias());
		}

		public bool Unwind(SqlTable table, TablePartType partType)
		{
			return TablePartType.SimpleTable == partType && this.unwindTables && SourceTableMatch.IsUnwindableAlias(table.GetAlias());
		}

		private static bool IsUnwindableAlias(string alias)
		{
			return !kYL.p(alias);
		}

		private bool unwindTables = false;
	}
}
