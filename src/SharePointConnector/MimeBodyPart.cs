/*
 * Holds one MIME body part: content bytes, content type with its charset parameter, disposition,
 * file name, content id, subject, encoding and extra headers. Every setter except SetDescription
 * marks the part dirty. Only SetDirty(false) clears the flag.
 */
using System;

namespace SharePointConnector{
	internal sealed class MimeBodyPart : PgpKeyComponent {
		private string charset;
		private string encoding;
		private ByteSource source;
		private byte[] content = Defaults.EmptyBytes;
		private string contentType = "application/edi-x12";
		private string disposition = "";
		private string fileName = "rfc1767.edi";
		private string contentId = "";
		private string subject = "";
		/// <summary>
		/// Starts true, so a new part counts as changed.
		/// </summary>
		private bool dirty = true;
		private string description = "";
		protected internal CertificateList Headers = new CertificateList();

		public MimeBodyPart() { }

		public void SetContent(byte[] b) {
			this.SetDirty(true);
			this.content = b;
		}

		/// <summary>
		/// Scans the parameters for charset, and the last one wins. Without a charset parameter,
		/// the previous charset stays.
		/// </summary>
		public void SetContentType(string b) {
			this.SetDirty(true);
			this.contentType = b;
			CertificateList c = HeaderParameterParser.Parse(b);
			for (int d = 0; d<c.Count; d++) {
				HeaderParameterParser e = (HeaderParameterParser) c[d];
				if (e.HasName("charset")) {
					this.charset = e.GetValue();
				}
			}
		}
		public string GetDescription() {
			return this.description;
		}
		public void SetDescription(string b) {
			this.description = b;
		}
		public string GetSubject() {
			return this.subject;
		}
		public void SetSubject(string b) {
			this.SetDirty(true);
			this.subject = b;
		}
		/// <summary>
		/// Also derives the file name from the header through PathHelper; SetDisposition stores the
		/// text alone.
		/// </summary>
		public void SetContentDisposition(string b) {
			this.SetDirty(true);
			this.disposition = b;
			this.SetFileName(new PathHelper(b).GetFileName());
		}
		public void SetDisposition(string b) {
			this.SetDirty(true);
			this.disposition = b;
		}
		public void SetContentId(string b) {
			this.SetDirty(true);
			this.contentId = b;
		}
		public ByteSource GetSource() {
			return this.source;
		}
		public string GetFileName() {
			return this.fileName;
		}
		/// <summary>
		/// Strips leading and trailing double quotes, e.g. "x.edi" in quotes becomes x.edi. Null or
		/// empty input keeps the current name but still marks the part dirty.
		/// </summary>
		public void SetFileName(string b) {
			this.SetDirty(true);
			if (b!=null && !b.Equals("")) {
				int c = 0;
				int d = b.Length;
				while (c<b.Length && b [c] == '"') {
					c++;
				}
				while (d>c && b [d - 1] == '"') {
					d--;
				}
				this.fileName = ByteArrayHelper.Substring(b, c, d);
			}
		}
		public override string GetCharset() {
			return this.charset;
		}
		public string GetEncoding() {
			return this.encoding;
		}
		public void SetEncoding(string b) {
			this.SetDirty(true);
			this.encoding = b;
		}
		public void AddHeader(NameValuePair b) {
			this.SetDirty(true);
			this.Headers.Add(b);
		}
		public void SetDirty(bool b) {
			this.dirty = b;
		}
		public bool IsDirty() {
			return this.dirty;
		}
	}
}
