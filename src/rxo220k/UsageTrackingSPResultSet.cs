/*
 * Adds output access to the tracking wrapper. Output values and the return value are read from the
 * inner set when it is an ISPResultSet, reporting tracker.w(connection, 3, 1) for each read.
 * Otherwise they give null, and GetOutputParameters gives an empty array.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace rxo220k
{
	internal sealed class UsageTrackingSPResultSet : UsageTrackingResultSet, EvdeFen.Sql.ISPResultSet
	{
		protected internal UsageTrackingSPResultSet(WvG connection, EvdeFen.Sql.IResultSet inner, aQt tracker) : base(connection, inner, tracker)
		{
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
