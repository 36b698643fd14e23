using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Finds a table's columns by name, in any case.
	/// </summary>
	internal sealed class ColumnFinder
	{
		private readonly ColumnInfo[] columns;

		public ColumnFinder(ColumnInfo[] columns)
		{
			this.columns = columns ?? new ColumnInfo[0];
		}

		/// <summary>
		/// The column of that name; a name the table lacks is an error.
		/// </summary>
		public ColumnInfo A(string name)
		{
			foreach (ColumnInfo column in columns)
			{
				if (StringUtil.wQ(name, column.GetColumnName()))
				{
					return column;
				}
			}
			throw ErrorFormatter.R(null, "The column '{0}' was not found.", name);
		}
	}
}
