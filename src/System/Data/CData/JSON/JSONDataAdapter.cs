using System;
using System.Data;
using System.Data.Common;

namespace System.Data.CData.JSON
{
	/// <summary>
	/// A set of SQL commands and a JSON connection used to fill a DataSet and update the data source.
	/// </summary>
	[System.ComponentModel.DesignerCategory("Code")]
	public class JSONDataAdapter : DbDataAdapter, IDbDataAdapter, IDataAdapter
	{
		private JSONCommand selectCommand;
		private JSONCommand insertCommand;
		private JSONCommand updateCommand;
		private JSONCommand deleteCommand;

		public JSONDataAdapter() : base() {
		}

		public JSONDataAdapter(JSONCommand command) : base() {
			this.selectCommand = command;
		}

		public JSONDataAdapter(string commandText, JSONConnection connection) : base() {
			this.selectCommand = new JSONCommand(commandText, connection);
		}

		public JSONDataAdapter(string commandText, string connectionString) : base() {
			this.selectCommand = new JSONCommand(commandText, new JSONConnection(connectionString));
		}

		new public JSONCommand SelectCommand {
			get { return this.selectCommand; }
			set { this.selectCommand = value; }
		}

		/// <summary>
		/// Re-implementing the interface means callers holding the adapter as IDbDataAdapter read
		/// and write these same fields. A command of another type fails the cast.
		/// </summary>
		IDbCommand IDbDataAdapter.SelectCommand {
			get { return this.selectCommand; }
			set { this.selectCommand = (JSONCommand) value; }
		}

		new public JSONCommand InsertCommand {
			get { return this.insertCommand; }
			set { this.insertCommand = value; }
		}

		IDbCommand IDbDataAdapter.InsertCommand {
			get { return this.insertCommand; }
			set { this.insertCommand = (JSONCommand) value; }
		}

		new public JSONCommand UpdateCommand {
			get { return this.updateCommand; }
			set { this.updateCommand = value; }
		}

		IDbCommand IDbDataAdapter.UpdateCommand {
			get { return this.updateCommand; }
			set { this.updateCommand = (JSONCommand) value; }
		}

		new public JSONCommand DeleteCommand {
			get { return this.deleteCommand; }
			set { this.deleteCommand = value; }
		}

		IDbCommand IDbDataAdapter.DeleteCommand {
			get { return this.deleteCommand; }
			set { this.deleteCommand = (JSONCommand) value; }
		}

		/// <summary>
		/// Keys into the base Events list. The add/remove accessors and the On methods must use the
		/// same key for handlers to be found.
		/// </summary>
		private static readonly object EventRowUpdated = new object();
		private static readonly object EventRowUpdating = new object();

		/// <summary>
		/// Handlers run only when one is registered and the arguments are not null.
		/// </summary>
		override protected void OnRowUpdating(RowUpdatingEventArgs value) {
			if (this.Events[EventRowUpdating] is EventHandler<RowUpdatingEventArgs> eh && (value != null)) {
				eh(this, value);
			}
		}

		override protected void OnRowUpdated(RowUpdatedEventArgs value) {
			if (this.Events[EventRowUpdated] is EventHandler<RowUpdatedEventArgs> eh && (value != null)) {
				eh(this, value);
			}
		}

		public event EventHandler<RowUpdatingEventArgs> RowUpdating {
			add { this.Events.AddHandler(EventRowUpdating, value); }
			remove { this.Events.RemoveHandler(EventRowUpdating, value); }
		}

		public event EventHandler<RowUpdatedEventArgs> RowUpdated {
			add { this.Events.AddHandler(EventRowUpdated, value); }
			remove { this.Events.RemoveHandler(EventRowUpdated, value); }
		}
	}
}
