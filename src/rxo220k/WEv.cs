/*
 * Forwards connection work to C and retries it across cluster channels kept by clusterManager.
 * Each retrying path passes a caught exception to clusterManager.o. A null result rethrows;
 * otherwise the result goes to clusterManager.q and, outside Connect, SwitchChannels runs before
 * the call is repeated. The loops have no retry count, so they end only on success or on a null
 * from o. DU installs FailoverInvoker into S so that delegated calls follow the same loop. The
 * state and inTransaction fields are shared by every path: an open transaction turns off retrying
 * in the invoker.
 */
using System;
using EvdeFen.Sql;
using rxo220k;

namespace rxo220k
{
	internal class WEv : WtC, IRelationalDataAccess
	{
		/// <summary>
		/// The state values step 0 → 1 → 2 in Connect. The field starts at 0, meaning nothing is
		/// connected yet.
		/// </summary>
		private static readonly int StateDisconnected = 0;
		private static readonly int StateConnected = 1;
		private static readonly int StateReady = 2;
		private Wml clusterManager = null;
		private int state = 0;
		/// <summary>
		/// Set by BeginTransaction and cleared by commit, rollback, Connect and SwitchChannels.
		/// While it is true, FailoverInvoker rethrows instead of switching channels.
		/// </summary>
		private bool inTransaction = false;
		private int isolationLevel = 0;
		private static readonly string LogSource = "[Cluster]";

		/// <summary>
		/// Runs a delegate and repeats it after a channel switch until it succeeds or the error
		/// cannot be failed over.
		/// </summary>
		internal sealed class FailoverInvoker : WtQ
		{
			private WEv owner;
			private IDataAccess dataAccess;
			private IDataConnection connection;

			public FailoverInvoker(WEv owner, IDataAccess dataAccess, IDataConnection dataConnection)
			{
				this.owner = owner;
				this.dataAccess = dataAccess;
				this.connection = dataConnection;
			}

			public override object IT(Delegate _delegate, object[] array)
			{
				object result = null;
				while (true)
				{
					try
					{
						result = _delegate.DynamicInvoke(array);
						break;
					}
					catch (Exception ex)
					{
						if (this.owner.inTransaction)
						{
							// DynamicInvoke wraps the target's exception in a
							// TargetInvocationException, so InnerException is the one rethrown.
							throw ex.InnerException;
						}
						Exception ex2 = this.owner.clusterManager.o(ex);
						if (ex2 == null)
						{
							throw ex.InnerException;
						}
						string name = _delegate.Method.Name;
						this.owner.clusterManager.q(ex2, name);
						this.owner.SwitchChannels();
						// Only for these two method names, the first argument must be an
						// IDataStatement. It is closed, with close errors logged at level 3 and
						// ignored, and replaced by a statement built from its query, so the retry
						// does not reuse the old statement.
						if (WnC.Ep(name, "prepareQuery") || WnC.Ep(name, "executeQuery"))
						{
							if (!(array[0] is IDataStatement))
							{
								throw new Exception(WnC.Wf("Invalid method name: {0}", name));
							}
							try
							{
								((IDataStatement)array[0]).Close();
							}
							catch (Exception ex3)
							{
								if (this.connection.GetLogger() != null)
								{
									this.connection.GetLogger().Log(3, WEv.LogSource, WnC.Wf("Failed to close current statement, error message: {0}", WnC.vp(ex3)));
								}
							}
							array[0] = this.owner.CreateStatement(((IDataStatement)array[0]).GetQuery());
						}
					}
				}
				return result;
			}
		}

		public override void DU()
		{
			// Wraps C and base.u into the invoker assigned to S.
			this.S = new WEv.FailoverInvoker(this, this.C, base.u);
		}

		public override void TestConnection()
		{
			// When disconnected, the test is a full Connect. The finally Disconnect runs even
			// after the return, so the object is left disconnected either way.
			if (this.state == WEv.StateDisconnected)
			{
				try
				{
					this.Connect();
					return;
				}
				finally
				{
					this.Disconnect();
				}
			}
			while (true)
			{
				try
				{
					this.C.TestConnection();
					break;
				}
				catch (Exception ex)
				{
					Exception ex2 = this.clusterManager.o(ex);
					if (ex2 == null)
					{
						throw;
					}
					this.clusterManager.q(ex2, "testConnection");
					this.SwitchChannels();
				}
			}
		}

