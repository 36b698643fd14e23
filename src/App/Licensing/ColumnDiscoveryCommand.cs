using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// Finds the columns of the table a JSON document holds (URI, JSONPath, DataModel, JSONFormat,
	/// FlattenArrays, FlattenObjects, RowScanDepth of the call) and hands each to the writer.
	/// </summary>
	internal sealed class ColumnDiscoveryCommand
	{
		/// <summary>
		/// Read always returns at least one table (a "$" path is used when no path is found), so
		/// tables[0] exists when no table is named or the name matches none.
		/// </summary>
		internal void Run(RequestContext context, ConnectionParameters parameters, ISchemaWriter writer) {
			List<JsonDocumentReader.Table> tables = new JsonDocumentReader(parameters).Read();
			JsonDocumentReader.Table table = tables.Find(t => PlatformFilter.EqualsIgnoreCase(t.Name, parameters.Get("table"))) ?? tables[0];
			for (int i = 0; i < table.Infos.Length; i++) {
				ColumnInfo info = table.Infos[i];
				ConnectionParameters column = new ConnectionParameters();
				column.Set("ColumnName", info.GetColumnName());
				column.Set("DataTypeName", XsType(info.GetDataType()));
				column.Set("IsKey", info.GetIsKey() ? "true" : "false");
				column.Set("IsReadOnly", info.GetIsReadonly() ? "true" : "false");
				// The JSONPath the column's values were read from, as set on each ColumnInfo by
				// JsonDocumentReader.Finish.
				column.Set("other:xPath", info.GetExtraInfo("xPath"));
				writer.AddColumn(column);
			}
			context.Log(LogLevel.Verbose, MessageFormatter.Format("Found {0} columns in {1}.", new object[] { table.Infos.Length, table.JsonPath }));
		}

		/// <summary>
		/// Maps a DataType to its XML Schema type name; VARCHAR and any other type become "string".
		/// </summary>
		private static string XsType(int dataType) {
			switch ((DataType)dataType) {
				case DataType.BIT: return "boolean";
				case DataType.INT: return "int";
				case DataType.BIGINT: return "long";
				case DataType.DOUBLE: return "double";
				case DataType.TIMESTAMP: return "datetime";
			}
			return "string";
		}
	}
}
