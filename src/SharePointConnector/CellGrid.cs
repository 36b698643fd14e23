using System;
using System.Collections;

namespace SharePointConnector
{
	/// <summary>
	/// Extracts values from cell ranges or from given 2D array data.
	/// </summary>
	internal class CellGrid
	{
		private CellRange range;

		private object[][] data;

		private SheetEngine engine;
		
		/// <summary>
		/// Constructs an extractor out of a given range.
		/// </summary>
		/// <param name="range">The cell range.</param>
		/// <param name="engine">The sheet engine that holds the cells.</param>
		public CellGrid(CellRange range, SheetEngine engine)
		{
			this.range = range;
			this.engine = engine;
		}

		/// <summary>
		/// Returns the sheet engine.
		/// </summary>
		/// <returns>The sheet engine.</returns>
		public SheetEngine GetSheet()
		{
			return this.engine;
		}

		/// <summary>
		/// Constructs an extractor out of given data.
		/// </summary>
		/// <param name="data">The rows of values.</param>
		public CellGrid(object[][] data)
		{
			this.data = data;
		}

		/// <summary>
		/// Convert to 1-d array.
		/// </summary>
		/// <param name="skipNull">Boolean specifying if null cell values are left out.</param>
		/// <returns>The values of all cells, row by row.</returns>
		public object[] ToValueArray(bool skipNull)
		{
			ArrayList retList = new ArrayList();
			// Data is used only when it has at least one row. An empty data array falls through to
			// the range loop, which needs both range and engine to be set, and the data
			// constructor sets neither.
			if (this.data != null && this.data.Length != 0)
			{
				// Rows are concatenated as they are, so skipNull has no effect here and null
				// values in the data are kept. Rows of different lengths are not padded.
				foreach (object[] rr in this.data)
				{
					retList.AddRange(rr);
				}
			}
			else
			{
				// Bounds are inclusive and values are read row by row, left to right across each
				// row. For example, rows 1..2 and columns 1..3 give six reads in the order (1,1),
				// (1,2), (1,3), (2,1) and so on.
				for (int r = this.range.FirstRow(); r <= this.range.LastRow(); r++)
				{
					for (int c = this.range.FirstColumn(); c <= this.range.LastColumn(); c++)
					{
						// Formula cells give their computed value
						SheetEngine.Cell cell = this.engine.GetCell(this.range.SheetIndex(), r, c, false);
						if (cell != null && cell.HasFormula())
						{
							object value = cell.GetValue();
							// A formula cell whose value is ExpressionNode.Sentinel is always left
							// out, whatever skipNull says. A formula cell whose value is null is
							// kept.
							if (value != ExpressionNode.Sentinel)
								retList.Add(value);
						} else {
							// Other cells are read from the host
							Object formula = this.engine.host.GetCellValue(this.range.SheetIndex(), r, c);
							// Only the non-formula path honours skipNull.
							if (formula != null || !skipNull)
								retList.Add(formula);
						}
					}
				}
			}
			object[] ret = new object[retList.Count];
			for (int i = 0; i < retList.Count; i++)
			{
				ret[i] = retList[i];
			}
			return ret;
		}

		/// <summary> 
		/// Rows of the data or of the range.
		/// </summary>
		/// <returns>An integer representing the # rows.</returns>
		public int GetRowCount()
		{
			if (this.range != null)
			{
				// The range takes precedence over data. Both ends are counted, so rows 2..5 give
				// 4.
				return this.range.LastRow() - this.range.FirstRow() + 1;
			}
			if (this.data != null)
			{
				return this.data.Length;
			}
			return 0;
		}
		
		/// <summary>
		/// Columns of the data or of the range.
		/// </summary>
		/// <returns>An integer representing the # columns.</returns>
		public int GetColumnCount()
		{
			if (this.range != null)
			{
				// Both ends are counted, so columns 1..3 give 3.
				return this.range.LastColumn() - this.range.FirstColumn() + 1;
			}
			else {
				if (this.data != null && this.data.Length != 0)
				{
					// Only the first row's length is used. Later rows in the data may be longer or
					// shorter.
					return this.data[0].Length;
				}
			}
			return 0;
		}

		/// <summary>
		/// Checks whether the extractor was built from data.
		/// </summary>
		/// <returns>Whether data is set.</returns>
		public bool HasValues()
		{
			// This is true for an empty data array too, even though ToValueArray then reads from
			// the range.
			return this.data != null;
		}

		/// <summary>
		/// Getter.
		/// </summary>
		/// <returns>The range.</returns>
		internal CellRange GetRange()
		{
			return this.range;
		}
	}
}
