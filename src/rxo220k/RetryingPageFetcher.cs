/*
 * Wraps another Wvf with retries. Eh and EL loop until the inner call succeeds or RetriesExhausted
 * returns true, retrying a WSm, or an IDH with a WSm inside it, after a sleep. An IDH wrapping a
 * WyC counts as a connection failure; for a WSI, the Wom in the connection's chain is refreshed
 * first, and a second such failure is rethrown. EL restarts the inner fetch before each retry, and
 * success resets the counters.
 */
using System;
using System.Data.Common;
using System.Threading;
using EvdeFen.Sql;
namespace rxo220k
{
	internal class RetryingPageFetcher : Wvf
	{
		private EvdeFen.Sql.IDataConnection connection;

		private int attempts;

		private int waitTime;

		private int maxRetries;

		/// <summary>
		/// Failures wrapping WyC. Two of them end the loop, and they do not count toward
		/// maxRetries.
		/// </summary>
		private int connectionFailures;

		private Wvf inner;

		/// <summary>
		/// Errors retried since the last success; the list is cleared only on success.
		/// </summary>
		private JIa<WSm> retryErrors;

		public RetryingPageFetcher(EvdeFen.Sql.IDataConnection connection, Wvf inner)
		{
			this.connection = connection;
			this.inner = inner;
			this.retryErrors = new JIa<WSm>();
			this.attempts = 0;
			this.waitTime = RetryingPageFetcher.GetRetryWaitTime(connection);
			this.maxRetries = RetryingPageFetcher.GetMaximumRetries(connection);
			this.connectionFailures = 0;
		}

		public void Eh()
		{
			bool succeeded = false;
			// If retries run out, the loop ends without throwing. succeeded stays false, so the
			// recorded errors remain for GetRetryErrors.
			while (!this.RetriesExhausted())
			{
				WSm retryError = null;
				try
				{
					this.inner.Eh();
					succeeded = true;
					this.attempts = 0;
					this.waitTime = RetryingPageFetcher.GetRetryWaitTime(this.connection);
					this.connectionFailures = 0;
					break;
				}
				catch (WSm ex)
				{
					retryError = ex;
				}
				catch (IDH ex2)
				{
					System.Exception connectionError = WnC.WL(ex2, typeof(WyC));
					bool isAuthError = false;
					if (connectionError != null)
					{
						if (connectionError is WSI)
						{
							isAuthError = true;
							Wom authAccess = this.FindAuthAccess(this.connection);
							if (authAccess != null)
							{
								authAccess.iL();
								authAccess.H(Wof.Refresh);
							}
						}
						this.connectionFailures++;
						// The first connection failure loops again at once, without a sleep; the
						// second is rethrown.
						if (this.connectionFailures >= 2)
						{
							if (isAuthError)
							{
								// For an auth failure, the rethrown IDH is built from the
								// original's K() and y() values.
								throw new IDH(ex2.K(), ex2.y());
							}
							throw;
						}
					}
					else
					{
						retryError = this.FindRetryableError(ex2);
						if (retryError == null)
						{
							throw;
						}
					}
				}
				if (retryError != null)
				{
					if (retryError.K() > 0)
					{
						this.waitTime = retryError.K();
					}
					// With the default 2000 and K() negative each time, the sleeps are 2000, 4000,
					// 8000 and 16000 ms for maxRetries 4. waitTime carries over between calls
					// until a success resets it.
					System.Threading.Thread.Sleep(this.waitTime);
					this.RecordRetry(retryError);
				}
			}
			if (succeeded)
			{
				this.retryErrors.Clear();
			}
		}

		/// <summary>
		/// Calls the inner Eh directly, outside the retry loop of Eh.
		/// </summary>
		public void RestartFetch()
		{
			this.inner.Eh();
		}

		public JIa<IDt> EL()
		{
			bool succeeded = false;
			JIa<IDt> rows = null;
			while (!this.RetriesExhausted())
			{
				WSm retryError = null;
				try
				{
					rows = this.inner.EL();
					succeeded = true;
					this.attempts = 0;
					this.connectionFailures = 0;
					this.waitTime = RetryingPageFetcher.GetRetryWaitTime(this.connection);
					break;
				}
				catch (WSm ex)
				{
					retryError = ex;
				}
				catch (IDH ex2)
				{
					System.Exception connectionError = WnC.WL(ex2, typeof(WyC));
					if (connectionError != null)
					{
						if (connectionError is WSI)
						{
							Wom authAccess = this.FindAuthAccess(this.connection);
							if (authAccess != null)
							{
								authAccess.iL();
								authAccess.H(Wof.Refresh);
							}
						}
						// The fetch is restarted before the failure is counted, so a third attempt
						// is never made after two connection failures.
						this.RestartFetch();
						this.connectionFailures++;
						if (this.connectionFailures >= 2)
						{
							throw;
						}
					}
					else
					{
						retryError = this.FindRetryableError(ex2);
						if (retryError == null)
						{
							throw;
						}
					}
				}
				if (retryError != null)
				{
					if (retryError.K() > 0)
					{
						this.waitTime = retryError.K();
					}
					System.Threading.Thread.Sleep(this.waitTime);
					this.RecordRetry(retryError);
					this.RestartFetch();
				}
			}
			if (succeeded)
			{
				this.retryErrors.Clear();
			}
			return rows;
		}

