using System;
using System.Collections;

namespace EvdeFen.Sql{
	/// <summary>
	/// Metadata of one table or view; built from a result set's columns it also finds a column's
	/// position by name.
	/// </summary>
	public class TableInfo : IExtraInfo{
		private readonly string _catalogName;
		private readonly string _schemaName;
		private readonly string _tableName;
		private readonly string _tableType;
		private readonly string _description;
		private readonly string _reference;
		private readonly bool _isHidden;
		private readonly Hashtable _extraInfo;
		private readonly ColumnInfo[] _columns;

		public TableInfo(string catalogName, string schemaName, string tableName, string tableType, string description, string reference, bool isHidden, object extraInfo){
			_catalogName = catalogName;
			_schemaName = schemaName;
			_tableName = tableName;
			_tableType = tableType;
			_description = description;
			_reference = reference;
			_isHidden = isHidden;
			// GetExtraInfo and ListExtraInfoNames return nothing when this is null.
			_extraInfo = InfoUtilities.ToTable(extraInfo);
		}

		public TableInfo(ColumnInfo[] columns){
			// A null array counts as empty, so H gives -1 instead of failing.
			_columns = columns ?? new ColumnInfo[0];
			if (_columns.Length > 0) {
				// Catalog, schema and table come from the first column only.
				_catalogName = _columns[0].GetCatalogName();
				_schemaName = _columns[0].GetSchemaName();
				_tableName = _columns[0].GetTableName();
			}
			_tableType = "TABLE";
		}

		public string GetCatalogName(){ return _catalogName; }
		public string GetSchemaName(){ return _schemaName; }
		public string GetTableName(){ return _tableName; }
		public string GetTableType(){ return _tableType; }
		public string GetDescription(){ return _description; }
		public string GetReference(){ return _reference; }
		public bool GetIsHidden(){ return _isHidden; }

		public string GetExtraInfo(string name){
			if (_extraInfo == null || name == null) {
				return null;
			}
			object value = _extraInfo[name];
			// Values come back as text, and a missing name gives null.
			return value == null ? null : Convert.ToString(value);
		}

		public string[] ListExtraInfoNames(){
			if (_extraInfo == null) {
				return new string[0];
			}
			string[] names = new string[_extraInfo.Count];
			int i = 0;
			// Names come out in Hashtable order, not the order they were added.
			foreach (object key in _extraInfo.Keys) {
				names[i++] = Convert.ToString(key);
			}
			return names;
		}

		/// <summary>
		/// The position of the column named columnName (ignoring case; with a table alias, only a
		/// column of that table), or -1.
		/// </summary>
		public int H(string columnName, string tableAlias){
			// Built from the first constructor, a table has no columns, so every lookup gives -1.
			if (_columns == null) {
				return -1;
			}
			for (int i = 0; i < _columns.Length; i++) {
				ColumnInfo column = _columns[i];
				// The alias may match either the column's table alias or its table name.
				if (tableAlias != null && !string.Equals(tableAlias, column.GetTableAlias(), StringComparison.OrdinalIgnoreCase) && !string.Equals(tableAlias, column.GetTableName(), StringComparison.OrdinalIgnoreCase)) {
					continue;
				}
				// The first match wins, so of two columns with the same name the earlier one is
				// returned.
				if (string.Equals(columnName, column.GetColumnAlias(), StringComparison.OrdinalIgnoreCase) || string.Equals(columnName, column.GetColumnName(), StringComparison.OrdinalIgnoreCase)) {
					return i;
				}
			}
			return -1;
		}

		public override string ToString(){
			return _tableName;
		}
	}
}
