/*
 * Tracks part jobs for JJG. A success and a failure both increment the count atomically, and a
 * failure also stores its exception in place of any earlier one. All other job events are ignored.
 */
using System;
namespace EvdeFen.Excel {
	sealed class JJH :Wvz
	{
		int _finishedCount;

		System.Exception _lastError;

		public void EP(aRQ job)
		{
		}

		public void EQ(aRQ job)
		{
		}

		public void EO(aRQ job)
		{
		}

		public void jW(aRQ job,Wvv task)
		{
		}

		public void jh(aRQ job,Wvv task)
		{
			System.Threading.Interlocked.Increment(ref this._finishedCount);
		}

		public void YW(aRQ job,Wvv task,System.Exception e)
		{
			System.Threading.Interlocked.Increment(ref this._finishedCount);
			_lastError = e;
		}

		public System.Exception q()
		{
			return this._lastError;
		}

		public int M()
		{
			return this._finishedCount;
		}
	}
}
