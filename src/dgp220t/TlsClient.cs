using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace dgp220t
{
	/// <summary>
	/// TLS client over a byte channel the caller carries, on the framework's SslStream: V runs
	/// the handshake, f(data, ...) encrypts and sends, k takes what the channel received.
	/// Encrypted bytes to send go out through ITlsEvents.ha, decrypted ones come in through ITlsEvents.hx.
	/// The server's certificate passes when the system trusts it or, with Q("*"), whatever
	/// name it carries, when it chains to a certificate of the SSLServerCACerts setting; ITlsEvents.G
	/// may still accept or refuse it.
	/// </summary>
	internal sealed class TlsClient
	{
		private readonly ITlsEvents events;

		private readonly Channel channel;

		private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		private bool client = true;

		private int protocols;

		private string acceptName;

		private X509Certificate2 clientCert;

		private SslStream tls;

		public TlsClient(ITlsEvents events, ITlsEvents output)
		{
			this.events = events;
			channel = new Channel(output);
		}

		public void X(bool value)
		{
			client = value;
		}

		/// <summary>
		/// The TLS versions as bits: 0xC0 TLS 1.0, 0x300 TLS 1.1, 0xC00 TLS 1.2, 0x3000 TLS 1.3.
		/// </summary>
		public void R(int value)
		{
			protocols = value;
		}

		public void Q(string value)
		{
			acceptName = value;
		}

		public string f(string setting)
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

		public void H(int storeType, string store, string password, string subject)
		{
			clientCert = new X509Certificate2(storeType == 3 ? Convert.FromBase64String(store) : File.ReadAllBytes(store), password);
		}

		public void V()
		{
			if (!client)
			{
				throw new xL("TLS", "Only the client side of TLS is supported.");
			}
			tls = new SslStream(channel, false, Validate, (sender, target, local, remote, issuers) => clientCert);
			X509CertificateCollection certificates = new X509CertificateCollection();
			if (clientCert != null)
			{
				certificates.Add(clientCert);
			}
			SslProtocols versions = ((protocols & 0xC0) != 0 ? SslProtocols.Tls : 0) | ((protocols & 0x300) != 0 ? SslProtocols.Tls11 : 0) | ((protocols & 0xC00) != 0 ? SslProtocols.Tls12 : 0) | ((protocols & 0x3000) != 0 ? (SslProtocols)12288 : 0);
			try
			{
				tls.AuthenticateAsClient(f("HostName"), certificates, versions, false);
			}
			catch (Exception ex)
			{
				events.ib(1, StringUtil.dY(ex));
				throw;
			}
			events.oE("Negotiated " + tls.SslProtocol + " with " + tls.CipherAlgorithm + ".");
			Thread reader = new Thread(Receive);
			reader.IsBackground = true;
			reader.Start();
		}

		private bool Validate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors errors)
		{
			X509Certificate2 presented = new X509Certificate2(certificate);
			SslPolicyErrors left = acceptName == "*" ? errors & ~SslPolicyErrors.RemoteCertificateNameMismatch : errors;
			bool[] accept = { left == SslPolicyErrors.None || ee.H(f("SSLServerCACerts"), null, presented.RawData, false) };
			events.G(presented.RawData, presented.Subject, presented.Issuer, errors.ToString(), accept);
			return accept[0];
		}

		private void Receive()
		{
			byte[] buffer = new byte[65536];
			try
			{
				int read;
				while ((read = tls.Read(buffer, 0, buffer.Length)) > 0)
				{
					events.hx(buffer, 0, read);
				}
			}
			catch (Exception ex)
			{
				events.ib(2, StringUtil.dY(ex));
			}
		}

		/// <summary>
		/// Encrypts and sends; the last argument is kept for the callers' form.
		/// </summary>
		public void f(byte[] data, int offset, int length, int flags)
		{
			lock (channel)
			{
				tls.Write(data, offset, length);
				tls.Flush();
			}
		}

		/// <summary>
		/// Takes bytes the channel received.
		/// </summary>
		public void k(byte[] data, int offset, int length)
		{
			channel.Add(data, offset, length);
		}

		/// <summary>
		/// The encrypted side: writes go to ITlsEvents.ha, reads wait for what k added.
		/// </summary>
		private sealed class Channel : Stream
		{
			private readonly ITlsEvents output;

			private readonly Queue<byte[]> incoming = new Queue<byte[]>();

			private byte[] current;

			private int position;

			public Channel(ITlsEvents output)
			{
				this.output = output;
			}

			public void Add(byte[] data, int offset, int length)
			{
				byte[] copy = new byte[length];
				Array.Copy(data, offset, copy, 0, length);
				lock (incoming)
				{
					incoming.Enqueue(copy);
					Monitor.PulseAll(incoming);
				}
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				if (current == null || position == current.Length)
				{
					lock (incoming)
					{
						while (incoming.Count == 0)
						{
							Monitor.Wait(incoming);
						}
						current = incoming.Dequeue();
						position = 0;
					}
				}
				int take = Math.Min(count, current.Length - position);
				Array.Copy(current, position, buffer, offset, take);
				position += take;
				return take;
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				output.ha(buffer, offset, count);
			}

			public override bool CanRead
			{
				get { return true; }
			}

			public override bool CanWrite
			{
				get { return true; }
			}

			public override bool CanSeek
			{
				get { return false; }
			}

			public override long Length
			{
				get { throw new NotSupportedException(); }
			}

			public override long Position
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			public override void Flush()
			{
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}
		}
	}
}
