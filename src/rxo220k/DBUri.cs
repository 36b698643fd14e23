using System;

namespace rxo220k {
	////// Wraps an URI and provides diagnostic information about the URI.
	/// 
	internal class DBUri {

		public DBUri(string uri) {
			// A null string throws ArgumentNullException. A string that is not an absolute URI
			// throws UriFormatException.
			this.uri = new Uri(uri);
			this.uriString = uri;
		}

		/// 
		/// Gets the hostname and the port (if available) that may be used for naming the socket.
		/// 
		public string GetAuthority() {
			var authority = this.uri.Authority;
			if (authority != null && authority.Length > 0) {
				// Uri.Authority may differ in case from the input, so a case-insensitive search
				// locates the same span in the raw string and returns it as originally spelled.
				var start = this.uriString.ToLower().IndexOf(authority.ToLower());
				authority = JIt.o(this.uriString, start, start + authority.Length);
			}
			return authority;
		}

		/// 
		/// Gets the host.
		/// 
		public string GetHost() {
			return this.uri.Host;
		}

		/// 
		/// Gets the absolute path of the URI.
		/// 
		public string GetAbsolutePath() {
			return this.uri.AbsolutePath;
		}

		public string GetLocalPath() {
			return this.uri.LocalPath;
		}
		
		/// 
		/// Returns the port of the URI.
		/// 
		public int GetPort() {
			// When no port is written, the scheme's default is returned, or -1 if the scheme has
			// none.
			return this.uri.Port;
		}

		/// 
		/// Returns the scheme used in the URI.
		/// 
		public string GetScheme() {
			return this.uri.Scheme;
		}
		
		////// Returns a conditional value depending on whether the URI is using the default port.
		/// 
		public bool IsDefaultPort() {
			return this.uri.IsDefaultPort;
		}

		readonly string uriString;
		Uri uri;
	}
}
