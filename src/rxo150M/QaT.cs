/*
 * Holds one worksheet of a SpreadsheetML workbook in memory and moves it to and from the package.
 * Cell values, number formats, borders and cell types live in four grids, while row and column
 * sizes, styles and whole-row or whole-column types live in the nested ds layout; type, format and
 * border resolution falls back from the cell to its row and then its column. Writes go through W
 * and D, which coerce text to the cell's type, and are mirrored into the formulas object the
 * workbook supplies. Column and row insertions and deletions pass the same position and count to
 * every grid, the layout and the comments, then adjust merged ranges and the frozen pane. The
 * nested dG reads the worksheet XML as open and close events and writes it back, and sC must run
 * before sN so the relationship ids it assigns reach that output.
 */
namespace rxo150M
{
	internal sealed class QaT
	{
		private string sheetKey;

		private string sheetName = "";

		private int sheetIndex = 0;

		private bool visible = true;

		private Qxo workbook = null;

		private QaJ cellValues = null;

		private QaJ cellNumberFormats = null;

		private QaJ cellBorders = null;

		private QaJ cellTypes = null;

		/// <summary>
		/// Row and column layout plus whole-row and whole-column types; every resolving lookup in
		/// this class falls back to it, row before column, when the cell's own grid has no entry.
		/// </summary>
		private QaT.ds layout = null;

		private QYT mergedRanges = null;

		private QaT.dG worksheetXml = null;

		/// <summary>
		/// Equal to QYd.bmn while no pane is frozen; otherwise it carries the split point, which
		/// C(), z(), WriteSheetViews and the insert and delete methods read and move.
		/// </summary>
		private QYd frozenPane = QYd.bmn;

		/// <summary>
		/// Used whenever a column's stored width is the -1.0 unset value; a parsable
		/// defaultColWidth in sheetFormatPr replaces it while reading.
		/// </summary>
		private double defaultColumnWidth = Qaf.bob;

		/// <summary>
		/// Used whenever a row's stored height is -1.0; a parsable defaultRowHeight in
		/// sheetFormatPr replaces it while reading.
		/// </summary>
		private double defaultRowHeight = Qaf.R;

		private QaP formulas = null;

		/// <summary>
		/// When true, M(QYd) turns a missing value into an empty string instead of null; Ch sets
		/// it.
		/// </summary>
		private bool blankForMissing = true;

		/// <summary>
		/// Becomes true only after CS has run the reader through the worksheet handler.
		/// </summary>
		private bool loaded = false;

		private Qan relationships = null;

		private QaQ comments = null;

		private QxJ vmlDrawing = null;

		/// <summary>
		/// Filled by sC when the sheet has comments; the rebuilt worksheet writes it into its
		/// legacyDrawing element, so sC has to run before sN for the id to match the relationships
		/// part.
		/// </summary>
		private string legacyDrawingRelId = null;

		private QSn printerSettings = null;

		/// <summary>
		/// The workbook is stored before worksheetXml is built because the dG constructor reads the
		/// shared strings and styles from it. formulas comes from owner.Q(), and every call on it
		/// here passes sheetIndex along with the row and column.
		/// </summary>
		public QaT(Qxo owner, string name, int index)
		{
			this.workbook = owner;
			this.sheetName = name;
			this.sheetIndex = index;
			this.cellValues = new QaJ();
			this.cellNumberFormats = new QaJ();
			this.cellBorders = new QaJ();
			this.cellTypes = new QaJ();
			this.layout = new QaT.ds();
			this.worksheetXml = new QaT.dG(this);
			this.mergedRanges = new QYT(this);
			this.formulas = owner.Q();
			this.relationships = new Qan();
			this.comments = new QaQ(this);
			this.vmlDrawing = new QxJ(this);
			this.printerSettings = new QSn();
		}

		public Qxo G()
		{
			return this.workbook;
		}

		public int A()
		{
			return this.cellValues.k();
		}

		public int f()
		{
			return this.cellValues.e();
		}

		public string J()
		{
			return this.sheetName;
		}

		public string p()
		{
			return this.sheetKey;
		}

		public bool H()
		{
			return this.visible;
		}

		public bool k()
		{
			return this.blankForMissing;
		}

		public int e()
		{
			return this.sheetIndex;
		}

		public int V()
		{
			return this.mergedRanges.M();
		}

		public QYd C(int index)
		{
			// Indices run from 0 to V() - 1; anything else throws QSc with code 516 before the
			// merged range list is read.
			if (index < 0 || index >= this.mergedRanges.M())
			{
				throw new QSc(516, "Invalid MergedRange index.");
			}
			return this.mergedRanges.b(index);
		}

		public int C(int row, int column)
		{
			// Resolves the type from the first non-null of the cell's own entry, the row type and
			// the column type, else 0. A cell with no entry in a row without a type, under a
			// column of type 1, yields 1; a row-level type would win over that column type.
			object type = this.cellTypes.T(row, column);
			if (type == null)
			{
				type = this.layout.J(row);
			}
			if (type == null)
			{
				type = this.layout.b(column);
			}
			if (type == null)
			{
				return 0;
			}
			return (int)type;
		}

		public int O(QYd cell)
		{
			return this.C(cell.b, cell.s);
		}

		public bool W()
		{
			return this.loaded;
		}

		public string D()
		{
			return this.legacyDrawingRelId;
		}

		public bool Y(QYd cell)
		{
			// Only the cell's own number format and border count here; row and column styles are
			// ignored.
			return this.cellNumberFormats.T(cell.b, cell.s) != null || this.cellBorders.T(cell.b, cell.s) != null;
		}

		public bool x(QYd cell)
		{
			// True when the cell's row has a set height (anything but -1.0), a row number format
			// or a row border.
			return this.layout.e(cell.b) != -1.0 || this.layout.Q(cell.b) != null || this.layout.A(cell.b) != null;
		}

		public bool S(QYd cell)
		{
			// Column counterpart of x: a set width, a column number format or a column border.
			return this.layout.k(cell.s) != -1.0 || this.layout.r(cell.s) != null || this.layout.n(cell.s) != null;
		}

		public string A(int row, int column)
		{
			// Builds display text from the stored value according to the resolved type. Type 1
			// formats the number through the category QxU.Xv gives for the cell's format code,
			// using "0" when the cell has no format of its own and leaving the value as stored
			// when the category is "Unknown". Type 2 shows "0" as FALSE and any other text as
			// TRUE. Other types return the value unchanged.
			int type = this.C(row, column);
			string text = this.J(row, column);
			if (type == 1)
			{
				string formatCode = "0";
				Qam format = (Qam)this.cellNumberFormats.T(row, column);
				if (format != null)
				{
					formatCode = format.dx();
				}
				string category = QxU.Xv(formatCode);
				if (!category.Equals("Unknown"))
				{
					text = Qaf.f(category, formatCode, text, this.formulas.B);
				}
			}
			else if (type == 2)
			{
				if (text.Equals("0"))
				{
					text = "FALSE";
				}
				else
				{
					text = "TRUE";
				}
			}
			return text;
		}

		public string V(QYd cell)
		{
			// Only the cell's own format counts: no format, or the code "0", gives "General"; row
			// and column formats are not consulted.
			string category = "General";
			Qam format = (Qam)this.cellNumberFormats.T(cell.b, cell.s);
			if (format != null)
			{
				string formatCode = format.dx();
				if (!formatCode.Equals("0"))
				{
					category = QxU.Xv(formatCode);
				}
			}
			return category;
		}

		public string J(int row, int column)
		{
			// A missing value comes back as an empty string, unlike l, which returns the raw
			// object or null.
			object value = this.cellValues.T(row, column);
			if (value == null)
			{
				return "";
			}
			return (string)value;
		}

		public object l(int row, int column)
		{
			return this.cellValues.T(row, column);
		}

		public string M(QYd cell)
		{
			string value = (string)this.cellValues.T(cell.b, cell.s);
			// A missing value is returned as null only when blankForMissing is false.
			if (this.blankForMissing && value == null)
			{
				return "";
			}
			return value;
		}

		public bool n(QYd range)
		{
			// Walks O() rows from the range's first row and returns false at the first row for
			// which cellValues.x fails; when O() is 0 or less the loop never runs and the result
			// is true.
			int end = range.O() + range.b;
			for (int row = range.b; row < end; row++)
			{
				if (!this.cellValues.x(row))
				{
					return false;
				}
			}
			return true;
		}

		public int b(int row, int count)
		{
			// Returns the shared scaled height of count rows starting at row, or -1 as soon as one
			// differs. Heights are multiplied by n()/72 and truncated: with n() = 96 a 15.0 row
			// gives 20 and a 15.5 row gives 20.66, truncated to 20, so the two still count as
			// equal. A count of 1 or less checks only the first row.
			int dpi = this.workbook.n();
			int height = (int)(this.RowHeightAt(row) * (double)dpi / 72.0);
			for (int current = row + 1; current < row + count; current++)
			{
				int other = (int)(this.RowHeightAt(current) * (double)dpi / 72.0);
				if (other != height)
				{
					return -1;
				}
			}
			return height;
		}

		private double RowHeightAt(int row)
		{
			double height = this.layout.e(row);
			// A stored -1.0 means no height was set and the sheet default applies; height + 1.0 ==
			// 0.0 is that test.
			if (height + 1.0 == 0.0)
			{
				height = this.defaultRowHeight;
			}
			return height;
		}

		public int i(int column, int count)
		{
			// Column counterpart of b: widths are multiplied by workbook.W() and truncated, so
			// with W() = 7 a width of 8.43 gives 59, and -1 reports a mismatch within the span.
			int unit = this.workbook.W();
			int width = (int)(this.ColumnWidthAt(column) * (double)unit);
			for (int current = column + 1; current < column + count; current++)
			{
				int other = (int)(this.ColumnWidthAt(current) * (double)unit);
				if (other != width)
				{
					return -1;
				}
			}
			return width;
		}

		private double ColumnWidthAt(int column)
		{
			double width = this.layout.k(column);
			// Same -1.0 unset rule as RowHeightAt, falling back to defaultColumnWidth.
			if (width + 1.0 == 0.0)
			{
				width = this.defaultColumnWidth;
			}
			return width;
		}

		public string x()
		{
			return this.cellValues.i();
		}

		public string M()
		{
			// Starts from the range text cellTypes.i() parsed into a QYd and widens its column
			// span to take in every column with a layout record, since a column can carry a width
			// or style with no cells. ee(0) resets the layout's shared cursor first, and kind 1
			// walks the column list.
			QYd range = new QYd(0, 0);
			QYd.A(this.cellTypes.i(), range);
			int[] index = new int[1];
			QaT.ds.dt[] column = new QaT.ds.dt[1];
			this.layout.ee(0);
			while (this.layout.G(index, column, 1))
			{
				if (index[0] < range.s)
				{
					range.s = index[0];
				}
				if (index[0] > range.v)
				{
					range.v = index[0];
				}
			}
			return range.f();
		}

