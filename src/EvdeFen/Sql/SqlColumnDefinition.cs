using System;

namespace EvdeFen.Sql{
	/// <summary>
	/// One column of CREATE TABLE: name, SQL type name, size and scale as written, key flag.
	/// </summary>
	public class SqlColumnDefinition{
		public string ColumnName;
		public string DataType;
		public string ColumnSize;
		public string Scale;
		public bool IsKey;
		public bool IsNullable = true;

		public SqlColumnDefinition(){
		}

		/// <summary>
		/// The type as the provider's type names have it (string, int, long, double, decimal, bool,
		/// datetime, date, time, binary).
		/// </summary>
		public string GetDataTypeAsRSBType(){
			string type = (DataType ?? "").Trim().ToUpperInvariant();
			switch (type) {
				case "INT": case "INTEGER": case "SMALLINT": case "TINYINT":
					return "int";
				case "BIGINT": case "LONG":
					return "long";
				case "FLOAT": case "REAL": case "DOUBLE":
					return "double";
				case "DECIMAL": case "NUMERIC": case "MONEY":
					return "decimal";
				case "BIT": case "BOOL": case "BOOLEAN":
					return "bool";
				case "DATETIME": case "TIMESTAMP": case "DATETIME2":
					return "datetime";
				case "DATE":
					return "date";
				case "TIME":
					return "time";
				case "BINARY": case "VARBINARY": case "BLOB": case "IMAGE":
					return "binary";
				default:
					return "string";
			}
		}
	}
}
