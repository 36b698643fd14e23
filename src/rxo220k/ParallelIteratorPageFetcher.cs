/*
 * Runs a source through a page provider while limiting how many iterators run at once for each
 * user connection and query. Static maps keyed by the "_userconnection" property hold one
 * IteratorSlotTable per connection and one semaphore per connection and query id. Eh waits on the
 * semaphore, takes a slot and passes its index to the script as "iterator@key"; EL drains the
 * provider and then gives both back. ResetConnection and ResetQuery drop semaphores and reset or
 * restore slots.
 */
using System;
using System.Data.Common;
using System.Threading;
using EvdeFen.Sql;
namespace rxo220k
{
	internal sealed class ParallelIteratorPageFetcher : PageFetcherBase
	{
		private aEl listener;

		private aPS pageProvider;

		private string queryId;

		/// <summary>
		/// Slot index taken from the connection's shared table; it is also passed to the script as
		/// text.
		/// </summary>
		private int iteratorKey;

		/// <summary>
		/// The semaphore this fetcher waited on. It is copied back into the thread-static
		/// currentSemaphore before each release, so that the comparison in ReleaseIterator matches
		/// on whichever thread runs EL.
		/// </summary>
		private System.Threading.Semaphore semaphore;

		public ParallelIteratorPageFetcher(WPW context, IDn target, object source, Jlz inputs, EvdeFen.Sql.SQLQuery query, aEl listener) : base(context, target, source, inputs)
		{
			this.listener = listener;
			if (query != null)
			{
				this.queryId = query.GetQueryId();
				return;
			}
			// Without a query, the semaphore key is the connection name followed by a bare colon.
			this.queryId = "";
		}

		public override void Eh()
		{
			// This may block for up to 120 s. Eh must be followed by EL, because EL releases
			// the slot and the semaphore unless Eh itself fails.
			this.iteratorKey = ParallelIteratorPageFetcher.AcquireIterator((EvdeFen.Sql.IDataConnection)this.connection, this.queryId);
			this.semaphore = ParallelIteratorPageFetcher.currentSemaphore;
			try
			{
			WPa script = null;
			Jlz scriptInputs = null;
			if (this.source is string)
			{
				script = this.context.x((string)this.source);
			}
			if (script != null || this.source is IXl)
			{
				// When inputs were given, that same object receives the key; otherwise a new Jlz
				// is used.
				scriptInputs = this.inputs;
				if (scriptInputs == null)
				{
					scriptInputs = new Jlz();
				}
				scriptInputs.M("iterator@key", "" + this.iteratorKey);
			}
			if (this.source is IXl)
			{
				this.pageProvider = this.context.o(this.target, (IXl)this.source, scriptInputs, this.listener);
			}
			else if (script != null)
			{
				this.pageProvider = this.context.w(this.target, script, scriptInputs, this.listener);
			}
			if (this.pageProvider != null)
			{
				this.pageProvider.g(this.GetConnection().OL(EvdeFen.Sql.DbOptions.ParallelPageProviderQueueSize, 5000));
				this.pageProvider.r(1);
				this.pageProvider.S(-1);
				if (this.listener is aEW)
				{
					this.pageProvider.p((aEW)this.listener);
				}
			}
			}
			catch
			{
				// On any failure after acquiring, the slot and the semaphore are given back before
				// rethrowing, so a failed Eh does not keep them.
				ParallelIteratorPageFetcher.currentSemaphore = this.semaphore;
				ParallelIteratorPageFetcher.ReleaseIterator(this.connection, this.queryId, this.iteratorKey);
				throw;
			}
		}

		public override JIa<IDt> EL()
		{
			JIa<IDt> result;
			try
			{
				JIa<IDt> rows = new JIa<IDt>();
				if (this.pageProvider == null)
				{
					result = rows;
				}
				else
				{
					while (!this.pageProvider.f() && this.pageProvider.w(-1))
					{
						rows.Add(this.pageProvider.p());
					}
					result = rows;
				}
			}
			finally
			{
				// This runs even if draining throws, so each successful Eh is matched by one
				// release.
				ParallelIteratorPageFetcher.currentSemaphore = this.semaphore;
				ParallelIteratorPageFetcher.ReleaseIterator(this.connection, this.queryId, this.iteratorKey);
			}
			return result;
		}

