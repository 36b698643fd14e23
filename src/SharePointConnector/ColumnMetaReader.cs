/*
 * Builds MetaInfo entries for a SQL statement's columns by passing each column to a
 * SqlStatementAnalyzer together with a MetaInfoCollector. The collector implements
 * IMetaInfoVisitor: kN turns each ColumnInfo it receives into a MetaInfo and appends it, while Sd
 * ignores reported errors. Every entry gets the collector's current list size as its index. Table
 * and column aliases come from the SQL where present and otherwise fall back to the names in
 * ColumnInfo.
 */
namespace SharePointConnector
{
	using EvdeFen.Sql;

	internal sealed class ColumnMetaReader
	{
	  private SqlStatementAnalyzer analyzer;

	  public ColumnMetaReader(SqlStatementAnalyzer statementAnalyzer)
	  {
		analyzer = statementAnalyzer;
	  }

	  public ColumnMetaReader(IDataConnection connection, SqlStatement sqlQuery)
	  {
		analyzer = new SqlStatementAnalyzer(connection, sqlQuery);
	  }

	  public SqlStatement GetStatement()
	  {
		return analyzer.GetStatement();
	  }

	  /// <summary>
	  /// One collector is shared by all columns, so indexes run 0, 1, 2 across the whole select
	  /// list, and a column for which kN is never called adds no entry.
	  /// </summary>
	  public ItemList<MetaInfo> GetColumnMetas()
	  {
		SqlCollection<SqlColumn> cols = GetStatement().GetColumns();
		ColumnMetaReader.MetaInfoCollector handler = new ColumnMetaReader.MetaInfoCollector();
		for (int i = 0; i < cols.Size(); i++)
		{
		  analyzer.ResolveColumn(cols.Get(i), handler);
		}
		return handler.columns;
	  }

	  /// <summary>
	  /// A fresh collector is used, so indexes start at 0; only the first collected entry is
	  /// returned, and null is returned when nothing was collected.
	  /// </summary>
	  public MetaInfo GetColumnMeta(SqlColumn col)
	  {
		ColumnMetaReader.MetaInfoCollector handler = new ColumnMetaReader.MetaInfoCollector();
		analyzer.ResolveColumn(col, handler);
		if (handler.columns.uI() <= 0)
		{
		  return null;
		}
		return handler.columns.Ic(0);
	  }

	  internal sealed class MetaInfoCollector : IMetaInfoVisitor
	  {
		public void kN(ColumnMetaReader reader, SqlTable table, SqlColumn column, ColumnInfo column_info)
		{
		  MetaInfo mInfo;
		  // A wildcard keeps ColumnInfo's own table name unless the wildcard is qualified with a
		  // table, in which case that table's alias is used.
		  if ((column is SqlWildcardColumn))
		  {
			if (column.GetTable() == null)
			{
			  mInfo = CreateMetaInfo(columns.uI(), column_info, null, null);
			}
			else
			{
			  mInfo = CreateMetaInfo(columns.uI(), column_info, table.GetAlias(), null);
			}
		  }
		  else if ((column is SqlGeneralColumn))
		  {
			string alias = null;
			if (table != null)
			{
			  // When the table belongs to a nested join, the join's alias is used instead of the
			  // table's own alias.
			  alias = table.GetNestedJoin() == null ? table.GetAlias() : table.GetNestedJoin().GetAlias();
			}
			mInfo = CreateMetaInfo(columns.uI(), column_info, alias, column.GetAlias());
		  }
		  else
		  {
			mInfo = CreateMetaInfo(columns.uI(), column_info, null, column.GetAlias());
		  }
		  columns.Add(mInfo);
		}

		/// <summary>
		/// Errors are dropped and cancel is left unchanged.
		/// </summary>
		public void Sd(ColumnMetaReader reader, SqlTable table, SqlColumn column, ParseException error, bool[] cancel)
		{
		}

		public readonly ItemList<MetaInfo> columns = new ItemList<MetaInfo>();

		/// <summary>
		/// Null tableName or columnAlias fall back to ColumnInfo's names; e.g. Users aliased u with
		/// column Name aliased n gives table Users, alias u, column Name, alias n.
		/// </summary>
		private MetaInfo CreateMetaInfo(int index, ColumnInfo ci, string tableName, string columnAlias)
		{
		  if (tableName == null)
		  {
			tableName = ci.GetTableName();
		  }
		  if (columnAlias == null)
		  {
			columnAlias = ci.GetColumnName();
		  }
		  return new MetaInfo(index, ci.GetCatalogName(), ci.GetSchemaName(), ci.GetTableName(), tableName, ci.GetColumnName(), columnAlias, ci.GetDataType(), ci.GetBinaryDataType(), ci.GetColumnSize(), ci.GetPrecision(), ci.GetScale(), ci.GetIsDbGenerated(), ci.GetIsOwnedByDB(), ci.GetIsHidden(), ci.GetIsNullable(), ci.GetIsReadonly(), ci.GetIsKey(), ci.GetIsAutoIncrement(), ci.GetDescription(), ci.GetReference(), InfoUtilities.CloneExtraInfo(ci));
		}
	  }
	}

}
