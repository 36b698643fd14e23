/*
 * Holds one workbook: a lazily created driver, the open state, a pending-commit flag and a cache
 * of sheet handles by name. Methods that use the driver create it first, except Save and
 * Recalculate, which do nothing without one. Open and Close return early when already in the
 * wanted state. Close saves first when a commit is pending and drops all sheet handles.
 */
namespace SharePointConnector {
	internal class WorkbookSession2 {
		private ConnectionOptions options;

		private bool isOpen;

		private bool commitPending;

		private bool alternateEngine;

		private WorkbookDriver reader;

		private ValueMap<string, SheetHandle> sheets = new ValueMap<string, SheetHandle>();

		public WorkbookSession2(ConnectionOptions options, bool alternateEngine) {
			this.options = options;
			this.commitPending = false;
			this.alternateEngine = alternateEngine;
		}

		public void Open() {
			this.EnsureReader();
			if (this.isOpen) {
				return;
			}
			this.isOpen = true;
			this.reader.Open();
		}

		public void Close() {
			this.EnsureReader();
			if (! this.isOpen) {
				return;
			}
			if (this.commitPending) {
				this.Save(true);
			}
			this.isOpen = false;
			this.sheets.Clear();
			this.reader.Close();
		}

		public void Save(bool close) {
			if (reader != null) {
				reader.Save(close);
			}
		}

		public ConnectionOptions GetOptions() {
			return this.options;
		}

		public bool IsAlternateEngine() {
			return this.alternateEngine;
		}

		public bool IsOpen() {
			return this.isOpen;
		}

		public void SetCommitPending(bool pending) {
			this.commitPending = pending;
		}

		public SheetHandle GetSheet(string sheetName) {
			this.EnsureReader();
			SheetHandle value;
			string text = AttributeMatcher.DA(sheetName);
			// When the driver lists sheets, the name must match one of them ignoring case or the
			// call throws; a null list skips the check.
			SheetInfo[] array = this.GetSheetInfos();
			if (array != null) {
				int num = -1;
				for (int i = 0; i < array.Length; i++) {
					if (AttributeMatcher.EqualsIgnoreCase(sheetName, array[i].SheetName)) {
						num = i;
					}
				}
				if (num == -1) {
					throw ExcelMessages.CreateException("ExcelException", "Sheet is invalid: {0}", sheetName);
				}
			}
			if (this.sheets.ContainsKey(text)) {
				value = this.sheets.D(text);
			} else {
				value = new SheetHandle(text, this.reader, this.options, false);
				this.sheets.MI(text, value);
			}
			return value;
		}

		public SheetHandle CreateSheet(string sheetName) {
			this.EnsureReader();
			string key = AttributeMatcher.DA(sheetName);
			this.reader.CreateSheet(sheetName);
			// created is true so that Initialize does not select the sheet on the driver.
			SheetHandle sheet = new SheetHandle(key, this.reader, this.options, true);
			this.sheets.MI(key, sheet);
			return sheet;
		}

		public void DeleteSheet(string sheetName) {
			this.EnsureReader();
			reader.DeleteSheet(sheetName);
		}

		public string ResolveName(string rangeName) {
			this.EnsureReader();
			return reader.GetNamedRange(rangeName);
		}

		public SheetInfo[] GetSheetInfos() {
			this.EnsureReader();
			return reader.GetSheets();
		}

		public ValueMap<string, string> GetNamedRanges() {
			this.EnsureReader();
			return reader.GetNamedRanges();
		}

		public void Recalculate() {
			if (reader != null) {
				reader.Recalculate();
			}
		}

		private void EnsureReader() {
			if (reader == null) {
				if (alternateEngine) {
					// The engine is fixed when the driver is first built, and later calls reuse
					// that driver.
					reader = new DocReaderAdapter(new SessionContext(null, new object()), options);
				} else {
					reader = new WorkbookReader2(new WorkbookSettingsBridge(null, new object()), options);
				}
			}
		}
	}
}
