using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Rewrites one scalar function: lc tells whether a column is that function, lG gives the
	/// column's replacement.
	/// </summary>
	internal interface IFunctionMapper
	{
		bool lc(SqlColumn column);

		SqlExpression lG(SqlColumn column);
	}
}
