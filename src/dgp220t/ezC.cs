using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Columns of a select read page by page through a server cursor; described like any select.
	/// </summary>
	internal sealed class ezC : ezR
	{
		public ezC(IDataConnection connection, ServerConnection session, string catalog) : base(connection, session, catalog)
		{
		}
	}
}
