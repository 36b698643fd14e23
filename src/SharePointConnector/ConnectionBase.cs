using System;
using System.Collections;
using System.Data;
using System.Data.CData.Excel;
using System.Data.Common;

namespace SharePointConnector {
  /// <summary>
  /// The base of the connections: the connection string, the properties given to the session,
  /// the session (_g) that opens, tests and closes the data source, and the schema and config
  /// calls that go to it.
  /// </summary>
  public abstract class ConnectionBase : DbConnection {
    internal string _ConnString = "";
    internal ConnectionContext2 _g;
    internal PropertyDictionary _props = new PropertyDictionary();
    internal LogEventHandler _Log;
    internal SyncTransformEventHandler SyncTransformSchemaInternal;
    internal PropertyDictionary UserInputProperties;
    internal object CustomLogger;

    internal abstract DbConnectionStringBuilder ConnString { get; }
    internal abstract ConnectionContext2 DataConnection { get; }
    internal abstract void Initialize();

    /// <summary>Opens the session, creating it first when needed.</summary>
    public override void Open() {
      if (_g == null) Initialize();
      _g.Open();
    }
    public override void Close() {
      if (_g != null) _g.Close();
    }

    internal ConnectionContext2 GetConnectionContext() { return DataConnection; }
    internal StatementFactory GetStatementFactory() { return DataConnection.dW(); }

    internal ConnectionContext2 h() { return GetConnectionContext(); }
    internal StatementFactory K() { return GetStatementFactory(); }
    /// <summary>A statement of the session for a command type and text.</summary>
    internal AdoStatement J(int commandType, string commandText) { return GetStatementFactory().dt(DataConnection, commandType, commandText); }
    /// <summary>Commits the session's transaction.</summary>
    internal void y() { DataConnection.CommitTransaction(); }
    /// <summary>Rolls back the session's transaction.</summary>
    internal void f() { DataConnection.RollbackTransaction(); }

    internal Hashtable GetLastResultCore() { return DataConnection.GetLastResult(); }
    internal void TestConnectionCore() {
      if (_g == null) Initialize();
      _g.TestConnection();
    }
    internal DataTable SchemaInternal(string collection, string[] restrictions) {
      if (State != ConnectionState.Open) Open();
      return DataConnection.GetSchemaTable(collection, restrictions);
    }
    internal string ExecuteConfig(ConfigRequest request) { return DataConnection.Config(request); }
  }
}
