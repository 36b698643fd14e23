using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using EvdeFen.Sql;
using App.Licensing;

namespace System.Data.CData.JSON
{
	/// <summary>
	/// Reads the rows of a JSONCommand's result, forward only. Null values read as DBNull.
	/// With CommandBehavior.SingleRow only the first row is read.
	/// </summary>
	public class JSONDataReader : DbDataReader
	{
		/// <summary>
		/// Null when the command produced no result set. Read then returns false and
		/// RecordsAffected returns -1.
		/// </summary>
		private IResultSet rs;
		private readonly string name;
		private readonly int behavior;
		private ColumnInfo[] columns = new ColumnInfo[0];
		private bool closed;
		/// <summary>
		/// True when Init has fetched a row that Read has not yet returned. This lets HasRows
		/// answer before the first Read.
		/// </summary>
		private bool pending;
		private bool started;
		private bool onRow;
		/// <summary>
		/// Counts rows of the current result only; NextResult resets it. SingleRow and HasRows
		/// depend on it.
		/// </summary>
		private int rowsRead;
		private int spOutputOffset;
		private EventHandler spOutputResultFetched;
		private ILogger logger;

		/// <summary>
		/// Raised once when the reader is closed.
		/// </summary>
		internal event EventHandler Closed;

		internal JSONDataReader(IResultSet rs, string name, int behavior) {
			this.rs = rs;
			this.name = name;
			this.behavior = behavior;
		}

		/// <summary>
		/// The number of leading values of a procedure result that precede its own columns.
		/// </summary>
		internal void SetSpOutputOffset(int offset) {
			spOutputOffset = offset;
		}

		/// <summary>
		/// The handler that reads output parameters once a procedure's result is fetched.
		/// </summary>
		internal void SetSpOutputResultFetchedHandler(EventHandler handler) {
			spOutputResultFetched = handler;
		}

		internal void setLogger(ILogger logger) {
			this.logger = logger;
		}

		/// <summary>
		/// Reads the result's metadata and looks ahead one row so HasRows can answer.
		/// </summary>
		internal void Init() {
			// Missing metadata gives zero columns, so FieldCount is 0 rather than an error.
			columns = rs == null ? new ColumnInfo[0] : (rs.GetMetadata() ?? new ColumnInfo[0]);
			// SchemaOnly never advances the result, so no row is pending.
			pending = rs != null && (behavior & (int)CommandBehavior.SchemaOnly) == 0 && rs.Next();
			if (logger != null)
				logger.Log(App.Licensing.LogLevel.Verbose, "", MessageFormatter.Format("Reader {0}: {1} columns.", new object[] { name, columns.Length }));
		}

		public override bool Read() {
			CheckOpen();
			if (rs == null || (behavior & (int)CommandBehavior.SchemaOnly) != 0)
				return false;
			if ((behavior & (int)CommandBehavior.SingleRow) != 0 && rowsRead > 0)
				return false;
			// The first Read returns the row Init already fetched; only later calls advance the
			// result.
			onRow = started ? rs.Next() : pending;
			started = true;
			pending = false;
			if (onRow)
				rowsRead++;
			return onRow;
		}

		public override bool NextResult() {
			CheckOpen();
			IMultipleResultSet multiple = rs as IMultipleResultSet;
			if (multiple == null || !multiple.NextResult())
				return false;
			// Output parameters are read when the reader moves past a procedure's result, before
			// Init replaces the metadata.
			if (multiple.IsSPResult() && spOutputResultFetched != null)
				spOutputResultFetched(rs, EventArgs.Empty);
			started = false;
			rowsRead = 0;
			Init();
			return true;
		}

		public override void Close() {
			// The flag makes Close idempotent, so the Closed event and the result close happen
			// once.
			if (closed)
				return;
			closed = true;
			// A procedure result still open at close gets its output parameters read first.
			if (rs is ISPResultSet && spOutputResultFetched != null)
				spOutputResultFetched(rs, EventArgs.Empty);
			if (rs != null)
				rs.Close();
			EventHandler handler = Closed;
			if (handler != null)
				handler(this, EventArgs.Empty);
		}

		public override bool IsClosed {
			get { return closed; }
		}

		public override int Depth {
			get { return 0; }
		}

		public override int RecordsAffected {
			get { return rs == null ? -1 : rs.GetRowsAffected(); }
		}

		public override bool HasRows {
			// Stays true after the last row has been read, because rowsRead is kept.
			get { return pending || rowsRead > 0; }
		}

		public override int FieldCount {
			get { return columns.Length; }
		}

		public override object this[int ordinal] {
			get { return GetValue(ordinal); }
		}

		public override object this[string name] {
			get { return GetValue(GetOrdinal(name)); }
		}

		public override string GetName(int ordinal) {
			ColumnInfo c = Column(ordinal);
			// An alias wins over the column name when it is not empty.
			return PlatformFilter.IsNullOrEmpty(c.GetColumnAlias()) ? c.GetColumnName() : c.GetColumnAlias();
		}

		public override int GetOrdinal(string name) {
			// Matching ignores case, and the first match wins when names repeat.
			for (int i = 0; i < columns.Length; i++)
				if (PlatformFilter.EqualsIgnoreCase(GetName(i), name))
					return i;
			throw new IndexOutOfRangeException(MessageFormatter.Format("The column '{0}' is not in the result.", new object[] { name }));
		}