		public void f(string name)
		{
			this.sheetName = name;
		}

		public void CR(string key)
		{
			this.sheetKey = key;
		}

		public void CC(bool value)
		{
			this.visible = value;
		}

		public void Ch(bool value)
		{
			this.blankForMissing = value;
		}

		public void CO(int rows)
		{
			// Counts outside 0 to 1048575 throw QSc 503; otherwise the same count goes to each
			// grid and to layout.H, which removes row layout entries from that count onward.
			if (rows < 0 || rows > 1048575)
			{
				throw new QSc(503, "Invalid row count. Valid values are 1-" + 1048575 + ".");
			}
			this.cellValues.C(rows);
			this.cellNumberFormats.C(rows);
			this.layout.H(rows);
			this.cellTypes.C(rows);
			this.cellBorders.C(rows);
		}

		public void CY(int columns)
		{
			// Column version of CO with a limit of 16383 and error code 504; layout.ew removes
			// column layout entries from that count onward.
			if (columns < 0 || columns > 16383)
			{
				throw new QSc(504, "Invalid column count. Valid values are 1-" + 16383 + ".");
			}
			this.cellValues.U(columns);
			this.cellNumberFormats.U(columns);
			this.layout.ew(columns);
			this.cellTypes.U(columns);
			this.cellBorders.U(columns);
		}

		public void x(QYd range, string value)
		{
			// Writes one text to a range and mirrors each write into formulas.O so the formula
			// store sees the same cells. When range.C() is false only the cell at the range's
			// start is written. When range.W is 0 the cells from mergedRanges.V(range) are
			// written, then every cell of each block from mergedRanges.C(range); when it is 1 or 2
			// the range is first split by mergedRanges.i or k and each part's blocks are written
			// cell by cell.
			if (!range.C())
			{
				this.W(range.b, range.s, value);
				this.formulas.O(this.sheetIndex, range.b, range.s, value);
			}
			else if (range.W == 0)
			{
				QBz cells = this.mergedRanges.V(range);
				for (int i = 0; i < cells.V(); i++)
				{
					QYd cell = (QYd)cells.U(i);
					this.W(cell.b, cell.s, value);
					this.formulas.O(this.sheetIndex, cell.b, cell.s, value);
				}
				QBz blocks = this.mergedRanges.C(range);
				for (int i = 0; i < blocks.V(); i++)
				{
					QYd block = (QYd)blocks.U(i);
					for (int row = block.b; row <= block.y; row++)
					{
						for (int column = block.s; column <= block.v; column++)
						{
							this.W(row, column, value);
							this.formulas.O(this.sheetIndex, row, column, value);
						}
					}
				}
			}
			else
			{
				QBz parts = new QBz();
				if (range.W == 1)
				{
					parts = this.mergedRanges.i(range);
				}
				if (range.W == 2)
				{
					parts = this.mergedRanges.k(range);
				}
				QBz cells = this.mergedRanges.V(range);
				for (int i = 0; i < cells.V(); i++)
				{
					QYd cell = (QYd)cells.U(i);
					this.W(cell.b, cell.s, value);
					this.formulas.O(this.sheetIndex, cell.b, cell.s, value);
				}
				for (int i = 0; i < parts.V(); i++)
				{
					QYd part = (QYd)parts.U(i);
					QBz blocks = this.mergedRanges.C(part);
					for (int j = 0; j < blocks.V(); j++)
					{
						QYd block = (QYd)blocks.U(j);
						for (int row = block.b; row <= block.y; row++)
						{
							for (int column = block.s; column <= block.v; column++)
							{
								this.W(row, column, value);
								this.formulas.O(this.sheetIndex, row, column, value);
							}
						}
					}
				}
			}
		}

		public void W(int row, int column, string value)
		{
			// Stores text after coercing it to the cell's type. A cell with no type of its own
			// takes the row type, else the column type, else 0, and that type is written onto the
			// cell, so later row or column type changes no longer affect it. Type 1 goes through
			// StoreNumber; type 2 keeps "0" for "0" or for any text QSU.D matches with "false",
			// and "1" otherwise, so "yes" becomes "1"; other types keep the text as given.
			bool inherited = false;
			object type = this.cellTypes.T(row, column);
			if (type == null)
			{
				inherited = true;
				type = this.layout.J(row);
			}
			if (type == null)
			{
				type = this.layout.b(column);
			}
			if (type == null)
			{
				type = 0;
			}
			if (inherited)
			{
				this.cellTypes.b(row, column, type);
			}
			int cellType = (int)type;
			if (cellType == 1)
			{
				this.StoreNumber(value, row, column);
			}
			else if (cellType == 2)
			{
				if (value.Equals("0") || QSU.D(value, "false"))
				{
					this.cellValues.b(row, column, "0");
				}
				else
				{
					this.cellValues.b(row, column, "1");
				}
			}
			else
			{
				this.cellValues.b(row, column, value);
			}
		}

		public void T(QYd range, int type)
		{
			// Assigns a type according to range.W. With W of 0 each cell goes through D, which
			// also recodes a value already stored.
			if (range.W == 0)
			{
				for (int row = range.b; row <= range.y; row++)
				{
					for (int column = range.s; column <= range.v; column++)
					{
						this.D(row, column, type);
					}
				}
			}
			else if (range.W == 1)
			{
				// Whole columns: the type is recorded once per column in the layout, then each
				// part's existing cell entries are overwritten. Because a row type outranks a
				// column type, every row with its own type also gets cell entries across the
				// part's columns, or those rows would keep their row type. Stored values are not
				// recoded on this path.
				QBz parts = this.mergedRanges.i(range);
				this.layout.e(range.s, range.T(), type);
				for (int i = 0; i < parts.V(); i++)
				{
					QYd part = (QYd)parts.U(i);
					this.FillExisting(part, this.cellTypes, type);
					int[] rowIndex = new int[1];
					object[] rowType = new object[1];
					// The cursor starts at the part's first row; kind 2 yields only rows holding a
					// type, and the walk stops once one lies past the part's last row.
					this.layout.ee(part.b);
					while (this.layout.G(rowIndex, rowType, 2))
					{
						if (rowIndex[0] > part.y)
						{
							break;
						}
						for (int column = part.s; column <= part.v; column++)
						{
							this.cellTypes.b(rowIndex[0], column, type);
						}
					}
				}
			}
			else if (range.W == 2)
			{
				QBz parts = this.mergedRanges.k(range);
				// Whole rows: recording the type per row covers cells without entries, since a row
				// type already outranks any column type; existing cell entries in each part are
				// overwritten.
				this.layout.A(range.b, range.O(), type);
				for (int i = 0; i < parts.V(); i++)
				{
					QYd part = (QYd)parts.U(i);
					this.FillExisting(part, this.cellTypes, type);
				}
			}
		}

		public void D(int row, int column, int type)
		{
			// Sets the cell's type and, for types 1 and 2, recodes a value already stored under
			// the same rules as W; other types leave the value as it is, and an empty cell stays
			// empty.
			this.cellTypes.b(row, column, type);
			if (type == 1 || type == 2)
			{
				string value = (string)this.cellValues.T(row, column);
				if (value != null)
				{
					if (type == 1)
					{
						this.StoreNumber(value, row, column);
					}
					if (type == 2)
					{
						if (value.Equals("0") || QSU.D(value, "false"))
						{
							this.cellValues.b(row, column, "0");
						}
						else
						{
							this.cellValues.b(row, column, "1");
						}
					}
				}
			}
		}

		public void Q(int row, int column, QYz style)
		{
			// After storing both halves of the style, sE gives the cell a type entry if it lacks
			// one; BuildSheetData walks cellTypes, so a styled cell without an entry would not be
			// written.
			this.cellNumberFormats.b(row, column, style.b());
			this.cellBorders.b(row, column, style.e());
			this.sE(row, column);
		}

		public void d(int row, int count, double height, bool custom, bool hidden)
		{
			// Each affected row gets a type entry in column 0 through sE, because BuildSheetData
			// opens row elements only while walking cellTypes entries.
			this.layout.c(row, count, height, custom, hidden);
			for (int i = 0; i < count; i++)
			{
				this.sE(row + i, 0);
			}
		}

		public void Y(int row, QYz style)
		{
			// Same reason as d: sE on column 0 keeps the styled row visible to BuildSheetData.
			this.layout.H(row, style);
			this.sE(row, 0);
		}

		public void o(int column, int count, double width, bool custom, bool hidden)
		{
			// Columns need no sE call because BuildColumns reads widths straight from the layout.
			this.layout.I(column, count, width, custom, hidden);
		}

		public void r(int column, QYz style)
		{
			this.layout.l(column, style);
		}

		public void M(int row, int column, QxJ.du comment)
		{
			// Comments are keyed by the value Qaf.x builds from the row and column; Cj, CV and CM
			// use the same key.
			this.comments.V(Qaf.x(row, column), comment);
		}

		public QYz H(int row, int column)
		{
			// Returns only the cell's own number format and border, without row or column
			// fallback; null when it has neither.
			Qam format = (Qam)this.cellNumberFormats.T(row, column);
			QYS border = (QYS)this.cellBorders.T(row, column);
			if (format == null && border == null)
			{
				return null;
			}
			return new QYz(format, border);
		}

