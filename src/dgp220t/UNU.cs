using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// In-memory result: column metadata and rows, one row per entry in s.
	/// </summary>
	internal sealed class UNU
	{
		public readonly ColumnInfo[] F;
		public ItemList<NamedRow> s = new ItemList<NamedRow>();

		protected internal UNU(ColumnInfo[] meta)
		{
			F = meta;
		}
	}
}
