using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// Reads the procedure a stored-procedure command names: an optional EXEC, EXECUTE or CALL
  /// (also inside "{ }"), then [catalog.][schema.]name, quoted or not.
  /// </summary>
  internal static class ProcedureNameParser {
    /// <summary>The parts of the name as the text gives them.</summary>
    public static string[] i(SqlTokenizer tokenizer) {
      SqlToken token = tokenizer.NextToken();
      if (token != null && token.Kind == TokenKind.ESCInitiator) token = tokenizer.NextToken();
      if (token != null && (token.Is("EXEC") || token.Is("EXECUTE") || token.Is("CALL"))) token = tokenizer.NextToken();
      ItemList<string> parts = new ItemList<string>();
      while (token != null && (token.Kind == SqlToken.TOKEN_UNQUOTED_NAME || token.Kind == TokenKind.Identifier)) {
        parts.Add(token.Value);
        SqlToken next = tokenizer.LookaheadToken2();
        if (next == null || next.Kind != TokenKind.Dot) break;
        tokenizer.NextToken();
        token = tokenizer.NextToken();
      }
      if (parts.GetCount() == 0) throw new ParseException("ProcedureNameParser", "No procedure name in: " + tokenizer.GetText());
      return parts.f();
    }

    /// <summary>The table of a name's parts: the last is the name, the ones before it the schema and catalog.</summary>
    public static SqlTable w(string[] parts) {
      int n = parts.Length;
      return new SqlTable(n > 2 ? parts[n - 3] : null, n > 1 ? parts[n - 2] : null, parts[n - 1]);
    }

    public static SqlTable p(SqlTokenizer tokenizer) { return w(i(tokenizer)); }
  }
}
