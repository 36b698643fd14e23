/*
 * Constant boolean leaf whose evaluation ignores position and flags and returns Value; ToFormula
 * uses bool.ToString, which writes "True" or "False".
 */
using System;

namespace SharePointConnector
{
	sealed class BooleanNode : ExpressionNode
	{
        public bool Value;
		internal BooleanNode(bool value, SheetEngine context) : base(context)
		{
			Value = value;
			Context = context;
		}
		
		protected internal override object EvaluateWith(int row, int column, int sheet, CalcFlags flags)
		{
			return Value;
		}
		
		public override System.String ToFormula(int row, int column, int sheet)
		{
			return Value.ToString();
		}
        

        public override object Clone()
		{
			return new BooleanNode(Value, Context);
		}
		
	}
}
