namespace dgp220t
{
	/// <summary>
	/// Sample of a collection's documents for schema discovery, read from the first document on;
	/// each document is given as an unnamed root with its fields linked to it again, since the
	/// scan walks up from them.
	/// </summary>
	internal sealed class UkS : UNm, IDocumentSource
	{
		public UkS(ServerConnection connection, string database, string collection) : base(connection, database, collection)
		{
		}

		BsonNode IDocumentSource.Current()
		{
			BsonNode document = Current();
			document.a = null;
			for (int i = 0; i < document.ChildCount(); i++)
			{
				document.R(i).o = document;
			}
			return document;
		}

		/// <summary>
		/// Where the sample starts: the first document.
		/// </summary>
		public static int R(ServerConnection connection, EngineSettings settings, string database, string collection)
		{
			return 0;
		}
	}
}
