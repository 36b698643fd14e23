/*
 * Combines both forwarding wrappers. NextResult and IsSPResult go to the inner set when it is an
 * IMultipleResultSet, and output and return values go to it when it is an ISPResultSet. Otherwise
 * they give false, null or an empty array. Each value read, and each successful NextResult onto a
 * set whose IsSPResult is true, reports tracker.w(connection, 3, 1).
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace rxo220k
{
	internal sealed class UsageTrackingMultipleSPResultSet : UsageTrackingResultSet, EvdeFen.Sql.IMultipleResultSet, EvdeFen.Sql.ISPResultSet
	{
		protected internal UsageTrackingMultipleSPResultSet(WvG connection, EvdeFen.Sql.IResultSet inner, aQt tracker) : base(connection, inner, tracker)
		{
		}

		public bool NextResult()
		{
			if (this._innerRS is EvdeFen.Sql.IMultipleResultSet && ((EvdeFen.Sql.IMultipleResultSet)this._innerRS).NextResult())
			{
				// The check runs after the move, so it looks at the new result set.
				if (((EvdeFen.Sql.IMultipleResultSet)this._innerRS).IsSPResult() && this.tracker != null)
				{
					this.tracker.w(this.connection, 3, 1);
				}
				return true;
			}
			return false;
		}

		public bool IsSPResult()
		{
			return this._innerRS is EvdeFen.Sql.IMultipleResultSet && ((EvdeFen.Sql.IMultipleResultSet)this._innerRS).IsSPResult();
		}

		public EvdeFen.Sql.SpParameterInfo[] GetOutputParameters()
		{
			if (this._innerRS is EvdeFen.Sql.ISPResultSet)
			{
				return ((EvdeFen.Sql.ISPResultSet)this._innerRS).GetOutputParameters();
			}
			return new EvdeFen.Sql.SpParameterInfo[0];
		}

		public object GetOutputValue(string name, int type)
		{
			if (this._innerRS is EvdeFen.Sql.ISPResultSet)
			{
				if (this.tracker != null)
				{
					this.tracker.w(this.connection, 3, 1);
				}
				return ((EvdeFen.Sql.ISPResultSet)this._innerRS).GetOutputValue(name, type);
			}
			return null;
		}

		public object GetReturnValue(int type)
		{
			if (this._innerRS is EvdeFen.Sql.ISPResultSet)
			{
				if (this.tracker != null)
				{
					this.tracker.w(this.connection, 3, 1);
				}
				return ((EvdeFen.Sql.ISPResultSet)this._innerRS).GetReturnValue(type);
			}
			return null;
		}
	}
}
