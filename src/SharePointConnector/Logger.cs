using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using EvdeFen.Sql;

namespace SharePointConnector {
  /// <summary>
  /// Writes the connection's log to a file (one logger per file name).
  /// </summary>
  internal class Logger : ILogger {
    /// <summary>
    /// Keys are compared case-insensitively, so "App.log" and "app.log" share one logger and one
    /// write lock. The dictionary is its own lock, and entries are never removed.
    /// </summary>
    private static readonly Dictionary<string, Logger> loggers = new Dictionary<string, Logger>(StringComparer.OrdinalIgnoreCase);
    private readonly string file;

    private Logger(string file) { this.file = file; }

    public static Logger GetLogger(string file) {
      lock (loggers) {
        Logger l;
        if (!loggers.TryGetValue(file, out l)) loggers[file] = l = new Logger(file);
        return l;
      }
    }

    public void Write(int level, string message) {
      // The instance lock orders writes only among callers of this logger. Each call opens,
      // appends to and closes the file, and any I/O error reaches the caller. The timestamp format
      // does not depend on the current culture.
      lock (this) File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss.fff", CultureInfo.InvariantCulture) + " [" + level + "] " + message + Environment.NewLine);
    }

    public void Log(int logLevel, string code, string message) { Write(logLevel, "[" + code + "] " + message); }
    public void Log(int logLevel, string code, string message, string module, string subModule) { Write(logLevel, "[" + module + "|" + subModule + "] [" + code + "] " + message); }
    /// <summary>
    /// Bytes that are not valid UTF-8 are decoded as U+FFFD rather than throwing.
    /// </summary>
    public void Log(int logLevel, string code, byte[] message) { Log(logLevel, code, Encoding.UTF8.GetString(message)); }
    public void Log(int logLevel, string code, byte[] message, string module, string subModule) { Log(logLevel, code, Encoding.UTF8.GetString(message), module, subModule); }
    public void Log(int logLevel, string code, byte[] message, int offset, int length) { Log(logLevel, code, Encoding.UTF8.GetString(message, offset, length)); }
    public void Log(int logLevel, string code, byte[] message, int offset, int length, string module, string subModule) { Log(logLevel, code, Encoding.UTF8.GetString(message, offset, length), module, subModule); }
    /// <summary>
    /// A format that refers to more arguments than args holds throws FormatException.
    /// </summary>
    public void Log(int logLevel, string code, string format, string[] args) { Log(logLevel, code, string.Format(CultureInfo.InvariantCulture, format, args)); }
    /// <summary>
    /// A null exception is logged with an empty message.
    /// </summary>
    public void LogException(int verbosity, string code, Exception ex) { Log(verbosity, code, ex == null ? "" : ex.ToString()); }
    public void Log(int logLevel, string code, string format, string[] args, string module, string subModule) { Log(logLevel, code, string.Format(CultureInfo.InvariantCulture, format, args), module, subModule); }
  }
}
