using System;
using System.Collections;
using System.Data.Common;
using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// The base of the commands: the statement the subclass prepares, its parsers, context
  /// variables and parameters, and the reader last returned (O).
  /// </summary>
  public abstract class CDataCommandBase : DbCommand {
    internal DbDataReader O;

    internal abstract SqlParser GetSqlParser(string commandText);
    internal abstract AdoStatement GetCDataStatement();
    internal abstract Hashtable GetContextVariables();
    internal abstract QueryParameterCollection DeriveParameters();

    /// <summary>Closes the reader last returned.</summary>
    protected virtual void Close() {
      if (O != null && !O.IsClosed) O.Close();
      O = null;
    }

    protected override void Dispose(bool disposing) {
      if (disposing) Close();
      base.Dispose(disposing);
    }
  }
}