		public void O(int column, int count)
		{
			// Inserts count columns at column. Every grid, the column layout and the comments take
			// the same position and count first, so the code below sees the shifted sheet, with
			// the old right-hand neighbour now at column + count.
			this.cellValues.O(column, count);
			this.cellNumberFormats.O(column, count);
			this.layout.S(column, count);
			this.cellTypes.O(column, count);
			this.cellBorders.O(column, count);
			this.comments.l(column, count);
			// With a column to the left and workbook.IO() true, the new columns inherit from
			// column - 1: each number format through format.x(), borders where both the left and
			// right neighbours have one, reduced by MergeBorders to the parts they share, and the
			// left column's border, format and size settings.
			if (column > 0 && this.workbook.IO())
			{
				int[] rowIndex = new int[1];
				int[] columnIndex = new int[1];
				object[] item = new object[1];
				this.cellNumberFormats.r(new QYd(0, column - 1, 1048575, column - 1));
				while (this.cellNumberFormats.p(rowIndex, columnIndex, item))
				{
					Qam format = (Qam)item[0];
					if (format != null)
					{
						for (int i = 0; i < count; i++)
						{
							this.cellNumberFormats.b(rowIndex[0], column + i, format.x());
							// sE pins a type on the new cell so the copied format is written out.
							this.sE(rowIndex[0], column + i);
						}
					}
				}
				this.cellBorders.r(new QYd(0, column - 1, 1048575, column - 1));
				while (this.cellBorders.p(rowIndex, columnIndex, item))
				{
					QYS before = (QYS)item[0];
					QYS after = (QYS)this.cellBorders.T(rowIndex[0], column + count);
					if (before != null && after != null)
					{
						QYS merged = this.MergeBorders(after, before);
						for (int i = 0; i < count; i++)
						{
							this.cellBorders.b(rowIndex[0], column + i, merged.f());
							this.sE(rowIndex[0], column + i);
						}
					}
				}
				QYS beforeColumn = this.layout.n(column - 1);
				QYS afterColumn = this.layout.n(column + count);
				if (beforeColumn != null && afterColumn != null)
				{
					QYS merged = this.MergeBorders(beforeColumn, afterColumn);
					for (int i = 0; i < count; i++)
					{
						this.layout.e(column + i, merged.f());
					}
				}
				Qam columnFormat = this.layout.r(column - 1);
				if (columnFormat != null)
				{
					for (int i = 0; i < count; i++)
					{
						this.layout.f(column + i, columnFormat.x());
					}
				}
				QaT.ds.dt info = this.layout.S(column - 1);
				if (info != null)
				{
					this.layout.I(column, count, info.k, info.J, info.f);
				}
			}
			// Merged ranges that start at or after the insert point move right by count, and
			// ranges that straddle it grow. Columns 2 to 4 with one column inserted at 3 become 2
			// to 5; with one inserted at 2 they become 3 to 5.
			for (int i = 0; i < this.mergedRanges.M(); i++)
			{
				QYd merged = this.mergedRanges.b(i);
				if (column <= merged.s)
				{
					merged.s += count;
					merged.v += count;
				}
				else if (column > merged.s && column <= merged.v)
				{
					merged.v += count;
				}
			}
			// A pane split right of the insert point moves right by count, clamped to f() - 1; a
			// split at or before it stays put.
			if (!QYd.bmn.Equals(this.frozenPane) && this.frozenPane.s > column)
			{
				if (this.frozenPane.s + count >= this.f())
				{
					this.frozenPane.s = (this.frozenPane.v = this.f() - 1);
				}
				else
				{
					this.frozenPane.s = (this.frozenPane.v = this.frozenPane.s + count);
				}
			}
		}

		public void z(int row, int count)
		{
			// Row version of O: inserts count rows at row, copies formats, borders and row
			// settings from row - 1 when row > 0 and workbook.IO() is true, then pushes merged
			// ranges and the frozen pane down by the same rules.
			this.cellValues.G(row, count);
			this.cellNumberFormats.G(row, count);
			this.layout.W(row, count);
			this.cellTypes.G(row, count);
			this.cellBorders.G(row, count);
			this.comments.T(row, count);
			if (row > 0 && this.workbook.IO())
			{
				int[] rowIndex = new int[1];
				int[] columnIndex = new int[1];
				object[] item = new object[1];
				this.cellNumberFormats.r(new QYd(row - 1, 0, row - 1, 16383));
				while (this.cellNumberFormats.p(rowIndex, columnIndex, item))
				{
					Qam format = (Qam)item[0];
					if (format != null)
					{
						for (int i = 0; i < count; i++)
						{
							this.cellNumberFormats.b(row + i, columnIndex[0], format.x());
							this.sE(row + i, columnIndex[0]);
						}
					}
				}
				this.cellBorders.r(new QYd(row - 1, 0, row - 1, 16383));
				while (this.cellBorders.p(rowIndex, columnIndex, item))
				{
					QYS before = (QYS)item[0];
					QYS after = (QYS)this.cellBorders.T(row + count, columnIndex[0]);
					if (before != null && after != null)
					{
						QYS merged = this.MergeBorders(after, before);
						for (int i = 0; i < count; i++)
						{
							this.cellBorders.b(row + i, columnIndex[0], merged);
							this.sE(row + i, columnIndex[0]);
						}
					}
				}
				QYS beforeRow = this.layout.A(row - 1);
				QYS afterRow = this.layout.A(row + count);
				if (beforeRow != null && afterRow != null)
				{
					QYS merged = this.MergeBorders(beforeRow, afterRow);
					for (int i = 0; i < count; i++)
					{
						this.layout.Y(row + i, merged.f());
					}
				}
				Qam rowFormat = this.layout.Q(row - 1);
				if (rowFormat != null)
				{
					for (int i = 0; i < count; i++)
					{
						this.layout.T(row + i, rowFormat.x());
					}
				}
				QaT.ds.dA info = this.layout.x(row - 1);
				if (info != null)
				{
					this.layout.c(row, count, info.R, info.v, info.a);
				}
			}
			for (int i = 0; i < this.mergedRanges.M(); i++)
			{
				QYd merged = this.mergedRanges.b(i);
				if (row <= merged.b)
				{
					merged.b += count;
					merged.y += count;
				}
				else if (row > merged.b && row <= merged.y)
				{
					merged.y += count;
				}
			}
			if (!QYd.bmn.Equals(this.frozenPane) && this.frozenPane.b > row)
			{
				if (this.frozenPane.b + count >= this.A())
				{
					this.frozenPane.b = (this.frozenPane.y = this.A() - 1);
				}
				else
				{
					this.frozenPane.b = (this.frozenPane.y = this.frozenPane.b + count);
				}
			}
		}

		public void sK(int column, int count)
		{
			// Deletes count columns from column, then repairs merged ranges against a range with W
			// of 1 covering the removed columns over rows 0 to A().
			this.cellValues.W(column, count);
			this.cellNumberFormats.W(column, count);
			this.layout.U(column, count);
			this.cellTypes.W(column, count);
			this.cellBorders.W(column, count);
			this.comments.n(column, count);
			QYd removed = new QYd(0, column, this.A(), column + count - 1, 1);
			for (int i = 0; i < this.mergedRanges.M(); i++)
			{
				QYd merged = this.mergedRanges.b(i);
				// Ranges QYT.H matches against the removed span are dropped, and i is decremented
				// so the same index is read again after mergedRanges.f.
				if (QYT.H(removed, merged))
				{
					this.mergedRanges.f(merged);
					i--;
				}
				else if (removed.v < merged.s)
				{
					// Ranges wholly to the right shift left by count. When the removed span ends
					// inside a range, the end moves left by count and the start is pulled back to
					// column if it was later: deleting columns 2 and 3 from a range 3 to 6 leaves
					// 2 to 4.
					merged.s -= count;
					merged.v -= count;
				}
				else if (removed.v >= merged.s && removed.v <= merged.v)
				{
					merged.v -= count;
					merged.s = ((column < merged.s) ? column : merged.s);
				}
				else if (removed.s >= merged.s && removed.s <= merged.v)
				{
					// A span that starts inside the range and runs past its end sets the end to
					// the removed start; spans ending inside were handled by the branch above.
					merged.v = ((removed.v > merged.v) ? removed.s : (merged.v - count));
				}
			}
			if (!QYd.bmn.Equals(this.frozenPane) && this.frozenPane.s > column)
			{
				// A pane split right of column moves left by count; if that reaches 0 or less it
				// becomes 1, or stays 0 if it was 0.
				if (this.frozenPane.s - count <= 0)
				{
					this.frozenPane.s = (this.frozenPane.v = ((this.frozenPane.s == 0) ? 0 : 1));
				}
				else
				{
					this.frozenPane.s = (this.frozenPane.v = this.frozenPane.s - count);
				}
			}
		}

		public void ss(int row, int count)
		{
			// Row version of sK: the removed rows are matched against a range with W of 2 over
			// columns 0 to f(), and merged ranges and the frozen pane move up by the same rules.
			this.cellValues.S(row, count);
			this.cellNumberFormats.S(row, count);
			this.layout.n(row, count);
			this.cellTypes.S(row, count);
			this.cellBorders.S(row, count);
			this.comments.e(row, count);
			QYd removed = new QYd(row, 0, row + count - 1, this.f(), 2);
			for (int i = 0; i < this.mergedRanges.M(); i++)
			{
				QYd merged = this.mergedRanges.b(i);
				if (QYT.H(removed, merged))
				{
					this.mergedRanges.f(merged);
					i--;
				}
				else if (removed.y < merged.b)
				{
					merged.b -= count;
					merged.y -= count;
				}
				else if (removed.y >= merged.b && removed.y <= merged.y)
				{
					merged.y -= count;
					merged.b = ((row < merged.b) ? row : merged.b);
				}
				else if (removed.b >= merged.b && removed.b <= merged.y)
				{
					merged.y = ((removed.y > merged.y) ? removed.b : (merged.y - count));
				}
			}
			if (!QYd.bmn.Equals(this.frozenPane) && this.frozenPane.b > row)
			{
				if (this.frozenPane.b - count <= 0)
				{
					this.frozenPane.b = (this.frozenPane.y = ((this.frozenPane.b == 0) ? 0 : 1));
				}
				else
				{
					this.frozenPane.b = (this.frozenPane.y = this.frozenPane.b - count);
				}
			}
		}

		public void Cx(QYd range)
		{
			int[] rowIndex = new int[1];
			int[] columnIndex = new int[1];
			object[] item = new object[1];
			int dpi = this.workbook.n();
			// Widens each column in the range to fit its displayed text. It starts from the
			// current scaled width, passes format.M(), format.H(), n() and the text from A() for
			// every stored value to Qaf.S, and keeps the largest, so a column never shrinks. The
			// result divided by W() is stored as a custom width: with W() = 7 and a largest result
			// of 90 the width becomes about 12.86.
			for (int column = range.s; column <= range.v; column++)
			{
				int width = this.i(column, 1);
				this.cellValues.r(new QYd(0, column, 1048575, column));
				while (this.cellValues.p(rowIndex, columnIndex, item))
				{
					string text = this.A(rowIndex[0], columnIndex[0]);
					Qam format = this.ResolveNumberFormat(rowIndex[0], columnIndex[0]);
					if (text.Length > 0)
					{
						int needed = Qaf.S(format.M(), (int)format.H(), dpi, text);
						if (needed > width)
						{
							width = needed;
						}
					}
				}
				this.o(column, 1, (double)width / (double)this.workbook.W(), true, false);
			}
		}

