using EvdeFen.Sql;

namespace SharePointConnector
{
	/// <summary>Builds the column lists of a command's statement (CommandBase.ColumnBuilder).</summary>
	internal class ColumnNameFormatter
	{
		/// <summary>The names of the statement's columns, joined by ",".</summary>
		public string m(SqlStatement statement)
		{
			return string.Join(",", statement.GetColumnNames());
		}
	}
}
