/*
 * Exposes a result set of change-log rows, each carrying an xid and a data column, as ordinary
 * table rows. Each source row's data text goes to a ChangeDecoder, which reports an operation code
 * and fills a name-to-value dictionary. GetValue then converts that dictionary's entries by the
 * requested data type. The column list is the selected columns plus an xid column and, when any
 * column is a key, a _cdatasync_deleted flag. GetValue needs a prior successful Next, since values
 * stays null until the first accepted row, and ReadCommitTime reads a commit timestamp for the
 * current transaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.Common;
using EvdeFen.Sql;
using CData.Data.CData.Excel;
using CData.Xls.Xls;
using CData.Xls;
namespace rxo220k {
	internal class ChangeLogResultSet : IResultSet {
		private int rowCount;
		private MetaInfo[] columns;
		private IDataStatement statement;
		private IResultSet source;
		private ChangeDecoder decoder;
		private bool hasKeys;
		private string transactionId;
		private bool deleted;
		private Dictionary<string, string> values;
		private int xidIndex = -1;
		private int dataIndex = -1;
		private string lastTransactionId;
		private Converter converter = new Converter();
		private string changeTime;
		/// <summary>
		/// selectedColumns must hold at least one entry, because element 0 supplies the starting
		/// ordinal and the catalog, schema and table names for the added columns.
		/// </summary>
		public ChangeLogResultSet(ColumnInfo[] selectedColumns, ColumnInfo[] allColumns, IDataStatement dataStatement, IResultSet resultSet, ChangeDecoder changeDecoder) {
			MetaInfo[] meta;
			int maxOrdinal;
			foreach (ColumnInfo x in allColumns) {
				if (x.GetIsKey()) {
					hasKeys = true;
					break;
				}
			}
			// One added slot for xid, or two when a key column exists; for example, 3 selected
			// columns with a key give 5 entries.
			meta = new MetaInfo[hasKeys ? selectedColumns.Length + 2 : selectedColumns.Length + 1];
			maxOrdinal = selectedColumns[0].GetOrdinal();
			for (int q = 0; q < selectedColumns.Length; q++) {
				meta[q] = new MetaInfo(selectedColumns[q].GetOrdinal(), selectedColumns[q].GetCatalogName(), selectedColumns[q].GetSchemaName(), selectedColumns[q].GetTableName(), selectedColumns[q].GetTableName(), selectedColumns[q].GetColumnName(), selectedColumns[q].GetColumnName(), selectedColumns[q].GetDataType(), selectedColumns[q].GetBinaryDataType(), selectedColumns[q].GetColumnSize(), selectedColumns[q].GetPrecision(), selectedColumns[q].GetScale(), false, false, false, true, false, false, false, selectedColumns[q].GetDescription(), selectedColumns[q].GetReference(), InfoUtilities.GetExtraInfo(selectedColumns[q]));
				// Keeps the largest ordinal so the added columns come after it: ordinals 1, 4, 2
				// give xid ordinal 5 and the deleted flag ordinal 6.
				maxOrdinal = selectedColumns[q].GetOrdinal() > maxOrdinal ? selectedColumns[q].GetOrdinal() : maxOrdinal;
			}
			meta[selectedColumns.Length] = new MetaInfo(maxOrdinal + 1, selectedColumns[0].GetCatalogName(), selectedColumns[0].GetSchemaName(), selectedColumns[0].GetTableName(), selectedColumns[0].GetTableName(), "xid", "xid", 16, 0, 10, 0, 0, false, false, false, true, false, false, false, "", null, null);
			if (hasKeys) {
				meta[selectedColumns.Length + 1] = new MetaInfo(maxOrdinal + 2, selectedColumns[0].GetCatalogName(), selectedColumns[0].GetSchemaName(), selectedColumns[0].GetTableName(), selectedColumns[0].GetTableName(), "_cdatasync_deleted", "_cdatasync_deleted", 3, 0, 5, 0, 0, false, false, false, true, false, false, false, "", null, null);
			}
			columns = meta;
			statement = dataStatement;
			source = resultSet;
			decoder = changeDecoder;
		}
		public bool Previous() {
			return false;
		}
		public bool Next() {
			if (source == null) {
				return false;
			}
			while (source.Next()) {
				// The xid and data positions are looked up by name in the source metadata on the
				// first row and reused for later rows.
				if (xidIndex < 0 || this.dataIndex < 0) {
					TableInfo info = new TableInfo(source.GetMetadata());
					xidIndex = info.H("xid", null);
					this.dataIndex = info.H("data", null);
				}
				transactionId = (string) source.GetValue(xidIndex);
				string data = (string) source.GetValue(this.dataIndex);
				decoder.SetData(data);
				int operation = decoder.GetOperation();
				// Without key columns only operations 0 and 1 are returned; with keys, 2 is also
				// returned, and 3 is skipped just below.
				if (!hasKeys && operation != 0 && operation != 1) {
					// Skipping moves on to the next source row in the same loop.
					continue;
				}
				// Code 3 is what Wal2JsonDecoder reports when none of its entries has a change
				// kind.
				if (operation == 3) {
					continue;
				}
				// deleted describes only the current row and is reported through the last column
				// when keys exist.
				deleted = operation == 2;
				// The dictionary is reused across rows and cleared each time, so no value from an
				// earlier row survives into the next.
				if (values == null) {
					values = new Dictionary<string, string>();
				} else {
					values.Clear();
				}
				decoder.FillValues(values);
				// Rows that decode to no values are skipped, so rowCount counts only rows that
				// Next actually returned.
				if (values.Count == 0) {
					continue;
				}
				rowCount++;
				return true;
			}
			return false;
		}
		public bool Absolute(int row) {
			return false;
		}
		public void Close() {
			if (source != null) {
				try {
					source.Close();
				} catch (System.Exception) {
				}
			}
			if (statement != null) {
				try {
					statement.Close();
				} catch (System.Exception) {
				}
			}
		}
		public ColumnInfo[] GetMetadata() {
			ColumnInfo[] result = columns;
			return result;
		}
		public object GetValue(int index) {
			return GetValue(index, columns[index].GetDataType());
		}
		/// <summary>
		/// The added columns sit at the end: with keys the last is the deleted flag and the one
		/// before it is the xid; without keys the last is the xid. Any other column is looked up by
		/// its name in the decoded values, and a name that is absent yields null before any
		/// conversion.
		/// </summary>
		public object GetValue(int index, int dataType) {
			if (hasKeys) {
				if (index == columns.Length - 1) {
					return deleted;
				}
				if (index == columns.Length - 2) {
					return transactionId;
				}
			} else if (index == columns.Length - 1) {
				return transactionId;
			}
			string text;
			values.TryGetValue(columns[index].GetColumnName(), out text);
			object value = text;
			if (value == null) {
				return null;
			}
			// Each listed type code maps to one Converter call with its default; codes 7 and 21
			// first trim non-numeric text through ExtractNumber, and unlisted codes return the raw
			// string.
			switch (dataType) {
				case 10:
					return (short) this.converter.GetValueAsInt(value, 0);
				case 11:
					return this.converter.GetValueAsInt(value, 0);
				case 12:
					return this.converter.GetValueAsLong(value, 0);
				case 7:
				case 21: {
					if (value is string) {
						value = ExtractNumber((string) value);
					}
					return this.converter.GetValueAsDecimal(value, 0);
				}
				case 15:
					return this.converter.GetValueAsFloat(value, 0);
				case 8:
					return this.converter.GetValueAsDouble(value, 0);
				case 16:
					return this.converter.GetValueAsString(value, null);
				case 17:
					return this.converter.e(value, null);
				case 5:
				case 6:
					return this.converter.GetValueAsRSBDateTime(value, null);
				case 3:
					return this.converter.GetValueAsBoolean(value, false);
			}
			return value;
		}
		public int GetColumnCount() {
			if (columns != null) {
				return columns.Length;
			}
			return 0;
		}
		/// <summary>
		/// Reports how many rows Next has returned so far.
		/// </summary>
		public int GetRowsAffected() {
			return rowCount;
		}
		public void AddNextPageWatcher(INextPageWatcher watcher) {
		}
		public object GetChangeTime() {
			return this.converter.GetValueAsRSBDateTime(changeTime, null);
		}
		/// <summary>
		/// Call after Next. For TestDecoding it consumes one more source row and parses that row's
		/// data as a commit line only when its xid equals the xid of the last returned row.
		/// </summary>
		public void ReadCommitTime() {
			if (decoder is Wal2JsonDecoder) {
				changeTime = ((Wal2JsonDecoder) decoder).GetTimestamp();
			}
			if (decoder is TestDecodingDecoder) {
				source.Next();
				lastTransactionId = (string) source.GetValue(this.xidIndex);
				if (Util.Ep(lastTransactionId, transactionId)) {
					string data = (string) source.GetValue(this.dataIndex);
					this.ParseCommitTime(data);
				}
			}
		}
		/// <summary>
		/// Starts after the 7-character COMMIT prefix. Inside the first parentheses it skips up to
		/// the first space, collects text until the closing parenthesis, and stores it at the next
		/// space. Index data.Length reads as a space, so text ending in ')' is still stored. Trace
		/// for "COMMIT 5 (at T1)": '(' opens, "at" is ignored, the space starts reading, "T1" is
		/// collected, ')' sets done, and the final space stores "T1".
		/// </summary>
		private void ParseCommitTime(string data) {
			string prefix = "COMMIT ";
			bool inParens = false;
			bool reading = false;
			bool done = false;
			StringBuilder time = new StringBuilder();
			try {
				for (int k = prefix.Length; k < data.Length + 1; k++) {
					char ch = k < data.Length ? data[k] : ' ';
					if (ch == '(') {
						if (!inParens && !reading) {
							inParens = !inParens;
						}
					} else if (ch == ')') {
						reading = !reading;
						inParens = !inParens;
						done = !done;
					} else if (ch == ' ' && done) {
						this.changeTime = time.ToString();
					} else if (inParens) {
						if (reading) {
							time.Append(ch);
						}
						if (ch == ' ' && !reading) {
							reading = !reading;
						}
					}
				}
			} catch (System.Exception ex) {
				throw new ProviderException("[TestDecoding]", "Failed to parse change time, raw value: " + data, ex);
			}
		}
		/// <summary>
		/// Trims characters from both ends until a digit, sign, comma or period is met; for
		/// example, "$ 1,250.00 USD" gives "1,250.00". Text with none of these characters yields an
		/// empty string through the Math.Max guard.
		/// </summary>
		private string ExtractNumber(string text) {
			int pos = 0;
			bool searching = true;
			while (searching && pos < text.Length) {
				switch (text[pos]) {
					case '+':
					case ',':
					case '-':
					case '.':
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9': {
						searching = false;
						break;
					}
					default: {
						pos++;
						break;
					}
				}
			}
			int start = pos;
			pos = text.Length - 1;
			searching = true;
			// The backward scan never tests index 0; if it reaches 0, end becomes 1.
			while (searching && pos > 0) {
				switch (text[pos]) {
					case '+':
					case ',':
					case '-':
					case '.':
					case '0':
					case '1':
					case '2':
					case '3':
					case '4':
					case '5':
					case '6':
					case '7':
					case '8':
					case '9': {
						searching = false;
						break;
					}
					default: {
						pos--;
						break;
					}
				}
			}
			int end = pos + 1;
			return text.Substring(start, Math.Max(0, end - start));
		}
	}
}
