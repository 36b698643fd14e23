/*
 * Holds a MIME message's content bytes, content type with charset, header text, comment and file
 * name, without the dirty tracking of MimeBodyPart. A header set through SetHeader also sets the
 * file name, which otherwise defaults to rfc1767.edi.
 */
using System;
using System.Runtime.CompilerServices;
using System;

namespace SharePointConnector{
	internal class MimeMessage : PgpKeyComponent {
		private string charset;
		private ByteSource body;
		private ByteSource attachment;
		private byte[] content = Defaults.EmptyBytes;
		private string contentType = "application/edi-x12";
		private string header = "";
		private string fileName = "rfc1767.edi";
		private string comment = "";

		public MimeMessage() { }

		public MimeMessage(string b, string c) {
			this.SetHeader(b);
			this.SetContentType(c);
		}
		/// <summary>
		/// The file name is applied after SetHeader, so an explicit name overrides one derived from
		/// the header.
		/// </summary>
		public MimeMessage(string b, string c, string d) : this (b, c) {
			this.SetFileName(d);
		}
		public byte[] GetContent() {
			return this.content;
		}
		public void SetContent(byte[] b) {
			// Null content is stored as Defaults.EmptyBytes, so GetContent does not return null
			// after this call.
			this.content = ((b == null) ? (Defaults.EmptyBytes) : b);
		}
		public string GetContentType() {
			return this.contentType;
		}
		/// <summary>
		/// Takes the charset from the last charset parameter. A type without one keeps the earlier
		/// charset, including one set through SetCharset.
		/// </summary>
		public void SetContentType(string b) {
			this.contentType = b;
			CertificateList c = HeaderParameterParser.Parse(b);
			for (int d = 0; d<c.Count; d++) {
				HeaderParameterParser g = (HeaderParameterParser) c [d];
				if (g.HasName("charset")) {
					this.charset = g.GetValue();
				}
			}
		}
		public string GetHeader() {
			return this.header;
		}
		public void SetHeader(string b) {
			this.header = b;
			this.SetFileName(new PathHelper(b).GetFileName());
		}
		/// <summary>
		/// Stores the header without touching the file name.
		/// </summary>
		public void SetHeaderValue(string b) {
			this.header = b;
		}
		public void SetComment(string b) {
			this.comment = b;
		}
		public ByteSource GetBody() {
			return this.body;
		}
		public ByteSource GetAttachment() {
			return this.attachment;
		}
		public string GetFileName() {
			return this.fileName;
		}
		/// <summary>
		/// Strips quotes the same way as MimeBodyPart.SetFileName, and ignores null or empty input.
		/// </summary>
		public void SetFileName(string b) {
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
		public void SetCharset(string b) {
			this.charset = b;
		}
		public override string GetCharset() {
			return this.charset;
		}
	}
}