		/// <summary>
		/// Returns the connection's Idle slot keys and marks them Listed, so a second call returns
		/// none of them again until ResetQuery restores them. An unknown connection gives an empty
		/// list.
		/// </summary>
		public static JIa<string> GetPendingIteratorKeys(EvdeFen.Sql.IDataConnection connection)
		{
			string connectionProperty = connection.GetConnectionProperty("_userconnection");
			if (WnC.mU(connectionProperty))
			{
				throw WPy.d("CoreException", "Unknown connection: _userconnection is not defined", new object[0]);
			}
			lock (ParallelIteratorPageFetcher.iteratorSlots)
			{
				if (ParallelIteratorPageFetcher.iteratorSlots.ContainsKey(connectionProperty))
				{
					return ParallelIteratorPageFetcher.iteratorSlots.q(connectionProperty).CollectIdleKeys();
				}
			}
			return new JIa<string>();
		}

		/// <summary>
		/// Reads "MaxThreads" through WnC.EC with 5 as its fallback argument; if that throws IDH,
		/// the result is 5.
		/// </summary>
		private static int GetMaxThreads(EvdeFen.Sql.IDataConnection connection)
		{
			int result = 5;
			string connectionProperty = connection.GetConnectionProperty("MaxThreads");
			try
			{
				result = WnC.EC(connectionProperty, 5);
				return result;
			}
			catch (IDH)
			{
			}
			return 5;
		}

		/// <summary>
		/// Creates the semaphore and the slot table on first use. The semaphore is sized from the
		/// MaxThreads of the first connection that asks, and later callers with the same key share
		/// it. The wait lasts at most 120000 ms, and the timeout error is itself caught and
		/// rethrown wrapped as "Failed to acquire iterator semaphore."
		/// </summary>
		private static int AcquireIterator(EvdeFen.Sql.IDataConnection connection, string queryId)
		{
			System.Threading.Semaphore semaphore = null;
			string text = connection.GetConnectionProperty("_userconnection");
			if (WnC.mU(text))
			{
				throw WPy.d("rsb:pageresult:acquire page", "Unknown connection: _userconnection is not defined", new object[0]);
			}
			// For example, connection "u1" with query id "q7" gives the key "u1:q7".
			string key = text + ":" + queryId;
			lock (ParallelIteratorPageFetcher.semaphores)
			{
				if (!ParallelIteratorPageFetcher.semaphores.ContainsKey(key))
				{
					int maxThreads = ParallelIteratorPageFetcher.GetMaxThreads(connection);
					semaphore = new System.Threading.Semaphore(maxThreads, maxThreads);
					ParallelIteratorPageFetcher.semaphores.hn(key, semaphore);
				}
				else
				{
					semaphore = ParallelIteratorPageFetcher.semaphores.q(key);
				}
			}
			IteratorSlotTable slots = null;
			lock (ParallelIteratorPageFetcher.iteratorSlots)
			{
				if (!ParallelIteratorPageFetcher.iteratorSlots.ContainsKey(text))
				{
					slots = new IteratorSlotTable();
					ParallelIteratorPageFetcher.iteratorSlots.hn(text, slots);
				}
				else
				{
					slots = ParallelIteratorPageFetcher.iteratorSlots.q(text);
				}
			}
			try
			{
				if (!semaphore.WaitOne(120000))
				{
					throw WPy.d("rsb:iterator", "Timeout when acquiring iterator semaphore.", new object[0]);
				}
			}
			catch (System.Exception cause)
			{
				throw WPy.B("rsb:iterator", "Failed to acquire iterator semaphore.", cause, new object[0]);
			}
			// Recorded per thread, so that ReleaseIterator only releases a semaphore that matches
			// this value.
			ParallelIteratorPageFetcher.currentSemaphore = semaphore;
			// The slot is taken only after the wait succeeds, so a timeout leaves no slot Busy.
			return slots.Acquire();
		}

