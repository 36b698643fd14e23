/*
 * Data view of another cursor that starts one row below it, which SheetHandle uses when the sheet
 * has a header row. Row and column numbers stay the inner cursor's own and are not renumbered.
 * Every position change and write is mirrored to the inner cursor.
 */
namespace SharePointConnector {
	internal class SkipHeaderRange: RangeCursor {
		private RangeCursor inner;

		private bool empty;

		public SkipHeaderRange(RangeCursor range) {
			this.inner = range;
			bounds = this.inner.bounds.Clone();
			bounds.FirstRow++;
			// With only a header row, the shifted bounds would be inverted, so LastRow is raised
			// to FirstRow and the view is flagged empty until its first write.
			if (bounds.LastRow < bounds.FirstRow) {
				empty = true;
				bounds.LastRow = bounds.FirstRow;
			} else {
				empty = false;
			}
			this.SetColumn(bounds.FirstColumn);
			this.SetRow(bounds.FirstRow);
		}

		public override bool MoveNext() {
			bool result = base.MoveNext();
			this.inner.SetColumn(this.CurrentColumn());
			this.inner.SetRow(this.CurrentRow());
			return result;
		}

		public override void SetRow(int row) {
			base.SetRow(row);
			this.inner.SetRow(row);
		}

		public override void SetColumn(int column) {
			base.SetColumn(column);
			this.inner.SetColumn(column);
		}

		public override string GetColumnValue(string type) {
			return this.inner.GetColumnValue(type);
		}

		public override string GetValue() {
			return this.inner.GetValue();
		}

		public override string GetRawValue() {
			return this.inner.GetRawValue();
		}

		public override void SetCellValue(string value) {
			base.SetCellValue(value);
			this.inner.SetCellValue(value);
			empty = false;
		}

		public override void SetCellType(string type) {
			base.SetCellType(type);
			this.inner.SetCellType(type);
			empty = false;
		}

		public override void SetCellFormula(string formula) {
			base.SetCellFormula(formula);
			this.inner.SetCellFormula(formula);
			empty = false;
		}

		public override void InsertRows(int index, int count) {
			this.inner.InsertRows(index, count);
		}

		public override void InsertColumns(int index, int count) {
			this.inner.InsertColumns(index, count);
		}

		public override void DeleteRows(int index, int count) {
			this.inner.DeleteRows(index, count);
		}

		public override void DeleteColumns(int index, int count) {
			this.inner.DeleteColumns(index, count);
		}

		public override bool IsEmptyRange() {
			return empty;
		}
	}
}
