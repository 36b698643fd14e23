using dgp220t;

namespace MongoDriver
{
	/// <summary>
	/// Reads the documents of a reply into a collector.
	/// </summary>
	internal static class ReplyReader
	{
		/// <summary>
		/// Feeds the reply's bytes to the collector until the reply ends.
		/// </summary>
		public static void ReadDocuments(ReplyReceiver reply, BsonTreeReader collector, byte[] buffer)
		{
			int read;
			while ((read = reply.DG(buffer)) != -1)
			{
				collector.B(buffer, 0, read);
			}
		}

		/// <summary>
		/// Fails when the reply held no whole document.
		/// </summary>
		public static void Complete(BsonTreeReader collector)
		{
			if (collector.Di().Mx() == 0)
			{
				throw ErrorFormatter.R(null, "The reply holds no document.");
			}
		}
	}
}
