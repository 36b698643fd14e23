namespace dgp220t
{
	/// <summary>
	/// Splits text into the tokens between delimiter characters; empty tokens are skipped.
	/// </summary>
	internal sealed class eLF
	{
		private readonly string[] tokens;

		private int next;

		public eLF(string text, string delimiters)
		{
			tokens = text.Split(delimiters.ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);
		}

		public bool tv()
		{
			return next < tokens.Length;
		}

		public bool U()
		{
			return tv();
		}

		public string n()
		{
			return tokens[next++];
		}
	}
}
