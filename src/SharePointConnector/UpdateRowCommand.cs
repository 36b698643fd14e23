/*
 * Overwrites cells of existing rows. For each value set, it writes the values into the "cell"
 * columns of the row given by rowid, without inserting any rows. Opening, recalculating, saving
 * and closing follow the same rules as AppendRowCommand, and RowId# reports the rowid as given.
 */
namespace SharePointConnector {
	internal class UpdateRowCommand: ExcelCommandBase2, ICommand {
		public string GetCatalogName() {
			return "";
		}

		public void Execute(ConnectionContext c) {
			if (! ExcelCommandBase2.IsVersionSupported(c)) {
				throw ExcelMessages.CreateException("UpdateRowException", "This Excel file version is not supported.");
			}
			ExcelHelper.RequireSheet("sheet", c);
			string value = c.GetInput("sheet");
			bool allowFormula = AttributeMatcher.ToBoolean(c.GetInput("allowformula"), true);
			ConnectionOptions options = ExcelCommandBase2.BuildOptions(c);
			WorkbookSession2 conn = null;
			try {
				conn = WorkbookSessions.Open(options, false);
				conn.Open();
				SheetHandle sheet = ExcelCommandBase2.OpenSheet(conn, value);
				RangeCursor cursor = sheet.GetCursor();
				ExcelHelper.RequireColumns("cell", c.GetInput());
				int[] array = ExcelCommandBase2.GetColumnIndexes(sheet, ExcelCommandBase2.ReadHeaders(c, "cell"));
				string[] array2 = ExcelCommandBase2.ReadHeaders(c, "dataType");
				if (array.Length == 0) {
					throw ExcelMessages.CreateException("CoreException", "No cells specified");
				}
				string[] array3 = ExcelCommandBase2.ReadHeaders(c, "RowValueAttr");
				if (array3.Length == 0) {
					array3 = new string[]{
						"value"
					};
					ExcelHelper.RequireColumns("value", c.GetInput());
				}
				for (int i = 0; i < array3.Length; i++) {
					string[] array4 = ExcelCommandBase2.ReadHeaders(c, array3[i]);
					// Each value set must have exactly one value per cell name, and a mismatch
					// stops the update before any later set is written.
					if (array.Length != array4.Length) {
						throw ExcelMessages.CreateException("CoreException", "The cells and values must match.");
					}
					// The rowid for set i is parsed with -1 as the fallback, and Decrement turns
					// it into the cursor row that WriteRow uses.
					int num = AttributeMatcher.ParseInt(c.cd("rowid", i), -1);
					int num2 = ExcelCommandBase2.Decrement(num);
					this.WriteRow(cursor, num2, array, array4, array2, allowFormula);
					c.SetOutput("RowId#", string.Concat(num));
				}
				if (AttributeMatcher.ToBoolean(c.GetInput("recalculate"), true)) {
					conn.Recalculate();
				}
				if (AttributeMatcher.ToBoolean(c.GetInput("CloseFile"), false)) {
					conn.Save(true);
				} else {
					conn.SetCommitPending(true);
				}
				c.SetOutput("file", options.NullValueText);
				c.SetOutput("sheet", sheet.GetName());
				c.SetOutput("range", sheet.GetRange());
				c.AddMessage("Updated workbook: " + options.NullValueText, "Cell updated in " + sheet.GetName());
			} finally {
				if (conn != null && !WorkbookSessions.IsCached(options.SheetName)) {
					conn.Close();
				}
			}
		}
	}
}
