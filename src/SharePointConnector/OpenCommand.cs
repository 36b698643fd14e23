/*
 * Creates and caches a session under a fresh token stored as the options' SheetName, then returns
 * that token as "handle"; the session's reader is not opened here.
 */
namespace SharePointConnector {
	internal class OpenCommand: ExcelCommandBase2, ICommand {
		public string GetCatalogName() {
			return "";
		}

		public void Execute(ConnectionContext c) {
			if (ExcelCommandBase2.IsVersionSupported(c)) {
				string text = ExcelCommandBase2.NewToken();
				ConnectionOptions options;
				(options = ExcelCommandBase2.BuildOptions(c)).SheetName = text;
				WorkbookSessions.Open(options, false);
				c.SetOutput("handle", text);
				c.PushRecord();
				return;
			}
			throw ExcelMessages.CreateException("OpenException", "This Excel file version is not supported.");
		}
	}
}