		/// <summary>
		/// Marks the slot Idle, then releases one count of the semaphore found for the key.
		/// </summary>
		private static void ReleaseIterator(EvdeFen.Sql.IDataConnection connection, string queryId, int slot)
		{
			System.Threading.Semaphore semaphore = null;
			string text = connection.GetConnectionProperty("_userconnection");
			string key = text + ":" + queryId;
			lock (ParallelIteratorPageFetcher.semaphores)
			{
				if (ParallelIteratorPageFetcher.semaphores.ContainsKey(key))
				{
					semaphore = ParallelIteratorPageFetcher.semaphores.q(key);
				}
			}
			lock (ParallelIteratorPageFetcher.iteratorSlots)
			{
				if (ParallelIteratorPageFetcher.iteratorSlots.ContainsKey(text))
				{
					// Release throws when the index is out of range, for instance after
					// ResetConnection has emptied the table.
					ParallelIteratorPageFetcher.iteratorSlots.q(text).Release(slot);
				}
			}
			// If the semaphore was removed or replaced by a reset, the release is skipped.
			if (semaphore != null && semaphore == ParallelIteratorPageFetcher.currentSemaphore)
			{
				semaphore.Release(1);
			}
		}

		/// <summary>
		/// Removes every semaphore whose key starts with the connection name and a colon, and
		/// empties that connection's slot table. Fetchers still running then find no matching
		/// semaphore at release, so they release no count.
		/// </summary>
		public static void ResetConnection(EvdeFen.Sql.IDataConnection connection)
		{
			string text = connection.GetConnectionProperty("_userconnection");
			lock (ParallelIteratorPageFetcher.semaphores)
			{
				JlP jlP = ParallelIteratorPageFetcher.semaphores.x();
				while (jlP.PmQ())
				{
					string text2 = (string)jlP.PmP();
					if (text2.StartsWith(text + ":"))
					{
						ParallelIteratorPageFetcher.semaphores.M(text2);
					}
				}
			}
			lock (ParallelIteratorPageFetcher.iteratorSlots)
			{
				JlP jlP2 = ParallelIteratorPageFetcher.iteratorSlots.x();
				while (jlP2.PmQ())
				{
					string key = (string)jlP2.PmP();
					if (key == text)
					{
						ParallelIteratorPageFetcher.iteratorSlots.q(key).Reset();
					}
				}
			}
		}

		/// <summary>
		/// Drops only this query's semaphore, so the next AcquireIterator creates a fresh one at
		/// full count. It also returns the connection's Listed slots to Idle.
		/// </summary>
		public static void ResetQuery(EvdeFen.Sql.IDataConnection connection, string queryId)
		{
			string text = connection.GetConnectionProperty("_userconnection");
			string key = text + ":" + queryId;
			lock (ParallelIteratorPageFetcher.semaphores)
			{
				if (ParallelIteratorPageFetcher.semaphores.ContainsKey(key))
				{
					ParallelIteratorPageFetcher.semaphores.M(key);
				}
			}
			lock (ParallelIteratorPageFetcher.iteratorSlots)
			{
				if (ParallelIteratorPageFetcher.iteratorSlots.ContainsKey(text))
				{
					ParallelIteratorPageFetcher.iteratorSlots.q(text).RestoreListed();
				}
			}
		}

		/// <summary>
		/// Slot table for each "_userconnection" value; access is locked on the map itself.
		/// </summary>
		private static JIR<string, IteratorSlotTable> iteratorSlots = new JIR<string, IteratorSlotTable>();

		/// <summary>
		/// Semaphore for each "connection:queryId" key; access is locked on the map itself.
		/// </summary>
		private static JIR<string, System.Threading.Semaphore> semaphores = new JIR<string, System.Threading.Semaphore>();

		/// <summary>
		/// Set by AcquireIterator on the acquiring thread; each thread sees its own value.
		/// </summary>
		[ThreadStatic]
		private static System.Threading.Semaphore currentSemaphore;
	}
}
