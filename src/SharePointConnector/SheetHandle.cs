/*
 * For one sheet, lazily builds a header cursor and a data cursor over the used or configured
 * range, and derives the column list from them. GetCursor, Rewind and GetColumns build the cursors
 * on first use, and SetRange discards them so the next use rebuilds them. The session gives every
 * handle the same driver, so Rewind selects this sheet again before any data is read.
 */
namespace SharePointConnector {
	using System;



	internal class SheetHandle {
		private WorkbookDriver driver;

		private string name;

		private string range = "";

		private RangeCursor cursor;

		private HeaderRange header;

		private ConnectionOptions options;

		private ItemList<ColumnInfo3> columns;

		private bool initialized;

		private bool created;

		public SheetHandle(string name, WorkbookDriver driver, ConnectionOptions options, bool created) {
			this.driver = driver;
			this.options = options;
			this.name = name;
			this.created = created;
		}

		public string GetName() {
			return this.name;
		}

		public void SetRange(string range) {
			this.range = range;
			// Clearing columns as well stops GetColumns from returning the headers of the previous
			// range.
			this.initialized = false;
			this.columns = null;
		}

		public string GetRange() {
			return this.range;
		}

		public RangeCursor GetCursor() {
			this.EnsureInitialized();
			return cursor;
		}

		public void Rewind() {
			this.EnsureInitialized();
			this.driver.SelectSheet(this.name);
			this.cursor.SetRow(this.cursor.bounds.FirstRow);
			this.cursor.SetColumn(this.cursor.bounds.FirstColumn);
		}

		public ItemList<ColumnInfo3> GetColumns() {
			this.EnsureInitialized();
			if (columns == null) {
				columns = new ItemList<ColumnInfo3>();
				this.header.SetColumn(this.header.bounds.FirstColumn);
				this.header.SetRow(this.header.bounds.FirstRow);
				do {
					// With SkipTop 0 every header is typed "string" and no detection runs.
					// Otherwise each header cell's own type is read first, and DetectTypes then
					// replaces it from up to SkipTop data rows.
					columns.Add(this.ReadColumn(this.header, this.options.SkipTop == 0));
				}
				while (this.header.MoveNext());
				if (this.options.SkipTop > 0) {
					// keepHeaderTypes is true when there is no header row, because the first row
					// is then data and its types seed the detection.
					string[] array = this.DetectTypes(columns, this.options.SkipTop, ! this.options.UseHeader);
					int num = 0;
					while (num < array.Length) {
						columns.T(num).DataType = array[num];
						num++;
					}
				}
			}
			return columns;
		}

		/// <summary>
		/// header exists only after initialization, so GetCursor or GetColumns must have been
		/// called first.
		/// </summary>
		public int IndexOfColumn(string reference) {
			return header.ParseReference(reference);
		}

		private ColumnInfo3 ReadColumn(HeaderRange headerRange, bool plainText) {
			ColumnInfo3 result = new ColumnInfo3();
			result.RowIndex = headerRange.CurrentRow();
			result.ColumnIndex = headerRange.CurrentColumn();
			result.DataType = (plainText ? "string" : headerRange.GetRawValue());
			result.HeaderText = headerRange.GetColumnValue(result.DataType);
			if (result.HeaderText != null) {
				result.HeaderText = result.HeaderText.Trim();
			}
			result.SheetColumnName = headerRange.FormatReference(headerRange.CurrentColumn());
			return result;
		}

		private string[] DetectTypes(ItemList<ColumnInfo3> infos, int rowCount, bool keepHeaderTypes) {
			string[] array = new string[infos.D()];
			if (keepHeaderTypes) {
				for (int j = 0; j < array.Length; j++) {
					array[j] = infos.T(j).DataType;
				}
			}
			this.cursor.SetColumn(this.cursor.bounds.FirstColumn);
			this.cursor.SetRow(this.cursor.bounds.FirstRow);
			int num = this.cursor.CurrentRow();
			int num2 = 0;
			int num3;
			do {
				// Null cells are skipped. The first type seen for a column is kept, a different
				// later type turns it into "string", and a column with no value ends as "string".
				if (this.cursor.GetColumnValue("string") != null) {
					string str = this.cursor.GetRawValue();
					// num2 counts row changes among non-null cells, and the scan stops once it
					// reaches rowCount. The shared data cursor is left where the scan stopped, so
					// readers must reposition it, as Rewind does.
					if (num != this.cursor.CurrentRow()) {
						num2++;
					}
					num = this.cursor.CurrentRow();
					num3 = this.cursor.CurrentColumn() - this.cursor.bounds.FirstColumn;
					if (AttributeMatcher.IsNullOrEmpty(array[num3])) {
						array[num3] = str;
					} else if (!AttributeMatcher.EqualsIgnoreCase(array[num3], str)) {
						array[num3] = "string";
					}
				}
			}
			while (this.cursor.MoveNext() && num2 < rowCount);
			for (int j = 0; j < array.Length; j++) {
				if (array[j] == null) {
					array[j] = "string";
				}
			}
			return array;
		}

		private void EnsureInitialized() {
			if (this.initialized) {
				return;
			}
			this.Initialize();
			this.initialized = true;
		}

		private void Initialize() {
			if (! this.created) {
				this.driver.SelectSheet(this.name);
			}
			bool useHeader = this.options.UseHeader;
			// Per-sheet entries in TypeOverrides and HeaderNames take precedence over the
			// option-wide UseHeader and DimensionText.
			if (this.options.TypeOverrides.ContainsKey(this.name)) {
				useHeader = this.options.TypeOverrides.D(this.name);
			}
			string value = this.options.DimensionText;
			if (this.options.HeaderNames.ContainsKey(this.name)) {
				value = this.options.HeaderNames.D(this.name);
			}
			bool vertical = AttributeMatcher.EqualsIgnoreCase(value, "vertical");
			CellRange3 bounds;
			if (AttributeMatcher.IsNullOrEmpty(this.options.MetadataFile)) {
				bounds = CellRange3.Parse(this.driver.GetDimension());
			} else {
				CellRange3 configured = CellRange3.Parse(this.options.MetadataFile);
				CellRange3 dimension = CellRange3.Parse(this.driver.GetDimension());
				// Rows that the configured range leaves at -1 are taken from the driver's
				// dimension.
				if (configured.FirstRow == -1) {
					configured.FirstRow = dimension.FirstRow;
				}
				if (configured.LastRow == -1) {
					configured.LastRow = dimension.LastRow;
				}
				bounds = configured;
			}
			if (!AttributeMatcher.IsNullOrEmpty(this.range)) {
				bounds = ExcelHelper.MergeSettings(CellRange3.Parse(this.range), bounds);
			}
			RangeCursor rangeCursor;
			if (vertical) {
				rangeCursor = new ColumnMajorRange(this.driver, bounds);
			} else {
				rangeCursor = new CellRangeCursor(this.driver, bounds);
			}
			// The header view wraps the plain cursor, so it always reads the range's first row;
			// only the data cursor skips that row when useHeader is set.
			this.header = new HeaderRange(rangeCursor, useHeader, vertical);
			if (useHeader) {
				rangeCursor = new SkipHeaderRange(rangeCursor);
			}
			this.cursor = rangeCursor;
		}
	}
}
