using EvdeFen.Sql;

namespace dgp220t
{
	/// <summary>
	/// A pass that rewrites a statement before it is translated.
	/// </summary>
	internal interface kRV
	{
		void hq(SqlStatement statement, IDataMetadata metadata);
	}
}
