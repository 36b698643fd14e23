using System.Text;

namespace App.Licensing
{
	/// <summary>
	/// Text being built, optionally starting with some text.
	/// </summary>
	internal sealed class XmlBuilder
	{
		private readonly StringBuilder sb = new StringBuilder();

		public XmlBuilder() {
		}

		public XmlBuilder(string start) {
			sb.Append(start);
		}

		public XmlBuilder Append(string text) {
			sb.Append(text);
			return this;
		}

		public override string ToString() {
			return sb.ToString();
		}
	}
}
