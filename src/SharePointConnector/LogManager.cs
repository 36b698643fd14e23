using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SharePointConnector {
  /// <summary>
  /// Appends log lines to a file, one logger per file name.
  /// </summary>
  internal class LogManager {
    private static readonly Dictionary<string, LogManager> loggers = new Dictionary<string, LogManager>(StringComparer.OrdinalIgnoreCase);
    private readonly string file;

    private LogManager(string file) { this.file = file; }

    /// <summary>The logger of a file.</summary>
    public static LogManager p(string file) {
      lock (loggers) {
        LogManager logger;
        if (!loggers.TryGetValue(file, out logger)) loggers[file] = logger = new LogManager(file);
        return logger;
      }
    }

    /// <summary>Writes a formatted message at a level (1 error, 2 info, 3 verbose).</summary>
    public void q(int level, string format, string[] args) { f(level, string.Format(CultureInfo.InvariantCulture, format, args)); }
    /// <summary>Writes a message at a level, tagged with the module it comes from.</summary>
    public void f(int level, string message, string module, object detail) { f(level, (module == null ? "" : "[" + module + "] ") + message); }
    public void o(int level, string message) { f(level, message); }
    public void f(int level, string message) {
      lock (this) File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + " [" + level + "] " + message + Environment.NewLine);
    }
  }
}
