/*
 * Document node with a name, an optional namespace and a prefix. The namespace is set only when
 * non-empty, and GetDocument returns the inherited source.
 */
namespace SharePointConnector{
	internal sealed class SegmentDocument : SessionToken {
		public SegmentDocument(bool b, SessionBase c) : base(b, c) { }

		public SegmentDocument() : this ("", "", "") { }

		public SegmentDocument(string b) : this (b, "", "") { }

		public SegmentDocument(string b, string c, string h) {
			this.SetName(b);
			if (c.Length>0) {
				this.SetNamespace(c);
			}
			this.SetPrefix(h);
		}
		public ByteSource GetDocument() {
			return this.GetSource();
		}
	}
}
