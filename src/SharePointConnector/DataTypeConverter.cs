using System;
using System.Data;
using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// Conversions between .NET types, DbType and the SQL engine's data types (EvdeFen.Sql.DataType).
  /// </summary>
  internal static class DataTypeConverter {
    /// <summary>The logger of a context: its "logger" object when that is an ILogger, otherwise null (no logging).</summary>
    public static ILogger GetLogger(ConnectionContext context) { return context == null ? null : context.GetObject("logger") as ILogger; }

    /// <summary>True when the context runs an offline test (input "offlinetest" true): fixed timestamps and ids.</summary>
    public static bool IsOfflineTest(ConnectionContext context) { return context != null && AttributeMatcher.ToBoolean(context.GetInput("offlinetest"), false); }

    /// <summary>The behaviour flags as the statement takes them.</summary>
    public static int b(CommandBehavior behavior) { return (int)behavior; }

    /// <summary>The DbType of a .NET type.</summary>
    public static DbType o(Type type) {
      if (type == null) return DbType.Object;
      if (type == typeof(string)) return DbType.String;
      if (type == typeof(bool)) return DbType.Boolean;
      if (type == typeof(byte)) return DbType.Byte;
      if (type == typeof(short)) return DbType.Int16;
      if (type == typeof(int)) return DbType.Int32;
      if (type == typeof(long)) return DbType.Int64;
      if (type == typeof(float)) return DbType.Single;
      if (type == typeof(double)) return DbType.Double;
      if (type == typeof(decimal)) return DbType.Decimal;
      if (type == typeof(DateTime)) return DbType.DateTime;
      if (type == typeof(TimeSpan)) return DbType.Time;
      if (type == typeof(byte[])) return DbType.Binary;
      if (type == typeof(Guid)) return DbType.Guid;
      return DbType.Object;
    }

    /// <summary>The DbType of an SQL engine data type.</summary>
    public static DbType uL(int dataType) {
      switch ((DataType)dataType) {
        case DataType.BINARY: return DbType.Binary;
        case DataType.BIT: return DbType.Boolean;
        case DataType.DATE: return DbType.Date;
        case DataType.TIMESTAMP: return DbType.DateTime;
        case DataType.DECIMAL: return DbType.Decimal;
        case DataType.DOUBLE: return DbType.Double;
        case DataType.SMALLINT: return DbType.Int16;
        case DataType.INT: return DbType.Int32;
        case DataType.BIGINT: return DbType.Int64;
        case DataType.FLOAT: return DbType.Single;
        case DataType.TIME: return DbType.Time;
        default: return DbType.String;
      }
    }

    /// <summary>The SQL engine data type of a .NET type.</summary>
    public static int GetSqlType(Type type) {
      switch (o(type)) {
        case DbType.Binary: return (int)DataType.BINARY;
        case DbType.Boolean: return (int)DataType.BIT;
        case DbType.Date: return (int)DataType.DATE;
        case DbType.DateTime: return (int)DataType.TIMESTAMP;
        case DbType.Decimal: return (int)DataType.DECIMAL;
        case DbType.Double: return (int)DataType.DOUBLE;
        case DbType.Int16: return (int)DataType.SMALLINT;
        case DbType.Byte:
        case DbType.Int32: return (int)DataType.INT;
        case DbType.Int64: return (int)DataType.BIGINT;
        case DbType.Single: return (int)DataType.FLOAT;
        case DbType.Time: return (int)DataType.TIME;
        default: return (int)DataType.VARCHAR;
      }
    }
    /// <summary>Query parameters as "?a=b&amp;c=d" (names and values URL-encoded), "" when there are none.</summary>
    public static string un(ItemList<NameValuePair2> query) { return T(query, true); }
    /// <summary>Query parameters as "a=b&amp;c=d", with a leading "?" when withQuestionMark.</summary>
    public static string T(ItemList<NameValuePair2> query, bool withQuestionMark) {
      if (query == null || query.GetCount() == 0) return "";
      System.Text.StringBuilder sb = new System.Text.StringBuilder(withQuestionMark ? "?" : "");
      for (int i = 0; i < query.GetCount(); i++) {
        if (i > 0) sb.Append('&');
        NameValuePair2 p = query.Get(i);
        sb.Append(AttributeMatcher.DS(p.Name)).Append('=').Append(AttributeMatcher.DS(p.Value));
      }
      return sb.ToString();
    }
    /// <summary>A value the connection keeps in its store.</summary>
    public static object dn(ConfigStore store, string name) { return store.juu(name); }
    public static void J(ConfigStore store, string name, object value) { store.VW(name, value); }
    /// <summary>Copies the connection properties into an item.</summary>
    public static void J(JsonNodeBuilder item, ConnectionContext2 conn) {
      foreach (string name in conn.ListConnectionPropertyNames()) item.SetAttribute(name, conn.GetConnectionProperty(name));
    }
    /// <summary>The name=value pairs of a connection-string-like text (SSOProperties), in order; none for null or empty.</summary>
    public static PropertyDictionary r(string text) {
      PropertyDictionary values = new PropertyDictionary();
      if (string.IsNullOrEmpty(text)) return values;
      System.Data.Common.DbConnectionStringBuilder pairs = new System.Data.Common.DbConnectionStringBuilder();
      pairs.ConnectionString = text;
      foreach (string name in pairs.Keys) values.Put(name, pairs[name]);
      return values;
    }
    /// <summary>A request carrying the connection's transport settings.</summary>
    public static HttpRequest uD(ConnectionContext2 conn) {
      JsonNodeBuilder settings = new JsonNodeBuilder();
      J(settings, conn);
      return new HttpRequest(settings, conn.GetLogger());
    }
    /// <summary>bits / 8 cryptographically random bytes.</summary>
    public static byte[] RandomBytes(int bits) {
      byte[] bytes = new byte[bits / 8];
      using (System.Security.Cryptography.RandomNumberGenerator random = System.Security.Cryptography.RandomNumberGenerator.Create()) random.GetBytes(bytes);
      return bytes;
    }
    /// <summary>True when the context's session passes queries through as written (QueryPassthrough): rows are not transformed.</summary>
    public static bool IsQueryPassthrough(ConnectionContext context) {
      ConnectionContext2 conn = context.GetObject("connection") as ConnectionContext2;
      return conn != null && conn.HJ();
    }
    /// <summary>True when an operation's context carries the session it runs on (its "connection" object).</summary>
    public static bool IsReady(ConnectionContext context) { return context.GetObject("connection") is ConnectionContext2; }
    /// <summary>Keeps the rows a bulk operation returned as a table of the store (null: LastResultInfo), in place of its rows before.</summary>
    public static void T(string name, TableStorage store, ItemList<JsonNodeBuilder> rows) {
      store.Put(name ?? "LastResultInfo", rows);
    }
    /// <summary>The text of the value an UPDATE's SET list gives the named column; null when it gives none.</summary>
    public static string dp(SqlCollection<SqlColumn> columns, string name) {
      foreach (SqlColumn column in columns) {
        if (AttributeMatcher.EqualsIgnoreCase(column.GetColumnName(), name)) return column.GetValueExpr() == null ? null : column.GetValueExpr().Evaluate().GetValueAsString(null);
      }
      return null;
    }
    /// <summary>The SQL text of a comparison operator.</summary>
    public static string ur(ComparisonType comparison) {
      return SqlBuilder.OperatorText(comparison, comparison.ToString());
    }
    /// <summary>The store of the connection a context runs on (its "connection" object).</summary>
    public static ConfigStore GetConfigStore(ConnectionContext context) { return ((ConnectionContext2)context.GetObject("connection")).HK(); }
    public static object GetValue(ConfigStore store, string name) { return dn(store, name); }
    public static void SetValue(ConfigStore store, string name, object value) { J(store, name, value); }
    public static void ApplyConnectionProperties(JsonNodeBuilder item, ConnectionContext2 conn) { J(item, conn); }
    /// <summary>The columns of a table, as the connection lists them.</summary>
    public static ColumnInfo[] GetColumns(ConnectionContext2 conn, string catalog, string schema, string table) { return conn.GetColumns(catalog, schema, table); }
    /// <summary>
    /// The table of that name (names compared without case); throws when there is none and
    /// required is set, else null.
    /// </summary>
    public static TableInfo GetTableInfo(ConnectionContext2 conn, string name, bool required) {
      foreach (TableInfo t in conn.GetTables(null, null, null)) {
        if (AttributeMatcher.EqualsIgnoreCase(t.GetTableName(), name)) return t;
      }
      if (required) throw new ParseException("", "The table " + name + " was not found.");
      return null;
    }
    /// <summary>Copies the connection properties into the settings.</summary>
    public static void J(JsonNodeBuilder settings, IDataConnection conn) {
      foreach (string name in conn.ListConnectionPropertyNames()) settings.SetAttribute(name, conn.GetConnectionProperty(name));
    }
    /// <summary>The logger of a context (as GetLogger).</summary>
    public static ILogger Create(ConnectionContext context) { return GetLogger(context); }
    /// <summary>The hash of data with an algorithm named as .NET names it ("SHA256", "MD5", ...).</summary>
    public static byte[] db(string algorithm, byte[] data) {
      using (System.Security.Cryptography.HashAlgorithm h = System.Security.Cryptography.HashAlgorithm.Create(algorithm)) return h.ComputeHash(data);
    }
    /// <summary>The HMAC of data with a key ("HmacSHA256", "HmacSHA1", ...).</summary>
    public static byte[] ComputeHmac(string algorithm, byte[] key, byte[] data) {
      using (System.Security.Cryptography.KeyedHashAlgorithm h = System.Security.Cryptography.KeyedHashAlgorithm.Create(algorithm.Replace("Hmac", "HMAC"))) {
        h.Key = key;
        return h.ComputeHash(data);
      }
    }
    /// <summary>The columns of a table, as the connection lists them.</summary>
    public static ColumnInfo[] kt(IDataConnection conn, string catalog, string schema, string table) { return conn.GetColumns(catalog, schema, table); }
    /// <summary>The columns of a table of the connection.</summary>
    public static ColumnInfo[] GetColumnInfos(ConnectionContext2 conn, string table) { return conn.GetColumns(null, null, table); }
    public static ColumnInfo[] b(ConnectionContext context, string table) { return GetColumnInfos((ConnectionContext2)context.GetObject("connection"), table); }
    /// <summary>The session a context runs on (its "connection" object).</summary>
    public static object GetConnectionObject(ConnectionContext context) { return context.GetObject("connection"); }
    /// <summary>A value the session keeps in its store (null for anything but a session).</summary>
    public static object GetPropertyValue(object connection, string name) {
      ConnectionContext2 session = connection as ConnectionContext2;
      return session == null ? null : session.HK().juu(name);
    }
    /// <summary>Whether the statement reads rows from a temporary (#TEMP) table.</summary>
    public static bool UsesTempTable(SqlStatement statement) { return GetTempTableName(statement) != null; }
    /// <summary>The name of the first temporary (#TEMP) table the statement reads from, else null.</summary>
    public static string GetTempTableName(SqlStatement statement) {
      foreach (SqlTable t in SqlUtilities.GetSourceTables(statement)) {
        if (SqlUtilities.IsTempTable(t.GetName())) return t.GetName();
      }
      return null;
    }
    /// <summary>
    /// The value compared with column by "=" in the criteria (through AND conditions, names compared
    /// without case); throws when there is none and required is set, else null.
    /// </summary>
    public static SqlExpression FindCriterion(SqlExpression criteria, string column, bool required) {
      SqlExpression found = FindEqual(criteria, column);
      if (found == null && required) throw new ParseException("", "No condition on " + column + " was found.");
      return found;
    }
    private static SqlExpression FindEqual(SqlExpression node, string column) {
      SqlCondition condition = node as SqlCondition;
      if (condition != null) {
        if (condition.GetLogicOp() != SqlLogicalOperator.And) return null;
        return FindEqual(condition.GetLeft(), column) ?? FindEqual(condition.GetRight(), column);
      }
      SqlCriteria criteria = node as SqlCriteria;
      if (criteria == null || criteria.GetOperator() != ComparisonType.EQUAL) return null;
      return AttributeMatcher.EqualsIgnoreCase(criteria.GetResolvedLeftName(), column) ? criteria.GetRight() : null;
    }
  }
}
