/*
 * A plain holder for connection and read settings. Every instance field is public and set
 * directly; only the static byte buffer is internal and shared by all instances.
 */
namespace SharePointConnector {
	using System;

	class ConnectionOptions {
		public bool UseHeader;
		public bool IgnoreCalcErrors;
		public bool IncludeCustomNames;
		public bool IsReadOnly;
		public int SkipTop;
		public string DimensionText;
		public string NullValueText;
		public string FileName;
		public string SheetName;
		public System.Globalization.CultureInfo Culture;
		public ValueMap<string, bool> TypeOverrides;
		public ValueMap<string, string> HeaderNames;
		public object Tag;
		public string MetadataFile;
		public bool EnableOleDb;
		public bool ShowEmptyRows;
		public bool RowScanEnabled;
		public bool ColumnStyle;
		public string[] NullValues;
		/// <summary>
		/// Static, so one array is shared across every ConnectionOptions instance and is not reset
		/// per connection.
		/// </summary>
		internal static byte[] Buffer;
	}
}
