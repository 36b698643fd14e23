using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Collects tables; B gives them as an array.
	/// </summary>
	internal sealed class kiF
	{
		private readonly ItemList<TableInfo> tables = new ItemList<TableInfo>();

		public void U(TableInfo table)
		{
			tables.Add(table);
		}

		public TableInfo[] B()
		{
			return tables.ToArray();
		}
	}
}
