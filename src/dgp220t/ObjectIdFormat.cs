namespace dgp220t
{
	/// <summary>
	/// How object ids are written: NORMAL as bare text, ARRAY and M wrapped as ObjectId("...").
	/// </summary>
	internal enum ObjectIdFormat
	{
		NORMAL,
		ARRAY,
		M
	}
}
