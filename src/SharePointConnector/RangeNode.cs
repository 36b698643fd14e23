/*
 * Represents a range between two endpoint nodes, built as a BinaryNode with
 * FunctionToken.BuiltinOne as its operator. Evaluate turns endpoints, which are cell references or
 * names resolving to them, into a CellRange on one sheet with ordered rows and columns, and
 * EvaluateWith wraps it in a CellGrid. WithOffset rebuilds the endpoints for a new position and
 * uses the context's last change when only one end becomes a reference error. The relative flag
 * feeds ShiftReference for the second end.
 */
using System;

namespace SharePointConnector
{
	sealed class RangeNode : BinaryNode
	{
		private bool relative;
		
		public RangeNode(ExpressionNode A, ExpressionNode B, SheetEngine C) : base(FunctionToken.BuiltinOne, A, B, C)
		{
			this.relative = false;
		}
		
		public RangeNode(ExpressionNode A, ExpressionNode B, SheetEngine C, bool D) : base(FunctionToken.BuiltinOne, A, B, C)
		{
			relative = D;
		}
		
		protected internal override object EvaluateWith(int row, int column, int sheet, CalcFlags flags)
		{
			CellRange R = this.Evaluate(row, column, sheet);
			// A range that Evaluate cannot build gives ErrorValue.InvalidValue.
			if (R == CellRange.Empty)
				return ErrorValue.InvalidValue;
			// A range covering the cell being evaluated is a circular reference unless the flags
			// are dirty, which an enclosing operator or function call sets from HasArguments.
			if (R.Contains(sheet, row, column) && !flags.IsDirty())
				return ErrorValue.CircularReference;
			
			return new CellGrid(R, Context);
		}
		
		public CellRange Evaluate(int row, int column, int sheet)
		{
			CellReference y1 = null;
			CellReference y2 = null;
			
            // Any other pair of endpoints, such as a name that resolves to a range, leaves y1 or
            // y2 null and the result Empty.
            if ( GetLeft() is CellReference && GetRight() is CellReference )
            {
			    y1 = ( CellReference ) GetLeft();
			    y2 = ( CellReference ) GetRight();
            }
            else if ( GetLeft() is CellReference && GetRight() is NameReferenceNode )
            {
                if ( ( ( NameReferenceNode ) GetRight() ).Resolve() is CellReference )
                {
                    y1 = ( CellReference ) GetLeft();
                    y2 = ( CellReference ) ( ( NameReferenceNode ) GetRight() ).Resolve();
                }
            }
            else if ( GetLeft() is NameReferenceNode && GetRight() is CellReference )
            {
                if ( ( ( NameReferenceNode ) GetLeft() ).Resolve() is CellReference )
                {
                    y1 = ( CellReference ) ( ( NameReferenceNode ) GetLeft() ).Resolve();
                    y2 = ( CellReference ) GetRight();
                }
            }
            else if ( GetLeft() is NameReferenceNode && GetRight() is NameReferenceNode )
            {
                if ( ( ( NameReferenceNode ) GetLeft() ).Resolve() is CellReference && ( ( NameReferenceNode ) GetRight() ).Resolve() is CellReference )
                {
                    y1 = ( CellReference ) ( ( NameReferenceNode ) GetLeft() ).Resolve();
                    y2 = ( CellReference ) ( ( NameReferenceNode ) GetRight() ).Resolve();
                }
            }
			
			if (y1 == null || y2 == null)
				return CellRange.Empty;
			
			int lo_sheet = - 1;
			int hi_sheet = - 1;
			int lo_row = - 1;
			int hi_row = - 1;
			
			int t1 = y1.GetSheetIndex();
			// A sheet index of -1 means the sheet being evaluated. Only the left endpoint's sheet
			// is used, and a right endpoint on a different explicit sheet gives Empty.
			if (t1 == - 1)
				t1 = sheet;
			
			int t2 = y2.GetSheetIndex();
			if (t1 != - 1 && t2 != - 1 && t1 != t2)
				return CellRange.Empty;
			
			if (AttributeMatcher.IsNullOrEmpty(Context.host.GetSheetNameById(t1)))
				return CellRange.Empty;
			
			// lo_sheet and hi_sheet receive row values and lo_row and hi_row receive column
			// values, each being the endpoint's effective weight at the current row or column.
			lo_sheet = y1.GetRowRange().GetEffectiveWeight(row);
			lo_row = y1.GetColumnRange().GetEffectiveWeight(column);
			hi_sheet = y2.GetRowRange().GetEffectiveWeight(row);
			hi_row = y2.GetColumnRange().GetEffectiveWeight(column);
			
			int rows_this_sheet = Context.host.GetMaxRowCount(t1);
            int cols_this_sheet = Context.host.GetMaxColumnCount(t1);
			// When both endpoints give -1 for rows, the range runs from 0 to the host's maximum
			// row count for the sheet; columns are handled the same way.
			if (lo_sheet == - 1 && hi_sheet == - 1)
			{
				lo_sheet = 0;
				hi_sheet = rows_this_sheet;
			}
			
			if (lo_row == - 1 && hi_row == - 1)
			{
				lo_row = 0;
				hi_row = cols_this_sheet;
			}
			
			// The ends are ordered low to high, so rows 5 and 1 become 1 to 5; columns are ordered
			// the same way.
			if (lo_sheet > hi_sheet)
			{
				int t = lo_sheet;
				lo_sheet = hi_sheet;
				hi_sheet = t;
			}
			if (lo_row > hi_row)
			{
				int t = lo_row;
				lo_row = hi_row;
				hi_row = t;
			}
			
			if (SpreadsheetHelpers.IsInRange(rows_this_sheet, cols_this_sheet, lo_sheet, lo_row)
			    && SpreadsheetHelpers.IsInRange(rows_this_sheet, cols_this_sheet, hi_sheet, hi_row))
			{
				// create new reference
				return new CellRange(t1, lo_sheet, lo_row, hi_sheet, hi_row);
			}
			
			return CellRange.Empty;
		}
		
