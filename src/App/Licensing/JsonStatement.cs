using System;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// A statement of the JSON data access: the query, its parameters and its timeout.
	/// </summary>
	internal sealed class JsonStatement : IDataStatement
	{
		/// <summary>
		/// Null until SetQuery is called with a query.
		/// </summary>
		private SQLQuery query;
		/// <summary>
		/// Null until SetQueryParameters is called.
		/// </summary>
		private QueryParameterCollection parameters;
		private int timeout;
		private bool passThrough;
		private bool disableThreading;
		/// <summary>
		/// 32 hex digits with no dashes, new for each statement.
		/// </summary>
		private readonly string id = Guid.NewGuid().ToString("N");

		public JsonStatement(SQLQuery query) {
			this.query = query;
		}

		/// <summary>
		/// This statement has no connection; callers get null.
		/// </summary>
		public IDataConnection GetConnection() { return null; }
		public string GetUserStatementId() { return id; }
		public int GetTimeout() { return timeout; }
		public void SetTimeout(int timeout) { this.timeout = timeout; }
		public bool GetQueryPassThrough() { return passThrough; }
		public void SetQueryPassThrough(bool passThrough) { this.passThrough = passThrough; }
		public SQLQuery GetQuery() { return query; }
		public void SetQuery(SQLQuery query) { this.query = query; }
		public QueryParameterCollection GetQueryParameters() { return parameters; }
		public void SetQueryParameters(QueryParameterCollection parameters) { this.parameters = parameters; }
		/// <summary>
		/// Holds no resources, so there is nothing to release.
		/// </summary>
		public void Close() { }
		public void SetDisableThreading(bool disableThreading) { this.disableThreading = disableThreading; }
		public bool GetDisableThreading() { return disableThreading; }
	}
}
