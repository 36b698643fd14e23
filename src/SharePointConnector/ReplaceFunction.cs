/*
 * Implements REPLACE: the text and the new text are read as display strings, the one-based start
 * and the count are converted to integers, and the result is built from the prefix before the
 * start, the new text, and the rest after the replaced span. Errors in the text or new-text
 * arguments are returned before either number is converted.
 */
using System;

namespace SharePointConnector
{
	internal sealed class ReplaceFunction : FunctionBase
	{
		public ReplaceFunction()
		{
		}

		/// <summary>
		/// The one-based start past the end appends the new text, and a count past the end removes
		/// the rest. Example: REPLACE("abcdef",2,3,"X") gives "aXef".
		/// </summary>
		public override object Evaluate(object[] args, bool strict)
		{
			if (args[0] is ErrorValue)
			{
				return args[0];
			}
			if (args[3] is ErrorValue)
			{
				return args[3];
			}
			string text = FormulaHelpers.ToDisplayString(args[0]);
			string str = FormulaHelpers.ToDisplayString(args[3]);
			int[] num = new int[] { 0 };
			if (!FormulaHelpers.TryConvertToInt(args[1], num, strict))
			{
				return ErrorValue.InvalidValue;
			}
			int start = num[0] - 1;
			if (!FormulaHelpers.TryConvertToInt(args[2], num, strict))
			{
				return ErrorValue.InvalidValue;
			}
			int count = num[0];
			if (start < 0 || count < 0)
			{
				return ErrorValue.InvalidValue;
			}
			start = Math.Min(start, text.Length);
			TextBuffer buffer = new TextBuffer();
			buffer.Append(StringHelper.Substring(text, 0, start));
			buffer.Append(str);
			// The suffix begins count characters after the clamped start. Example: for "abcdef"
			// with zero-based start 1 and count 3, the suffix starts at index 4 and gives "ef".
			start = Math.Min(start + count, text.Length);
			buffer.Append(StringHelper.Substring(text, start));
			return buffer.ToString();
		}

		public override int MaxArgs()
		{
			return 4;
		}

		public override string GetSymbol()
		{
			return "REPLACE";
		}

		public override int MinArgs()
		{
			return 4;
		}
	}
}
