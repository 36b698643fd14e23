/*
 * Writes one or more sets of cell values into a sheet, either after the cursor's last row or into
 * newly inserted rows, then recalculates and saves or defers the save. It opens a session through
 * WorkbookSessions and takes the sheet's data cursor. It then turns the "cell" names into column
 * indexes and calls WriteRow once per value set. A session cached under a handle stays open after
 * the call; any other session is closed in the finally block, which saves a pending commit.
 */
namespace SharePointConnector {
	internal class AppendRowCommand: ExcelCommandBase2, ICommand {
		public string GetCatalogName() {
			return "";
		}

		public void Execute(ConnectionContext c) {
			if (! ExcelCommandBase2.IsVersionSupported(c)) {
				throw ExcelMessages.CreateException("AppendException", "This Excel file version is not supported.");
			}
			string text = c.GetInput("sheet");
			if (AttributeMatcher.IsNullOrEmpty(text)) {
				throw ExcelMessages.CreateException("AppendException", "You must specify a sheet");
			}
			bool allowFormula = AttributeMatcher.ToBoolean(c.GetInput("allowformula"), true);
			ConnectionOptions options = ExcelCommandBase2.BuildOptions(c);
			WorkbookSession2 conn = null;
			try {
				conn = WorkbookSessions.Open(options, false);
				conn.Open();
				SheetHandle range = ExcelCommandBase2.OpenSheet(conn, text);
				RangeCursor cursor = range.GetCursor();
				ExcelHelper.RequireColumns("cell", c.GetInput());
				int[] array = ExcelCommandBase2.GetColumnIndexes(range, ExcelCommandBase2.ReadHeaders(c, "cell"));
				string[] array2 = ExcelCommandBase2.ReadHeaders(c, "dataType");
				if (array.Length == 0) {
					throw ExcelMessages.CreateException("AppendException", "No cells specified");
				}
				int num = AttributeMatcher.ParseInt(c.GetInput("rowid"), -1);
				int num2;
				if (num == -1) {
					// IsEmptyRange is true for a SkipHeaderRange that has no data row yet, and its
					// LastRow is already the first row below the header, so that row is filled
					// instead of being skipped.
					if (cursor.IsEmptyRange()) {
						num2 = cursor.bounds.LastRow;
					} else {
						// Otherwise new data goes one past the bounds: if the cursor ends at row
						// 4, the first value set lands on row 5 and a second on row 6.
						num2 = cursor.bounds.LastRow + 1;
					}
				} else {
					num2 = ExcelCommandBase2.Decrement(num);
					cursor.InsertRows(num2, 1);
				}
				string[] array3 = ExcelCommandBase2.ReadHeaders(c, "RowValueAttr");
				if (array3.Length == 0) {
					array3 = new string[]{
						"value"
					};
					ExcelHelper.RequireColumns("value", c.GetInput());
				}
				int i = 0;
				while (i < array3.Length) {
					string[] array4 = ExcelCommandBase2.ReadHeaders(c, array3[i]);
					if (array.Length != array4.Length) {
						throw ExcelMessages.CreateException("AppendException", "The cells and values must match.");
					}
					// The first value set uses the row inserted above. Each later set inserts
					// another row at num2, which has already advanced, so the sets land in order
					// on consecutive new rows.
					if (num != -1 && i > 0) {
						cursor.InsertRows(num2, 1);
					}
					this.WriteRow(cursor, num2, array, array4, array2, allowFormula);
					c.SetOutput("RowId#", string.Concat(ExcelCommandBase2.Increment(num2)));
					num2++;
					i++;
				}
				if (AttributeMatcher.ToBoolean(c.GetInput("recalculate"), true)) {
					conn.Recalculate();
				}
				if (AttributeMatcher.ToBoolean(c.GetInput("CloseFile"), false)) {
					conn.Save(true);
				} else {
					// Without CloseFile the save is deferred: WorkbookSession2.Close saves pending
					// commits, so an uncached session saves in the finally block and a cached one
					// saves when its handle is released.
					conn.SetCommitPending(true);
				}
				c.SetOutput("file", options.NullValueText);
				c.SetOutput("sheet", range.GetName());
				c.SetOutput("range", range.GetRange());
				c.AddMessage("Updated workbook: " + options.NullValueText, "Cell updated in " + range.GetName());
			} finally {
				if (conn != null && !WorkbookSessions.IsCached(options.SheetName)) {
					conn.Close();
				}
			}
		}
	}
}
