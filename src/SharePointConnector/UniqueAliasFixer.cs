namespace SharePointConnector
{
	using System;
	using System.Collections.Generic;

	/// <summary> A normalization class for Unique of Alias 
	/// e.g.1. "SELECT * FROM (SELECT * FROM TBL1)  as TBL1 INNER JOIN (SELECT * FROM TBL2) as TBL1 ON COL1 = COL2  WHERE COL1 = COL2" ->
	///        "SELECT * FROM (SELECT * FROM TBL1)  as TBL1 INNER JOIN (SELECT * FROM TBL2) as TBL11 ON COL1 = COL2  WHERE COL1 = COL2"
	/// e.g.2. "SELECT * FROM (SELECT * FROM TBL1)  as TBL1 INNER JOIN (SELECT * FROM TBL1) as TBL11 ON COL1 = COL2  WHERE COL1 = COL2" ->
	///        "SELECT * FROM (SELECT * FROM TBL1)  as TBL1 INNER JOIN (SELECT * FROM TBL1) as TBL12 ON COL1 = COL2  WHERE COL1 = COL2"
	/// e.g.3  "SELECT ViewTest.content, COUNT(ViewTest.text), SUM(1), COUNT(1) FROM ViewTest ViewTest GROUP BY ViewTest.content;" -> 
	///       "SELECT ViewTest.content, COUNT(ViewTest.content0), SUM(1), COUNT(1) AS content1 FROM ViewTest ViewTest GROUP BY ViewTest.content;"
	/// 
	/// 
	/// </summary>
	internal sealed class UniqueAliasFixer : Normalizer
	{
		public UniqueAliasFixer(EvdeFen.Sql.IDataMetadata dmeta, IList<Exception> exceptions) : base(EvdeFen.Sql.NormalizationOptions.FixUniqueAlias, dmeta, exceptions)
		{
		}

		protected internal override void Process(EvdeFen.Sql.SqlStatement stmt)
		{
			try
			{
				// Only plain SELECT statements are changed; union statements pass through
				// untouched.
				processFromStmt((EvdeFen.Sql.SqlQueryStatement) stmt);
			}
			catch (Exception e)
			{
				E.Add(e);
			}
		}

		protected internal override bool CanProcess(EvdeFen.Sql.SqlStatement stmt)
		{
			return y(stmt);
		}

		/// <param name="stmt">
		/// </param>
		/// <returns> stmt
		/// </returns>
		private static EvdeFen.Sql.SqlQueryStatement processFromStmt(EvdeFen.Sql.SqlQueryStatement stmt)
		{
			if (stmt is EvdeFen.Sql.SqlSelectStatement)
			{
				EvdeFen.Sql.SqlSelectStatement selStmt = (EvdeFen.Sql.SqlSelectStatement) stmt;
				EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns = selStmt.GetColumns();
				EvdeFen.Sql.SqlTable fromTable = selStmt.GetTable();

				processColumns(columns, fromTable);

				// Writes the collection back to the statement after entries have been replaced.
				selStmt.SetColumns(columns);
			}

			return stmt;
		}

		/// <param name="columns">
		/// </param>
		/// <param name="table">
		/// </param>
		private static void processColumns(EvdeFen.Sql.SqlCollection<EvdeFen.Sql.SqlColumn> columns, EvdeFen.Sql.SqlTable table)
		{
			if (columns == null)
			{
				return;
			}

			// The loop walks backwards, so each column's count includes earlier columns even after
			// later ones have been renamed.
			for (int i = columns.Size() - 1; i >= 0; i--)
			{
				EvdeFen.Sql.SqlColumn column = columns.Get(i);
				// Wildcard columns are skipped; only general and formula columns are renamed.
				if ((((column is EvdeFen.Sql.SqlGeneralColumn) && !(column is EvdeFen.Sql.SqlWildcardColumn)) || (column is EvdeFen.Sql.SqlFormulaColumn)))
				{
					string name = column.GetAlias();
					int sequence = 0;
					// Columns without an alias are never renamed.
					if (name != null)
					{
						for (int j = 0; j < columns.Size(); j++)
						{
							EvdeFen.Sql.SqlColumn col2 = columns.Get(j);
							if (j != i && col2.GetAlias() != null)
							{
								bool match = false;
								if (StringHelper.EqualsIgnoreCase(name, col2.GetAlias()))
								{
									// Two aliases collide only when their tables also match; a
									// side with no table is compared against the FROM table's
									// alias.
									if (col2.GetTable() != null && column.GetTable() != null)
									{
										string tableName2 = col2.GetTable().GetAlias();
										string tableName1 = column.GetTable().GetAlias();
										if (StringHelper.EqualsIgnoreCase(tableName2, tableName1))
										{
											match = true;
										}
									}
									else if (col2.GetTable() != null)
									{
										string tableName2 = col2.GetTable().GetAlias();
										string tableName1 = table.GetAlias();
										if (StringHelper.EqualsIgnoreCase(tableName2, tableName1))
										{
											match = true;
										}
									}
									else if (column.GetTable() != null)
									{
										string tableName2 = column.GetTable().GetAlias();
										string tableName1 = table.GetAlias();
										if (StringHelper.EqualsIgnoreCase(tableName2, tableName1))
										{
											match = true;
										}
									}
									else
									{
										// When neither column names a table, equal aliases alone
										// count as a collision.
										match = true;
									}
								}
								if (match)
								{
									sequence++;
								}
							}
						}
					}

					// The suffix is the number of other columns that collide. For example, with
					// three columns all aliased p on the same table, the last one becomes p2.
					if (sequence > 0)
					{
						name = name + (sequence);
						if (column is EvdeFen.Sql.SqlGeneralColumn)
						{
							// A new column is built with the new alias; the table, name and value
							// expression are kept.
							column = new EvdeFen.Sql.SqlGeneralColumn(column.GetTable(), column.GetColumnName(), name, column.GetValueExpr());
						}
						else if (column is EvdeFen.Sql.SqlFormulaColumn)
						{
							column = new EvdeFen.Sql.SqlFormulaColumn(column.GetColumnName(), name, ((EvdeFen.Sql.SqlFormulaColumn) column).GetParameters(), ((EvdeFen.Sql.SqlFormulaColumn) column).GetOverClause());
						}
						columns.Set(i, column);
					}
				}
			}
		}
	}
}
