using System;
using System.Collections;
using System.Collections.Generic;

namespace EvdeFen.Sql{
	/// <summary>
	/// Metadata of one column of a table or result set. Data types are the integer DataType codes.
	/// The extra info is a name/value table; it may be given as an IDictionary or as a flat list
	/// of alternating names and values.
	/// </summary>
	public class ColumnInfo{
		private int _ordinal;
		private string _catalogName;
		private string _schemaName;
		private string _tableName;
		private string _tableAlias;
		private string _columnName;
		private string _columnAlias;
		private int _dataType;
		private int _binaryDataType;
		private int _columnSize;
		private int _precision;
		private int _scale;
		private bool _isDbGenerated;
		private bool _isOwnedByDB;
		private bool _isHidden;
		private bool _isNullable;
		private bool _isReadonly;
		private bool _isKey;
		private bool _isAutoIncrement;
		private string _description;
		private string _reference;
		private Hashtable _extraInfo;

		/// <summary>
		/// extraInfo may be null, an IDictionary, or a flat list of alternating names and values.
		/// </summary>
		public ColumnInfo(int ordinal, string catalogName, string schemaName, string tableName, string tableAlias, string columnName, string columnAlias, int dataType, int binaryDataType, int columnSize, int precision, int scale, bool isDbGenerated, bool isOwnedByDB, bool isHidden, bool isNullable, bool isReadonly, bool isKey, bool isAutoIncrement, string description, string reference, object extraInfo){
			_ordinal = ordinal;
			_catalogName = catalogName;
			_schemaName = schemaName;
			_tableName = tableName;
			_tableAlias = tableAlias;
			_columnName = columnName;
			_columnAlias = columnAlias;
			_dataType = dataType;
			_binaryDataType = binaryDataType;
			_columnSize = columnSize;
			_precision = precision;
			_scale = scale;
			_isDbGenerated = isDbGenerated;
			_isOwnedByDB = isOwnedByDB;
			_isHidden = isHidden;
			_isNullable = isNullable;
			_isReadonly = isReadonly;
			_isKey = isKey;
			_isAutoIncrement = isAutoIncrement;
			_description = description;
			_reference = reference;
			_extraInfo = InfoUtilities.ToTable(extraInfo);
		}

		/// <summary>
		/// Without aliases, the table and column aliases equal their names.
		/// </summary>
		public ColumnInfo(int ordinal, string catalogName, string schemaName, string tableName, string columnName, int dataType, int binaryDataType, int columnSize, int precision, int scale, bool isDbGenerated, bool isOwnedByDB, bool isHidden, bool isNullable, bool isReadonly, bool isKey, bool isAutoIncrement, string description, string reference, object extraInfo)
			: this(ordinal, catalogName, schemaName, tableName, tableName, columnName, columnName, dataType, binaryDataType, columnSize, precision, scale, isDbGenerated, isOwnedByDB, isHidden, isNullable, isReadonly, isKey, isAutoIncrement, description, reference, extraInfo){
		}

		/// <summary>
		/// Catalog, schema, precision and scale are left empty or 0. The column counts as nullable
		/// and as neither key, read-only nor generated.
		/// </summary>
		public ColumnInfo(int ordinal, string tableName, string tableAlias, string columnName, string columnAlias, int dataType, int columnSize)
			: this(ordinal, null, null, tableName, tableAlias, columnName, columnAlias, dataType, 0, columnSize, 0, 0, false, false, false, true, false, false, false, null, null, null){
		}

		/// <summary>
		/// An ordinal of -1 marks a column without a position.
		/// </summary>
		public ColumnInfo(string tableName, string tableAlias, string columnName, string columnAlias, int dataType, int columnSize)
			: this(-1, tableName, tableAlias, columnName, columnAlias, dataType, columnSize){
		}

		public ColumnInfo(string columnName, string columnAlias, int dataType, int columnSize)
			: this(-1, null, null, columnName, columnAlias, dataType, columnSize){
		}

		public ColumnInfo(string columnName, int dataType, int columnSize)
			: this(columnName, columnName, dataType, columnSize){
		}

		/// <summary>
		/// A copy of info at another ordinal position.
		/// </summary>
		public ColumnInfo(int ordinal, ColumnInfo info)
			: this(ordinal, info._catalogName, info._schemaName, info._tableName, info._tableAlias, info._columnName, info._columnAlias, info._dataType, info._binaryDataType, info._columnSize, info._precision, info._scale, info._isDbGenerated, info._isOwnedByDB, info._isHidden, info._isNullable, info._isReadonly, info._isKey, info._isAutoIncrement, info._description, info._reference, info._extraInfo){
		}

		public int GetOrdinal(){ return _ordinal; }
		public string GetCatalogName(){ return _catalogName; }
		public string GetSchemaName(){ return _schemaName; }
		public string GetTableName(){ return _tableName; }
		public string GetTableAlias(){ return _tableAlias; }
		public string GetColumnName(){ return _columnName; }
		public string GetColumnAlias(){ return _columnAlias; }
		public int GetDataType(){ return _dataType; }
		public int GetBinaryDataType(){ return _binaryDataType; }
		public int GetColumnSize(){ return _columnSize; }
		public int GetPrecision(){ return _precision; }
		public int GetScale(){ return _scale; }
		public bool GetIsDbGenerated(){ return _isDbGenerated; }
		public bool GetIsOwnedByDB(){ return _isOwnedByDB; }
		public bool GetIsHidden(){ return _isHidden; }
		public bool GetIsNullable(){ return _isNullable; }
		public bool GetIsReadonly(){ return _isReadonly; }
		public bool GetIsKey(){ return _isKey; }
		public bool GetIsAutoIncrement(){ return _isAutoIncrement; }
		public string GetDescription(){ return _description; }
		public string GetReference(){ return _reference; }

		/// <summary>
		/// The name of the column's data type, as the extra info "DataTypeName" holds it, or the
		/// name of its DataType code.
		/// </summary>
		public string GetDataTypeName(){
			string name = GetExtraInfo("DataTypeName");
			if (!string.IsNullOrEmpty(name)) {
				return name;
			}
			// A code not defined in DataType is reported as "VARCHAR".
			return Enum.IsDefined(typeof(DataType), _dataType) ? ((DataType)_dataType).ToString() : "VARCHAR";
		}

		/// <summary>
		/// The extra info value under name (ignoring case), or null.
		/// </summary>
		public string GetExtraInfo(string name){
			if (_extraInfo == null || name == null) {
				return null;
			}
			// An exact key is tried first. Only on a miss does the scan ignore case.
			object value = _extraInfo[name];
			if (value == null) {
				// If several keys differ only by case, the match depends on Hashtable enumeration
				// order, which is unordered.
				foreach (DictionaryEntry entry in _extraInfo) {
					if (string.Equals(Convert.ToString(entry.Key), name, StringComparison.OrdinalIgnoreCase)) {
						value = entry.Value;
						break;
					}
				}
			}
			// A value stored as null reads the same as a missing name.
			return value == null ? null : Convert.ToString(value);
		}

		/// <summary>
		/// Returns the internal table itself, so changes made through it show in GetExtraInfo.
		/// </summary>
		internal Hashtable ExtraInfoTable(){
			return _extraInfo;
		}

		public override string ToString(){
			// Gives the column name only, never the alias or table.
			return _columnName;
		}
	}
}
