using System;
using System.Collections;

namespace EvdeFen.Sql{
	/// <summary>
	/// The metadata of one result-set column: a ColumnInfo whose table and column carry the alias
	/// the query gave them.
	/// </summary>
	public class MetaInfo : ColumnInfo{
		public MetaInfo(int ordinalPosition, string catalogName, string schemaName, string tableName, string baseTableName, string columnName, string baseColumnName, int dataType, int binaryDataType, int columnSize, int precision, int scale, bool isDbGenerated, bool isOwnedByDB, bool isHidden, bool isNullable, bool isReadOnly, bool isKey, bool isAutoIncrement, string description, string reference, object extraInfo)
			: base(ordinalPosition, catalogName, schemaName, tableName, baseTableName, columnName, baseColumnName, dataType, binaryDataType, columnSize, precision, scale, isDbGenerated, isOwnedByDB, isHidden, isNullable, isReadOnly, isKey, isAutoIncrement, description, reference, extraInfo){
		}

		/// <summary>
		/// Result-set metadata at ordinal for a column of info, shown under the given table alias
		/// and column alias; where the table is not given, the one of info is kept.
		/// </summary>
		public static MetaInfo CreateFrom(int ordinal, string tableName, string tableAlias, string columnName, string columnAlias, ColumnInfo info){
			return new MetaInfo(ordinal, info.GetCatalogName(), info.GetSchemaName(), tableName ?? info.GetTableName(), tableAlias ?? info.GetTableAlias(), columnName ?? info.GetColumnName(), columnAlias ?? columnName ?? info.GetColumnAlias(), info.GetDataType(), info.GetBinaryDataType(), info.GetColumnSize(), info.GetPrecision(), info.GetScale(), info.GetIsDbGenerated(), info.GetIsOwnedByDB(), info.GetIsHidden(), info.GetIsNullable(), info.GetIsReadonly(), info.GetIsKey(), info.GetIsAutoIncrement(), info.GetDescription(), info.GetReference(), InfoUtilities.CloneExtraInfo(info));
		}
	}
}
