using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Result set over the rows a cursor builds from array elements.
	/// </summary>
	internal sealed class Uxx : Uxi
	{
		public Uxx(ColumnInfo[] columns, IReplyCursor cursor, EngineSettings settings) : base(columns, cursor, settings)
		{
		}
	}
}
