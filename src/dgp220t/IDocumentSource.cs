namespace dgp220t
{
	/// <summary>
	/// Source of sampled documents: MoveNext steps to the next one, Current gives it.
	/// </summary>
	internal interface IDocumentSource
	{
		bool MoveNext();

		BsonNode Current();
	}
}
