/*
 * Wraps a result set and reports tracker.w(connection, 3, 1) for each row that Next moves to.
 * Close clears the connection and the tracker, so calls after Close report nothing.
 */
using System.Data.Common;
using System.Text;
using EvdeFen.Sql;
namespace rxo220k
{
	internal class UsageTrackingResultSet : EvdeFen.Sql.ResultSetBase, Wzm
	{
		protected internal WvG connection;

		protected internal aQt tracker;

		protected internal UsageTrackingResultSet(WvG connection, EvdeFen.Sql.IResultSet inner, aQt tracker) : base(inner)
		{
			this.connection = connection;
			this.tracker = tracker;
		}

		public override bool Next()
		{
			if (base.Next())
			{
				if (this.tracker != null)
				{
					this.tracker.w(this.connection, 3, 1);
				}
				return true;
			}
			return false;
		}

		public override void Close()
		{
			base.Close();
			this.connection = null;
			this.tracker = null;
		}

		public bool jn(int a, int b)
		{
			return this._innerRS is Wzm && ((Wzm)this._innerRS).jn(a, b);
		}

		/// <summary>
		/// The inner set must be a Wzm here; jn instead returns false when it is not.
		/// </summary>
		public bool Pb(int column, out byte[] buffer, out int offset, out int length, out Encoding encoding)
		{
			return ((Wzm)this._innerRS).Pb(column, out buffer, out offset, out length, out encoding);
		}
	}
}
