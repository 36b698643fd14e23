using System;
using System.Collections;
using System.Data.Common;
using System.Globalization;
using EvdeFen.Sql;

namespace System.Data.CData.Excel
{
	/// <summary>
	/// Reads the rows of a statement's result set forward only. U() opens it (reads the column
	/// metadata); Close() closes the result set and raises Closed. With behavior SingleRow only the
	/// first row is read.
	/// </summary>
	public class ExcelDataReader : DbDataReader
	{
		private readonly IResultSet resultSet;
		private readonly string name;
		private readonly int behavior;
		/// <summary>
		/// Starts empty so FieldCount is 0 and the name, ordinal and schema loops do nothing until
		/// U() reads metadata, or when there is no result set.
		/// </summary>
		private ColumnInfo[] columns = new ColumnInfo[0];
		private bool closed;
		private bool hasRow;
		/// <summary>
		/// HasRows must call Next() to find out, which moves the result set onto the first row.
		/// peeked marks that this Next() was spent and peekResult keeps its answer for the next
		/// Read.
		/// </summary>
		private bool peeked;
		private bool peekResult;
		private int rowsRead;
		private int mode;
		private object timeZone;
		private EventHandler outputFetched;

		/// <summary>Raised once when the reader is closed.</summary>
		public event EventHandler Closed;

		internal ExcelDataReader(IResultSet resultSet, string name, int behavior)
		{
			this.resultSet = resultSet;
			this.name = name;
			this.behavior = behavior;
		}

		/// <summary>The name of the result (the table alias of the statement).</summary>
		internal string GetResultName() { return name; }
		/// <summary>Sets the reading mode the statement asks for.</summary>
		internal void e(int mode) { this.mode = mode; }
		/// <summary>The handler called when the result set has been read to its end (output parameters fetched).</summary>
		internal void D(EventHandler handler) { outputFetched += handler; }
		/// <summary>The connection's time-zone setting values are read with.</summary>
		internal void J(object timeZone) { this.timeZone = timeZone; }

		/// <summary>Opens the reader: reads the column metadata.</summary>
		internal void U()
		{
			if (resultSet != null) columns = resultSet.GetMetadata() ?? new ColumnInfo[0];
		}

		public override int Depth { get { return 0; } }
		public override int FieldCount { get { return columns.Length; } }
		public override bool IsClosed { get { return closed; } }
		public override int RecordsAffected { get { return resultSet == null ? -1 : resultSet.GetRowsAffected(); } }

		public override bool HasRows
		{
			get
			{
				if (hasRow) return true;
				// Peeks only before the first Read; once rows have been read, HasRows reports only
				// whether a current row exists.
				if (!peeked && rowsRead == 0 && resultSet != null)
				{
					peekResult = resultSet.Next();
					peeked = true;
				}
				return peeked && peekResult;
			}
		}

		public override bool Read()
		{
			if (closed || resultSet == null) return false;
			// Under SingleRow, later calls return false without calling Next(), so the result set
			// stays where it is and outputFetched is not raised.
			if ((behavior & (int)CommandBehavior.SingleRow) != 0 && rowsRead >= 1)
			{
				hasRow = false;
				return false;
			}
			// Hands over the peeked answer instead of calling Next() again, which would skip the
			// first row.
			if (peeked)
			{
				peeked = false;
				hasRow = peekResult;
			}
			else
			{
				hasRow = resultSet.Next();
			}
			if (hasRow)
			{
				rowsRead++;
			}
			else if (outputFetched != null)
			{
				outputFetched(this, EventArgs.Empty);
			}
			return hasRow;
		}

		public override bool NextResult() { return false; }

		public override void Close()
		{
			// A second Close neither closes the result set again nor raises Closed.
			if (closed) return;
			closed = true;
			if (resultSet != null) resultSet.Close();
			if (Closed != null) Closed(this, EventArgs.Empty);
		}

		public override object GetValue(int ordinal)
		{
			// hasRow is false before the first Read and after the last, so values exist only on a
			// current row. A null from the result set becomes DBNull.
			if (!hasRow) throw new InvalidOperationException("No current row.");
			return resultSet.GetValue(ordinal) ?? DBNull.Value;
		}

		public override int GetValues(object[] values)
		{
			// Copies only as many values as both the array and the row hold: a 3-slot array on 5
			// columns gets 3, and 3 is returned.
			int n = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < n; i++) values[i] = GetValue(i);
			return n;
		}

