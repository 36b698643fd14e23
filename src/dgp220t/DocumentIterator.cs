namespace dgp220t
{
	/// <summary>
	/// Moves through a list of documents: p steps on, Current gives the current one.
	/// </summary>
	internal sealed class DocumentIterator
	{
		private readonly ItemList<BsonNode> documents;

		private int index = -1;

		public DocumentIterator(ItemList<BsonNode> documents)
		{
			this.documents = documents;
		}

		public bool p()
		{
			if (index + 1 < documents.Count)
			{
				index++;
				return true;
			}
			return false;
		}

		public BsonNode Current()
		{
			return documents[index];
		}
	}
}
