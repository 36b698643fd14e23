/*
 * Implements SUBSTITUTE: with three arguments every occurrence of the old text is replaced, and
 * with a fourth only the chosen one-based occurrence is. Matches are found with IndexOf, and each
 * search starts after the end of the previous match, so matches never overlap.
 */
using System;

namespace SharePointConnector
{
	internal sealed class SubstituteFunction : FunctionBase
	{
		public SubstituteFunction()
		{
		}

		public override object Evaluate(object[] args, bool strict)
		{
			int occurrence;
			if (args[0] is ErrorValue)
			{
				return args[0];
			}
			string text = FormulaHelpers.ToDisplayString(args[0]);
			string oldText = FormulaHelpers.ToDisplayString(args[1]);
			string newText = FormulaHelpers.ToDisplayString(args[2]);
			// Without an occurrence every match is replaced, and an empty old text leaves the text
			// unchanged.
			if (args.Length <= 3)
			{
				if (oldText.Length == 0)
				{
					return text;
				}
				return text.Replace(oldText, newText);
			}
			int[] numArray = new int[] { 0 };
			if (!FormulaHelpers.TryConvertToInt(args[3], numArray, strict))
			{
				return ErrorValue.InvalidValue;
			}
			occurrence = numArray[0];
			if (occurrence < 1)
			{
				return ErrorValue.InvalidValue;
			}
			int num = 0;
			// Walks to the n-th match. Fewer matches return the text unchanged, e.g.
			// SUBSTITUTE("a-b-c","-","+",2) gives "a-b+c".
			for (int i = 1; i <= occurrence; i++)
			{
				int index = text.IndexOf(oldText, num);
				if (index == -1)
				{
					return text;
				}
				// Moving past the whole match means "aaa" with old text "aa" has only one match,
				// at index 0.
				num = index + oldText.Length;
			}
			TextBuffer buffer = new TextBuffer();
			// num ends just after the chosen match, so subtracting the old length gives that
			// match's start. In the "a-b-c" example num is 4, and the prefix is "a-b".
			buffer.Append(StringHelper.Substring(text, 0, num - oldText.Length));
			buffer.Append(newText);
			buffer.Append(StringHelper.Substring(text, num));
			return buffer.ToString();
		}

		public override int MaxArgs()
		{
			return 4;
		}

		public override bool IsRangeArgument(int index)
		{
			return index == 3;
		}

		public override string GetSymbol()
		{
			return "SUBSTITUTE";
		}

		public override int MinArgs()
		{
			return 3;
		}
	}
}
