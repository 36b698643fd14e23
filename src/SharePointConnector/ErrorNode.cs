/*
 * Leaf holding a fixed ErrorValue. Evaluation returns it unchanged, which lets parent nodes pass
 * it up, and ToFormula writes the error's text. Clones share the same ErrorValue object.
 */
using System;

namespace SharePointConnector
{
	sealed class ErrorNode : ExpressionNode
	{
		public ErrorNode(ErrorValue value, SheetEngine context) : base(context)
		{
			error = value;
			Context = context;
		}
		
		protected internal override object EvaluateWith(int row, int column, int sheet, CalcFlags flags)
		{
			return error;
		}
		
		public override System.String ToFormula(int row, int column, int sheet)
		{
			return error.GetText();
		}
		
		public ErrorValue GetError()
		{
			return error;
		}
        

        public override object Clone()
		{
			return new ErrorNode(error, Context);
		}
		
		ErrorValue error;
	}
}
