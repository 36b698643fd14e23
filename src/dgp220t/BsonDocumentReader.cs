namespace dgp220t
{
	/// <summary>
	/// BSON reader that hands out whole documents one by one: U feeds bytes, R tells whether a
	/// document is ready, f takes it.
	/// </summary>
	internal sealed class BsonDocumentReader
	{
		private readonly BsonTreeReader parser = new BsonTreeReader(null);

		public void U(byte[] buffer, int offset, int length)
		{
			parser.B(buffer, offset, length);
		}

		public bool R()
		{
			return parser.Di().Mx() > 0;
		}

		public BsonNode f()
		{
			BsonNode document = parser.Di().lb(0);
			parser.Di().RemoveAt(0);
			return document;
		}
	}
}
