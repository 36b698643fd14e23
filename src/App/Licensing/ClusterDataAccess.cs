/*
 * Adds cluster failover around a wrapped data access. When a call fails and clusterManager.f
 * returns a non-null exception for the failure, the code passes that exception and the method name
 * to clusterManager.g, handles the channel switch and retries. If f returns null, the failure is
 * rethrown. The connection and transaction methods are overridden here, while the other data calls
 * inherited from DataAccessWrapper run through ClusterInvoker, which Initialize installs. A state
 * field moves from disconnected to connected to ready, and inTransaction stops ClusterInvoker from
 * retrying while a transaction is open.
 */
using EvdeFen.Sql;
using System;

namespace App.Licensing
{
	internal class ClusterDataAccess : DataAccessWrapper, IRelationalDataAccess
	{
		internal sealed class ClusterInvoker : DelegateInvoker
		{
			private ClusterDataAccess owner;

			private IDataAccess dataAccess;

			private IDataConnection connection;

			public ClusterInvoker(ClusterDataAccess switcher, IDataAccess dataAccess, IDataConnection connection)
			{
				owner = switcher;
				this.dataAccess = dataAccess;
				this.connection = connection;
			}

			public override object Invoke(Delegate d, object[] p)
			{
				object result = null;
				while (true)
				{
					try
					{
						// DynamicInvoke wraps the target's exception in a
						// TargetInvocationException, so the rethrows below surface InnerException,
						// the exception the inner method threw.
						result = d.DynamicInvoke(p);
					}
					catch (Exception ex2)
					{
						// Inside a transaction the failure is rethrown at once, with no retry or
						// channel handling.
						if (owner.inTransaction)
						{
							throw ex2.InnerException;
						}
						System.Exception innerException = owner.clusterManager.f(ex2);
						if (innerException != null)
						{
							string name = d.Method.Name;
							owner.clusterManager.g(innerException, name);
							owner.HandleChannelSwitch();
							// A statement from the failed channel is closed and replaced in p[0]
							// by one built from the same query. Once Initialize has run,
							// owner.CreateStatement goes through this invoker too, so recreating
							// the statement is retried as well. d.Method.Name is the inner
							// method's name, matched case-insensitively.
							if (PlatformFilter.EqualsIgnoreCase(name, "prepareQuery") || PlatformFilter.EqualsIgnoreCase(name, "executeQuery"))
							{
								if (!(p[0] is IDataStatement))
								{
									throw new Exception(string.Format("Invalid method name: {0}", name));
								}
								try
								{
									((IDataStatement)p[0]).Close();
								}
								catch (Exception ex3)
								{
									if (connection.GetLogger() != null)
									{
										connection.GetLogger().Log(3, ClusterDataAccess.LogName, string.Format("Failed to close current statement, error message: {0}", PlatformFilter.GetExceptionMessage(ex3)));
									}
								}
								p[0] = owner.CreateStatement(((IDataStatement)p[0]).GetQuery());
							}
							continue;
						}
						throw ex2.InnerException;
					}
					break;
				}
				object result2 = result;
				return result2;
			}
		}

		private XM clusterManager;

		private int state;

		private bool inTransaction;

		private int isolationLevel;

		/// <summary>
		/// State values: 0 disconnected, 1 connected to the inner access, 2 ready after the
		/// isolation level has been read.
		/// </summary>
		private static readonly int StateDisconnected = 0;

		private static readonly int StateConnected = 1;

		private static readonly int StateReady = 2;

		private static readonly string LogName = "Cluster";

		public override void Initialize()
		{
			invoker = new ClusterInvoker(this, innerAccess, dataConnection);
		}

		public override void TestConnection()
		{
			// Once connected, the inner test is retried across channel switches. From the
			// disconnected state a Connect and Disconnect pair is run instead, which leaves the
			// state disconnected.
			if (state != StateDisconnected)
			{
				while (true)
				{
					try
					{
						innerAccess.TestConnection();
					}
					catch (Exception ex2)
					{
						System.Exception innerException = clusterManager.f(ex2);
						if (innerException != null)
						{
							clusterManager.g(innerException, "testConnection");
							HandleChannelSwitch();
							continue;
						}
						throw;
					}
					break;
				}
				return;
			}
			try
			{
				Connect();
			}
			finally
			{
				Disconnect();
			}
		}

