using System;
using System.Data;
using System.Data.Common;
using App.Licensing;

namespace System.Data.CData.JSON
{
	/// <summary>
	/// A transaction against a JSON data source. Commit and rollback go to the connection's session.
	/// </summary>
	public class JSONTransaction : DbTransaction {
		private JSONConnection connection;
		/// <summary>
		/// Set false by Commit or Rollback, so each may run only once and Dispose rolls back only a
		/// pending transaction.
		/// </summary>
		private bool open;
		private IsolationLevel isolationLevel;

		public JSONTransaction(JSONConnection connection) : this(connection, IsolationLevel.ReadCommitted) {}

		public JSONTransaction(JSONConnection connection, IsolationLevel isolationLevel) {
			this.connection = connection;
			this.open = true;
			this.isolationLevel = isolationLevel;
		}

		public override IsolationLevel IsolationLevel {
			get { return this.isolationLevel; }
		}

		public override void Commit() {
			if (!open)
				throw new InvalidOperationException(MessageFormatter.Format("Transaction has already been committed or is not pending", new object[0]));
			// With no connection the transaction is still marked finished.
			if (connection != null)
				connection.GetProviderConnection().CommitTransaction();
			open = false;
		}

		public override void Rollback() {
			if (!open)
				throw new InvalidOperationException(MessageFormatter.Format("Transaction has already been committed or is not pending", new object[0]));
			if (connection != null)
				connection.GetProviderConnection().RollbackTransaction();
			open = false;
		}

		protected override DbConnection DbConnection {
			get { return this.connection; }
		}

		public JSONConnection Connection {
			get { return this.connection; }
		}

		protected override void Dispose(bool disposing) {
			// Disposing a transaction that is still pending rolls it back; a finished one is left
			// alone.
			if (disposing && open && Connection != null) {
				Rollback();
			}
		}
	}
}
