/*
 * Holds a validation code and message. IsEmpty is true only when both are empty by
 * ByteArrayHelper.IsEmpty, and Reset restores that state.
 */
namespace SharePointConnector{
	internal sealed class ValidationState : PgpKeyComponent {
		private string code = "";
		private string message = "";

		public ValidationState() { }

		public void SetCode(string a) {
			this.code = a;
		}
		public void SetMessage(string a) {
			this.message = a;
		}
		public void Reset() {
			this.code = "";
			this.message = "";
		}
		public bool IsEmpty() {
			return ByteArrayHelper.IsEmpty(this.code) && ByteArrayHelper.IsEmpty(this.message);
		}
	}
}
