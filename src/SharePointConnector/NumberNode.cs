/*
 * Constant numeric leaf whose evaluation ignores position and flags and returns the stored double.
 * A clone copies the value, so changing Number on one node does not affect the other.
 */
using System;

namespace SharePointConnector
{
	/// <summary>
	/// Constant numeric leaf; ToFormula uses Number.ToString with the invariant culture.
	/// </summary>
	sealed class NumberNode : ExpressionNode
	{
		public double Number;
		public NumberNode(double value, SheetEngine context) : base(context)
		{
			Number = value;
			Context = context;
		}
		
		protected internal override object EvaluateWith(int row, int column, int sheet, CalcFlags flags)
		{
			return Number;
		}
		
		public override System.String ToFormula(int row, int column, int sheet)
		{
			return Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
        

        public override object Clone()
		{
			return new NumberNode(Number, Context);
		}
	}
}
