/*
 * Read-only view of another cursor's first row, which SheetHandle uses to read column headers and
 * to turn column indexes into references and back. Its bounds copy the inner cursor's but end at
 * the first row, so MoveNext walks across that single row and returns false after the last column.
 * Positions are mirrored to the inner cursor, which does the reads. Writes, inserts and deletes
 * throw, except SetCellFormula, which is passed through.
 */
namespace SharePointConnector {
	using System;



	internal class HeaderRange: RangeCursor {
		private RangeCursor inner;

		/// <summary>
		/// When false there is no header row: GetColumnValue and GetValue return null, so
		/// ReadColumn leaves HeaderText null and GetHeaderCommand falls back to the column
		/// reference.
		/// </summary>
		private bool hasHeader;

		/// <summary>
		/// Chooses the reference style: column names when true, "R" numbers when false.
		/// </summary>
		private bool vertical;

		public HeaderRange(RangeCursor range, bool header, bool vertical) {
			this.inner = range;
			this.hasHeader = header;
			this.vertical = vertical;
			bounds = this.inner.bounds.Clone();
			bounds.LastRow = bounds.FirstRow;
		}

		public override bool MoveNext() {
			bool result = base.MoveNext();
			this.inner.SetRow(this.CurrentRow());
			this.inner.SetColumn(this.CurrentColumn());
			return result;
		}

		public override string GetColumnValue(string type) {
			string result = null;
			if (hasHeader) {
				result = this.inner.GetColumnValue(type);
			}
			return result;
		}

		public override string GetValue() {
			string result = null;
			if (hasHeader) {
				result = this.inner.GetValue();
			}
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

		public override string GetRawValue() {
			return this.inner.GetRawValue();
		}

		public override void SetCellValue(string value) {
			throw ExcelMessages.CreateException("ExcelException", "The \"{0}\" method is not supported.", "HeaderRange.setCellValue");
		}

		public override void SetCellType(string type) {
			throw ExcelMessages.CreateException("ExcelException", "The \"{0}\" method is not supported.", "HeaderRange.setCellType");
		}

		public override void SetCellFormula(string formula) {
			this.inner.SetCellFormula(formula);
		}

		public override void InsertRows(int index, int count) {
			throw ExcelMessages.CreateException("ExcelException", "The \"{0}\" method is not supported.", "HeaderRange.insertRows");
		}

		public override void InsertColumns(int index, int count) {
			throw ExcelMessages.CreateException("ExcelException", "The \"{0}\" method is not supported.", "HeaderRange.insertColumns");
		}

		public override void DeleteRows(int index, int count) {
			throw ExcelMessages.CreateException("ExcelException", "The \"{0}\" method is not supported.", "HeaderRange.deleteRows");
		}

		public override void DeleteColumns(int index, int count) {
			throw ExcelMessages.CreateException("ExcelException", "The \"{0}\" method is not supported.", "HeaderRange.deleteColumns");
		}

		public override bool IsEmptyRange() {
			return false;
		}

		public string FormatReference(int index) {
			if (this.vertical) {
				return ExcelHelper.IndexToColumnName(index);
			}
			// Non-vertical references are one-based: index 0 gives "R1" and index 9 gives "R10".
			return "R" + (index + 1);
		}

		/// <summary>
		/// Reverses FormatReference; "R" references return the number after the "R" minus one,
		/// giving the zero-based index.
		/// </summary>
		public int ParseReference(string reference) {
			if (AttributeMatcher.IsNullOrEmpty(reference)) {
				throw ExcelMessages.CreateException("ExcelException", "Sheet is invalid: {0}", reference);
			}
			string text = AttributeMatcher.Dg(reference);
			if (this.vertical) {
				// A vertical reference must consist only of characters accepted by Nh before
				// ColumnNameToIndex converts it.
				int num = 0;
				while (num < text.Length) {
					if (!AttributeMatcher.Nh(text[num])) {
						throw ExcelMessages.CreateException("ExcelException", "Sheet is invalid: {0}", reference);
					}
					num++;
				}
				return ExcelHelper.ColumnNameToIndex(text);
			}
			// A non-vertical reference needs a leading R. The rest is parsed as n and n - 1 is
			// returned, and the parse fallback of -1 is rejected.
			if (!text.StartsWith("R")) {
				throw ExcelMessages.CreateException("ExcelException", "Sheet is invalid: {0}", reference);
			}
			text = StringHelper.Substring(text, 1);
			int num2 = AttributeMatcher.ParseInt(text, -1);
			if (num2 == -1) {
				throw ExcelMessages.CreateException("ExcelException", "Sheet is invalid: {0}", reference);
			}
			return num2 - 1;
		}
	}
}