		public void SetRelative(bool value)
		{
			relative = value;
		}
		
		public override System.String ToFormula(int row, int column, int sheet)
		{
			// Only a pair of direct cell references is written as start:end; ranges through names
			// fall back to BinaryNode's left, symbol, right text.
			if (GetLeft() is CellReference && GetRight() is CellReference)
			{
				CellReference y1 = (CellReference) GetLeft();
				CellReference y2 = (CellReference) GetRight();
				
				// PickBetter chooses which endpoint's row item starts the range, and the other
				// item ends it. Columns are chosen separately, so the start can combine one
				// endpoint's row with the other endpoint's column.
				PriorityItem rowStart = PriorityItem.PickBetter(y1.GetRowRange(), y2.GetRowRange(), row, Context.showFormulas);
				PriorityItem rowEnd = (rowStart == y1.GetRowRange()?y2.GetRowRange():y1.GetRowRange());
				
				PriorityItem colStart = PriorityItem.PickBetter(y1.GetColumnRange(), y2.GetColumnRange(), column, Context.showFormulas);
				PriorityItem colEnd = (colStart == y1.GetColumnRange()?y2.GetColumnRange():y1.GetColumnRange());
				
				TextBuffer strbuf = new TextBuffer();
				strbuf.Append(CellReference.BuildReferenceText(rowStart, colStart, row, column, y1.GetSheetIndex(), sheet, Context));
				strbuf.Append(":");
				// The end reference gets sheet index -1, so a sheet prefix can appear only before
				// the start.
				strbuf.Append(CellReference.BuildReferenceText(rowEnd, colEnd, row, column, - 1, sheet, Context));
				
				return strbuf.ToString();
			}
			return base.ToFormula(row, column, sheet);
		}
		
		/// <summary>
		/// Returns the left endpoint's sheet, looking through a name to a cell reference or to the
		/// left end of a named range; -1 falls back to the given sheet.
		/// </summary>
		public int ResolveSheet(int sheet)
		{
			int currentSheet = - 1;
			if (GetLeft() is CellReference)
			{
				currentSheet = ((CellReference) GetLeft()).GetSheetIndex();
			}
			else if (GetLeft() is NameReferenceNode)
			{
				ExpressionNode an = ((NameReferenceNode) GetLeft()).Resolve();
				if (an is CellReference)
				{
					currentSheet = ((CellReference) an).GetSheetIndex();
				}
				else if (an is RangeNode)
				{
					ExpressionNode an2 = ((RangeNode) an).GetLeft();
					if (an2 is CellReference)
					{
						currentSheet = ((CellReference) an2).GetSheetIndex();
					}
				}
			}
			
			if (currentSheet == - 1)
				currentSheet = sheet;
			
			return currentSheet;
		}

