/*
 * Pairs fixed column metadata with a growable list s of NamedRow rows for an in-memory result.
 */
using EvdeFen.Sql;

namespace dgp220t
{
	internal sealed class MemoryResult
	{
		public readonly ColumnInfo[] Columns;
		public ItemList<NamedRow> s = new ItemList<NamedRow>();

		protected internal MemoryResult(ColumnInfo[] meta)
		{
			Columns = meta;
		}
	}
}
