using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// A module tag of the log (LogModules); it stands for its tag wherever a module name is taken,
  /// and L(id) gives the tag of the module for one connection.
  /// </summary>
  internal sealed class LogModule : ILogModule {
    private readonly string tag;

    public LogModule(string tag) { this.tag = tag; }

    /// <summary>The tag of the module for a connection ("tag[id]"); the plain tag without an id.</summary>
    public string L(string connectionId) { return string.IsNullOrEmpty(connectionId) ? tag : tag + "[" + connectionId + "]"; }

    public static implicit operator string(LogModule module) { return module == null ? null : module.tag; }
    public override string ToString() { return tag; }
  }
}
