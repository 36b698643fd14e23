/*
 * Holds a fixed string in a formula tree: evaluation returns the stored string whatever the
 * position or flags, and ToFormula prints it back as a quoted literal.
 */
namespace SharePointConnector
{
	internal sealed class TextLiteral : ExpressionNode
	{
		private string text;

		public TextLiteral(string value, SheetEngine engine) : base(engine)
		{
			this.text = value;
			this.Context = engine;
		}

		protected internal override object EvaluateWith(int row, int column, int sheet, CalcFlags flags)
		{
			return this.text;
		}

		public override string ToFormula(int row, int column, int sheet)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.Append("\"");
			// Embedded quotes are doubled: a"b prints as "a""b".
			buffer.Append(this.text.Replace("\"", "\"\""));
			buffer.Append("\"");
			return buffer.ToString();
		}

		public override object Clone()
		{
			// Strings are immutable, so the clone can share the same text.
			return new TextLiteral(this.text, this.Context);
		}
	}
}
