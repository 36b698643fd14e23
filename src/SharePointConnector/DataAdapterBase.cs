using System;
using System.Data.Common;

namespace SharePointConnector {
  /// <summary>
  /// The base of the data adapters: the subclass names the connection its commands use and how
  /// errors are raised.
  /// </summary>
  public abstract class DataAdapterBase : DbDataAdapter {
    private int updateBatchSize = 1;
    internal int y() { return updateBatchSize; }
    internal void D(int value) { updateBatchSize = value; }

    protected abstract ConnectionBase GetConnection();
    protected abstract DbException CreateDbException(string message, Exception innerException);
  }
}
