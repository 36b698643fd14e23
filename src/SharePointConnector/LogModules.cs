namespace SharePointConnector {
  /// <summary>
  /// The module tags a log line carries (the callers pass them to the connection's jE and the
  /// loggers). Each tag is the module's own short name; L(id) tags it with a connection.
  /// </summary>
  internal static class LogModules {
    public static readonly LogModule E = new LogModule("E");
    public static readonly LogModule Dj = new LogModule("Dj");
    public static readonly LogModule j = new LogModule("j");
    public static readonly LogModule K = new LogModule("K");
    public static readonly LogModule Z = new LogModule("Z");
    public static readonly LogModule DD = new LogModule("DD");
    public static readonly LogModule M = new LogModule("M");
    public static readonly LogModule DA = new LogModule("DA");
    public static readonly LogModule DM = new LogModule("DM");
    public static readonly LogModule N = new LogModule("N");
  }
}
