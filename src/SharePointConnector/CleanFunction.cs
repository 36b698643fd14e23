/*
 * Implements CLEAN: the single argument is turned into display text, and control characters are
 * stripped from it, while an error argument is passed through unchanged.
 */
namespace SharePointConnector
{
	internal sealed class CleanFunction : FunctionBase
	{
		public CleanFunction()
		{
		}

		public override object Evaluate(object[] args, bool strict)
		{
			if (args[0] is ErrorValue)
			{
				return args[0];
			}
			string text = FormulaHelpers.ToDisplayString(args[0]);
			if (text.Length <= 0)
			{
				return text;
			}
			int num = 0;
			int length = text.Length;
			// The buffer is sized to the input length because removing characters can only shorten
			// the result.
			TextBuffer buffer = new TextBuffer(text.Length);
			for (int i = num; i < length; i++)
			{
				char chr = text[i];
				// Drops every character below space. All others, including non-ASCII, are kept.
				if (chr >= ' ')
				{
					buffer.Append(chr);
				}
			}
			return buffer.ToString();
		}

		public override int MaxArgs()
		{
			return 1;
		}

		public override string GetSymbol()
		{
			return "CLEAN";
		}

		public override int MinArgs()
		{
			return 1;
		}
	}
}
