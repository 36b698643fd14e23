/*
 * Emits one record per workbook sheet with its name and hidden flag. When "includecustomnames" is
 * true, it also emits one record per named range, with the name in the "sheet" output. Every
 * record is tagged with TableType TABLE.
 */
namespace SharePointConnector {
	internal class ListSheetsCommand: ExcelCommandBase2, ICommand {
		public string GetCatalogName() {
			return "";
		}

		public void Execute(ConnectionContext c) {
			if (! ExcelCommandBase2.IsVersionSupported(c)) {
				throw ExcelMessages.CreateException("ListSheetsException", "This Excel file version is not supported.");
			}
			bool flag = AttributeMatcher.ToBoolean(c.GetInput("includecustomnames"), false);
			ConnectionOptions options = ExcelCommandBase2.BuildOptions(c);
			WorkbookSession2 session = null;
			try {
				session = WorkbookSessions.Open(options, false);
				session.Open();
				SheetInfo[] array = session.GetSheetInfos();
				int num = 0;
				while (num < array.Length) {
					c.SetOutput("sheet", array[num].SheetName);
					c.SetOutput("ishidden", array[num].IsHidden.ToString());
					c.SetOutput("TableType", "TABLE");
					c.PushRecord();
					num++;
				}
				if (flag) {
					ValueMap<string, string> names = session.GetNamedRanges();
					IDataValueProvider keys = names.f();
					while (keys.HasValue()) {
						string text = (string) keys.GetValue();
						c.SetOutput("sheet", text);
						c.SetOutput("value", names.D(text));
						c.SetOutput("TableType", "TABLE");
						c.PushRecord();
					}
				}
			} finally {
				// A session cached under a handle stays open for later commands; only a session
				// opened just for this call is closed here.
				if (session != null && !WorkbookSessions.IsCached(options.SheetName)) {
					session.Close();
				}
			}
		}
	}
}
