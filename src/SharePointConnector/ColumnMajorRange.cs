/*
 * Cursor that passes its rows and columns to the driver unchanged; SheetHandle uses it when the
 * layout is "vertical". Every positioning call and MoveNext update the driver's row and column
 * indexes, so reads and writes go to the cursor's cell. Unlike CellRangeCursor, it also forwards
 * SetCellFormat, as a column format write.
 */
namespace SharePointConnector {
	internal class ColumnMajorRange : RangeCursor {

		private WorkbookDriver driver;

		public ColumnMajorRange(WorkbookDriver s, CellRange3 g) {
			this.driver = s;
			bounds = g;
			this.SetColumn(bounds.FirstColumn);
			this.SetRow(bounds.FirstRow);
		}

		/// <summary>
		/// base.MoveNext advances the private position without calling SetRow or SetColumn, so the
		/// driver indexes have to be pushed here after the step.
		/// </summary>
		public override bool MoveNext() {
			bool result = base.MoveNext();
			this.driver.SetColumnIndex(CurrentColumn());
			this.driver.SetRowIndex(CurrentRow());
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
			this.driver.SetColumnIndex(column);
		}

		public override void SetRow(int row) {
			base.SetRow(row);
			this.driver.SetRowIndex(row);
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

		public override void SetCellFormat(string format) {
			base.SetCellFormat(format);
			this.driver.WriteColumnFormat(format);
		}

		public override void InsertRows(int index, int count) {
			this.driver.InsertRows(index, count);
		}

		public override void InsertColumns(int index, int count) {
			this.driver.InsertColumns(index, count);
		}

		public override void DeleteRows(int index, int count) {
			this.driver.DeleteRows(index, count);
		}

		public override void DeleteColumns(int index, int count) {
			this.driver.DeleteColumns(index, count);
		}

		public override bool IsEmptyRange() {
			return false;
		}
	}
}
