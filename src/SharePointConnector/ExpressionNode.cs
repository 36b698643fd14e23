using System;

namespace SharePointConnector
{
	/// <summary>
	/// Base formula tree node; subclasses that do not override evaluation, formula text or Clone
	/// throw NotSupportedException.
	/// </summary>
	class ExpressionNode : System.ICloneable
	{
		protected internal SheetEngine Context;

		protected internal ExpressionNode(SheetEngine context)
			: base()
		{
			Context = context;
		}

		virtual public object Evaluate(int row, int column, int sheet)
		{
			return this.EvaluateWith(row, column, sheet, new CalcFlags());
		}

		protected internal virtual object EvaluateWith(int row, int column, int sheet, CalcFlags context)
		{
			throw new System.NotSupportedException();
		}
		
		virtual public System.String ToFormula(int row, int column, int sheet)
		{
			throw new System.NotSupportedException();
		}
	
		/// <summary>
		/// Returns this node by default, so leaves with no references are shared rather than
		/// copied.
		/// </summary>
		virtual public ExpressionNode WithOffset(int row, int column, int sheet)
		{
			return this;
		}
		
		virtual public void Track(SheetEngine.Cell cell)
		{
		}
		
		virtual public void Untrack(SheetEngine.Cell cell)
		{
		}
		
		virtual public object Clone()
		{
			throw new System.NotSupportedException();
		}
		
		virtual public void Reset()
		{
		}
		
		/// <summary> Sentinel value indicating that the parser could not parse a string.
		/// </summary>
		public static ExpressionNode NullRef = new ExpressionNode(null);
		
		/// <summary> Sentinel value indicating that the parser has not yet set a variable reference.
		/// </summary>
		public static ExpressionNode PendingRef = new ExpressionNode(null);
		
		/// <summary>
		/// Compared by reference only; the sentinels are never evaluated.
		/// </summary>
		public static ExpressionNode UnresolvedRef = new ExpressionNode(null);
		
		public static System.Object Sentinel = new System.Object();
	}
}
