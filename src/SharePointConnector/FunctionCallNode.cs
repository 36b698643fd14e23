/*
 * Calls a FunctionBase over an array of argument subtrees. Evaluation sets the calc flags from the
 * function and evaluates the arguments left to right. It stops at the first ErrorValue unless the
 * function returns a reference. The values then go to op.Evaluate when the function accepts
 * arrays, and to op.EvaluateInContext with the row and column otherwise. Offsetting, tracking and
 * reset walk every non-null argument.
 */
using System;

namespace SharePointConnector
{
	sealed class FunctionCallNode : ExpressionNode
	{
		public bool IsVolatile()
		{
			return op != null && op.IsVolatile();
		}
		
		private FunctionBase op;
		private ExpressionNode[] operands = new ExpressionNode[0];
		
		public FunctionCallNode(FunctionBase op, ExpressionNode[] operands, SheetEngine context) : base(context)
		{
			this.op = op;
			this.operands = operands;
			Context = context;
		}
		
		protected internal override object EvaluateWith(int row, int column, int sheet, CalcFlags flags)
		{
			flags.SetEnabled(op.IsOperand());
			flags.SetDirty(op.HasArguments());
			
			object[] vals = new object[operands.Length];
			for (int i = 0; i < operands.Length; i++)
			{
				// An omitted argument is the UnresolvedRef placeholder, which is never evaluated: it
				// gives #N/A unless the function takes it as it is, as INDEX does.
				if (operands[i] == ExpressionNode.UnresolvedRef && !op.IsRangeArgument(i))
					return ErrorValue.NotAvailable;
				
				vals[i] = operands[i] == ExpressionNode.UnresolvedRef ? operands[i] : operands[i].EvaluateWith(row, column, sheet, flags); // use default context
				
				// A function that returns a reference gets error arguments passed to it, instead
				// of the call ending here.
				if (vals[i] is ErrorValue && !op.ReturnsReference())
					return vals[i];
			}
			
			if (op.AcceptsArrays())
				return op.Evaluate(vals, Context.isInitialized);
			
			return op.EvaluateInContext(vals, row, column);
		}
		
		/// <summary>
		/// Writes the symbol and the comma-joined arguments, so symbol SUM with arguments A1 and 2
		/// gives SUM(A1,2), and no arguments give SUM().
		/// </summary>
		public override System.String ToFormula(int row, int column, int sheet)
		{
			TextBuffer strbuf = new TextBuffer();
			
			strbuf.Append(op.GetSymbol());
			
			strbuf.Append("(");
			for (int i = 0; i < operands.Length; i++)
			{
				if (i > 0)
					strbuf.Append(",");
				strbuf.Append(operands[i].ToFormula(row, column, sheet));
			}

			strbuf.Append(")");
			
			return strbuf.ToString();
		}
		
		/// <summary>
		/// The argument array is updated in place and shared with the returned node, so this node
		/// also ends up holding the shifted arguments.
		/// </summary>
		public override ExpressionNode WithOffset(int row, int column, int sheet)
		{
			if (operands == null || operands.Length == 0)
				return this;
			
			for (int i = 0; i < operands.Length; i++)
			{
				if (operands[i] != null)
					operands[i]=operands[i].WithOffset(row, column, sheet);
			}
			return new FunctionCallNode(op, operands, Context);
		}
		
		public override void Track(SheetEngine.Cell cell)
		{
			if (operands == null || operands.Length == 0)
				return ;
			
			for (int i = 0; i < operands.Length; i++)
				if (operands[i] != null)
					operands[i].Track(cell);
		}
		
		public override void Untrack(SheetEngine.Cell cell)
		{
			if (operands == null || operands.Length == 0)
				return;
			
			for (int i = 0; i < operands.Length; i++)
				if (operands[i] != null)
					operands[i].Untrack(cell);
		}
        

        public override object Clone()
		{
			// we don't really need to clone the operator, as it's immutable
			// (in contrast to the operands, which are mutable!)
            ExpressionNode[] ops = new ExpressionNode[operands.Length];
			// Each argument is cloned into a new array, so the copy can be shifted without
			// touching this node.
			for (int i = 0; i < operands.Length; i++)
			{
				ops[i] = (ExpressionNode) operands[i].Clone();
			}
			return new FunctionCallNode(op, ops, Context);
		}
        
        
        public override void Reset()
		{
			if (operands == null || operands.Length == 0)
				return ;
			
			for (int i = 0; i < operands.Length; i++)
				if (operands[i] != null)
					operands[i].Reset();
		}
	}
}
