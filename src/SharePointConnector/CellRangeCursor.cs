/*
 * Cursor that transposes the driver's grid. Its bounds swap the rows and columns of the given
 * range, each cursor row is sent to the driver as a column index and each cursor column as a row
 * index, and row and column inserts and deletes are swapped in the same way. SheetHandle uses it
 * when the layout is not "vertical", so one record runs along a driver column and each field is a
 * driver row.
 */
namespace SharePointConnector {
	internal class CellRangeCursor: RangeCursor {

		private WorkbookDriver driver;

		public CellRangeCursor(WorkbookDriver s, CellRange3 g) {
			this.driver = s;
			this.bounds.FirstColumn = g.FirstRow;
			this.bounds.LastColumn = g.LastRow;
			this.bounds.FirstRow = g.FirstColumn;
			this.bounds.LastRow = g.LastColumn;
			this.SetColumn(this.bounds.FirstColumn);
			this.SetRow(this.bounds.FirstRow);
		}

		public override bool MoveNext() {
			bool result = base.MoveNext();
			// base.MoveNext moves the private position without calling SetRow or SetColumn, so the
			// swapped driver indexes must be pushed here after the step.
			this.driver.SetColumnIndex(CurrentRow());
			this.driver.SetRowIndex(CurrentColumn());
			return result;
		}

		public override string GetColumnValue(string type) {
			return this.driver.ReadValue(type);
		}

		public override string GetValue() {
			return this.driver.ReadRawValue();
		}

		public override string GetRawValue() {
			return this.driver.GetCellType();
		}

		public override void SetColumn(int column) {
			base.SetColumn(column);
			this.driver.SetRowIndex(column);
		}

		public override void SetRow(int row) {
			base.SetRow(row);
			this.driver.SetColumnIndex(row);
		}

		public override void SetCellValue(string value) {
			base.SetCellValue(value);
			this.driver.WriteValue(value);
		}

		public override void SetCellType(string type) {
			base.SetCellType(type);
			this.driver.WriteCellType(type);
		}

		public override void SetCellFormula(string formula) {
			base.SetCellFormula(formula);
			this.driver.WriteFormula(formula);
		}

		/// <summary>
		/// Inserting cursor rows means inserting driver columns, which keeps inserted records in
		/// line with the transposed bounds.
		/// </summary>
		public override void InsertRows(int index, int count) {
			this.driver.InsertColumns(index, count);
		}

		public override void InsertColumns(int index, int count) {
			this.driver.InsertRows(index, count);
		}

		public override void DeleteRows(int index, int count) {
			this.driver.DeleteColumns(index, count);
		}

		public override void DeleteColumns(int index, int count) {
			this.driver.DeleteRows(index, count);
		}

		public override bool IsEmptyRange() {
			return false;
		}
	}
}