		public override ExpressionNode WithOffset(int row, int column, int sheet)
		{
			// The last change is read first; its StartColumn and EndLine drive the adjustment when
			// one shifted end becomes a reference error.
			SourceSpan editType_ = Context.GetLastChange();
			CellReference first = null;
			CellReference second = null;
			bool prevA1 = Context.showFormulas;
			
			if (GetLeft() is CellReference)
				first = (CellReference) GetLeft();
			else if (GetLeft() is NameReferenceNode)
			{
				ExpressionNode op = ((NameReferenceNode) GetLeft()).Resolve();
				if (op is CellReference)
					first = (CellReference) op;
			}
			
			if (GetRight() is CellReference)
				second = (CellReference) GetRight();
			else if (GetRight() is NameReferenceNode)
			{
				ExpressionNode op = ((NameReferenceNode) GetRight()).Resolve();
				if (op is CellReference)
					second = (CellReference) op;
			}
			
			if (first != null && second != null)
			{
				PriorityItem row1 = first.GetRowRange();
				PriorityItem col1 = first.GetColumnRange();
				PriorityItem row2 = second.GetRowRange();
				PriorityItem col2 = second.GetColumnRange();
				
				// Row items are swapped when needed so that row1 is the one PickBetter prefers,
				// and columns are handled the same way. Both new endpoints are placed on the sheet
				// from ResolveSheet.
				PriorityItem rel = PriorityItem.PickBetter(row1, row2, row, prevA1);
				
				int refsheet = ResolveSheet(sheet);
				if (row1 != rel)
				{
					PriorityItem t = row1;
					row1 = row2;
					row2 = t;
				}
				rel = PriorityItem.PickBetter(col1, col2, column, prevA1);
				
				if (col1 != rel)
				{
					PriorityItem t = col1;
					col1 = col2;
					col2 = t;
				}
				
				first = new CellReference(row1, col1, refsheet, Context);
				second = new CellReference(row2, col2, refsheet, Context);
				
				ExpressionNode x1 = first.WithOffset(row, column, sheet);
				ExpressionNode x2 = second.ShiftReference(row, column, sheet, relative);
				
				bool xx1IsRefError = IsRefError(x1);
				bool xx2IsRefError = IsRefError(x2);
				// When both ends become reference errors, the first end's error node replaces the
				// whole range.
				if (xx1IsRefError && xx2IsRefError)
				{
					return x1;
				}
				else if (xx1IsRefError)
				{
					// StartColumn 1 adjusts the column item and 4 the row item. An item with a
					// bonus gets a weight relative to the current position: EndLine 7 at column 2
					// sets 5, and without a bonus it sets 7.
					if (editType_.StartColumn() == 1)
					{
						if (col1.HasBonus())
							col1.SetWeight(editType_.EndLine() - column);
						else
							col1.SetWeight(editType_.EndLine());
					}
					else if (editType_.StartColumn() == 4)
					{
						if (row1.HasBonus())
							row1.SetWeight(editType_.EndLine() - row);
						else
							row1.SetWeight(editType_.EndLine());
					}
				}
				else if (xx2IsRefError)
				{
					// The second end is set one below EndLine: EndLine 7 at column 2 gives 4 with
					// a bonus and 6 without.
					if (editType_.StartColumn() == 1)
					{
						if (col2.HasBonus())
							col2.SetWeight(editType_.EndLine() - 1 - column);
						else
							col2.SetWeight(editType_.EndLine() - 1);
					}
					else if (editType_.StartColumn() == 4)
					{
						if (row2.HasBonus())
							row2.SetWeight(editType_.EndLine() - 1 - row);
						else
							row2.SetWeight(editType_.EndLine() - 1);
					}
				}
			}

            // The returned node is built from GetLeft and GetRight, not from first and second.
            return new RangeNode(GetLeft(), GetRight(), Context, relative);
		}
		
		private bool IsRefError(ExpressionNode an)
		{
			return (an is ErrorNode && ((ErrorNode) an).GetError() == ErrorValue.InvalidReference);
		}
		
		/// <summary>
		/// Unlike BinaryNode, this registers the whole evaluated range with Context.cellIndex for
		/// the cell instead of forwarding to the endpoints; an Empty range registers nothing.
		/// </summary>
		public override void Track(SheetEngine.Cell cell)
		{
			ResolveSheet(cell.sheetIndex);
			CellRange v = this.Evaluate(cell.column, cell.row, cell.sheetIndex);
			if (v == CellRange.Empty)
				return ;
			
			Context.cellIndex.Add(cell, v);
		}
		
		public override object Clone()
		{
            return new RangeNode((ExpressionNode)GetLeft().Clone(), (ExpressionNode)GetRight().Clone(), Context, relative);
		}
		
		public override void Reset()
		{
			if (GetLeft() != null)
				GetLeft().Reset();
			if (GetRight() != null)
				GetRight().Reset();
		}
	}
}
