/*
 * Applies a one-operand operator to a single subtree. Evaluation sets the calc flags from the
 * operator and evaluates the operand. An ErrorValue is returned unchanged, and any other value is
 * passed to op.Apply with Context.isInitialized.
 */
using System;

namespace SharePointConnector
{
	sealed class UnaryNode : ExpressionNode
	{
		private ExpressionNode operand;
		private OperatorToken op;
		
		public UnaryNode(OperatorToken op, ExpressionNode operand, SheetEngine context)
			: base(context)
		{
			this.operand = operand;
			this.op = op;
			Context = context;
		}
		
		protected internal override object EvaluateWith(int row, int column, int sheet, CalcFlags flags)
		{
			flags.SetEnabled(op.IsOperand());
			flags.SetDirty(op.HasArguments());

			object[] _operand = new object[1];
			
			_operand[0] = operand.EvaluateWith(row, column, sheet, flags);
			if (_operand[0] is ErrorValue)
				return _operand[0];
			
			return op.Apply(_operand, Context.isInitialized);
		}
		
		public override System.String ToFormula(int row, int column, int sheet)
		{
			TextBuffer strbuf = new TextBuffer();
			// PercentOperator is written after the operand, as in 50%, and unary plus or minus
			// before it, as in -A1; any other operator writes an empty string.
			if (op is PercentOperator)
			{
				strbuf.Append(operand.ToFormula(row, column, sheet));
				strbuf.Append(op.GetSymbol());
			}
			else if (op is UnaryPlusOperator || op is UnaryMinusOperator)
			{
				strbuf.Append(op.GetSymbol());
				strbuf.Append(operand.ToFormula(row, column, sheet));
			}
			return strbuf.ToString();
		}
		
		public override ExpressionNode WithOffset(int row, int column, int sheet)
		{
			// The operand field is replaced by the shifted operand, so this node and the returned
			// one share it.
			if (operand != null)
				operand = operand.WithOffset(row, column, sheet);
			return new UnaryNode(op, operand, Context);
		}
		
		public override void Track(SheetEngine.Cell cell)
		{
			if (operand != null)
				operand.Track(cell);
		}
		
		public override void Untrack(SheetEngine.Cell cell)
		{
			if (operand != null)
				operand.Untrack(cell);
		}
        

        public override object Clone()
		{
			// Clone copies the operand subtree and shares the operator.
			return new UnaryNode(op, (ExpressionNode) operand.Clone(), Context);
		}
        
        
        public override void Reset()
		{
			if (operand != null)
				operand.Reset();
		}
	}
}
