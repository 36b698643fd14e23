using System;
using System.Collections.Generic;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// One call of a built-in procedure: its inputs, its connection, and the outputs and messages
	/// it leaves, which become its result row.
	/// </summary>
	internal sealed class RequestContext
	{
		private readonly ProviderConnection connection;
		internal readonly ConnectionParameters Inputs;
		private readonly List<KeyValuePair<string, string>> outputs = new List<KeyValuePair<string, string>>();
		internal readonly List<KeyValuePair<string, string>> Messages = new List<KeyValuePair<string, string>>();

		public RequestContext(ProviderConnection connection, ConnectionParameters inputs) {
			this.connection = connection;
			this.Inputs = inputs;
		}

		/// <summary>
		/// An input value, or null.
		/// </summary>
		public string GetInput(string name) {
			return Inputs.Get(name);
		}

		/// <summary>
		/// An object of the call: "connection" is the session; other names give the input value.
		/// </summary>
		public object GetObject(string name) {
			if (PlatformFilter.EqualsIgnoreCase(name, "connection"))
				return connection;
			return Inputs.Get(name);
		}

		public void Execute(ColumnDiscoveryCommand command, ConnectionParameters parameters, ISchemaWriter writer) {
			command.Run(this, parameters, writer);
		}

		public void SetOutput(string name, string value) {
			outputs.RemoveAll(o => PlatformFilter.EqualsIgnoreCase(o.Key, name));
			outputs.Add(new KeyValuePair<string, string>(name, value));
		}

		public void AddMessage(string name, string message) {
			Messages.Add(new KeyValuePair<string, string>(name, message));
			Log(LogLevel.Info, name + ": " + message);
		}

		internal void Log(int level, string message) {
			ILogger logger = connection.GetLogger();
			if (logger != null && level <= connection.GetPropertyInt32("Verbosity", 1))
				logger.Log(level, "", message);
		}

		/// <summary>
		/// One row holding the outputs, with "Success" as Result when the procedure set none.
		/// </summary>
		internal IResultSet GetResult() {
			if (outputs.Count == 0)
				outputs.Add(new KeyValuePair<string, string>("Result", "Success"));
			ColumnInfo[] columns = new ColumnInfo[outputs.Count];
			object[] row = new object[outputs.Count];
			for (int i = 0; i < outputs.Count; i++) {
				columns[i] = new ColumnInfo(outputs[i].Key, (int)DataType.VARCHAR, 2000);
				row[i] = outputs[i].Value;
			}
			return new RowsResultSet(columns, new List<object[]> { row }, 0);
		}
	}
}
