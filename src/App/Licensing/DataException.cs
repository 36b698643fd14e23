using System;
using System.Data.Common;

namespace App.Licensing
{
	/// <summary>
	/// The provider's error: a DbException carrying the source that raised it and a numeric code.
	/// </summary>
	internal class DataException : DbException
	{
		private readonly string source;

		public DataException(string source, string message) : this(source, message, null) {
		}

		public DataException(string source, string message, Exception inner) : base(message, inner) {
			this.source = source;
			this.Source = source;
			this.HResult = 500;
		}

		public DataException(int code, string message, Exception inner) : base(message, inner) {
			this.source = "";
			this.HResult = code;
		}

		public override int ErrorCode {
			get { return HResult; }
		}
	}
}