		public override void Connect()
		{
			if (this.clusterManager == null)
			{
				throw new mI(WEv.LogSource, "The instance of ClusterManager cannot be empty.");
			}
			this.clusterManager.N();
			this.clusterManager.a();
			// Once Connect has succeeded, state 1 means a later failure in GetIsolationLevel
			// retries only that step and does not reconnect. Unlike the other loops, no
			// SwitchChannels runs here.
			while (this.state != WEv.StateReady)
			{
				try
				{
					if (this.state == WEv.StateDisconnected)
					{
						this.C.Connect();
						this.state = WEv.StateConnected;
					}
					this.isolationLevel = this.C.GetIsolationLevel();
					this.inTransaction = false;
					this.state = WEv.StateReady;
				}
				catch (Exception ex)
				{
					Exception ex2 = this.clusterManager.o(ex);
					if (ex2 == null)
					{
						throw;
					}
					this.clusterManager.q(ex2, "connect");
				}
			}
		}

		public override void Disconnect()
		{
			try
			{
				this.C.Disconnect();
			}
			catch (Exception ex)
			{
				this.Log(1, WEv.LogSource, WnC.Wf("Failed to execute method disconnect, error message: {0}", WnC.vp(ex)));
				throw;
			}
			finally
			{
				// Runs even when C.Disconnect throws, so state is reset and clusterManager.B is
				// called before the logged exception propagates.
				this.state = WEv.StateDisconnected;
				this.clusterManager.B();
			}
		}

		public override void Reset()
		{
			this.C.Reset();
		}

		public override void BeginTransaction()
		{
			while (true)
			{
				try
				{
					this.C.BeginTransaction();
					this.inTransaction = true;
					break;
				}
				catch (Exception ex)
				{
					Exception ex2 = this.clusterManager.o(ex);
					if (ex2 == null)
					{
						throw;
					}
					this.clusterManager.q(ex2, "beginTransaction");
					this.SwitchChannels();
				}
			}
		}

		public override void CommitTransaction()
		{
			try
			{
				this.C.CommitTransaction();
			}
			catch (Exception ex)
			{
				this.Log(5, WEv.LogSource, WnC.Wf("Failed to commit transaction, error message: {0}", WnC.vp(ex)));
				throw ex;
			}
			// Reached only if the commit succeeded. A failed commit leaves inTransaction true, so
			// later invoker calls keep rethrowing instead of failing over.
			this.inTransaction = false;
			this.clusterManager.p();
			this.SwitchChannels();
		}

		public override void RollbackTransaction()
		{
			try
			{
				this.C.RollbackTransaction();
			}
			catch (Exception ex)
			{
				this.Log(5, WEv.LogSource, WnC.Wf("Failed to rollback transaction, error message: {0}", WnC.vp(ex)));
				throw ex;
			}
			// Cleared only on success. Unlike commit, no channel switch follows a rollback.
			this.inTransaction = false;
		}

		private void SwitchChannels()
		{
			while (true)
			{
				WfE wfE = this.clusterManager.r();
				// A true result from f() ends the loop without calling u. Otherwise inTransaction
				// is cleared before u runs, and a failure of u either rethrows or loops for
				// another channel from r().
				if (wfE.f())
				{
					break;
				}
				try
				{
					this.inTransaction = false;
					wfE.u();
					break;
				}
				catch (Exception ex)
				{
					Exception ex2 = this.clusterManager.o(ex);
					if (ex2 == null)
					{
						throw;
					}
					this.Log(1, WEv.LogSource, WnC.Wf("Switch successfully, but failed to update the transaction status, error message: {0}", WnC.vp(ex2)));
					this.clusterManager.q(ex2, "onChannelSwitched");
				}
			}
		}

		private void Log(int num, string text, string message)
		{
			if (base.u.GetLogger() != null)
			{
				base.u.GetLogger().Log(num, text, message);
			}
		}

		public IResultSet GetRelationalCatalogs(string text)
		{
			// These relational calls bypass the failover loop. They return null, or do nothing,
			// when C does not implement IRelationalDataAccess.
			if (this.C is IRelationalDataAccess)
			{
				return ((IRelationalDataAccess)this.C).GetRelationalCatalogs(text);
			}
			return null;
		}

		public IResultSet GetRelationalUsers(string text)
		{
			if (this.C is IRelationalDataAccess)
			{
				return ((IRelationalDataAccess)this.C).GetRelationalUsers(text);
			}
			return null;
		}

		public void ChangeCatalog(string text)
		{
			if (this.C is IRelationalDataAccess)
			{
				((IRelationalDataAccess)this.C).ChangeCatalog(text);
			}
		}
	}
}
