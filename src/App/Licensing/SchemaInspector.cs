using System;
using System.Data;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// Maps between .NET types, DbType and the SQL side's DataType codes, and looks up tables.
	/// </summary>
	internal static class SchemaInspector
	{
		/// <summary>
		/// The statement takes the CommandBehavior flags as they are.
		/// </summary>
		public static int ToBehaviorFlags(CommandBehavior behavior) {
			return (int)behavior;
		}

		public static DbType ToProviderNativeType(Type type) {
			if (type == null) return DbType.Object;
			switch (Type.GetTypeCode(type)) {
				case TypeCode.String: case TypeCode.Char: return DbType.String;
				case TypeCode.Boolean: return DbType.Boolean;
				case TypeCode.Byte: return DbType.Byte;
				case TypeCode.Int16: return DbType.Int16;
				case TypeCode.Int32: return DbType.Int32;
				case TypeCode.Int64: return DbType.Int64;
				case TypeCode.Single: return DbType.Single;
				case TypeCode.Double: return DbType.Double;
				case TypeCode.Decimal: return DbType.Decimal;
				case TypeCode.DateTime: return DbType.DateTime;
			}
			if (type == typeof(byte[]) || type == typeof(BinaryValue)) return DbType.Binary;
			if (type == typeof(TimeSpan)) return DbType.Time;
			if (type == typeof(Guid)) return DbType.Guid;
			if (type == typeof(DateTimeParameter)) return DbType.DateTime;
			return DbType.Object;
		}

		/// <summary>
		/// The DbType of a DataType code.
		/// </summary>
		public static DbType ToDbType(int dataType) {
			switch ((DataType)dataType) {
				case DataType.BINARY: return DbType.Binary;
				case DataType.BIT: return DbType.Boolean;
				case DataType.DATE: return DbType.Date;
				case DataType.TIMESTAMP: return DbType.DateTime;
				case DataType.TIME: return DbType.Time;
				case DataType.DECIMAL: return DbType.Decimal;
				case DataType.DOUBLE: return DbType.Double;
				case DataType.FLOAT: return DbType.Single;
				case DataType.SMALLINT: return DbType.Int16;
				case DataType.INT: return DbType.Int32;
				case DataType.BIGINT: return DbType.Int64;
				case DataType.VARCHAR: return DbType.String;
			}
			return DbType.Object;
		}

		/// <summary>
		/// The .NET type values of a DataType code are read as.
		/// </summary>
		public static Type ToClrType(int dataType) {
			switch ((DataType)dataType) {
				case DataType.BINARY: return typeof(byte[]);
				case DataType.BIT: return typeof(bool);
				case DataType.DATE: case DataType.TIMESTAMP: return typeof(DateTime);
				case DataType.TIME: return typeof(TimeSpan);
				case DataType.DECIMAL: return typeof(decimal);
				case DataType.DOUBLE: return typeof(double);
				case DataType.FLOAT: return typeof(float);
				case DataType.SMALLINT: return typeof(short);
				case DataType.INT: return typeof(int);
				case DataType.BIGINT: return typeof(long);
			}
			return typeof(string);
		}

		/// <summary>
		/// The table's metadata from the data access of the procedure's connection; an unknown
		/// table is an error.
		/// </summary>
		public static TableInfo GetTableInfo(RequestContext context, string tableName, bool includeHidden) {
			ProviderConnection connection = (ProviderConnection)context.GetObject("connection");
			foreach (TableInfo t in connection.getDataAccess().GetTables(null, null, tableName, null)) {
				if (includeHidden || !t.GetIsHidden())
					return t;
			}
			throw new DataException("JSONConnection", MessageFormatter.Format("Table '{0}' not found.", new object[] { tableName }));
		}
	}
}
