/*
 * Keeps sessions keyed by options.SheetName, which is the token OpenCommand creates, so commands
 * carrying that handle share one workbook and its deferred saves. Options without a handle get a
 * new, uncached session, which the command closes itself. ReleaseSession closes a cached session,
 * which saves any pending commit, and then removes it.
 */
namespace SharePointConnector {
	/// <summary>
	/// Process-wide cache of sessions keyed by handle, shared by every caller (one at a time, as SheetProviderCache).
	/// </summary>
	internal sealed class WorkbookSessions {
		private static ValueMap<string, WorkbookSession2> sessions = new ValueMap<string, WorkbookSession2>();

		public static WorkbookSession2 Open(ConnectionOptions options, bool alternateEngine) {
			return WorkbookSessions.OpenCached(options, alternateEngine, false);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public static WorkbookSession2 OpenCached(ConnectionOptions options, bool alternateEngine, bool reopen) {
			if (options == null) {
				throw new ParseException("ExcelException", "The ExcelOptions is null.");
			}
			WorkbookSession2 session = null;
			ConnectionOptions sessionOptions = options;
			bool flag = alternateEngine;
			if (!AttributeMatcher.IsNullOrEmpty(options.SheetName) && WorkbookSessions.sessions.ContainsKey(options.SheetName)) {
				session = WorkbookSessions.sessions.D(options.SheetName);
			}
			// A cached session is replaced when the caller needs the standard engine but the
			// session uses the alternate one, or when reopen is set; the new session keeps the
			// cached session's options.
			if (session != null && ((!alternateEngine && session.IsAlternateEngine()) | reopen)) {
				sessionOptions = session.GetOptions();
				session = null;
				WorkbookSessions.ReleaseSession(options);
			}
			if (session == null) {
				session = WorkbookSessions.CreateSession(sessionOptions, flag);
			}
			// Sessions opened with a non-empty handle are stored even when new, which is how
			// OpenCommand registers its session.
			if (!AttributeMatcher.IsNullOrEmpty(options.SheetName)) {
				WorkbookSessions.sessions.MI(sessionOptions.SheetName, session);
			}
			return session;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public static bool IsCached(string handle) {
			return ! AttributeMatcher.IsNullOrEmpty(handle) && WorkbookSessions.sessions.ContainsKey(handle);
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		public static void ReleaseSession(ConnectionOptions options) {
			if (WorkbookSessions.IsCached(options.SheetName)) {
				WorkbookSession2 session = WorkbookSessions.sessions.D(options.SheetName);
				if (session.IsOpen()) {
					session.Close();
				}
				WorkbookSessions.sessions.L(options.SheetName);
			}
		}

		public static WorkbookSession2 CreateSession(ConnectionOptions options, bool alternateEngine) {
			return new WorkbookSession2(options, alternateEngine);
		}
	}
}
