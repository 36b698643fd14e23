namespace dgp220t
{
	/// <summary>
	/// Creates empty rows.
	/// </summary>
	internal static class kie
	{
		public static eAG s()
		{
			return new eAG();
		}
	}
}
