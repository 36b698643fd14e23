/*
 * Decodes text change lines such as INSERT: id[integer]:1 name[text]:'a b' after a fixed prefix
 * offset. GetOperation must run after SetData and before FillValues, because it sets start past
 * the INSERT, UPDATE or DELETE label that FillValues skips. FillValues walks the remaining text
 * one character at a time, tracking quote and bracket state, and stores name and value pairs. It
 * drops bracketed type names and entries inside an old-key section.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using EvdeFen.Sql;
namespace rxo220k {
	internal class TestDecodingDecoder : ChangeDecoder {
		private int offset;
		private int start;
		private int operation;
		public TestDecodingDecoder(int dataOffset) {
			this.offset = dataOffset;
		}
		public override void SetData(string raw) {
			// Every raw value loses its first offset characters, and raw text shorter than offset
			// makes Substring throw.
			this.data = raw.Substring(this.offset);
			this.start = 0;
		}
		public override int GetOperation() {
			string insert = "INSERT: ";
			string update = "UPDATE: ";
			string delete = "DELETE: ";
			if (this.data.StartsWith(insert)) {
				this.start = insert.Length;
				this.operation = 0;
			} else if (this.data.StartsWith(update)) {
				this.start = update.Length;
				this.operation = 1;
			} else if (this.data.StartsWith(delete)) {
				this.start = delete.Length;
				this.operation = 2;
			} else {
				throw new System.Exception("Unknown operation type, data: " + this.data);
			}
			return this.operation;
		}
		public override void FillValues(Dictionary<string, string> values) {
			bool inSingleQuote = false;
			bool inDoubleQuote = false;
			bool inBrackets = false;
			StringBuilder name = new StringBuilder();
			StringBuilder value = new StringBuilder();
			bool readingName = true;
			bool inOldKey = false;
			bool nameBracketed = false;
			bool valueQuoted = false;
			try {
				// The loop runs one past the end and treats that position as a space, so the final
				// pair is stored.
				for (int p = this.start; p < this.data.Length + 1; p++) {
					char ch = p < this.data.Length ? this.data[p] : ' ';
					if (ch == '\'') {
						// Inside single quotes, two quotes in a row stand for one literal quote:
						// 'it''s' gives it's.
						if (inSingleQuote && p + 1 < this.data.Length && this.data[p + 1] == '\'') {
							this.Append(readingName, '\'', name, value);
							p++;
						} else if (!inDoubleQuote) {
							inSingleQuote = !inSingleQuote;
							// Marks the value as quoted, so a quoted 'null' stays the text null
							// while a bare null becomes a null value.
							if (!readingName && inSingleQuote) {
								valueQuoted = true;
							}
						} else if (!inBrackets) {
							this.Append(readingName, '\'', name, value);
						}
					} else if (ch == '"') {
						if (!inSingleQuote) {
							inDoubleQuote = !inDoubleQuote;
						} else if (!inBrackets) {
							this.Append(readingName, '"', name, value);
						}
					} else if (ch == '[') {
						// In the name part, bracketed text such as [integer] is kept out of the
						// name.
						if (!inDoubleQuote && !inSingleQuote) {
							inBrackets = true;
						} else {
							this.Append(readingName, '[', name, value);
						}
					} else if (ch == ']') {
						if (!inDoubleQuote && !inSingleQuote) {
							inBrackets = false;
							if (readingName) {
								nameBracketed = true;
							}
						} else {
							this.Append(readingName, ']', name, value);
						}
					} else if (ch == ' ') {
						// An unquoted space outside brackets ends a pair; for example,
						// id[integer]:42 stores id mapped to "42".
						if (!inDoubleQuote && !inSingleQuote && !inBrackets) {
							string columnName = name.ToString();
							// An unbracketed (no-tuple-data) name ends parsing, so nothing after
							// it is stored.
							if (!nameBracketed && columnName.Equals("(no-tuple-data)")) {
								return;
							}
							string columnValue = value.ToString();
							if (!valueQuoted && columnValue.Equals("null")) {
								columnValue = null;
							}
							// Null values and pairs inside an old-key section are not stored, so
							// they read as null through ChangeLogResultSet.
							if (columnValue != null && !inOldKey) {
								values[columnName] = columnValue;
							}
							name.Remove(0, name.Length);
							value.Remove(0, value.Length);
							readingName = true;
							nameBracketed = false;
							valueQuoted = false;
						} else if (!inBrackets) {
							this.Append(readingName, ' ', name, value);
						}
					} else if (ch == ':') {
						if (!inDoubleQuote && !inSingleQuote && !inBrackets) {
							// The old-key: and new-tuple: labels switch the old-key section on and
							// off, and p++ skips the space after the colon.
							if (!nameBracketed && name.ToString().Equals("old-key")) {
								inOldKey = true;
								name.Remove(0, name.Length);
								p++;
							} else if (inOldKey && !nameBracketed && name.ToString().Equals("new-tuple")) {
								inOldKey = false;
								name.Remove(0, name.Length);
								p++;
							} else {
								// Any other colon outside quotes and brackets ends the name and
								// starts the value.
								readingName = false;
							}
						} else if (!inBrackets) {
							this.Append(readingName, ':', name, value);
						}
					} else if (readingName) {
						if (!inBrackets) {
							name.Append(ch);
						}
					} else {
						value.Append(ch);
					}
				}
			} catch (System.Exception ex) {
				throw new SharePointConnector.ProviderException("[TestDecoding]", "Failed to parse log data, raw value: " + this.data, ex);
			}
		}
		private void Append(bool toName, char ch, StringBuilder name, StringBuilder value) {
			if (toName) {
				name.Append(ch);
				return;
			}
			value.Append(ch);
		}
	}
}
