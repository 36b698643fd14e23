/*
 * Implements REPT: the first argument's display text is repeated a whole-number count of times,
 * after checking that the count is not negative and that the total length stays within the result
 * limit.
 */
namespace SharePointConnector
{
	internal sealed class ReptFunction : FunctionBase
	{
		public ReptFunction()
		{
		}

		public override object Evaluate(object[] args, bool strict)
		{
			string str = FormulaHelpers.ToDisplayString(args[0]);
			int[] times = new int[] { 0 };
			if (!FormulaHelpers.TryConvertToInt(args[1], times, strict))
			{
				return ErrorValue.InvalidValue;
			}
			int num = times[0];
			if (num < 0)
			{
				return ErrorValue.InvalidValue;
			}
			// Results over 32767 characters are #VALUE!. The long multiply keeps a large count
			// from overflowing.
			if ((long)num * str.Length > 32767)
			{
				return ErrorValue.InvalidValue;
			}
			TextBuffer buffer = new TextBuffer();
			// A count of 0, or empty text with any count, leaves the buffer empty and gives "".
			for (int i = 0; i < num; i++)
			{
				buffer.Append(str);
			}
			return buffer.ToString();
		}

		public override int MaxArgs()
		{
			return 2;
		}

		public override string GetSymbol()
		{
			return "REPT";
		}

		public override int MinArgs()
		{
			return 2;
		}
	}
}
