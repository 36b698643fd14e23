using System;
using System.IO;
using EvdeFen.Sql;

namespace App.Licensing
{
	/// <summary>
	/// A logger that appends lines to a log file and passes each message to a callback (the
	/// connection's Log event). GetLogger gives one for a file alone.
	/// </summary>
	internal sealed class LogWriterFactory : ILogger
	{
		private readonly string file;
		private readonly Action<int, string> callback;

		internal LogWriterFactory(string file, Action<int, string> callback) {
			this.file = file;
			this.callback = callback;
		}

		public static LogWriterFactory GetLogger(string file) {
			return new LogWriterFactory(file, null);
		}

		/// <summary>
		/// A null or empty file sends the message to the callback only. Each line is the local time
		/// in sortable form, the level and the message, separated by tabs.
		/// </summary>
		public void Log(int logLevel, string message) {
			if (!PlatformFilter.IsNullOrEmpty(file)) {
				// The lock is on the type, so all instances share it. Lines from different threads
				// therefore never interleave within one file of this process.
				lock (typeof(LogWriterFactory)) {
					File.AppendAllText(file, DateTime.Now.ToString("s") + "\t" + logLevel + "\t" + message + Environment.NewLine);
				}
			}
			if (callback != null)
				callback(logLevel, message);
		}

		/// <summary>
		/// These overloads ignore the code argument. Byte messages are logged as Base64 text.
		/// </summary>
		public void Log(int logLevel, string code, string message) { Log(logLevel, message); }
		public void Log(int logLevel, string code, string message, string module, string subModule) { Log(logLevel, "[" + module + "|" + subModule + "] " + message); }
		public void Log(int logLevel, string code, byte[] message) { Log(logLevel, Convert.ToBase64String(message)); }
		public void Log(int logLevel, string code, byte[] message, string module, string subModule) { Log(logLevel, code, Convert.ToBase64String(message), module, subModule); }
		public void Log(int logLevel, string code, byte[] message, int offset, int length) { Log(logLevel, Convert.ToBase64String(message, offset, length)); }
		public void Log(int logLevel, string code, byte[] message, int offset, int length, string module, string subModule) { Log(logLevel, code, Convert.ToBase64String(message, offset, length), module, subModule); }
		public void Log(int logLevel, string code, string format, string[] args) { Log(logLevel, MessageFormatter.Format(format, args)); }
		public void Log(int logLevel, string code, string format, string[] args, string module, string subModule) { Log(logLevel, code, MessageFormatter.Format(format, args), module, subModule); }
		public void LogException(int verbosity, string code, Exception ex) { Log(verbosity, PlatformFilter.GetExceptionMessage(ex)); }
	}
}
