/*
 * Evaluates a two-operand operator over a left and a right subtree, and passes formula text,
 * cell-offset shifting, dependency tracking, cloning and reset down to both children. Evaluation
 * sets the calc flags from the operator and evaluates both sides. The pair then goes to op.Invoke
 * unless a side produced an ErrorValue.
 */
using System;

namespace SharePointConnector
{
	class BinaryNode : ExpressionNode
	{
		private ExpressionNode left;
		private ExpressionNode right;
		private FunctionToken op;

		virtual public ExpressionNode GetLeft()
		{
			return left;
		}
		virtual public ExpressionNode GetRight()
		{
			return right;
		}
		
		/// <summary>
		/// A missing child does not throw: it records a NullArgument FormulaException as the
		/// context's pending error and evaluates to ErrorValue.Empty.
		/// </summary>
		protected internal override object EvaluateWith(int row, int column, int sheet, CalcFlags flags)
		{
			if (left == null || right == null)
			{
				Context.SetPendingError(new FormulaException(ErrorKind.NullArgument, "Argument is null."));
				return ErrorValue.Empty;
			}
			
			// The flags are set before the children run, so the child evaluations start from this
			// operator's settings.
			flags.SetEnabled(op.IsOperand());
			flags.SetDirty(op.HasArguments());
			
			object v1 = left.EvaluateWith(row, column, sheet, flags);
			object v2 = right.EvaluateWith(row, column, sheet, flags);
			
			// Both sides are evaluated before either is checked; when both fail, the left error is
			// the one returned.
			if (v1 is ErrorValue)
				return v1;
			if (v2 is ErrorValue)
				return v2;
			
			return op.Invoke(new object[]{v1, v2}, Context.isInitialized);
		}
		
		/// <summary>
		/// Writes left, symbol and right with no parentheses, so grouping survives only through
		/// ParenthesesNode; for example, (1+2) as a BinaryNode times 3 is written 1+2*3.
		/// </summary>
		public override System.String ToFormula(int row, int column, int sheet)
		{
			TextBuffer strbuf = new TextBuffer();
			strbuf.Append(left.ToFormula(row, column, sheet));
			strbuf.Append(op.GetSymbol());
			strbuf.Append(right.ToFormula(row, column, sheet));
			return strbuf.ToString();
		}
		
		/// <summary>
		/// Replaces this node's own children with the shifted ones before building the copy, so
		/// this node and the returned one share the same shifted children.
		/// </summary>
		public override ExpressionNode WithOffset(int row, int column, int sheet)
		{
			if (left != null)
				left = left.WithOffset(row, column, sheet);
			if (right != null)
				right = right.WithOffset(row, column, sheet);
			return new BinaryNode(op, left, right, Context);
		}
		
		public override void Track(SheetEngine.Cell cell)
		{
			if (left != null)
				left.Track(cell);
			if (right != null)
				right.Track(cell);
		}
		
		public override void Untrack(SheetEngine.Cell cell)
		{
			if (left != null)
				left.Untrack(cell);
			if (right != null)
				right.Untrack(cell);
		}
        

        public override object Clone()
		{
			return new BinaryNode(op, (ExpressionNode) left.Clone(), (ExpressionNode) right.Clone(), Context);
		}
        
        
        public override void Reset()
		{
			if (left != null)
				left.Reset();
			if (right != null)
				right.Reset();
		}
		public BinaryNode(FunctionToken op, ExpressionNode left, ExpressionNode right, SheetEngine context) : base(context)
		{
			this.left = left;
			this.right = right;
			this.op = op;
			Context = context;
		}
        
	}
}
