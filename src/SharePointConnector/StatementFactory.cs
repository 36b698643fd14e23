using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// Makes the statement a command runs, for a session, a command type and its text: EXEC runs as an
  /// ExecStoredProcedureStatement, CALL and a stored-procedure command (type 4) as a
  /// StoredProcedureStatement; a stored-procedure command may give the procedure by name alone.
  /// </summary>
  internal class StatementFactory {
    public AdoStatement CreateStatement(ConnectionContext2 context, int commandType, string commandText) {
      SqlParser parsed;
      try {
        parsed = SqlParser.Parse(commandText);
      } catch (EvdeFen.Sql.ParseException) {
        if (commandType != 4) throw;
        parsed = new SqlParser(commandText, null, StatementType.SP);
      }
      // The steps the session configures (ProviderSetup: DbOptions.NormalizationOptions); none set runs none.
      SqlParser.Normalize(parsed, context, null, NormalizationOption.BuildNormalizationOption((string[])context.GetDbOption(DbOptions.NormalizationOptions)));
      AdoStatement statement;
      if (parsed.GetExec() != null) statement = new ExecStoredProcedureStatement();
      else if (commandType == 4 || parsed.GetCallable() != null) statement = new StoredProcedureStatement();
      else statement = new AdoStatement();
      statement.p(context);
      statement.jSQ(parsed);
      statement.J(commandType);
      return statement;
    }
    public AdoStatement dt(ConnectionContext2 context, int commandType, string commandText) { return CreateStatement(context, commandType, commandText); }
  }
}
