using dgp220t;

namespace MongoDriver
{
	/// <summary>
	/// Columns of a view, sampled from the documents it gives like those of a collection.
	/// </summary>
	internal sealed class ViewColumnReader : SampledColumnReader
	{
		public ViewColumnReader(ServerConnection session, string catalog) : base(session, catalog)
		{
		}
	}
}
