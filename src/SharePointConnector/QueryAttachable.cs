using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// A statement of the data access chain: the query with its parameters and timeout. A statement
  /// made without a session takes the one of the ADO statement it is attached to (y).
  /// </summary>
  internal sealed class QueryAttachable : IDataStatement {
    private IDataConnection connection;
    private SQLQuery query;
    private QueryParameterCollection parameters = new QueryParameterCollection();
    private int timeout;
    private bool passThrough;
    private bool disableThreading;

    public QueryAttachable(IDataConnection connection, SQLQuery query) {
      this.connection = connection;
      this.query = query;
    }

    /// <summary>Attaches the statement to the ADO statement that runs it.</summary>
    public void y(AdoStatement statement) {
      if (connection == null) connection = statement.a();
    }

    public IDataConnection GetConnection() { return connection; }
    public string GetUserStatementId() { return query == null ? null : query.GetQueryId(); }
    public int GetTimeout() { return timeout; }
    public void SetTimeout(int value) { timeout = value; }
    public bool GetQueryPassThrough() { return passThrough; }
    public void SetQueryPassThrough(bool value) { passThrough = value; }
    public SQLQuery GetQuery() { return query; }
    public void SetQuery(SQLQuery value) { query = value; }
    public QueryParameterCollection GetQueryParameters() { return parameters; }
    public void SetQueryParameters(QueryParameterCollection value) { parameters = value; }
    public void Close() { }
    public void SetDisableThreading(bool value) { disableThreading = value; }
    public bool GetDisableThreading() { return disableThreading; }
  }
}
