/*
 * Carries one error entry: code, severity, origin, short and long description, category,
 * namespace, reference and a resolved flag. These default to empty strings, except category
 * Communication, namespace ebms, resolved true and severity 0.
 */
namespace SharePointConnector{
	internal sealed class EbmsError : PgpKeyComponent {
		private int severity;
		private string errorCode = "";
		private string description = "";
		private string shortDescription = "";
		private string origin = "";
		private string category = "Communication";
		private string errorNamespace = "ebms";
		private string reference = "";
		private bool resolved = true;

		public EbmsError() { }

		/// <summary>
		/// Sets code, severity, origin and short description; the remaining fields keep their
		/// defaults.
		/// </summary>
		public EbmsError(string c, int d, string g, string i) {
			this.errorCode = c;
			this.severity = d;
			this.origin = g;
			this.shortDescription = i;
		}
		public void SetCategory(string c) {
			this.category = c;
		}
		public string GetErrorCode() {
			return this.errorCode;
		}
		public void SetErrorCode(string c) {
			this.errorCode = c;
		}
		public string GetDescription() {
			return this.description;
		}
		public void SetDescription(string c) {
			this.description = c;
		}
		public void SetOrigin(string c) {
			this.origin = c;
		}
		public void SetNamespace(string c) {
			this.errorNamespace = c;
		}
		public string GetReference() {
			return this.reference;
		}
		public void SetReference(string c) {
			this.reference = c;
		}
		public int GetSeverity() {
			return this.severity;
		}
		public void SetSeverity(int c) {
			this.severity = c;
		}
		public string GetShortDescription() {
			return this.shortDescription;
		}
		public void SetShortDescription(string c) {
			this.shortDescription = c;
		}
		public void SetResolved(bool c) {
			this.resolved = c;
		}

		/// <summary>
		/// Always includes the code and the severity name from EbmsSeverity. The short and long
		/// descriptions are added only when non-empty, and the other fields never appear. Example:
		/// code C with short text T gives "errorCode: C, severity: &lt;name&gt;, ShortDescription:
		/// T".
		/// </summary>
		public override string ToString() {
			string c = "errorCode: ";
			c+= this.GetErrorCode();
			c+= ", severity: ";
			c+= EbmsSeverity.GetName(this.GetSeverity());
			if (!ByteArrayHelper.IsEmpty(this.GetShortDescription())) {
				c+= ", ShortDescription: ";
				c+= this.GetShortDescription();
			}
			if (!ByteArrayHelper.IsEmpty(this.GetDescription())) {
				c+= ", Description: ";
				c+= this.GetDescription();
			}
			return c;
		}
	}
}
