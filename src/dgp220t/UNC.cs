namespace dgp220t
{
	/// <summary>
	/// Columns of an array table whose array holds arrays; described like any array table.
	/// </summary>
	internal sealed class UNC : UNR
	{
		public UNC(ServerConnection session, string catalog) : base(session, catalog)
		{
		}
	}
}
