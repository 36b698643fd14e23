using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Result set over a command cursor whose rows start with the reply's status fields; column i
	/// is field i after them.
	/// </summary>
	internal sealed class Uxb : Uxi
	{
		public Uxb(ColumnInfo[] columns, IReplyCursor cursor, int statusFields, EngineSettings settings) : base(columns, cursor, statusFields, settings)
		{
		}
	}
}