		public void CI(QYd range)
		{
			int[] rowIndex = new int[1];
			int[] columnIndex = new int[1];
			object[] item = new object[1];
			int dpi = this.workbook.n();
			// Row counterpart of Cx: heights grow to the largest Qaf.P result and are stored as
			// height × 72 / n(), so 20 at n() = 96 becomes 15.0.
			for (int row = range.b; row <= range.y; row++)
			{
				int height = this.b(row, 1);
				this.cellValues.r(new QYd(row, 0, row, 16383));
				while (this.cellValues.p(rowIndex, columnIndex, item))
				{
					string text = this.A(rowIndex[0], columnIndex[0]);
					Qam format = this.ResolveNumberFormat(rowIndex[0], columnIndex[0]);
					if (text.Length > 0)
					{
						int needed = Qaf.P(format.M(), (int)format.H(), dpi, text);
						if (needed > height)
						{
							height = needed;
						}
					}
				}
				this.d(row, 1, (double)height * 72.0 / (double)this.workbook.n(), true, false);
			}
		}

		public void CS(Qaz reader)
		{
			// loaded becomes true only after the reader returns; an exception from the parse
			// leaves it false.
			this.worksheetXml.r(reader);
			this.loaded = true;
		}

		public void sN(ier writer, bool preserveLayout)
		{
			this.worksheetXml.H(writer, preserveLayout);
		}

		public void sm(QaL package, string relationshipsPath)
		{
			// Reads the parts related to this sheet. The relationships part is loaded only if the
			// package has it; then the targets relationships.i gives for 4, 6 and 7 are rebuilt
			// under xl, xl/drawings and xl/printerSettings, and each part is read only when QSU.rJ
			// is false for the target and package.Y accepts the rebuilt path.
			if (package.Y(relationshipsPath))
			{
				this.relationships.r(package.l(relationshipsPath));
			}
			string commentsPath = this.relationships.i(4);
			if (!QSU.rJ(commentsPath))
			{
				commentsPath = "xl" + QSU.T(commentsPath, commentsPath.LastIndexOf("/"));
				if (package.Y(commentsPath))
				{
					this.comments.r(package.l(commentsPath));
				}
			}
			string drawingPath = this.relationships.i(6);
			if (!QSU.rJ(drawingPath))
			{
				drawingPath = "xl/drawings" + QSU.T(drawingPath, drawingPath.LastIndexOf("/"));
				if (package.Y(drawingPath))
				{
					this.vmlDrawing.r(package.l(drawingPath));
				}
			}
			string settingsPath = this.relationships.i(7);
			if (!QSU.rJ(settingsPath))
			{
				settingsPath = "xl/printerSettings" + QSU.T(settingsPath, settingsPath.LastIndexOf("/"));
				if (package.Y(settingsPath))
				{
					// Printer settings are read through a Qxe over the part's v member, calling
					// hZ, hK, b and hd in that order.
					Qxe reader = new Qxe(package.l(settingsPath).v);
					reader.hZ(settingsPath);
					reader.hK();
					this.printerSettings.J(reader.b());
					reader.hd();
				}
			}
		}

		public int C()
		{
			// The frozen row, or 0 when frozenPane equals QYd.bmn; z below does the same for the
			// column.
			if (this.frozenPane.Equals(QYd.bmn))
			{
				return 0;
			}
			return this.frozenPane.b;
		}

		public int z()
		{
			if (this.frozenPane.Equals(QYd.bmn))
			{
				return 0;
			}
			return this.frozenPane.s;
		}

		public void CP(QaT target)
		{
			// Copies print setup to target: its printer settings get Y() and then this sheet's
			// settings, and worksheetXml.l copies the page attributes and appends this sheet's
			// stored elements after any the target already has.
			target.printerSettings.Y();
			target.printerSettings.b(this.printerSettings);
			this.worksheetXml.l(target.worksheetXml);
		}

		public void sF(QYd first, QYd second)
		{
			this.mergedRanges.U(first, second);
		}

		public void tG()
		{
			this.mergedRanges.G();
		}

		public bool Cj(QYd cell)
		{
			return this.comments.ht(Qaf.x(cell.b, cell.s));
		}

		public string CV(QYd cell)
		{
			return this.comments.hK(Qaf.x(cell.b, cell.s));
		}

		public void CM(QYd cell)
		{
			this.comments.hd(Qaf.x(cell.b, cell.s));
		}

		public int tt()
		{
			return this.comments.O();
		}

		public string tA()
		{
			return this.comments.C();
		}

