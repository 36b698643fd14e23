/*
 * Tracks numbered slots, each marked Busy, Listed or Idle, with every operation under one lock.
 * Acquire reuses the lowest Idle slot or appends a new Busy one, and Release marks a slot Idle.
 * CollectIdleKeys returns the Idle indexes as strings and marks them Listed; RestoreListed turns
 * Listed slots back to Idle. Reset drops all slots, so indexes handed out earlier no longer exist.
 */
using System.Data.Common;
using EvdeFen.Sql;
namespace rxo220k
{
	internal sealed class IteratorSlotTable
	{
		private JIa<int> states;

		private object syncRoot = new object();

		private static int Busy = 1;

		private static int Listed = 2;

		private static int Idle = 3;

		public IteratorSlotTable()
		{
			this.states = new JIa<int>();
		}

		public JIa<string> CollectIdleKeys()
		{
			JIa<string> result;
			lock (this.syncRoot)
			{
				JIa<string> keys = new JIa<string>();
				for (int i = 0; i < this.states.XD(); i++)
				{
					if (this.states.XG(i) == IteratorSlotTable.Idle)
					{
						keys.Add(WnC.mB(i));
						// A Listed slot is skipped by Acquire, which only looks for Idle, until
						// RestoreListed or Reset runs.
						this.states.K(i, IteratorSlotTable.Listed);
					}
				}
				result = keys;
			}
			return result;
		}

		public int Acquire()
		{
			int result;
			lock (this.syncRoot)
			{
				int slot = -1;
				for (int i = 0; i < this.states.XD(); i++)
				{
					if (this.states.XG(i) == IteratorSlotTable.Idle)
					{
						slot = i;
						break;
					}
				}
				// For example, with states [Busy, Idle], slot 1 is reused. With [Busy, Listed]
				// nothing is Idle, so index 2 is appended as Busy.
				if (slot < 0)
				{
					this.states.Add(IteratorSlotTable.Busy);
					slot = this.states.XD() - 1;
				}
				else
				{
					this.states.K(slot, IteratorSlotTable.Busy);
				}
				result = slot;
			}
			return result;
		}

		public void Release(int slot)
		{
			lock (this.syncRoot)
			{
				// After Reset has emptied the table, releasing an index handed out before the
				// reset fails here unless new slots have grown past it.
				if (slot < 0 || slot >= this.states.XD())
				{
					throw WPy.d("RSBIterator", "Should not happen.", new object[0]);
				}
				this.states.K(slot, IteratorSlotTable.Idle);
			}
		}

		public void RestoreListed()
		{
			lock (this.syncRoot)
			{
				for (int i = 0; i < this.states.XD(); i++)
				{
					if (this.states.XG(i) == IteratorSlotTable.Listed)
					{
						this.states.K(i, IteratorSlotTable.Idle);
					}
				}
			}
		}

		public void Reset()
		{
			lock (this.syncRoot)
			{
				this.states = new JIa<int>();
			}
		}
	}
}
