namespace EvdeFen.Sql{
	/// <summary>
	/// The integer data-type codes that ColumnInfo.GetDataType, SqlValue.GetDataType and
	/// QueryParameter.GetDataType carry.
	/// </summary>
	public enum DataType{
		BINARY = 1,
		BIT = 3,
		DATE = 5,
		TIMESTAMP = 6,
		DECIMAL = 7,
		DOUBLE = 8,
		SMALLINT = 10,
		INT = 11,
		BIGINT = 12,
		FLOAT = 15,
		VARCHAR = 16,
		TIME = 17
	}
}
