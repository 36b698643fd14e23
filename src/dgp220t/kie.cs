namespace dgp220t
{
	/// <summary>
	/// Creates empty rows.
	/// </summary>
	internal static class kie
	{
		public static NamedRow s()
		{
			return new NamedRow();
		}
	}
}
