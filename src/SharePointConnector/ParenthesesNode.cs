/*
 * Wraps one subtree so that explicit grouping survives formula output. Evaluation and tracking
 * pass straight through, and ToFormula puts parentheses around the inner text, so an inner 1+2 is
 * written (1+2).
 */
using System;

namespace SharePointConnector
{
	sealed class ParenthesesNode : ExpressionNode
	{
		private ExpressionNode inner;
		
		public ParenthesesNode(ExpressionNode inner, SheetEngine context)
			: base(context)
		{
			
			this.inner = inner;
			Context = context;
		}
		
		/// <summary>
		/// The flags pass through unchanged, because parentheses set no operator flags.
		/// </summary>
		protected internal override object EvaluateWith(int row, int column, int sheet, CalcFlags context)
		{
			return inner.EvaluateWith(row, column, sheet, context);
		}
		
		public override System.String ToFormula(int row, int column, int sheet)
		{
			TextBuffer strbuf = new TextBuffer();
			strbuf.Append("(");
			strbuf.Append(inner.ToFormula(row, column, sheet));
			strbuf.Append(")");
			return strbuf.ToString();
		}
		
		public override ExpressionNode WithOffset(int row, int column, int sheet)
		{
			// The new node wraps the offset inner
			// node.
			ExpressionNode shifted = inner;
			// Unlike BinaryNode and UnaryNode, the inner field is not reassigned, so this node
			// keeps its unshifted subtree.
			if (inner != null)
				shifted = inner.WithOffset(row, column, sheet);
			
			return new ParenthesesNode(shifted, Context);
		}
		
		public override void Track(SheetEngine.Cell cell)
		{
			if (inner != null)
				inner.Track(cell);
		}
		
		public override void Untrack(SheetEngine.Cell cell)
		{
			if (inner != null)
				inner.Untrack(cell);
		}
        

        public override object Clone()
		{
			return new ParenthesesNode((ExpressionNode) inner.Clone(), Context);
		}
        
        
        public override void Reset()
		{
			if (inner != null)
				inner.Reset();
		}
	}
}
