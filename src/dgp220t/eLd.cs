namespace dgp220t
{
	/// <summary>
	/// List of field path segments; p gives the count.
	/// </summary>
	internal sealed class eLd : ItemList<FieldPathNode>
	{
		public int p()
		{
			return Count;
		}
	}
}
