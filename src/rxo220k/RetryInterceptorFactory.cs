/*
 * Wraps calls in a retry loop. DU sets S to a RetryInterceptor when C is a Wzo, and to null
 * otherwise. The interceptor calls the delegate and, when the failure matches WSm or WyC and
 * retries remain, logs, sleeps and asks the handler whether to try again. Other failures go to the
 * handler's N and are rethrown.
 */
using System;
using System.Data.Common;
using System.Threading;
using EvdeFen.Sql;
namespace rxo220k
{
	internal class RetryInterceptorFactory : WtC
	{
		public override void DU()
		{
			if (this.C is Wzo)
			{
				this.S = new RetryInterceptorFactory.RetryInterceptor(this.C, (Wzo)this.C, this.u);
				return;
			}
			this.S = null;
		}

		internal sealed class RetryInterceptor : WtQ
		{
			private int waitTime;

			private int maxRetries;

			private EvdeFen.Sql.IDataAccess target;

			private Wzo handler;

			private EvdeFen.Sql.IDataConnection connection;

			public RetryInterceptor(EvdeFen.Sql.IDataAccess target, Wzo handler, EvdeFen.Sql.IDataConnection connection)
			{
				this.target = target;
				this.handler = handler;
				this.connection = connection;
				this.waitTime = RetryingPageFetcher.GetRetryWaitTime(connection);
				this.maxRetries = RetryingPageFetcher.GetMaximumRetries(connection);
			}

			/// <summary>
			/// attempt counts the calls made. With maxRetries 4, calls 1 to 4 may be retried, and a
			/// failure on call 5 is thrown. The wait starts at waitTime and is replaced by a
			/// positive K() from a WSm error; the new value is kept for later retries.
			/// </summary>
			public override object IT(System.Delegate method, object[] args)
			{
				object result = null;
				int attempt = 0;
				int wait = this.waitTime;
				System.Exception failure = null;
				System.Exception retryError = null;
				while (true)
				{
					try
					{
						attempt++;
						result = method.DynamicInvoke(args);
						failure = null;
					}
					catch (System.Exception ex)
					{
						if (attempt <= this.maxRetries && (WnC.WZ(ex, typeof(WSm)) || WnC.WZ(ex, typeof(WyC))))
						{
							retryError = WnC.WL(ex, typeof(WSm));
							if (retryError != null)
							{
								if (((WSm)retryError).K() > 0)
								{
									wait = ((WSm)retryError).K();
								}
							}
							else
							{
								retryError = WnC.WL(ex, typeof(WyC));
							}
							if (retryError == null)
							{
								this.handler.N(ex);
								break;
							}
							if (this.connection.GetLogger() != null)
							{
								this.connection.GetLogger().Log(1, "Core ", WPX.u("Retrying the request attempt number [{0}] after finding error: {1}", new object[]
								{
									attempt,
									WnC.vp(retryError)
								}));
							}
							System.Threading.Thread.Sleep(wait);
							// The sleep comes before the handler is asked. When s returns false,
							// the inner exception, or else the exception itself, is thrown.
							if (!this.handler.s(retryError))
							{
								if (ex.InnerException != null)
								{
									failure = ex.InnerException;
								}
								else
								{
									failure = ex;
								}
								break;
							}
							continue;
						}
						else
						{
							// DynamicInvoke wraps exceptions from the target in
							// TargetInvocationException, so the inner exception is the target's
							// own one.
							if (ex.InnerException != null)
							{
								this.handler.N(ex.InnerException);
								failure = ex.InnerException;
							}
							else
							{
								this.handler.N(ex);
								failure = ex;
							}
							break;
						}
					}
					// A successful call reaches here and leaves the loop.
					break;
				}
				if (failure != null)
				{
					throw failure;
				}
				return result;
			}
		}
	}
}
