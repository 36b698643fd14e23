namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;
	using EvdeFen.Sql;

	/// <summary>
	/// The step of RemoveDistinctIfColumnUnique: a SELECT DISTINCT from one table that selects every
	/// key column of the table (as the metadata gives them) has no duplicate rows to drop, so its
	/// DISTINCT goes, "SELECT DISTINCT Id, Name FROM A" becomes "SELECT Id, Name FROM A" when Id is
	/// A's key. Without metadata the step does nothing.
	/// </summary>
	internal sealed class RemoveDistinctNormalizer : Normalizer
	{
		public RemoveDistinctNormalizer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.RemoveDistinctIfColumnUnique, dmeta, exceptions)
		{
		}

		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			try
			{
				NormalizationUtil.EachSelect(stmt, delegate(SqlSelectStatement select)
				{
					SqlTable table = select.GetTable();
					if (!select.IsDistinct() || table == null || table.HasJoin() || !table.IsSourceTable())
					{
						return;
					}
					bool keyed = false;
					foreach (ColumnInfo info in k.GetColumnMetadata(table.GetCatalog(), table.GetSchema(), table.GetName()) ?? new ColumnInfo[0])
					{
						if (info.GetIsKey())
						{
							keyed = true;
							if (!Selects(select, table, info.GetColumnName()))
							{
								return;
							}
						}
					}
					if (keyed)
					{
						select.SetDistinct(false);
					}
				});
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

		/// <summary>
		/// Whether the select list holds the table's column named name, itself or through a *.
		/// </summary>
		private static bool Selects(SqlSelectStatement select, SqlTable table, string name)
		{
			foreach (SqlColumn column in select.GetColumns())
			{
				bool ours = column.GetTable() == null || string.Equals(column.GetTable().GetAlias(), table.GetAlias(), StringComparison.OrdinalIgnoreCase);
				if (ours && (column is SqlWildcardColumn || (column is SqlGeneralColumn && string.Equals(column.GetColumnName(), name, StringComparison.OrdinalIgnoreCase))))
				{
					return true;
				}
			}
			return false;
		}
	}
}