		public override void Connect()
		{
			if (clusterManager == null)
			{
				throw new EHz(LogName, "The instance of ClusterManager cannot be empty.");
			}
			clusterManager.w();
			clusterManager.L();
			// If the inner Connect succeeds but GetIsolationLevel then fails with a retryable
			// error, state stays 1. The next pass then skips Connect and only rereads the level.
			while (state != StateReady)
			{
				try
				{
					if (state == StateDisconnected)
					{
						innerAccess.Connect();
						state = StateConnected;
					}
					isolationLevel = innerAccess.GetIsolationLevel();
					inTransaction = false;
					state = StateReady;
				}
				catch (Exception ex2)
				{
					System.Exception innerException = clusterManager.f(ex2);
					if (innerException != null)
					{
						clusterManager.g(innerException, "connect");
						continue;
					}
					throw;
				}
			}
		}

		public override void Disconnect()
		{
			try
			{
				innerAccess.Disconnect();
			}
			catch (Exception ex)
			{
				WriteLog(1, LogName, string.Format("Failed to execute method disconnect, error message: {0}", PlatformFilter.GetExceptionMessage(ex)));
				throw;
			}
			finally
			{
				// Runs even when the inner disconnect throws, so state is reset and
				// clusterManager.c is called in every case.
				state = StateDisconnected;
				clusterManager.c();
			}
		}

		public override void Reset()
		{
			innerAccess.Reset();
		}

		public override void BeginTransaction()
		{
			while (true)
			{
				try
				{
					innerAccess.BeginTransaction();
					// Set only after the inner begin succeeds; a retried begin runs after
					// HandleChannelSwitch.
					inTransaction = true;
				}
				catch (Exception ex2)
				{
					System.Exception innerException = clusterManager.f(ex2);
					if (innerException != null)
					{
						clusterManager.g(innerException, "beginTransaction");
						HandleChannelSwitch();
						continue;
					}
					throw;
				}
				break;
			}
		}

		public override void CommitTransaction()
		{
			// Commit is not retried: a failure is logged at level 5 and rethrown with
			// inTransaction left as it was.
			try
			{
				innerAccess.CommitTransaction();
			}
			catch (Exception ex)
			{
				WriteLog(5, LogName, string.Format("Failed to commit transaction, error message: {0}", PlatformFilter.GetExceptionMessage(ex)));
				throw ex;
			}
			inTransaction = false;
			clusterManager.O();
			HandleChannelSwitch();
		}

		/// <summary>
		/// A successful rollback clears inTransaction.
		/// </summary>
		public override void RollbackTransaction()
		{
			// Like commit, a failed rollback is not retried and leaves inTransaction set; unlike
			// commit, a successful rollback is not followed by a channel switch.
			try
			{
				innerAccess.RollbackTransaction();
			}
			catch (Exception ex)
			{
				WriteLog(5, LogName, string.Format("Failed to rollback transaction, error message: {0}", PlatformFilter.GetExceptionMessage(ex)));
				throw ex;
			}
			inTransaction = false;
		}

		private void HandleChannelSwitch()
		{
			while (true)
			{
				// Loops until the channel returned by clusterManager.i reports f() as true.
				// inTransaction is cleared before channel.m runs, and a retryable failure of m is
				// logged and the loop repeats.
				gW channel = clusterManager.i();
				if (channel.f())
				{
					break;
				}
				try
				{
					inTransaction = false;
					channel.m();
				}
				catch (Exception ex2)
				{
					System.Exception innerException = clusterManager.f(ex2);
					if (innerException != null)
					{
						WriteLog(1, LogName, string.Format("Switch successfully, but failed to update the transaction status, error message: {0}", PlatformFilter.GetExceptionMessage(innerException)));
						clusterManager.g(innerException, "onChannelSwitched");
						continue;
					}
					throw;
				}
				break;
			}
		}

		private void WriteLog(int level, string logName, string log)
		{
			if (dataConnection.GetLogger() != null)
			{
				dataConnection.GetLogger().Log(level, logName, log);
			}
		}

		/// <summary>
		/// The relational calls bypass the invoker and have no retry; when the inner access is not
		/// relational they return null or do nothing.
		/// </summary>
		public IResultSet GetRelationalCatalogs(string filter)
		{
			if (innerAccess is IRelationalDataAccess)
			{
				return ((IRelationalDataAccess)innerAccess).GetRelationalCatalogs(filter);
			}
			return null;
		}

		public IResultSet GetRelationalUsers(string filter)
		{
			if (innerAccess is IRelationalDataAccess)
			{
				return ((IRelationalDataAccess)innerAccess).GetRelationalUsers(filter);
			}
			return null;
		}

		public void ChangeCatalog(string databaseName)
		{
			if (innerAccess is IRelationalDataAccess)
			{
				((IRelationalDataAccess)innerAccess).ChangeCatalog(databaseName);
			}
		}
	}
}
