using System;
using System.Collections;

namespace EvdeFen.Sql{
	/// <summary>
	/// One parameter of a stored procedure. The parameter type is the integer code its source
	/// gives it (callers read 1, 2 and 4 as inputs and 6 as a result column).
	/// </summary>
	public class SpParameterInfo{
		private readonly int _ordinal;
		private readonly string _procedureName;
		private readonly string _catalogName;
		private readonly string _schemaName;
		private readonly string _dataTypeName;
		private readonly string _parameterName;
		private readonly int _paramType;
		private readonly int _dataType;
		private readonly int _columnSize;
		private readonly int _precision;
		private readonly int _scale;
		private readonly bool _isNullable;
		private readonly bool _isRequired;
		private readonly string _description;
		private readonly string _defaultValue;
		private readonly Hashtable _extraInfo;

		/// <summary>
		/// Every value is kept as given except extraInfo, which InfoUtilities.ToTable turns into
		/// the table GetExtraInfo reads.
		/// </summary>
		public SpParameterInfo(int ordinal, string procedureName, string catalogName, string schemaName, string dataTypeName, string parameterName, int paramType, int dataType, int columnSize, int precision, int scale, bool isNullable, bool isRequired, string description, string defaultValue, object extraInfo){
			_ordinal = ordinal;
			_procedureName = procedureName;
			_catalogName = catalogName;
			_schemaName = schemaName;
			_dataTypeName = dataTypeName;
			_parameterName = parameterName;
			_paramType = paramType;
			_dataType = dataType;
			_columnSize = columnSize;
			_precision = precision;
			_scale = scale;
			_isNullable = isNullable;
			_isRequired = isRequired;
			_description = description;
			_defaultValue = defaultValue;
			_extraInfo = InfoUtilities.ToTable(extraInfo);
		}

		public int GetOrdinal(){ return _ordinal; }
		public string GetProcedureName(){ return _procedureName; }
		public string GetCatalogName(){ return _catalogName; }
		public string GetSchemaName(){ return _schemaName; }
		public string GetParameterName(){ return _parameterName; }
		public int GetParamType(){ return _paramType; }
		public int GetDataType(){ return _dataType; }
		public int GetColumnSize(){ return _columnSize; }
		public int GetPrecision(){ return _precision; }
		public int GetScale(){ return _scale; }
		public bool GetIsNullable(){ return _isNullable; }
		public bool GetIsRequired(){ return _isRequired; }
		public string GetDescription(){ return _description; }

		/// <summary>
		/// Returns null when there is no table, when the name is null, or when the key is missing,
		/// since a Hashtable indexer gives null for an absent key.
		/// </summary>
		public string GetExtraInfo(string name){
			if (_extraInfo == null || name == null) {
				return null;
			}
			object value = _extraInfo[name];
			// Convert.ToString formats non-string values with the current culture.
			return value == null ? null : Convert.ToString(value);
		}
	}
}
