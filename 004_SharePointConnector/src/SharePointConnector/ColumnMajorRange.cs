namespace SharePointConnector {
	/// <summary>
	/// Cursor for vertical sheets that passes its column and row straight to the driver, the
	/// opposite of CellRangeCursor.
	/// </summary>
	internal class ColumnMajorRange : RangeCursor {

		private WorkbookDriver driver;

		public ColumnMajorRange(WorkbookDriver s, CellRange3 g) {
			this.driver = s;
			bounds = g;
			this.SetColumn(bounds.FirstColumn);
			this.SetRow(bounds.FirstRow);
		}

		public override bool MoveNext() {
			bool result = base.MoveNext();
			this.driver.jjF(CurrentColumn());
			this.driver.jjE(CurrentRow());
			return result;
		}

		public override string GetColumnValue(string type) {
			return this.driver.jjk(type);
		}

		public override string GetValue() {
			return this.driver.zX();
		}

		public override string GetRawValue() {
			return this.driver.zc();
		}

		public override void SetColumn(int column) {
			base.SetColumn(column);
			this.driver.jjF(column);
		}

		public override void SetRow(int row) {
			base.SetRow(row);
			this.driver.jjE(row);
		}

		public override void SetCellValue(string value) {
			base.SetCellValue(value);
			this.driver.jjd(value);
		}

		public override void SetCellType(string type) {
			base.SetCellType(type);
			this.driver.jjO(type);
		}

		public override void SetCellFormula(string formula) {
			base.SetCellFormula(formula);
			this.driver.jjA(formula);
		}

		public override void SetCellFormat(string format) {
			base.SetCellFormat(format);
			this.driver.jjN(format);
		}

		public override void InsertRows(int index, int count) {
			this.driver.tS(index, count);
		}

		public override void InsertColumns(int index, int count) {
			this.driver.tI(index, count);
		}

		public override void DeleteRows(int index, int count) {
			this.driver.tu(index, count);
		}

		public override void DeleteColumns(int index, int count) {
			this.driver.tk(index, count);
		}

		public override bool IsEmptyRange() {
			return false;
		}
	}
}
