namespace dgp220t
{
	/// <summary>
	/// BSON reader that builds each top-level document as a node tree, adds it to Di() and then
	/// tells the handler the document ended.
	/// </summary>
	internal sealed class BsonTreeReader
	{
		private readonly IBsonHandler handler;

		private readonly BsonEventReader reader;

		private readonly ItemList<BsonNode> documents = new ItemList<BsonNode>();

		private readonly Builder builder;

		public BsonTreeReader(IBsonHandler handler)
		{
			this.handler = handler;
			builder = new Builder(this);
			reader = new BsonEventReader(builder);
		}

		public void B(byte[] buffer, int offset, int count)
		{
			reader.Y(buffer, offset, count);
		}

		public ItemList<BsonNode> Di()
		{
			return documents;
		}

		/// <summary>
		/// Turns reader events into nodes; current is the innermost open element, or null between
		/// top-level documents.
		/// </summary>
		private sealed class Builder : IBsonHandler
		{
			private readonly BsonTreeReader owner;

			private BsonNode current;

			public Builder(BsonTreeReader owner)
			{
				this.owner = owner;
			}

			public void MG(string name, int type)
			{
				BsonNode node = new BsonNode();
				node.a = name;
				node.n = type;
				// A null current means this node starts a new top-level document and so has no
				// parent.
				if (current != null)
				{
					current.AddChild(node);
				}
				current = node;
			}

			public void MS(int type, string name)
			{
			}

			/// <summary>
			/// Closing moves back to the parent; a null name marks the end of a top-level document,
			/// and only that node is stored and reported.
			/// </summary>
			public void DM(string name)
			{
				BsonNode node = current;
				current = node.o;
				if (name == null)
				{
					owner.documents.Add(node);
					if (owner.handler != null)
					{
						owner.handler.DM(null);
					}
				}
			}

			/// <summary>
			/// Each value setter fills the node opened last.
			/// </summary>
			public void Dl(string value)
			{
				current.Value = value;
			}

			public void Di(long value)
			{
				current.Value = value;
			}

			public void DN(int value)
			{
				current.Value = value;
			}

			public void Db(decimal? value)
			{
				current.Value = value;
			}

			public void DP(double? value)
			{
				current.Value = value;
			}

			public void Dv(bool value)
			{
				current.Value = value;
			}
		}
	}
}
