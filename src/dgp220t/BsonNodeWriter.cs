namespace dgp220t
{
	/// <summary>
	/// Writes a node tree as BSON: into an open document of a given writer, or as a document of
	/// its own whose bytes ToBytes gives.
	/// </summary>
	internal sealed class BsonNodeWriter
	{
		private readonly BsonWriter writer;

		private readonly bool own;

		public BsonNodeWriter()
		{
			writer = new BsonWriter(null);
			own = true;
		}

		public BsonNodeWriter(BsonWriter writer)
		{
			this.writer = writer;
		}

		/// <summary>
		/// Writes the node's elements.
		/// </summary>
		public void Write(BsonNode node)
		{
			if (own)
			{
				writer.R();
			}
			for (int i = 0; i < node.ChildCount(); i++)
			{
				CommandBuilderUtil.R(node.R(i), writer);
			}
			if (own)
			{
				writer.d();
			}
		}

		public object ToBytes()
		{
			return writer.ToArray();
		}
	}
}
