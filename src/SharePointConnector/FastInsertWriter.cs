/*
 * Appends rows to a sheet through FastSheetWriter and reports the row id of each new row. Single
 * mode writes one row from the value, dataType and cell inputs. Batch mode writes one row per
 * RowValueAttr entry and shares the dataType and cell lists across all of them. The writer is
 * always disposed at the end.
 */
namespace SharePointConnector {
	using System;
	using EvdeFen.Sql;

	class FastInsertWriter : ExcelCommandBase2, ICommand {
		private ConnectionContext context;
		ItemList<string> values = new ItemList<string>();
		ItemList<string> dataTypes = new ItemList<string>();
		ItemList<string> cells = new ItemList<string>();
		int rowId;

		public string GetDescription() {
			return "";
		}

		/// <summary>
		/// The call order on the writer is BeginSheet, BeginWriting, WriteRow for each row, then
		/// Finish.
		/// </summary>
		public void Execute(ConnectionContext c) {
			FastSheetWriter d = null;
			context = c;
			try {
				ExcelHelper.RequireSheet("sheet", context);
				string e = context.GetInput("sheet");
				// Drops any range part so only the sheet name reaches the writer.
				e = StripSheetSuffix(e);
				ExcelHelper.RequireSheet("file", context);
				d = new FastSheetWriter(context.GetInput("file"));
				if (AttributeMatcher.ToBoolean(context.GetInput("batchInsert"), false)) {
					int h = context.GetCount("RowValueAttr");
					ReadAttributes("dataType", dataTypes);
					ReadAttributes("cell", cells);
					d.BeginSheet(e, cells, h);
					d.BeginWriting();
					for (int j = 0; j < h; j++) {
						ReadAttributes(context.cd("RowValueAttr", j), values);
						// Batch rows are checked only against the dataType count, not against the
						// cell count.
						if (values.D() == dataTypes.D()) {
							d.WriteRow(values, dataTypes);
						} else {
							throw new ConnectorException("FastInsert", "The cells and values must match.");
						}
						// If GetRowCount returns 10, the first batch row gets id 11 and the next
						// gets 12.
						rowId = d.GetRowCount() + j + 1;
						context.SetOutput("RowId#", AttributeMatcher.Df(rowId));
					}
				} else {
					ReadAttributes("value", values);
					ReadAttributes("dataType", dataTypes);
					ReadAttributes("cell", cells);
					d.BeginSheet(e, cells, 1);
					d.BeginWriting();
					// All three lists must have the same non-zero length.
					if (values.D() == dataTypes.D() && cells.D() != 0 && values.D() == cells.D()) {
						d.WriteRow(values, dataTypes);
					} else {
						throw new ConnectorException("FastInsert", "The cells and values must match.");
					}
					rowId = d.GetRowCount() + 1;
					context.SetOutput("RowId", AttributeMatcher.Df(rowId));
				}
				d.Finish();
				context.PushRecord();
			} catch (Exception k) {
				throw new ConnectorException("FastInsert", AttributeMatcher.GetMessage(k), k);
			} finally {
				if (d != null) {
					try {
						d.Dispose();
					} catch (Exception) { }
				}
			}
		}

		/// <summary>
		/// Clears d and then fills it by index from the indexed inputs named c. A missing value
		/// becomes "".
		/// </summary>
		private void ReadAttributes(string c, ItemList<string> d) {
			int e = context.GetCount(c);
			d.Clear();
			for (int h = 0; h < e; h++) {
				d.f(h, AttributeMatcher.Coalesce(context.cd(c, h), ""));
			}
		}

		/// <summary>
		/// '#' is searched first, so in "S!a#b" the cut is made at '#', giving "S!a".
		/// "Sheet1!A1:B2" gives "Sheet1".
		/// </summary>
		private string StripSheetSuffix(string c) {
			int d = c.IndexOf("#");
			if (d == -1) {
				d = c.IndexOf("!");
			}
			if (d != -1) {
				c = StringHelper.Substring(c, 0, d);
			}
			return c;
		}
	}
}