		public void sC(QaL package, int number)
		{
			ier xml = new ier();
			// Writes the sheet's relationships part and the parts it points to, numbering ids from
			// rId1 in a fixed order: printer settings, VML drawing, comments. With both present
			// they get rId1, rId2 and rId3; without printer settings the drawing is rId1 and the
			// comments rId2. The ids passed to worksheetXml.V and kept in legacyDrawingRelId are
			// read when sN writes the sheet, so this has to run first.
			int relationId = 1;
			xml.Lu("<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">");
			if (this.printerSettings.Q() > 0)
			{
				this.worksheetXml.V("rId" + relationId.ToString());
				package.V(Qaf.Q("xl/printerSettings/printerSettings{0}.bin", number), this.printerSettings.W());
				xml.Lu(Qaf.H("<Relationship Id=\"rId{0}\" Target=\"../printerSettings/printerSettings{1}.bin\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/printerSettings\"/>", relationId.ToString(), number.ToString()));
				relationId++;
			}
			if (this.comments.O() > 0)
			{
				xml.Lu(Qaf.H("<Relationship Id=\"rId{0}\" Target=\"../drawings/vmlDrawing{1}.vml\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/vmlDrawing\"/>", relationId.ToString(), number.ToString()));
				this.legacyDrawingRelId = "rId" + relationId.ToString();
				relationId++;
				xml.Lu(Qaf.H("<Relationship Id=\"rId{0}\" Target=\"../comments{1}.xml\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/comments\"/>", relationId.ToString(), number.ToString()));
				package.V(Qaf.Q("xl/comments{0}.xml", number), QSU.re(this.comments.D()));
				package.V(Qaf.Q("xl/drawings/vmlDrawing{0}.vml", number), QSU.re(this.vmlDrawing.k()));
			}
			xml.Lu("</Relationships>");
			package.V(Qaf.Q("xl/worksheets/_rels/sheet{0}.xml.rels", number), QSU.re(xml.O()));
		}

		private void FillExisting(QYd range, QaJ grid, object value)
		{
			int[] rowIndex = new int[1];
			int[] columnIndex = new int[1];
			object[] item = new object[1];
			// Overwrites with value each entry grid.p yields after grid.r(range); nothing is added
			// at positions the walk doesn't produce.
			grid.r(range);
			while (grid.p(rowIndex, columnIndex, item))
			{
				grid.b(rowIndex[0], columnIndex[0], value);
			}
		}

		private void StoreNumber(string value, int row, int column)
		{
			// Text for which Qaf.z is true is kept verbatim. Otherwise Qaf.r parses it with
			// formulas.B; on success the parsed double is stored as its string form and, unless
			// the resolved format's category is "Date&Time", the cell gets format.x() after
			// FF(""). Text that doesn't parse is kept as is and the cell's type drops to 0.
			if (Qaf.z(value))
			{
				this.cellValues.b(row, column, value);
			}
			else
			{
				double[] number = new double[1];
				if (Qaf.r(value, number, this.formulas.B))
				{
					this.cellValues.b(row, column, number[0] + "");
					Qam format = this.ResolveNumberFormat(row, column);
					string category = QxU.Xv(format.dx());
					if (!category.Equals("Date&Time"))
					{
						format = (Qam)format.x();
						format.FF("");
						this.cellNumberFormats.b(row, column, format);
					}
				}
				else
				{
					this.cellValues.b(row, column, value);
					this.cellTypes.b(row, column, 0);
				}
			}
		}

		private QYS ResolveBorder(int row, int column)
		{
			// Cell border, else row border, else column border; null when none has one.
			QYS border = (QYS)this.cellBorders.T(row, column);
			if (border == null)
			{
				border = this.layout.A(row);
				if (border == null)
				{
					border = this.layout.n(column);
				}
			}
			return border;
		}

		private Qam ResolveNumberFormat(int row, int column)
		{
			// Cell format, else row format, else column format, else the workbook's IV().M().b()
			// when M() isn't null, with Qam.I as the last fallback.
			Qam format = (Qam)this.cellNumberFormats.T(row, column);
			if (format == null)
			{
				format = this.layout.Q(row);
				if (format == null)
				{
					format = this.layout.r(column);
				}
				if (format == null && this.workbook.IV().M() != null)
				{
					format = this.workbook.IV().M().b();
				}
			}
			if (format == null)
			{
				format = Qam.I;
			}
			return format;
		}

		public void sE(int row, int column)
		{
			// Gives a cell a type entry when it has none, copying the row type, else the column
			// type, else 0; an existing entry is left alone. Style and size setters call this
			// because BuildSheetData writes only what cellTypes holds.
			object type = this.cellTypes.T(row, column);
			if (type == null)
			{
				type = this.layout.J(row);
				if (type != null)
				{
					this.cellTypes.b(row, column, type);
				}
				else
				{
					type = this.layout.b(column);
					if (type != null)
					{
						this.cellTypes.b(row, column, type);
					}
					else
					{
						this.cellTypes.b(row, column, 0);
					}
				}
			}
		}

		private QYS MergeBorders(QYS first, QYS second)
		{
			// Starts from second.f() and keeps only what both inputs agree on. Each of the four
			// pairs of fields compares a number and a string; any difference sets the number to 0
			// and the string to the fixed value shown, while a matching pair keeps second's
			// values.
			QYS merged = second.f();
			if (second.a != first.a || !second.bml.Equals(first.bml))
			{
				merged.a = 0;
				merged.bml = "auto=;indexed=;rgb=;tint=;theme=";
			}
			if (second.N != first.N || !second.v.Equals(first.v))
			{
				merged.N = 0;
				merged.v = "auto=;indexed=;rgb=;tint=;theme=";
			}
			if (second.R != first.R || !second.g.Equals(first.g))
			{
				merged.R = 0;
				merged.g = "auto=;indexed=;rgb=;tint=;theme=";
			}
			if (second.bmk != first.bmk || !second.u.Equals(first.u))
			{
				merged.bmk = 0;
				merged.u = "auto=;indexed=;rgb=;tint=;theme=";
			}
			return merged;
		}

		/// <summary>
		/// Sparse per-row and per-column layout. rows and columns hold dA and dt records, rowTypes
		/// and columnTypes hold type objects, all indexed by row or column with null gaps, and
		/// every getter returns -1.0 or null past the end of its list or for a missing record.
		/// </summary>
		internal sealed class ds
		{
			private QBz rows = null;

			private QBz columns = null;

			private QBz rowTypes = null;

			private QBz columnTypes = null;

			/// <summary>
			/// Cursor shared by every G call on all four lists, so one walk must finish, or be
			/// restarted with ee, before another begins.
			/// </summary>
			private int position = 0;

			public ds()
			{
				this.rows = new QBz();
				this.columns = new QBz();
				this.rowTypes = new QBz();
				this.columnTypes = new QBz();
			}

			public double e(int row)
			{
				if (row >= this.rows.V())
				{
					return -1.0;
				}
				return (this.rows.U(row) == null) ? -1.0 : ((QaT.ds.dA)this.rows.U(row)).R;
			}

			public object J(int row)
			{
				if (row >= this.rowTypes.V())
				{
					return null;
				}
				return this.rowTypes.U(row);
			}

			public QaT.ds.dA x(int row)
			{
				if (row >= this.rows.V())
				{
					return null;
				}
				return (QaT.ds.dA)this.rows.U(row);
			}

			public QYz Y(int row)
			{
				// Combines the row's number format and border into a style; null without a record
				// or when both are null.
				QaT.ds.dA info = null;
				if (row < this.rows.V())
				{
					info = (QaT.ds.dA)this.rows.U(row);
				}
				if (info == null || (info.B == null && info.bpv == null))
				{
					return null;
				}
				return new QYz(info.bpv, info.B);
			}

			public Qam Q(int row)
			{
				if (row >= this.rows.V())
				{
					return null;
				}
				QaT.ds.dA info = (QaT.ds.dA)this.rows.U(row);
				return (info == null) ? null : info.bpv;
			}

			public QYS A(int row)
			{
				if (row >= this.rows.V())
				{
					return null;
				}
				QaT.ds.dA info = (QaT.ds.dA)this.rows.U(row);
				return (info == null) ? null : info.B;
			}

			public double k(int column)
			{
				if (column >= this.columns.V())
				{
					return -1.0;
				}
				return (this.columns.U(column) == null) ? -1.0 : ((QaT.ds.dt)this.columns.U(column)).k;
			}

			public object b(int column)
			{
				if (column >= this.columnTypes.V())
				{
					return null;
				}
				return this.columnTypes.U(column);
			}

			public QaT.ds.dt S(int column)
			{
				if (column >= this.columns.V())
				{
					return null;
				}
				return (QaT.ds.dt)this.columns.U(column);
			}

			public Qam r(int column)
			{
				if (column >= this.columns.V())
				{
					return null;
				}
				QaT.ds.dt info = (QaT.ds.dt)this.columns.U(column);
				return (info == null) ? null : info.V;
			}

			public QYS n(int column)
			{
				if (column >= this.columns.V())
				{
					return null;
				}
				QaT.ds.dt info = (QaT.ds.dt)this.columns.U(column);
				return (info == null) ? null : info.g;
			}

			public void c(int row, int count, double height, bool custom, bool hidden)
			{
				// Creates a record for each missing row, then overwrites height and both flags on
				// all count rows, leaving the row styles as they were.
				Qaf.p(this.rows, row + count);
				for (int i = 0; i < count; i++)
				{
					QaT.ds.dA info = (QaT.ds.dA)this.rows.U(row + i);
					if (info == null)
					{
						info = new QaT.ds.dA();
						this.rows.p(info, row + i);
					}
					info.R = height;
					info.v = custom;
					info.a = hidden;
				}
			}

			public void A(int row, int count, object type)
			{
				// Every one of the count rows gets the same type object.
				Qaf.p(this.rowTypes, row + count);
				for (int i = 0; i < count; i++)
				{
					this.rowTypes.p(type, row + i);
				}
			}

			public void H(int row, QYz style)
			{
				// Replaces both the border and the number format of the row with those of style,
				// creating the record if needed.
				Qaf.p(this.rows, row);
				QaT.ds.dA info = (QaT.ds.dA)this.rows.U(row);
				if (info == null)
				{
					info = new QaT.ds.dA();
					this.rows.p(info, row);
				}
				info.B = style.e();
				info.bpv = style.b();
			}

			public void T(int row, Qam format)
			{
				Qaf.p(this.rows, row);
				QaT.ds.dA info = (QaT.ds.dA)this.rows.U(row);
				if (info == null)
				{
					info = new QaT.ds.dA();
					this.rows.p(info, row);
				}
				info.bpv = format;
			}

			public void Y(int row, QYS border)
			{
				Qaf.p(this.rows, row);
				QaT.ds.dA info = (QaT.ds.dA)this.rows.U(row);
				if (info == null)
				{
					info = new QaT.ds.dA();
					this.rows.p(info, row);
				}
				info.B = border;
			}

			public void I(int column, int count, double width, bool custom, bool hidden)
			{
				// Column counterpart of c: width, custom flag and hidden flag are overwritten,
				// styles kept.
				Qaf.p(this.columns, column + count);
				for (int i = 0; i < count; i++)
				{
					QaT.ds.dt info = (QaT.ds.dt)this.columns.U(column + i);
					if (info == null)
					{
						info = new QaT.ds.dt();
						this.columns.p(info, column + i);
					}
					info.J = custom;
					info.k = width;
					info.f = hidden;
				}
			}

			public void e(int column, int count, object type)
			{
				Qaf.p(this.columnTypes, column + count);
				for (int i = 0; i < count; i++)
				{
					this.columnTypes.p(type, column + i);
				}
			}

			public void l(int column, QYz style)
			{
				Qaf.p(this.columns, column);
				QaT.ds.dt info = (QaT.ds.dt)this.columns.U(column);
				if (info == null)
				{
					info = new QaT.ds.dt();
					this.columns.p(info, column);
				}
				info.g = style.e();
				info.V = style.b();
			}

			public void f(int column, Qam format)
			{
				Qaf.p(this.columns, column);
				QaT.ds.dt info = (QaT.ds.dt)this.columns.U(column);
				if (info == null)
				{
					info = new QaT.ds.dt();
					this.columns.p(info, column);
				}
				info.V = format;
			}

			public void e(int column, QYS border)
			{
				Qaf.p(this.columns, column);
				QaT.ds.dt info = (QaT.ds.dt)this.columns.U(column);
				if (info == null)
				{
					info = new QaT.ds.dt();
					this.columns.p(info, column);
				}
				info.g = border;
			}

			public void H(int rowCount)
			{
				// Trims row records and row types beyond rowCount through n, checking each list's
				// own length.
				if (this.rows.V() > rowCount)
				{
					this.n(rowCount, this.rows.V() - rowCount);
				}
				if (this.rowTypes.V() > rowCount)
				{
					this.n(rowCount, this.rowTypes.V() - rowCount);
				}
			}

			public void ew(int columnCount)
			{
				if (this.columns.V() > columnCount)
				{
					this.U(columnCount, this.columns.V() - columnCount);
				}
				if (this.columnTypes.V() > columnCount)
				{
					this.U(columnCount, this.columnTypes.V() - columnCount);
				}
			}

			public void S(int column, int count)
			{
				// Both column lists go through InsertEmpty; a list that ends at or before column
				// is skipped.
				this.InsertEmpty(this.columns, column, count);
				this.InsertEmpty(this.columnTypes, column, count);
			}

			public void W(int row, int count)
			{
				this.InsertEmpty(this.rows, row, count);
				this.InsertEmpty(this.rowTypes, row, count);
			}

			public void U(int column, int count)
			{
				this.RemoveEntries(this.columns, column, count);
				this.RemoveEntries(this.columnTypes, column, count);
			}

			public void n(int row, int count)
			{
				this.RemoveEntries(this.rows, row, count);
				this.RemoveEntries(this.rowTypes, row, count);
			}

			public void ee(int start)
			{
				this.position = start;
			}

			/// <summary>
			/// Returns the next non-null entry at or after the cursor in the list picked by kind: 0
			/// rows, 1 columns, 2 row types, 3 column types, any other kind false. The entry goes
			/// to item[0], its index to index[0], and the cursor moves past it. On [null, X, null,
			/// Y] from 0 the calls yield X at 1, Y at 3, then false.
			/// </summary>
			public bool G(int[] index, object[] item, int kind)
			{
				QBz list;
				if (kind == 1)
				{
					list = this.columns;
				}
				else if (kind == 0)
				{
					list = this.rows;
				}
				else if (kind == 3)
				{
					list = this.columnTypes;
				}
				else if (kind == 2)
				{
					list = this.rowTypes;
				}
				else
				{
					return false;
				}
				object found = null;
				while (this.position < list.V())
				{
					found = list.U(this.position);
					if (found != null)
					{
						break;
					}
					this.position++;
				}
				if (found != null)
				{
					item[0] = found;
					index[0] = this.position;
					this.position++;
				}
				return found != null;
			}

			private void InsertEmpty(QBz list, int start, int count)
			{
				if (start < list.V())
				{
					for (int i = 0; i < count; i++)
					{
						list.r(null, start);
					}
				}
			}

			private void RemoveEntries(QBz list, int start, int count)
			{
				// Calls list.z(start) up to count times and stops once start reaches the list's
				// length, so a count past the end of the list ends early.
				if (start < list.V())
				{
					for (int i = 0; i < count; i++)
					{
						if (start < list.V())
						{
							list.z(start);
						}
						else
						{
							break;
						}
					}
				}
			}

			/// <summary>
			/// Row record: R is the height, -1.0 until c() sets it; v and a take c()'s custom and
			/// hidden arguments; B and bpv hold the row border and number format.
			/// </summary>
			public sealed class dA
			{
				public double R = -1.0;

				public bool v = false;

				public bool a = false;

				public QYS B = null;

				public Qam bpv = null;
			}

			/// <summary>
			/// Column record: k is the width, -1.0 until I() sets it; J and f take I()'s custom and
			/// hidden arguments; g and V hold the column border and number format.
			/// </summary>
			public sealed class dt
			{
				public double k = -1.0;

				public bool J = false;

				public bool f = false;

				public QYS g = null;

				public Qam V = null;
			}
		}

		internal sealed class dG : Qae
		{
			private QaT sheet = null;

			/// <summary>
			/// Text of the current cell, either the v value or the joined t runs; cleared when a
			/// cell opens.
			/// </summary>
			private string cellValue = "";

			/// <summary>
			/// si of the current shared formula, or -1 for a formula that isn't shared.
			/// </summary>
			private int sharedFormulaIndex;

			private bool showGridLines = true;

			private Qad sharedStrings;

			private QxU styles;

			/// <summary>
			/// Maps a shared formula's si to the QHe registered for its first cell, so later cells
			/// with the same si and no text can reuse it.
			/// </summary>
			private System.Collections.Hashtable sharedFormulas = new System.Collections.Hashtable();

			/// <summary>
			/// Zero-based row of the current row element: its r attribute minus 1.
			/// </summary>
			public int bpx = 0;

			/// <summary>
			/// Column of the current cell, from Qaf.f applied to the cell's r attribute.
			/// </summary>
			public int bpy = 0;

			/// <summary>
			/// This field and the ones after it through verticalDpi hold pageSetup attributes
			/// captured when that element closes; l copies them and BuildPageSetup writes them.
			/// </summary>
			private string blackAndWhite;

			private string cellComments;

			private string copies;

			private string draft;

			private string errors;

			private string firstPageNumber;

			private string fitToHeight;

			private string fitToWidth;

			private string horizontalDpi;

			private string orientation;

			private string pageOrder;

			private string paperHeight;

			private string paperSize;

			private string paperWidth;

			private string scale;

			private string useFirstPageNumber;

			private string usePrinterDefaults;

			private string verticalDpi;

			/// <summary>
			/// Relationship id for the printer settings part, set through V by sC and written as
			/// the pageSetup r:id.
			/// </summary>
			private string printerSettingsRelId;

			/// <summary>
			/// StoredElement entries in document order: worksheet and a sheetData marker added when
			/// they open, the kept elements added when they close.
			/// </summary>
			private QBz elements = new QBz();

			/// <summary>
			/// 1 while inside an rPh element, so its t text is not added to the cell value.
			/// </summary>
			private int inPhonetic = 0;

			public dG(QaT owner)
			{
				this.sheet = owner;
				this.sharedStrings = this.sheet.G().Ig();
				this.styles = this.sheet.G().IV();
				this.e(this.sheet.G().II());
			}

			protected internal override void c(string uri, string localName, string qualifiedName, bool isEmpty)
			{
				if (localName.Equals("c"))
				{
					// A new cell starts with empty text; its column comes from its own r attribute
					// while the row stays that of the enclosing row element.
					this.cellValue = "";
					this.bpy = Qaf.f(this.p("r"));
				}
				else if (localName.Equals("pane"))
				{
					if (this.p("state").Equals("frozen") || this.p("state").Equals("frozenSplit"))
					{
						// Only frozen panes are kept; an empty ySplit or xSplit counts as 0 and
						// the split is stored as a one-cell range, so ySplit 1 with no xSplit
						// freezes at row 1, column 0.
						int row = this.p("ySplit").Equals("") ? 0 : int.Parse(this.p("ySplit"));
						int column = this.p("xSplit").Equals("") ? 0 : int.Parse(this.p("xSplit"));
						this.sheet.frozenPane = new QYd(row, column, row, column);
					}
				}
				else if (localName.Equals("col"))
				{
					// min and max are 1-based and inclusive: min 2, max 4 covers indices 1 to 3, a
					// count of 3. A style, if given, is applied to each column; the width is
					// recorded only for custom or hidden columns, takes the sheet default when
					// absent, and is skipped if Qaf.n can't parse it.
					string styleIndex = this.p("style");
					string width = this.p("width");
					if (width.Equals(""))
					{
						width = this.sheet.defaultColumnWidth.ToString();
					}
					bool customWidth = this.p("customWidth").Equals("1");
					bool hidden = this.p("hidden").Equals("1");
					int max = int.Parse(this.p("max"));
					int min = int.Parse(this.p("min"));
					if (!styleIndex.Equals(""))
					{
						QYz style = this.styles.XX(int.Parse(styleIndex));
						for (int i = min - 1; i < max; i++)
						{
							this.sheet.r(i, style);
						}
					}
					if (customWidth || hidden)
					{
						double[] parsed = new double[1];
						if (Qaf.n(width, parsed))
						{
							this.sheet.o(min - 1, max - min + 1, parsed[0], customWidth, hidden);
						}
					}
				}
				else if (localName.Equals("row"))
				{
					// r is 1-based. Height is recorded only for customHeight or hidden rows,
					// falling back to the default when ht is absent, and the row style only when
					// customFormat is 1 and s is present.
					this.bpx = int.Parse(this.p("r")) - 1;
					string height = this.p("ht");
					if (height.Equals(""))
					{
						height = this.sheet.defaultRowHeight.ToString();
					}
					string styleIndex = this.p("s");
					bool hidden = this.p("hidden").Equals("1");
					bool customHeight = this.p("customHeight").Equals("1");
					string customFormat = this.p("customFormat");
					if (customHeight || hidden)
					{
						double[] parsed = new double[1];
						if (Qaf.n(height, parsed))
						{
							this.sheet.d(this.bpx, 1, parsed[0], customHeight, hidden);
						}
					}
					if (customFormat.Equals("1") && !styleIndex.Equals(""))
					{
						QYz style = this.styles.XX(int.Parse(styleIndex));
						this.sheet.Y(this.bpx, style);
					}
				}
				else if (localName.Equals("sheetFormatPr"))
				{
					this.r();
					// Parsable defaults replace the sheet's; absent or unparsable ones leave the
					// previous values.
					string rowHeight = this.p("defaultRowHeight");
					if (!rowHeight.Equals(""))
					{
						double[] parsed = new double[1];
						if (Qaf.n(rowHeight, parsed))
						{
							this.sheet.defaultRowHeight = parsed[0];
						}
					}
					string columnWidth = this.p("defaultColWidth");
					if (!columnWidth.Equals(""))
					{
						double[] parsed = new double[1];
						if (Qaf.n(columnWidth, parsed))
						{
							this.sheet.defaultColumnWidth = parsed[0];
						}
					}
				}
				else if (localName.Equals("mergeCell"))
				{
					QYd range = new QYd(0, 0);
					QYd.A(this.p("ref"), range);
					// range.W is set from the extents: spanning every row and column gives 3,
					// every column 2, every row 1, and otherwise W is left unchanged. These values
					// steer x and T.
					if (range.s == 0 && range.v == 16383 && range.y == 1048575 && range.b == 0)
					{
						range.W = 3;
					}
					else if (range.s == 0 && range.v == 16383)
					{
						range.W = 2;
					}
					else if (range.y == 1048575 && range.b == 0)
					{
						range.W = 1;
					}
					this.sheet.mergedRanges.J(range);
				}
				else if (localName.Equals("f"))
				{
					string formulaType = this.p("t");
					string sharedIndex = this.p("si");
					// -1 unless t is shared and si is non-empty.
					this.sharedFormulaIndex = -1;
					if (formulaType.Equals("shared") && sharedIndex.Length > 0)
					{
						this.sharedFormulaIndex = int.Parse(sharedIndex);
					}
				}
				else if (localName.Equals("sheetView"))
				{
					// Only an explicit showGridLines of 0 turns gridlines off; nothing in parsing
					// turns them back on.
					if (this.p("showGridLines").Equals("0"))
					{
						this.showGridLines = false;
					}
				}
				else if (localName.Equals("worksheet"))
				{
					// worksheet is stored with the text M() gives when it opens, and sheetData
					// with empty text because H always regenerates it.
					this.elements.Add(new QaT.dG.StoredElement(localName, this.M()));
				}
				else if (localName.Equals("sheetData"))
				{
					this.elements.Add(new QaT.dG.StoredElement(localName, ""));
				}
				else if (localName.Equals("rPh"))
				{
					this.inPhonetic = 1;
				}
				else if (localName.Equals("autoFilter") || localName.Equals("cellWatches") || localName.Equals("colBreaks") || localName.Equals("cols") || localName.Equals("conditionalFormatting") || localName.Equals("controls") || localName.Equals("customProperties") || localName.Equals("customSheetViews") || localName.Equals("dataConsolidate") || localName.Equals("dataValidations") || localName.Equals("drawing") || localName.Equals("drawingHF") || localName.Equals("headerFooter") || localName.Equals("hyperlinks") || localName.Equals("ignoredErrors") || localName.Equals("legacyDrawing") || localName.Equals("legacyDrawingHF") || localName.Equals("mergeCells") || localName.Equals("oleObjects") || localName.Equals("pageMargins") || localName.Equals("pageSetup") || localName.Equals("phoneticPr") || localName.Equals("picture") || localName.Equals("printOptions") || localName.Equals("protectedRanges") || localName.Equals("rowBreaks") || localName.Equals("scenarios") || localName.Equals("sheetCalcPr") || localName.Equals("sheetPr") || localName.Equals("sheetProtection") || localName.Equals("sheetViews") || localName.Equals("sortState") || localName.Equals("tableParts") || localName.Equals("webPublishItems"))
				{
					// These elements are kept verbatim: r() is called when they open, and the
					// close handler stores them under the same names, plus dimension, as
					// StoredElement text.
					this.r();
				}
			}

			protected internal override void I(string uri, string localName, string qualifiedName, bool isEmpty)
			{
				if (localName.Equals("v"))
				{
					this.cellValue = base.n();
				}
				else if (localName.Equals("f"))
				{
					// Formula text goes through Qaf.fV and is recorded when non-empty. For shared
					// formulas, a cell with text registers its QHe under si, and a later cell with
					// the same si and no text reuses it through formulas.i. A follower whose si
					// has no registered entry gets nothing, and exceptions while registering are
					// dropped.
					string formula = Qaf.fV(base.n());
					if (formula.Length > 0)
					{
						this.sheet.formulas.M(this.sheet.sheetIndex, this.bpx, this.bpy, formula);
					}
					if (this.sharedFormulaIndex > -1)
					{
						if (formula.Length > 0)
						{
							try
							{
								QHe shared = this.sheet.formulas.M(this.sheet.sheetIndex, this.bpx, this.bpy);
								QSk.W(this.sharedFormulas, this.sharedFormulaIndex, shared);
							}
							catch (System.Exception)
							{
							}
						}
						else
						{
							QHe shared = (QHe)QSk.C(this.sharedFormulas, this.sharedFormulaIndex);
							if (shared != null)
							{
								this.sheet.formulas.i(this.sheet.sheetIndex, this.bpx, this.bpy, shared);
							}
						}
					}
				}
				else if (localName.Equals("c"))
				{
					// Closes a cell. Type 0 text is parsed as an integer and replaced by
					// sharedStrings.V of it, while other types pass through Qaf.fV. D runs before
					// W so the value is coerced with the cell's own type; an empty value leaves
					// only the type entry, and the style is applied last through Q.
					this.inPhonetic = 0;
					string reference = this.A("r");
					string styleIndex = this.A("s");
					string typeName = this.A("t");
					if (!reference.Equals(""))
					{
						int type = Qaf.k(typeName);
						if (type == 0)
						{
							this.cellValue = this.sharedStrings.V(int.Parse(this.cellValue));
						}
						this.sheet.D(this.bpx, this.bpy, type);
						if (!this.cellValue.Equals(""))
						{
							if (type != 0)
							{
								this.cellValue = Qaf.fV(this.cellValue);
							}
							this.sheet.W(this.bpx, this.bpy, this.cellValue);
						}
						if (!styleIndex.Equals(""))
						{
							QYz style = this.styles.XX(int.Parse(styleIndex));
							this.sheet.Q(this.bpx, this.bpy, style);
						}
					}
				}
				else if (localName.Equals("rPh"))
				{
					this.inPhonetic = 0;
				}
				else if (localName.Equals("t") && this.inPhonetic != 1)
				{
					// Text runs are appended, so a cell with several t elements gets their joined
					// text; runs inside rPh are skipped.
					this.cellValue += base.n();
				}
				else if (localName.Equals("autoFilter") || localName.Equals("dimension") || localName.Equals("cellWatches") || localName.Equals("colBreaks") || localName.Equals("cols") || localName.Equals("conditionalFormatting") || localName.Equals("controls") || localName.Equals("customProperties") || localName.Equals("customSheetViews") || localName.Equals("dataConsolidate") || localName.Equals("dataValidations") || localName.Equals("drawing") || localName.Equals("drawingHF") || localName.Equals("headerFooter") || localName.Equals("hyperlinks") || localName.Equals("ignoredErrors") || localName.Equals("legacyDrawing") || localName.Equals("legacyDrawingHF") || localName.Equals("mergeCells") || localName.Equals("oleObjects") || localName.Equals("pageMargins") || localName.Equals("pageSetup") || localName.Equals("phoneticPr") || localName.Equals("picture") || localName.Equals("printOptions") || localName.Equals("protectedRanges") || localName.Equals("rowBreaks") || localName.Equals("scenarios") || localName.Equals("sheetCalcPr") || localName.Equals("sheetFormatPr") || localName.Equals("sheetPr") || localName.Equals("sheetProtection") || localName.Equals("sheetViews") || localName.Equals("sortState") || localName.Equals("tableParts") || localName.Equals("webPublishItems"))
				{
					// The element is kept as StoredElement text; for pageSetup its attributes are
					// also captured so BuildPageSetup can write them with the r:id assigned by sC.
					this.elements.Add(new QaT.dG.StoredElement(localName, this.M()));
					if (localName.Equals("pageSetup"))
					{
						this.blackAndWhite = this.A("blackAndWhite");
						this.cellComments = this.A("cellComments");
						this.copies = this.A("copies");
						this.draft = this.A("draft");
						this.errors = this.A("errors");
						this.firstPageNumber = this.A("firstPageNumber");
						this.fitToHeight = this.A("fitToHeight");
						this.fitToWidth = this.A("fitToWidth");
						this.horizontalDpi = this.A("horizontalDpi");
						this.orientation = this.A("orientation");
						this.pageOrder = this.A("pageOrder");
						this.paperHeight = this.A("paperHeight");
						this.paperSize = this.A("paperSize");
						this.paperWidth = this.A("paperWidth");
						this.scale = this.A("scale");
						this.useFirstPageNumber = this.A("useFirstPageNumber");
						this.usePrinterDefaults = this.A("usePrinterDefaults");
						this.verticalDpi = this.A("verticalDpi");
					}
				}
			}

			public void H(ier writer, bool preserveLayout)
			{
				// Writes the worksheet XML. sheetData is built first because building it also
				// yields the dimension reference. With preserveLayout and stored elements the
				// stored order is replayed, swapping in fresh sheetData, dimension and mergeCells;
				// otherwise the elements are written in a fixed order from the stored pieces that
				// exist. Both paths end with the closing worksheet tag.
				string[] dimension = new string[1];
				dimension[0] = "";
				string sheetData = this.BuildSheetData(dimension);
				string dimensionXml = "  <dimension ref=\"" + dimension[0] + "\" />";
				string mergeCells = this.BuildMergeCells();
				writer.Lu("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\r\n");
				if (preserveLayout && this.elements.V() > 0)
				{
					for (int i = 0; i < this.elements.V(); i++)
					{
						QaT.dG.StoredElement element = (QaT.dG.StoredElement)this.elements.U(i);
						string name = element.Name();
						if (name.Equals("sheetData"))
						{
							writer.Lu(sheetData);
						}
						else if (name.Equals("dimension"))
						{
							writer.Lu(dimensionXml);
						}
						else if (name.Equals("mergeCells"))
						{
							writer.Lu(mergeCells);
						}
						else
						{
							writer.Lu(element.Xml());
						}
					}
				}
				else
				{
					writer.Lu("<worksheet xmlns=\"http://schemas.openxmlformats.org/spreadsheetml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">");
					writer.Lu(this.FindElement("sheetPr"));
					writer.Lu(dimensionXml);
					this.WriteSheetViews(writer);
					this.WriteSheetFormat(writer);
					writer.Lu(this.BuildColumns());
					writer.Lu(sheetData);
					writer.Lu(this.FindElement("sheetProtection"));
					writer.Lu(mergeCells);
					writer.Lu(this.FindElement("printOptions"));
					string pageMargins = this.FindElement("pageMargins");
					// Missing pageMargins are replaced with fixed margins.
					if (QSU.rJ(pageMargins))
					{
						writer.Lu("  <pageMargins left=\"0.7\" right=\"0.7\" top=\"0.75\" bottom=\"0.75\" header=\"0.3\" footer=\"0.3\" />");
					}
					else
					{
						writer.Lu(pageMargins);
					}
					writer.Lu(this.BuildPageSetup());
					writer.Lu(this.FindElement("headerFooter"));
					// legacyDrawing uses the id sC stored, and is written only when the sheet has
					// comments.
					if (this.sheet.tt() > 0)
					{
						writer.Lu(Qaf.Q("<legacyDrawing r:id=\"{0}\"/>", this.sheet.D()));
					}
				}
				writer.Lu("</worksheet>");
			}

			public void l(QaT.dG target)
			{
				// Copies the gridline flag and pageSetup attributes and appends this handler's
				// stored elements to target's list.
				target.showGridLines = this.showGridLines;
				target.blackAndWhite = this.blackAndWhite;
				target.cellComments = this.cellComments;
				target.copies = this.copies;
				target.draft = this.draft;
				target.errors = this.errors;
				target.firstPageNumber = this.firstPageNumber;
				target.fitToHeight = this.fitToHeight;
				target.fitToWidth = this.fitToWidth;
				target.horizontalDpi = this.horizontalDpi;
				target.orientation = this.orientation;
				target.pageOrder = this.pageOrder;
				target.paperHeight = this.paperHeight;
				target.paperSize = this.paperSize;
				target.paperWidth = this.paperWidth;
				target.scale = this.scale;
				target.useFirstPageNumber = this.useFirstPageNumber;
				target.usePrinterDefaults = this.usePrinterDefaults;
				target.verticalDpi = this.verticalDpi;
				for (int i = 0; i < this.elements.V(); i++)
				{
					target.elements.Add(this.elements.U(i));
				}
			}

			public void V(string relationId)
			{
				this.printerSettingsRelId = relationId;
			}

			private string BuildSheetData(string[] dimension)
			{
				// Walks cellTypes entries in the order cellTypes.p yields them after
				// cellTypes.M(). A row element opens whenever the row index changes, closing the
				// previous one, with style, height and hidden attributes from the layout. Every
				// entry widens the bounds reported through dimension, even when no cell element is
				// written for it.
				ier xml = new ier();
				xml.Lu("  <sheetData>");
				object[] typeItem = new object[1];
				int[] rowIndex = new int[1];
				int[] columnIndex = new int[1];
				int currentRow = -1;
				int minRow = 2147483647;
				int maxRow = -1;
				int minColumn = 2147483647;
				int maxColumn = -1;
				QBz columnNames = new QBz();
				QaP formulas = this.sheet.formulas;
				this.sheet.cellTypes.M();
				string rowNumber = null;
				while (this.sheet.cellTypes.p(rowIndex, columnIndex, typeItem))
				{
					// Column names for all f() columns come from Qaf.b once, on the first entry.
					if (columnNames.V() == 0)
					{
						for (int i = 0; i < this.sheet.f(); i++)
						{
							columnNames.e(i, Qaf.b(i));
						}
					}
					if (rowIndex[0] != currentRow)
					{
						rowNumber = string.Concat(rowIndex[0] + 1);
						if (currentRow >= 0)
						{
							xml.Lu("</row>");
						}
						xml.Lu("<row r=\"").Lu(rowNumber).Lu("\"");
						QYz rowStyle = this.sheet.layout.Y(rowIndex[0]);
						double height = this.sheet.layout.e(rowIndex[0]);
						bool hidden = false;
						QaT.ds.dA rowInfo = this.sheet.layout.x(rowIndex[0]);
						if (rowInfo != null)
						{
							height = rowInfo.R;
							hidden = rowInfo.a;
						}
						if (rowStyle != null)
						{
							xml.Lu(Qaf.Q(" s=\"{0}\"  customFormat=\"1\"", this.styles.XB(rowStyle)));
						}
						if (height + 1.0 != 0.0)
						{
							xml.Lu(Qaf.Q(" ht=\"{0}\"  customHeight=\"1\"", height));
						}
						if (hidden)
						{
							xml.Lu(" hidden=\"1\"");
						}
						xml.Lu(">");
						currentRow = rowIndex[0];
					}
					string value = (string)this.sheet.cellValues.T(rowIndex[0], columnIndex[0]);
					QYz style;
					// A cell with no value carries only its own style; a cell with a value gets
					// the resolved number format and border, including row, column and workbook
					// fallbacks.
					if (QSU.rJ(value))
					{
						style = this.sheet.H(rowIndex[0], columnIndex[0]);
					}
					else
					{
						style = new QYz(this.sheet.ResolveNumberFormat(rowIndex[0], columnIndex[0]), this.sheet.ResolveBorder(rowIndex[0], columnIndex[0]));
					}
					string formula = formulas.A(this.sheet.sheetIndex, rowIndex[0], columnIndex[0]);
					// A cell is written only if it has a value, a style or a formula; a cell with
					// a style alone becomes an empty element.
					if (value != null || style != null || formula != null)
					{
						xml.Lu("").Lu(columnNames.U(columnIndex[0])).Lu(rowNumber).Lu("\"");
						if (style != null)
						{
							int styleIndex = this.styles.XB(style);
							// Style index 0 is not written.
							if (styleIndex > 0)
							{
								xml.Lu(" s=\"").Lu(styleIndex).Lu("\"");
							}
						}
						if (value != null || formula != null)
						{
							// Type 1 writes no t attribute; a formula without a value is followed
							// by an empty v.
							int type = (int)typeItem[0];
							if (type != 1)
							{
								xml.Lu(" t=\"").Lu(Qaf.i(type)).Lu("\">");
							}
							else
							{
								xml.Lu(">");
							}
							if (formula != null)
							{
								xml.Lu(" <f>").Lu(Qaf.ff(formula)).Lu("</f>");
								if (value == null)
								{
									xml.Lu("<v/>");
								}
							}
							if (value != null)
							{
								string stored;
								// Type 0 values are written as the index sharedStrings.U gives for
								// the text, type 5 values as an inline string, and other types as
								// the stored text through Qaf.ff.
								if (type == 0)
								{
									stored = string.Concat(this.sharedStrings.U(value));
								}
								else
								{
									stored = value;
								}
								if (type != 5)
								{
									xml.Lu("<v>").Lu(Qaf.ff(stored)).Lu("</v>");
								}
								else
								{
									xml.Lu("<is><t>").Lu(Qaf.ff(value)).Lu("</t></is>");
								}
							}
							xml.Lu("</c>");
						}
						else
						{
							xml.Lu("/>");
						}
					}
					if (rowIndex[0] < minRow)
					{
						minRow = rowIndex[0];
					}
					if (rowIndex[0] > maxRow)
					{
						maxRow = rowIndex[0];
					}
					if (columnIndex[0] < minColumn)
					{
						minColumn = columnIndex[0];
					}
					if (columnIndex[0] > maxColumn)
					{
						maxColumn = columnIndex[0];
					}
				}
				if (currentRow >= 0)
				{
					xml.Lu("</row>");
				}
				// With no entries the dimension is A1; otherwise the bounds go to Qaf.C, so
				// entries at (0, 0) and (4, 2) give Qaf.C(0, 0, 4, 2).
				if (maxRow < 0 || maxColumn < 0)
				{
					dimension[0] = "A1";
				}
				else
				{
					dimension[0] = Qaf.C(minRow, minColumn, maxRow, maxColumn);
				}
				xml.Lu("  </sheetData>");
				return xml.O();
			}

			private string BuildColumns()
			{
				// Merges consecutive column records with identical attributes into one col element
				// with 1-based min and max. Columns 0 and 1 alike and column 2 different give min
				// 1 max 2, written when column 2 arrives, then min 3 max 3 written after the loop.
				// A set width adds customWidth, an unset one uses the sheet default, and the
				// result is empty when no column has a record.
				ier xml = new ier();
				string attributes = "";
				int start = 0;
				string previous = "";
				int[] index = new int[1];
				QaT.ds.dt[] column = new QaT.ds.dt[1];
				QaT.ds layout = this.sheet.layout;
				layout.ee(0);
				while (layout.G(index, column, 1))
				{
					QYz style = null;
					if (column[0].g != null || column[0].V != null)
					{
						style = new QYz(column[0].V, column[0].g);
					}
					string widthAttribute = "";
					string styleAttribute = "";
					string hiddenAttribute = "";
					string customAttribute = "";
					if (style != null)
					{
						int styleIndex = this.styles.XB(style);
						if (styleIndex != 0)
						{
							styleAttribute = " style=\"" + styleIndex + "\"";
						}
					}
					double width = column[0].k;
					if (width + 1.0 == 0.0)
					{
						width = this.sheet.defaultColumnWidth;
					}
					else
					{
						customAttribute = " customWidth=\"1\" ";
					}
					if (column[0].f)
					{
						hiddenAttribute = " hidden=\"1\"";
					}
					widthAttribute = " width=\"" + width + "\"";
					attributes = string.Concat(new string[]
					{
						widthAttribute,
						styleAttribute,
						hiddenAttribute,
						customAttribute
					});
					if (!(attributes.Equals(previous) || previous.Equals("")))
					{
						xml.Lu(Qaf.H("<col min=\"{0}\" max=\"{1}\"" + previous + " />", start, index[0]));
						start = index[0] + 1;
						previous = attributes;
					}
					else if (!attributes.Equals(previous))
					{
						start = index[0] + 1;
						previous = attributes;
					}
				}
				if (!previous.Equals(""))
				{
					xml.Lu(Qaf.H("<col min=\"{0}\" max=\"{1}\"" + previous + " />", start, index[0] + 1));
				}
				if (!xml.O().Equals(""))
				{
					return "<cols>" + xml.O() + "</cols>";
				}
				return "";
			}

			private string BuildMergeCells()
			{
				// Empty when there are no merged ranges, so no mergeCells element appears.
				ier xml = new ier();
				int count = this.sheet.mergedRanges.M();
				if (count > 0)
				{
					xml.Lu("<mergeCells count=\"" + count + "\">");
					for (int i = 0; i < count; i++)
					{
						xml.Lu("<mergeCell ref=\"" + this.sheet.mergedRanges.b(i).f() + "\" />");
					}
					xml.Lu("</mergeCells>");
				}
				return xml.O();
			}

			private string BuildPageSetup()
			{
				// Written only when a pageSetup element was read; attributes come from the
				// captured fields in a fixed order, with r:id taken from sC rather than from the
				// element read.
				ier xml = new ier();
				string stored = this.FindElement("pageSetup");
				if (stored.Length > 0)
				{
					xml.Lu("<pageSetup");
					if (!QSU.rJ(this.blackAndWhite))
					{
						xml.Lu(Qaf.Q(" blackAndWhite=\"{0}\"", this.blackAndWhite));
					}
					if (!QSU.rJ(this.cellComments))
					{
						xml.Lu(Qaf.Q(" cellComments=\"{0}\"", this.cellComments));
					}
					if (!QSU.rJ(this.copies))
					{
						xml.Lu(Qaf.Q(" copies=\"{0}\"", this.copies));
					}
					if (!QSU.rJ(this.draft))
					{
						xml.Lu(Qaf.Q(" draft=\"{0}\"", this.draft));
					}
					if (!QSU.rJ(this.errors))
					{
						xml.Lu(Qaf.Q(" errors=\"{0}\"", this.errors));
					}
					if (!QSU.rJ(this.firstPageNumber))
					{
						xml.Lu(Qaf.Q(" firstPageNumber=\"{0}\"", this.firstPageNumber));
					}
					if (!QSU.rJ(this.fitToHeight))
					{
						xml.Lu(Qaf.Q(" fitToHeight=\"{0}\"", this.fitToHeight));
					}
					if (!QSU.rJ(this.fitToWidth))
					{
						xml.Lu(Qaf.Q(" fitToWidth=\"{0}\"", this.fitToWidth));
					}
					if (!QSU.rJ(this.horizontalDpi))
					{
						xml.Lu(Qaf.Q(" horizontalDpi=\"{0}\"", this.horizontalDpi));
					}
					if (!QSU.rJ(this.printerSettingsRelId))
					{
						xml.Lu(Qaf.Q(" r:id=\"{0}\"", this.printerSettingsRelId));
					}
					if (!QSU.rJ(this.orientation))
					{
						xml.Lu(Qaf.Q(" orientation=\"{0}\"", this.orientation));
					}
					if (!QSU.rJ(this.pageOrder))
					{
						xml.Lu(Qaf.Q(" pageOrder=\"{0}\"", this.pageOrder));
					}
					if (!QSU.rJ(this.paperHeight))
					{
						xml.Lu(Qaf.Q(" paperHeight=\"{0}\"", this.paperHeight));
					}
					if (!QSU.rJ(this.paperSize))
					{
						xml.Lu(Qaf.Q(" paperSize=\"{0}\"", this.paperSize));
					}
					if (!QSU.rJ(this.paperWidth))
					{
						xml.Lu(Qaf.Q(" paperWidth=\"{0}\"", this.paperWidth));
					}
					if (!QSU.rJ(this.scale))
					{
						xml.Lu(Qaf.Q(" scale=\"{0}\"", this.scale));
					}
					if (!QSU.rJ(this.useFirstPageNumber))
					{
						xml.Lu(Qaf.Q(" useFirstPageNumber=\"{0}\"", this.useFirstPageNumber));
					}
					if (!QSU.rJ(this.usePrinterDefaults))
					{
						xml.Lu(Qaf.Q(" usePrinterDefaults=\"{0}\"", this.usePrinterDefaults));
					}
					if (!QSU.rJ(this.verticalDpi))
					{
						xml.Lu(Qaf.Q(" verticalDpi=\"{0}\"", this.verticalDpi));
					}
					xml.Lu("/>");
				}
				return xml.O();
			}

			private void WriteSheetViews(ier writer)
			{
				// Writes one sheetView; a pane is written only when frozenPane.V() is false, with
				// xSplit and ySplit present only when positive and topLeftCell from
				// frozenPane.f().
				writer.Lu("  <sheetViews>");
				writer.Lu("<sheetView");
				if (!this.showGridLines)
				{
					writer.Lu(" showGridLines=\"0\"");
				}
				writer.Lu(" workbookViewId=\"0\">");
				string xSplit = "";
				string ySplit = "";
				if (this.sheet.frozenPane.s > 0)
				{
					xSplit = Qaf.Q(" xSplit=\"{0}\"", this.sheet.frozenPane.s);
				}
				if (this.sheet.frozenPane.b > 0)
				{
					ySplit = Qaf.Q(" ySplit=\"{0}\"", this.sheet.frozenPane.b);
				}
				if (!this.sheet.frozenPane.V())
				{
					string pane = Qaf.Q(string.Concat(new string[]
					{
						"<pane ",
						xSplit,
						ySplit,
						" topLeftCell=\"{0}\" state=\"frozen\"",
						"/>"
					}), this.sheet.frozenPane.f());
					writer.Lu(pane);
				}
				writer.Lu("</sheetView>");
				writer.Lu("  </sheetViews>");
			}

			private void WriteSheetFormat(ier writer)
			{
				// Writes the current defaults, which may have come from a parsed sheetFormatPr.
				writer.Lu("  <sheetFormatPr ");
				writer.Lu(" defaultColWidth=\"" + this.sheet.defaultColumnWidth + "\"");
				writer.Lu(" defaultRowHeight=\"" + this.sheet.defaultRowHeight + "\"");
				writer.Lu("/>");
			}

			private string FindElement(string name)
			{
				// Returns the text of the first stored element with that name, or an empty string.
				for (int i = 0; i < this.elements.V(); i++)
				{
					QaT.dG.StoredElement element = (QaT.dG.StoredElement)this.elements.U(i);
					if (element.Name().Equals(name))
					{
						return element.Xml();
					}
				}
				return "";
			}

			/// <summary>
			/// Element name paired with the text stored for it.
			/// </summary>
			private sealed class StoredElement
			{
				private string name;

				private string xml;

				public StoredElement(string name, string xml)
				{
					this.name = name;
					this.xml = xml;
				}

				public string Xml()
				{
					return this.xml;
				}

				public string Name()
				{
					return this.name;
				}
			}
		}
	}
}
