/*
 * Requires a FileId input and sends a JSON body whose lock value is null through
 * LockFileAction.SendLockRequest. An empty FileId throws a ParseException.
 */
namespace SharePointConnector {
	internal class LockFile : ICommand {
		public string GetRequestSuffix() {
			return null;
		}
		public void Execute(ConnectionContext context) {
			string fileId = context.GetInput("FileId");
			if (AttributeMatcher.IsNullOrEmpty(fileId)) {
				throw new ParseException("", "FileId is required.");
			}
			LockFileAction.SendLockRequest("{\"lock\":null}", context, fileId);
		}
		public LockFile() {
		}
	}
}
