using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace dgp220t
{
	/// <summary>
	/// TCP client with TLS, on the framework's Socket and SslStream: C and V name the server, I
	/// connects (with TLS at once when s(true) and the start mode B is not explicit), e starts
	/// TLS, F sends, and a reader thread raises ISocketEvents.x with each chunk received (R gives its
	/// length). The server's certificate passes when the system trusts it, when it is the one h
	/// or q gave (any for "*"), or when it chains to a certificate of the SSLServerCACerts setting; ISocketEvents.w may
	/// still accept or refuse it. L reads ("Name") and sets ("Name=Value") settings.
	/// </summary>
	internal sealed class SocketClient : IDisposable
	{
		private readonly ISocketEvents events;

		private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		private readonly object sendLock = new object();

		private string host;

		private int port;

		private bool ssl;

		private int startMode;

		private string serverName;

		private string protocols;

		private int timeout = 60;

		private int keepAlive;

		private bool noDelay;

		private X509Certificate2 clientCert;

		private string serverCert;

		private TcpClient socket;

		private Stream stream;

		private bool secured;

		private int received;

		public SocketClient(ISocketEvents events)
		{
			this.events = events;
		}

		public string L(string setting)
		{
			int equals = setting.IndexOf('=');
			if (equals < 0)
			{
				string value;
				return settings.TryGetValue(setting.Trim(), out value) ? value : "";
			}
			settings[setting.Substring(0, equals).Trim()] = setting.Substring(equals + 1);
			return "";
		}

		public void s(bool value)
		{
			ssl = value;
		}

		public bool s()
		{
			return socket != null && socket.Connected;
		}

		public void C(string value)
		{
			host = value;
		}

		public void V(int value)
		{
			port = value;
		}

		/// <summary>
		/// The name the server's certificate must carry; NONE or empty takes the host's.
		/// </summary>
		public void X(string value)
		{
			serverName = value;
		}

		/// <summary>
		/// 0 automatic, 1 implicit, 2 explicit (TLS only when e is called), 3 none.
		/// </summary>
		public void B(int value)
		{
			startMode = value;
		}

		/// <summary>
		/// The client certificate: a PFX file (store type 2) or PFX bytes in base64 (3), with
		/// its password; the subject is not looked up.
		/// </summary>
		public void f(int storeType, string store, string password, string subject)
		{
			byte[] pfx = storeType == 3 ? Convert.FromBase64String(store) : File.ReadAllBytes(store);
			clientCert = new X509Certificate2(pfx, password);
		}

		public void h(string file)
		{
			serverCert = new X509Certificate2(File.ReadAllBytes(file)).Thumbprint;
		}

		/// <summary>
		/// The server's certificate from text: "*" for any, a PEM or base64 certificate (store
		/// type 9 and others), or its SHA-1 thumbprint.
		/// </summary>
		public void q(int storeType, string encoded, string password, string subject)
		{
			string text = encoded.Replace("-----BEGIN CERTIFICATE-----", "").Replace("-----END CERTIFICATE-----", "").Trim();
			bool thumbprint = text == "*" || System.Text.RegularExpressions.Regex.IsMatch(text, "^[0-9A-Fa-f: ]{40,59}$");
			serverCert = thumbprint ? text.Replace(":", "").Replace(" ", "") : new X509Certificate2(Convert.FromBase64String(text)).Thumbprint;
		}

		/// <summary>
		/// The TLS versions, a list such as "TLS1.2,TLS1.3"; empty takes the system's.
		/// </summary>
		public void A(string value)
		{
			protocols = value;
		}

		public void N(int seconds)
		{
			timeout = seconds;
		}

		public void d(string cipherSuites)
		{
			settings["SSLEnabledCipherSuites"] = cipherSuites;
		}

		public void m(string charset)
		{
			settings["Charset"] = charset;
		}

		public void K(int seconds)
		{
			keepAlive = seconds;
		}

		public void p(bool value)
		{
			noDelay = value;
		}

		public void I()
		{
			socket = new TcpClient(host.IndexOf(':') >= 0 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork);
			IAsyncResult pending = socket.BeginConnect(host, port, null, null);
			if (timeout > 0 && !pending.AsyncWaitHandle.WaitOne(timeout * 1000))
			{
				socket.Close();
				events.r(10060, "Timeout");
				throw new xL("TCP", "Timed out connecting to " + host + ":" + port + ".");
			}
			socket.EndConnect(pending);
			socket.NoDelay = noDelay;
			if (keepAlive > 0)
			{
				socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
			}
			stream = socket.GetStream();
			events.o(0, "OK");
			if (ssl && startMode != 2 && startMode != 3)
			{
				e();
			}
			else if (!ssl || startMode != 2)
			{
				Read();
			}
		}

		private void Read()
		{
			Thread reader = new Thread(Receive);
			reader.IsBackground = true;
			reader.Start();
		}

		/// <summary>
		/// Starts TLS on the connection (once), before anything is read.
		/// </summary>
		public void e()
		{
			if (secured)
			{
				return;
			}
			SslStream secure = new SslStream(stream, false, Validate, Select);
			X509CertificateCollection certificates = new X509CertificateCollection();
			if (clientCert != null)
			{
				certificates.Add(clientCert);
			}
			string name = StringUtil.pv(serverName) || serverName == "NONE" ? host : serverName;
			secure.AuthenticateAsClient(name, certificates, Protocols(), false);
			events.P("Negotiated " + secure.SslProtocol + " with " + secure.CipherAlgorithm + ".");
			stream = secure;
			secured = true;
			Read();
		}

		private SslProtocols Protocols()
		{
			if (StringUtil.pv(protocols))
			{
				return SslProtocols.None;
			}
			SslProtocols result = SslProtocols.None;
			foreach (string name in protocols.Split(','))
			{
				string version = name.Trim().ToUpperInvariant();
				result |= version == "TLS1" || version == "TLS1.0" ? SslProtocols.Tls : version == "TLS1.1" ? SslProtocols.Tls11 : version == "TLS1.2" ? SslProtocols.Tls12 : version == "TLS1.3" ? (SslProtocols)12288 : SslProtocols.None;
			}
			return result;
		}

		private X509Certificate Select(object sender, string target, X509CertificateCollection local, X509Certificate remote, string[] issuers)
		{
			return clientCert;
		}

		private bool Validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			X509Certificate2 presented = new X509Certificate2(certificate);
			bool[] accept = { serverCert != null ? serverCert == "*" || StringUtil.wQ(serverCert, presented.Thumbprint) : errors == SslPolicyErrors.None || ChainsToCaCerts(presented) };
			events.w(presented.RawData, presented.Subject, presented.Issuer, errors.ToString(), accept);
			return accept[0];
		}

		private bool ChainsToCaCerts(X509Certificate2 presented)
		{
			string text = L("SSLServerCACerts");
			if (StringUtil.pv(text))
			{
				return false;
			}
			X509Chain chain = new X509Chain();
			chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
			chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
			int begin = text.IndexOf("-----BEGIN CERTIFICATE-----", StringComparison.Ordinal);
			while (begin >= 0)
			{
				int end = text.IndexOf("-----END CERTIFICATE-----", begin, StringComparison.Ordinal);
				chain.ChainPolicy.ExtraStore.Add(new X509Certificate2(Convert.FromBase64String(text.Substring(begin + 27, end - begin - 27))));
				begin = text.IndexOf("-----BEGIN CERTIFICATE-----", end, StringComparison.Ordinal);
			}
			if (!chain.Build(presented))
			{
				return false;
			}
			X509Certificate2 root = chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
			return chain.ChainPolicy.ExtraStore.Contains(root);
		}

		private void Receive()
		{
			byte[] buffer = new byte[65536];
			try
			{
				int read;
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					byte[] chunk = new byte[read];
					Array.Copy(buffer, chunk, read);
					received = read;
					events.x(chunk, false);
				}
				events.a(0, "Connection closed by the server.");
			}
			catch (Exception ex)
			{
				if (socket != null)
				{
					events.r(ex is IOException && ex.InnerException is SocketException ? ((SocketException)ex.InnerException).ErrorCode : 0, StringUtil.dY(ex));
					events.a(1, StringUtil.dY(ex));
				}
			}
		}

		public int R()
		{
			return received;
		}

		public void F(byte[] data, int offset, int length)
		{
			if (!s())
			{
				throw new xL("TCP", "Not connected.");
			}
			lock (sendLock)
			{
				stream.Write(data, offset, length);
				stream.Flush();
			}
		}

		public int d()
		{
			return socket == null ? 0 : ((IPEndPoint)socket.Client.LocalEndPoint).Port;
		}

		public int M()
		{
			return port;
		}

		public string Y()
		{
			return host;
		}

		public void t()
		{
			TcpClient closing = socket;
			socket = null;
			if (closing != null)
			{
				closing.Close();
			}
		}

		public void Dispose()
		{
			t();
		}
	}
}