		public override string GetDataTypeName(int ordinal) {
			return Column(ordinal).GetDataTypeName();
		}

		public override Type GetFieldType(int ordinal) {
			return SchemaInspector.ToClrType(Column(ordinal).GetDataType());
		}

		public override object GetValue(int ordinal) {
			// Checks the ordinal and that the reader is open before the row check.
			Column(ordinal);
			if (!onRow)
				throw new InvalidOperationException("No row has been read.");
			object value = rs.GetValue(ordinal);
			// A null from the result set becomes DBNull, which IsDBNull relies on.
			return value ?? DBNull.Value;
		}

		public override int GetValues(object[] values) {
			// Copies only as many values as both the array and the row hold. Example: an array of
			// 3 with 5 fields copies 3.
			int n = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < n; i++)
				values[i] = GetValue(i);
			return n;
		}

		public override bool IsDBNull(int ordinal) {
			return GetValue(ordinal) == DBNull.Value;
		}

		public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture); }
		/// <summary>
		/// A Guid passes through; any other value is parsed from its string form.
		/// </summary>
		public override Guid GetGuid(int ordinal) { object v = GetValue(ordinal); return v is Guid ? (Guid)v : new Guid(Convert.ToString(v, CultureInfo.InvariantCulture)); }
		public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture); }

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) {
			byte[] data = (byte[])GetValue(ordinal);
			return CopyRange(data, dataOffset, buffer, bufferOffset, length);
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) {
			char[] data = GetString(ordinal).ToCharArray();
			return CopyRange(data, dataOffset, buffer, bufferOffset, length);
		}

		private static long CopyRange<T>(T[] data, long dataOffset, T[] buffer, int bufferOffset, int length) {
			// A null buffer asks for the total length, without copying anything.
			if (buffer == null)
				return data.Length;
			// Copies what remains after dataOffset, capped at length and never below 0. Example:
			// 10 items, offset 8, length 5 gives 2.
			int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
			Array.Copy(data, dataOffset, buffer, bufferOffset, n);
			return n;
		}

		public override IEnumerator GetEnumerator() {
			return new DbEnumerator(this, (behavior & (int)CommandBehavior.CloseConnection) != 0);
		}

		/// <summary>
		/// One row per column, with the standard schema-table fields a command builder reads.
		/// </summary>
		public override DataTable GetSchemaTable() {
			DataTable t = new DataTable("SchemaTable");
			t.Columns.Add(SchemaTableColumn.ColumnName, typeof(string));
			t.Columns.Add(SchemaTableColumn.ColumnOrdinal, typeof(int));
			t.Columns.Add(SchemaTableColumn.ColumnSize, typeof(int));
			t.Columns.Add(SchemaTableColumn.NumericPrecision, typeof(short));
			t.Columns.Add(SchemaTableColumn.NumericScale, typeof(short));
			t.Columns.Add(SchemaTableColumn.DataType, typeof(Type));
			t.Columns.Add(SchemaTableColumn.ProviderType, typeof(int));
			t.Columns.Add(SchemaTableColumn.IsLong, typeof(bool));
			t.Columns.Add(SchemaTableColumn.AllowDBNull, typeof(bool));
			t.Columns.Add(SchemaTableOptionalColumn.IsReadOnly, typeof(bool));
			t.Columns.Add(SchemaTableOptionalColumn.IsRowVersion, typeof(bool));
			t.Columns.Add(SchemaTableColumn.IsUnique, typeof(bool));
			t.Columns.Add(SchemaTableColumn.IsKey, typeof(bool));
			t.Columns.Add(SchemaTableOptionalColumn.IsAutoIncrement, typeof(bool));
			t.Columns.Add(SchemaTableOptionalColumn.BaseCatalogName, typeof(string));
			t.Columns.Add(SchemaTableColumn.BaseSchemaName, typeof(string));
			t.Columns.Add(SchemaTableColumn.BaseTableName, typeof(string));
			t.Columns.Add(SchemaTableColumn.BaseColumnName, typeof(string));
			for (int i = 0; i < columns.Length; i++) {
				ColumnInfo c = columns[i];
				// IsKey fills both IsUnique and IsKey. IsLong and IsRowVersion are always false.
				t.Rows.Add(GetName(i), i, c.GetColumnSize(), (short)c.GetPrecision(), (short)c.GetScale(), GetFieldType(i), c.GetDataType(), false, c.GetIsNullable(), c.GetIsReadonly(), false, c.GetIsKey(), c.GetIsKey(), c.GetIsAutoIncrement(), c.GetCatalogName(), c.GetSchemaName(), c.GetTableName(), c.GetColumnName());
			}
			return t;
		}

		private ColumnInfo Column(int ordinal) {
			CheckOpen();
			// Both the open check and the range check happen here, before any column is used.
			if (ordinal < 0 || ordinal >= columns.Length)
				throw new IndexOutOfRangeException(MessageFormatter.Format("The column index {0} is out of range.", new object[] { ordinal }));
			return columns[ordinal];
		}

		private void CheckOpen() {
			if (closed)
				throw new InvalidOperationException("The reader is closed.");
		}
	}
}
