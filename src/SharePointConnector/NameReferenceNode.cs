/*
 * Stands for a defined name whose target node is resolved lazily. A PendingRef target is parsed on
 * first use from the stored sheet name and address through Context.EvaluateFormula, and the result
 * is then cached. Evaluation, tracking and reset go through the resolved node, while ToFormula
 * writes the name itself. WithOffset and Clone return this same instance.
 */
using System;

namespace SharePointConnector
{
	sealed class NameReferenceNode : ExpressionNode
	{
        public NameReferenceNode(string text, ExpressionNode target, SheetEngine context) : base(context)
		{
			name = text;
			this.target = target;
			sheetName = null;
			address = null;
			Context = context;
		}
		
        public NameReferenceNode(string text, ExpressionNode target, SheetEngine context, string sheet, string address)
            : base ( context )
		{
			name = text;
			this.target = target;
			sheetName = sheet;
			this.address = address;
			Context = context;
		}

		protected internal override object EvaluateWith(int row, int column, int sheet, CalcFlags context)
		{
			// A null target evaluates to null rather than to an error value.
			if (target == null)
				return null;
			return ResolveTarget().EvaluateWith(row, column, sheet, context);
		}
		
		public override string ToFormula(int row, int column, int sheet)
		{
			return name;
		}
		
		public String GetText()
		{
			return name;
		}
		
		public ExpressionNode Resolve()
		{
			return ResolveTarget();
		}
		
		public void SetTarget(ExpressionNode node)
		{
			target = node;
		}
		
		public String GetAddress()
		{
			return address;
		}
		public String GetSheet()
		{
			return sheetName;
		}

		public override ExpressionNode WithOffset(int row, int column, int sheet)
		{
			return this;
		}
		
		public override void Track(SheetEngine.Cell cell)
		{
			if (target != null)
				ResolveTarget().Track(cell);
		}
		
		public override void Untrack(SheetEngine.Cell cell)
		{
			if (target != null)
				ResolveTarget().Untrack(cell);
		}
        

        public override object Clone()
		{
			return this;
		}
        
        
        public override void Reset()
		{
			if (target != null)
				ResolveTarget().Reset();
		}
		
		private ExpressionNode ResolveTarget()
		{
			if (target == ExpressionNode.PendingRef)
			{
				// showFormulas is turned off while the definition is parsed, and it is put back on
				// both the success path and the failure path.
				bool prevRel = Context.showFormulas;
				Context.showFormulas = false;
				
				try{

					// The address is read as an integer, with 0 as the fallback.
					ExpressionNode fr = Context.EvaluateFormula(sheetName, SpreadsheetHelpers.ParseIntOrDefault(address, 0));
					Context.showFormulas = prevRel;
				
					// A NullRef result throws FormulaException 508, which the handler below
					// catches, so it is reported the same way as a parse error.
					if (fr != ExpressionNode.NullRef)
					{
						// A range that a name points to takes its relative flag from
						// Context.isSuspended.
						if (fr is RangeNode)
							((RangeNode) fr).SetRelative(Context.isSuspended);
						
						target = fr;
					}
					else
						throw new FormulaException(508, "Unable to parse the reference or formula defined by {" + name + "}.");
				
				}
				catch (FormulaException e)
				{
					Context.showFormulas = prevRel;
                    Context.messenger.GetContext().W(e.GetErrorCode(), e.GetMessage());
                    // Caching NullRef means a failed name is reported once and is not parsed
                    // again.
                    target = ExpressionNode.NullRef;
				}
			}
			return target;
		}
		
		private string name;
		private string sheetName;
		private ExpressionNode target;
		private string address;
	}
}