		public override object this[int ordinal] { get { return GetValue(ordinal); } }
		public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }

		public override string GetName(int ordinal)
		{
			ColumnInfo c = columns[ordinal];
			// A non-empty alias wins; an empty or null alias falls back to the column name.
			return string.IsNullOrEmpty(c.GetColumnAlias()) ? c.GetColumnName() : c.GetColumnAlias();
		}

		public override int GetOrdinal(string name)
		{
			for (int i = 0; i < columns.Length; i++)
			{
				// Case is ignored and the first match wins, so names differing only in case
				// resolve to the lower ordinal.
				if (string.Equals(GetName(i), name, StringComparison.OrdinalIgnoreCase)) return i;
			}
			throw new IndexOutOfRangeException("No column named '" + name + "'.");
		}

		public override string GetDataTypeName(int ordinal) { return columns[ordinal].GetDataTypeName(); }

		public override Type GetFieldType(int ordinal)
		{
			switch ((DataType)columns[ordinal].GetDataType())
			{
				case DataType.BINARY: return typeof(byte[]);
				case DataType.BIT: return typeof(bool);
				case DataType.DATE:
				case DataType.TIMESTAMP: return typeof(DateTime);
				case DataType.DECIMAL: return typeof(decimal);
				case DataType.DOUBLE: return typeof(double);
				case DataType.SMALLINT: return typeof(short);
				case DataType.INT: return typeof(int);
				case DataType.BIGINT: return typeof(long);
				case DataType.FLOAT: return typeof(float);
				case DataType.TIME: return typeof(TimeSpan);
				// Any type not listed maps to string.
				default: return typeof(string);
			}
		}

		/// <summary>
		/// Goes through GetValue, so it too needs a current row.
		/// </summary>
		public override bool IsDBNull(int ordinal) { return GetValue(ordinal) == DBNull.Value; }
		public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal), CultureInfo.InvariantCulture); }
		/// <summary>
		/// Any non-Guid value is parsed from its invariant-culture text.
		/// </summary>
		public override Guid GetGuid(int ordinal) { object v = GetValue(ordinal); return v is Guid ? (Guid)v : new Guid(Convert.ToString(v, CultureInfo.InvariantCulture)); }
		public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal), CultureInfo.InvariantCulture); }
		public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal), CultureInfo.InvariantCulture); }

		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
		{
			byte[] data = (byte[])GetValue(ordinal);
			// A null buffer asks for the total length so the caller can size its buffer.
			if (buffer == null) return data.Length;
			// Clamped to what remains after dataOffset: 10 bytes, offset 8, length 5 copies 2; an
			// offset past the end copies 0.
			int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
			Array.Copy(data, dataOffset, buffer, bufferOffset, n);
			return n;
		}

		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
		{
			// Any value type is read as its invariant-culture text, not only strings.
			string data = GetString(ordinal);
			if (buffer == null) return data.Length;
			int n = (int)Math.Max(0, Math.Min(length, data.Length - dataOffset));
			data.CopyTo((int)dataOffset, buffer, bufferOffset, n);
			return n;
		}

		/// <summary>
		/// With CloseConnection the enumerator also closes this reader when enumeration ends.
		/// </summary>
		public override IEnumerator GetEnumerator() { return new DbEnumerator(this, (behavior & (int)CommandBehavior.CloseConnection) != 0); }

		public override DataTable GetSchemaTable()
		{
			DataTable table = new DataTable("SchemaTable");
			table.Columns.Add("ColumnName", typeof(string));
			table.Columns.Add("ColumnOrdinal", typeof(int));
			table.Columns.Add("ColumnSize", typeof(int));
			table.Columns.Add("NumericPrecision", typeof(int));
			table.Columns.Add("NumericScale", typeof(int));
			table.Columns.Add("DataType", typeof(Type));
			table.Columns.Add("AllowDBNull", typeof(bool));
			table.Columns.Add("IsReadOnly", typeof(bool));
			table.Columns.Add("IsKey", typeof(bool));
			table.Columns.Add("IsAutoIncrement", typeof(bool));
			table.Columns.Add("BaseTableName", typeof(string));
			table.Columns.Add("BaseColumnName", typeof(string));
			for (int i = 0; i < columns.Length; i++)
			{
				ColumnInfo c = columns[i];
				// ColumnName is the alias-first name from GetName, while BaseColumnName is always
				// the underlying column name.
				table.Rows.Add(GetName(i), i, c.GetColumnSize(), c.GetPrecision(), c.GetScale(), GetFieldType(i), c.GetIsNullable(),
					c.GetIsReadonly(), c.GetIsKey(), c.GetIsAutoIncrement(), c.GetTableName(), c.GetColumnName());
			}
			return table;
		}
	}
}
