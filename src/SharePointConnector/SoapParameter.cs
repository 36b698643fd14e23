using System;
using System.Text;

namespace SharePointConnector
{
	/// <summary>
	/// One parameter element of a SOAP method: its name, the attribute text of its start tag and
	/// its content, which BuildEnvelope writes as it is (binary content goes as base64).
	/// </summary>
	internal class SoapParameter
	{
		private readonly string name;
		private readonly string attributes;
		private readonly byte[] content;

		public SoapParameter(string name, string value) : this(name, value, null)
		{
		}

		public SoapParameter(string name, byte[] original, int datatype)
		{
			this.name = name;
			this.content = Encoding.UTF8.GetBytes(Convert.ToBase64String(original ?? new byte[0]));
		}

		public SoapParameter(string name, string value, string attributes)
		{
			this.name = name;
			this.attributes = attributes;
			this.content = Encoding.UTF8.GetBytes(value ?? "");
		}

		public string h()
		{
			return name;
		}

		public string b()
		{
			return attributes;
		}

		/// <summary>Length of the content in bytes.</summary>
		public int f()
		{
			return content.Length;
		}

		public string L()
		{
			return Encoding.UTF8.GetString(content);
		}

		/// <summary>count bytes of the content from offset.</summary>
		public byte[] p(int offset, int count)
		{
			byte[] part = new byte[count];
			Array.Copy(content, offset, part, 0, count);
			return part;
		}
	}
}
