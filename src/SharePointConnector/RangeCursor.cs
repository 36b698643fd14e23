/*
 * Base for cursors over a rectangular range. It keeps the bounds and a current row and column,
 * walks the range row by row, and lets writes grow the bounds. Subclasses supply reads, inserts
 * and deletes, and mirror each position change to a driver or to an inner cursor.
 */
namespace SharePointConnector {
	using System;



	internal abstract class RangeCursor: CursorBase {
		public CellRange3 bounds = new CellRange3();

		private int row = -1;

		private int column = -1;

		public abstract string GetColumnValue(string type);

		public abstract string GetValue();

		public abstract string GetRawValue();

		public abstract void InsertRows(int index, int count);

		public abstract void InsertColumns(int index, int count);

		public abstract void DeleteRows(int index, int count);

		public abstract void DeleteColumns(int index, int count);

		public abstract bool IsEmptyRange();

		public virtual bool MoveNext() {
			// At -1/-1 the cursor is not yet placed, so the first MoveNext places it on the
			// top-left cell without stepping.
			if (this.row == -1 && this.column == -1) {
				this.row = this.bounds.FirstRow;
				this.column = this.bounds.FirstColumn;
				return this.bounds.Contains(this.row, this.column);
			}
			// Row-major step: with columns 0..2, (0,2) moves to (1,0), and a step past the last
			// row leaves the bounds and returns false.
			if (this.column >= this.bounds.LastColumn) {
				this.column = this.bounds.FirstColumn;
				this.row++;
			} else {
				this.column++;
			}
			return this.bounds.Contains(this.row, this.column);
		}

		public virtual int CurrentRow() {
			return this.row;
		}

		public virtual int CurrentColumn() {
			return this.column;
		}

		public virtual void SetRow(int row) {
			this.row = row;
		}

		public virtual void SetColumn(int column) {
			this.column = column;
		}

		public virtual void SetCellValue(string value) {
			this.ExpandBounds();
		}

		public virtual void SetCellType(string type) {
			this.ExpandBounds();
		}

		public virtual void SetCellFormula(string formula) {
			this.ExpandBounds();
		}

		public virtual void SetCellFormat(string format) {
			this.ExpandBounds();
		}

		/// <summary>
		/// Bounds only grow, and only at the last row and column, so a write past the end makes the
		/// range include the written cell.
		/// </summary>
		private void ExpandBounds() {
			if (this.bounds.LastRow < this.row) {
				this.bounds.LastRow = this.row;
			}
			if (this.bounds.LastColumn < this.column) {
				this.bounds.LastColumn = this.column;
			}
		}
	}
}
