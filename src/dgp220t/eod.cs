namespace dgp220t
{
	/// <summary>
	/// Reader state shared by the readers of one query.
	/// </summary>
	internal sealed class eod
	{
	}
}
