namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// The step of ExpandAsterisk: a * (or T.*) in a select list becomes the columns of the tables
	/// it stands for, as the metadata gives them, "SELECT * FROM A" becomes "SELECT A.C1, A.C2 FROM A".
	/// A select reading a table whose columns the metadata does not give (a nested query, a join in
	/// parentheses, a function) keeps its *; without metadata the step does nothing.
	/// </summary>
	internal sealed class ExpandAsteriskNormalizer : Normalizer
	{
		public ExpandAsteriskNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.ExpandAsterisk, dmeta, exceptions)
		{
		}

		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			try
			{
				NormalizationUtil.EachSelect(stmt, Expand);
			}
			catch (Exception e)
			{
				E.Add(e);
			}
		}

		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			return y(stmt) && k != null;
		}

		private void Expand(SqlSelectStatement select)
		{
			if (!select.IsAsteriskQuery() || select.GetTable() == null)
			{
				return;
			}
			SqlCollection<SqlColumn> columns = new SqlCollection<SqlColumn>();
			foreach (SqlColumn column in select.GetColumns())
			{
				if (!(column is SqlWildcardColumn))
				{
					columns.Add(column);
					continue;
				}
				int size = columns.Size();
				foreach (SqlTable table in select.GetTables())
				{
					if (column.GetTable() != null && !string.Equals(column.GetTable().GetAlias(), table.GetAlias(), StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					ColumnInfo[] infos = table.IsSourceTable() ? k.GetColumnMetadata(table.GetCatalog(), table.GetSchema(), table.GetName()) : null;
					if (infos == null || infos.Length == 0)
					{
						return;
					}
					foreach (ColumnInfo info in infos)
					{
						columns.Add(new SqlGeneralColumn(table, info.GetColumnName()));
					}
				}
				if (columns.Size() == size)
				{
					return;
				}
			}
			select.SetColumns(columns);
		}
	}
}
