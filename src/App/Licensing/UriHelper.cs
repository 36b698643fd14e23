using System;

namespace App.Licensing
{
	internal static class UriHelper
	{
		/// <summary>
		/// True for a URI with a scheme other than file:// (s3://, ftp://, sftp://, ...).
		/// </summary>
		public static bool IsRemoteUri(string uri) {
			if (uri == null)
				return false;
			int scheme = uri.IndexOf("://", StringComparison.Ordinal);
			return scheme > 1 && !uri.StartsWith("file://", StringComparison.OrdinalIgnoreCase);
		}
	}
}
