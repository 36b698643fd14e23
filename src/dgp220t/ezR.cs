using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Columns of a select, taken from the connection's description of its table: each selected
	/// field with its position, name and alias; a wildcard selects every column.
	/// </summary>
	internal class ezR : ColumnReader
	{
		private readonly IDataConnection connection;

		public ezR(IDataConnection connection, ServerConnection session, string catalog) : base(session, catalog)
		{
			this.connection = connection;
		}

		protected internal override ColumnInfo[] iy(string database, string table)
		{
			return connection.GetColumns(l, database, table);
		}

		protected internal override ColumnInfo[] iE(string database, object query)
		{
			SqlStatement statement = (SqlStatement)query;
			ColumnInfo[] all = iy(database, statement.GetTableName());
			ColumnFinder lookup = new ColumnFinder(all);
			ItemList<ColumnInfo> columns = new ItemList<ColumnInfo>();
			foreach (SqlColumn column in statement.GetColumns())
			{
				if (column is SqlWildcardColumn)
				{
					// A wildcard adds the table's columns as described, keeping their own
					// positions.
					columns.AddRange(all);
					continue;
				}
				if (column is SqlFormulaColumn)
				{
					// A formula column is not looked up in the table: it always gets data type 16,
					// no source table, and is nullable and read-only.
					columns.Add(new MetaInfo(columns.Count, l, database, statement.GetTableName(), null, column.GetColumnName(), column.GetAlias(), 16, 0, DataTypeSizes.DisplaySize(16), 0, 0, false, false, false, true, true, false, false, null, null, null));
					continue;
				}
				// Metadata already attached to the column wins; only without it is the column
				// looked up by name in the table's description.
				ColumnInfo source = column.GetMetadata() != null ? column.GetMetadata().GetInfo() : lookup.A(column.GetColumnName());
				// The position is the count added so far, wildcard columns included: after * on a
				// 5-column table the next field gets 5.
				columns.Add(new MetaInfo(columns.Count, l, database, statement.GetTableName(), source.GetTableName(), column.GetColumnName(), column.GetAlias(), source.GetDataType(), source.GetBinaryDataType(), source.GetColumnSize(), source.GetPrecision(), source.GetScale(), false, false, false, source.GetIsNullable(), source.GetIsReadonly(), source.GetIsKey(), false, source.GetDescription(), null, null));
			}
			return columns.ToArray();
		}
	}
}