		public JIa<WSm> GetRetryErrors()
		{
			return this.retryErrors;
		}

		private bool RetriesExhausted()
		{
			if (this.connectionFailures >= 2)
			{
				return true;
			}
			if (this.attempts >= this.maxRetries)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// attempts is increased before logging, so the first retry is logged as attempt 1. A K()
		/// of 0 leaves the wait as it is.
		/// </summary>
		private void RecordRetry(WSm error)
		{
			this.attempts++;
			if (error.K() < 0)
			{
				this.waitTime *= 2;
			}
			this.retryErrors.Add(error);
			if (this.connection is WEK)
			{
				((WEK)this.connection).PX(WPX.u("Retrying the request attempt number [{0}] after finding error: {1}", new object[]
				{
					this.attempts,
					WnC.vp(error)
				}), 2, "INFO", "Connec");
			}
		}

		/// <summary>
		/// Order of sources: the connection property "RetryWaitTime", then the global
		/// DbOptions.RetryWaitTime, then 2000. A value below 0, or an IDH while reading, counts as
		/// unset. Zero is accepted, and doubling 0 keeps it 0.
		/// </summary>
		public static int GetRetryWaitTime(EvdeFen.Sql.IDataConnection connection)
		{
			int waitTime;
			int configured = 0;
			try
			{
				configured = WnC.EC(connection.GetConnectionProperty("RetryWaitTime"), -1);
			}
			catch (IDH)
			{
				configured = -1;
			}
			if (configured > -1)
			{
				waitTime = configured;
			}
			else if (JRt.v.GetConfigAsInteger(EvdeFen.Sql.DbOptions.RetryWaitTime) > -1)
			{
				waitTime = JRt.v.GetConfigAsInteger(EvdeFen.Sql.DbOptions.RetryWaitTime);
			}
			else
			{
				waitTime = 2000;
			}
			return waitTime;
		}

		/// <summary>
		/// Uses the same order with "MaximumRequestRetries" and a default of 4. A result of 0 is
		/// raised to 1, so at least one call is made.
		/// </summary>
		public static int GetMaximumRetries(EvdeFen.Sql.IDataConnection connection)
		{
			int retries;
			int configured = 0;
			try
			{
				configured = WnC.EC(connection.GetConnectionProperty("MaximumRequestRetries"), -1);
			}
			catch (IDH)
			{
				configured = -1;
			}
			if (configured > -1)
			{
				retries = configured;
			}
			else if (JRt.v.GetConfigAsInteger(EvdeFen.Sql.DbOptions.MaximumRequestRetries) > -1)
			{
				retries = JRt.v.GetConfigAsInteger(EvdeFen.Sql.DbOptions.MaximumRequestRetries);
			}
			else
			{
				retries = 4;
			}
			if (retries <= 0)
			{
				retries = 1;
			}
			return retries;
		}

		/// <summary>
		/// Searches only the inner-exception chain, not error itself, and returns the first WSm
		/// found.
		/// </summary>
		private WSm FindRetryableError(IDH error)
		{
			for (System.Exception innerException = error.InnerException; innerException != null; innerException = innerException.InnerException)
			{
				if (innerException is WSm)
				{
					return (WSm)innerException;
				}
			}
			return null;
		}

		/// <summary>
		/// Walks the chain from Ij() through GetNext and returns the first Wom. Returns null when
		/// the connection is not a WEK.
		/// </summary>
		private Wom FindAuthAccess(EvdeFen.Sql.IDataConnection connection)
		{
			if (!(connection is WEK))
			{
				return null;
			}
			for (EvdeFen.Sql.IDataAccess dataAccess = ((WEK)connection).Ij(); dataAccess != null; dataAccess = dataAccess.GetNext())
			{
				if (dataAccess is Wom)
				{
					return (Wom)dataAccess;
				}
			}
			return null;
		}
	}
}
