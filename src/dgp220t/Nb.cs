namespace dgp220t
{
	/// <summary>
	/// Takes the characters a decoder produces, one at a time or as a run.
	/// </summary>
	internal interface Nb
	{
		void Q(char character);

		void v(char[] characters, int start, int end);
	}
}
