using System;
using System.Collections;
using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// One statement of a command: its parsed SQL (v()/GetQuery()), the session it runs on, its
  /// timeout, behaviour and context variables. It runs through the session's data access chain
  /// (jSH), which the SQL engine executes the statement with.
  /// </summary>
  internal class AdoStatement {
    private ConnectionContext2 context;
    private int commandType;
    private SqlParser query;
    private int timeout;
    private int behavior;
    private Hashtable variables = new Hashtable();
    private IResultSet openResult;
    private bool closed;

    public AdoStatement(ConnectionContext2 context, int commandType, string commandText) {
      this.context = context;
      this.commandType = commandType;
      this.query = SqlParser.Parse(commandText);
    }

    /// <summary>A statement whose session and SQL are given later (p(), jSQ()).</summary>
    public AdoStatement() { }

    public ConnectionContext2 Context { get { return context; } }
    protected internal ConnectionContext2 jeu { get { return context; } }
    protected internal ConnectionContext2 jev { get { return context; } }
    /// <summary>The parsed statement (a subclass may rewrite it).</summary>
    protected internal SqlParser G { get { return query; } set { query = value; } }
    /// <summary>The parameters of the running execution.</summary>
    protected internal QueryParameterCollection k { get { return parameters; } }
    /// <summary>The statement a subclass keeps prepared on the data access between executions.</summary>
    protected internal IDataStatement jew;
    /// <summary>The statement's prepared form (jWA), kept with jew between executions.</summary>
    protected internal PreparedStatement jex;
    /// <summary>Set on a statement the provider restricts: it runs only when the session allows it (ConnectionContext2.UW).</summary>
    protected internal bool jfe;
    /// <summary>The session's data access chain.</summary>
    protected internal IDataAccess i() { return context == null ? null : context.Fz(); }
    /// <summary>The behaviour (CommandBehavior flags) of the running execution.</summary>
    protected internal int C() { return behavior; }
    /// <summary>A statement of the data access for the query.</summary>
    protected internal IDataStatement QW(IDataAccess access, SQLQuery sql) { return access.CreateStatement(sql); }
    /// <summary>The metadata of the session's data (tables, columns, procedure parameters).</summary>
    protected internal ConnectionContext2 q() { return context; }
    /// <summary>The prepared form of the statement: the one jWA made, else one made from the parsed statement.</summary>
    protected internal PreparedStatement J() { return jex ?? new PreparedStatement(query); }
    /// <summary>Drops the data statement and prepared form kept between executions, so the next run builds them again.</summary>
    protected internal void gT() {
      if (jew != null) jew.Close();
      jew = null;
      jex = null;
    }
    /// <summary>Binds the parameter values to the statement's markers; date values are read in the source's formats.</summary>
    protected internal void y(SqlParser parsed, QueryParameterCollection values, SourceDataTimeFormats formats) {
      if (values == null || parsed.GetStatement() == null) return;
      foreach (QueryParameter value in values) {
        if (value != null) value.SetSourceDateTimeFormats(formats);
      }
      QueryProcessor.BindParameters(parsed.GetStatement(), values);
    }

    public SqlParser GetQuery() { return query; }
    public SqlParser v() { return query; }
    /// <summary>Takes another parse of the statement (when the session changed).</summary>
    public void jSQ(SqlParser parsed) { query = parsed; }
    public void SetTimeout(int seconds) { timeout = seconds; }
    public void v(int seconds) { timeout = seconds; }
    /// <summary>The command type (1 text, 4 stored procedure) the statement's queries are made with.</summary>
    public int K() { return commandType; }
    public void J(int type) { commandType = type; }
    public void SetConnectionContext(ConnectionContext2 value) { context = value; }
    public void p(ConnectionContext2 value) { context = value; }
    public ConnectionContext2 GetConnectionContext() { return context; }
    public ConnectionContext2 a() { return context; }
    public void SetContextVariables(Hashtable values) { variables = values ?? new Hashtable(); }
    public void b(Hashtable values) { SetContextVariables(values); }
    /// <summary>The behaviour (CommandBehavior flags) the next execution uses.</summary>
    public void f(int value) { behavior = value; }

    /// <summary>What the command must check before it runs: 2 open the connection, 4 validate the licence.</summary>
    public int GetStatementFlags() { return 2 | 4; }
    public virtual int jWX() { return GetStatementFlags(); }

    /// <summary>The table the statement reads, or null when it reads none.</summary>
    public SqlTable gv() {
      SqlStatement statement = query == null ? null : query.GetStatement();
      return statement == null ? null : statement.GetTable();
    }
    /// <summary>True when the statement calls a stored procedure.</summary>
    public bool U() { return commandType == 4; }
    /// <summary>The result still open, or null.</summary>
    public IResultSet y() { return openResult; }

    /// <summary>Checks made before the statement runs (a subclass adds its own).</summary>
    protected internal virtual void jWE() {
      if (closed) throw new InvalidOperationException("The statement is closed.");
    }
    /// <summary>Rewrites the parsed statement before it runs (a subclass adds its own).</summary>
    protected internal virtual void jWF() { }
    /// <summary>Runs the statement with the parameters of the execution.</summary>
    protected internal virtual IResultSet jWd() {
      IDataAccess access = context == null ? null : context.Fz();
      if (access == null) throw new ProviderException("500", "The connection has no data access to run the statement: " + (query == null ? "" : query.GetOriginal()));
      IDataStatement statement = access.CreateStatement(new SQLQuery(query, commandType));
      statement.SetTimeout(timeout);
      openResult = access.ExecuteQuery(statement, parameters, behavior);
      return openResult;
    }
    private QueryParameterCollection parameters;

    /// <summary>Runs the statement with the parameters and returns its result.</summary>
    public IResultSet jSH(QueryParameterCollection parameters) {
      this.parameters = parameters;
      jWE();
      jWF();
      return jWd();
    }
    /// <summary>Prepares the statement on the data access chain when the session has one.</summary>
    public void jWA() {
      IDataAccess access = context == null ? null : context.Fz();
      if (access != null) {
        access.PrepareQuery(access.CreateStatement(new SQLQuery(query, commandType)));
        jex = new PreparedStatement(query);
      }
    }
    /// <summary>Makes the statement ready again after the session was opened.</summary>
    public void jWO() { closed = false; }
    /// <summary>Cancels the running statement: its open result is closed.</summary>
    public void jWN() {
      if (openResult != null) openResult.Close();
      openResult = null;
    }
    public void Close() {
      jWN();
      closed = true;
    }
    public void jWu() { Close(); }
  }
}
