/*
 * Decodes a wal2json JSON document. GetOperation reads the data into the changes list and reports
 * the kind of the first entry whose change_kind lookup is not empty. FillValues then copies pairs
 * from every entry: column names and values for inserts and updates, old key names and values for
 * deletes. FillValues and GetTimestamp depend on changes having been set by GetOperation.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using EvdeFen.Sql;
using CData.Data.CData.Excel;
using CData.Xls.Xls;
using CData.Xls;
namespace rxo220k {
	internal class Wal2JsonDecoder : ChangeDecoder {
		private List<GsonObject> changes;
		private int operation;
		public override void SetData(string raw) {
			data = raw;
		}
		public override int GetOperation() {
			Gson reader = new Gson(new GsonConfiguration().M());
			reader.c(this.data, "/json");
			this.changes = reader.vj();
			for (int b = 0; b < changes.Count; b++) {
				string kind = changes[b].nk("change_kind");
				if (!Util.mU(kind)) {
					if (Util.Ep(kind, "insert")) {
						this.operation = 0;
					} else if (Util.Ep(kind, "update")) {
						this.operation = 1;
					} else if (Util.Ep(kind, "delete")) {
						this.operation = 2;
					} else {
						throw new System.Exception("Unknown operation type, data: " + this.data);
					}
					return this.operation;
				}
			}
			// 3 means no entry had a kind, and ChangeLogResultSet skips such rows.
			return 3;
		}
		public override void FillValues(Dictionary<string, string> values) {
			if (changes == null || changes.Count == 0) {
				return;
			}
			for (int b = 0; b < changes.Count; b++) {
				GsonObject change = changes[b];
				// Every entry is read using the operation found in the first entry that has a
				// kind.
				if (this.operation != 2) {
					int nameCount = change.nn("change_columnnames");
					int valueCount = change.nn("change_columnvalues");
					// Name and value counts must match; for example, 3 names with 2 values throws.
					if (nameCount != valueCount) {
						throw new System.Exception("Failed to parse wal2json result, data" + this.data);
					}
					for (int g = 0; g < nameCount; g++) {
						string columnName = change.CA("change_columnnames", g);
						string columnValue = change.CA("change_columnvalues", g);
						// Null values are not stored for inserts and updates, while old key values
						// for deletes are stored as returned.
						if (columnValue != null) {
							values[columnName] = columnValue;
						}
					}
				} else {
					int keyNameCount = change.nn("change_oldkeys_keynames");
					int keyValueCount = change.nn("change_oldkeys_keyvalues");
					if (keyNameCount != keyValueCount) {
						throw new System.Exception("Failed to parse wal2json result, data" + this.data);
					}
					for (int m = 0; m < keyNameCount; m++) {
						string keyName = change.CA("change_oldkeys_keynames", m);
						string keyValue = change.CA("change_oldkeys_keyvalues", m);
						values[keyName] = keyValue;
					}
				}
			}
		}
		public string GetTimestamp() {
			string timestamp = "";
			// Each pass overwrites timestamp, so the last entry's value is returned.
			for (int b = 0; b < changes.Count; b++) {
				timestamp = changes[b].nk("timestamp");
			}
			return timestamp;
		}
	}
}
