/*
 * A tracking wrapper that also forwards NextResult and IsSPResult to the inner set, giving false
 * when the inner set is not an IMultipleResultSet. Moving to a new result set reports nothing to
 * the tracker.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace rxo220k
{
	internal sealed class UsageTrackingMultipleResultSet : UsageTrackingResultSet, EvdeFen.Sql.IMultipleResultSet
	{
		protected internal UsageTrackingMultipleResultSet(WvG connection, EvdeFen.Sql.IResultSet inner, aQt tracker) : base(connection, inner, tracker)
		{
		}

		public bool NextResult()
		{
			return this._innerRS is EvdeFen.Sql.IMultipleResultSet && ((EvdeFen.Sql.IMultipleResultSet)this._innerRS).NextResult();
		}

		public bool IsSPResult()
		{
			return this._innerRS is EvdeFen.Sql.IMultipleResultSet && ((EvdeFen.Sql.IMultipleResultSet)this._innerRS).IsSPResult();
		}
	}
}
