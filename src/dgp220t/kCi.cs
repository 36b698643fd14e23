using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// Replaces expressions: hZ tells whether an expression (inside parent, or null at top level)
	/// is to be replaced, Fy gives its replacement.
	/// </summary>
	internal interface kCi
	{
		bool hZ(SqlExpression expression, SqlExpression parent);

		SqlExpression Fy(SqlExpression expression, SqlExpression parent);
	}
}
