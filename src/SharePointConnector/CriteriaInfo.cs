using System;

namespace SharePointConnector
{
	/// <summary>
	/// This holds a column, a comparison type, a separator and a table for a single criterion.
	/// </summary>
	internal class CriteriaInfo
	{
		/// <summary>
		/// Column name </summary>
		private string columnName;
		/// <summary>
		/// Comparison operator </summary>
		private EvdeFen.Sql.ComparisonType comparisonType;
		/// <summary>
		/// Literal string used between the arguments </summary>
		private string separator;
		/// <summary>
		/// Table </summary>
		private EvdeFen.Sql.SqlTable table;

		public CriteriaInfo()
		{
		}

		/// <summary>
		/// Returns the column name set by SetColumnName; it is null until that is called.
		/// </summary>
		public string ColumnName()
		{
			return this.columnName;
		}

		public void SetColumnName(string name)
		{
			this.columnName = name;
		}

		public void SetComparisonType(EvdeFen.Sql.ComparisonType type)
		{
			comparisonType = type;
		}

		public void SetSeparator(string value)
		{
			separator = value;
		}

		public EvdeFen.Sql.SqlTable GetTable()
		{
			return table;
		}

		public void SetTable(EvdeFen.Sql.SqlTable value)
		{
			table = value;
		}
	}

}
