using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace dgp220t
{
	/// <summary>
	/// SSH client on SSH.NET: O, A, yM and d (or a key from m) name the server and the user, H
	/// signs in, e(host, port, ...) opens a channel to host:port through the server (a
	/// direct-tcpip forward of SSH.NET, reached on a loopback port), f and R(channel, data) send
	/// on it and ISshEvents.iN gives what comes back. The server's host key is offered to ISshEvents.w with
	/// its MD5 fingerprint; it passes when the events accept it. yT reads ("Name") and sets
	/// ("Name=Value") settings.
	/// </summary>
	internal sealed class SshTunnelClient : IDisposable
	{
		private readonly ISshEvents events;

		private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		private readonly Dictionary<string, Tunnel> channels = new Dictionary<string, Tunnel>();

		private string host;

		private int port = 22;

		private string user;

		private string password;

		private IPrivateKeySource key;

		private string acceptKey;

		private int timeout = 60;

		private int keepAlive;

		private bool noDelay;

		private int opened;

		private SshClient client;

		public SshTunnelClient(ISshEvents events)
		{
			this.events = events;
		}

		public void O(string value)
		{
			host = value;
		}

		public void A(int value)
		{
			port = value;
		}

		public void yM(string value)
		{
			user = value;
		}

		public void d(string value)
		{
			password = value;
		}

		/// <summary>
		/// The user's private key: a key file (store type 2 and others) or key text (store
		/// type 9), with its passphrase.
		/// </summary>
		public void m(int storeType, string store, string passphrase, string subject)
		{
			Stream text = storeType == 9 ? new MemoryStream(System.Text.Encoding.ASCII.GetBytes(store)) : (Stream)File.OpenRead(store);
			using (text)
			{
				key = StringUtil.pv(passphrase) ? new PrivateKeyFile(text) : new PrivateKeyFile(text, passphrase);
			}
		}

		/// <summary>
		/// The host key fingerprint to take without asking ("*" for any).
		/// </summary>
		public void L(string value)
		{
			acceptKey = value;
		}

		public void j(string value)
		{
			settings["SSLEnabledProtocols"] = value;
		}

		public void H(int seconds)
		{
			timeout = seconds;
		}

		public void C(string value)
		{
			settings["SSLEnabledCipherSuites"] = value;
		}

		public void e(string charset)
		{
			settings["Charset"] = charset;
		}

		public void T(int seconds)
		{
			keepAlive = seconds;
		}

		public void R(bool value)
		{
			noDelay = value;
		}

		public void yy(int value)
		{
			settings["SSLStartMode"] = value.ToString();
		}

		public string yT(string setting)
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

		public bool e()
		{
			return client != null && client.IsConnected;
		}

		/// <summary>
		/// Signs in at the SSH server, with the key when one is set, else the password.
		/// </summary>
		public void H()
		{
			if (e())
			{
				return;
			}
			AuthenticationMethod method = key != null ? (AuthenticationMethod)new PrivateKeyAuthenticationMethod(user, key) : new PasswordAuthenticationMethod(user, password ?? "");
			ConnectionInfo connection = new ConnectionInfo(host, port, user, method);
			connection.Timeout = TimeSpan.FromSeconds(timeout);
			client = new SshClient(connection);
			if (keepAlive > 0)
			{
				client.KeepAliveInterval = TimeSpan.FromSeconds(keepAlive);
			}
			client.HostKeyReceived += HostKey;
			try
			{
				client.Connect();
			}
			catch (Exception ex)
			{
				events.ii(1, StringUtil.dY(ex));
				throw new xL("SSH", "SSH sign-in at " + host + ":" + port + " failed: " + StringUtil.dY(ex), ex);
			}
			events.il(0, "OK");
			events.oy("Signed in at " + host + ":" + port + " as " + user + ".");
		}

		private void HostKey(object sender, HostKeyEventArgs args)
		{
			bool[] accept = { acceptKey == "*" || StringUtil.wQ(acceptKey, args.FingerPrintMD5) || acceptKey == args.FingerPrintSHA256 };
			events.w(args.HostKey, args.FingerPrintMD5, args.HostKeyName, "", "", "", accept);
			args.CanTrust = accept[0];
		}

		/// <summary>
		/// Opens a channel to host:port through the server; gives its id.
		/// </summary>
		public string e(string toHost, int toPort, string originHost, int originPort)
		{
			ForwardedPortLocal forward = new ForwardedPortLocal(IPAddress.Loopback.ToString(), 0, toHost, (uint)toPort);
			client.AddForwardedPort(forward);
			forward.Start();
			TcpClient socket = new TcpClient(IPAddress.Loopback.ToString(), (int)forward.BoundPort);
			socket.NoDelay = noDelay;
			string id = (opened++).ToString();
			Tunnel tunnel = new Tunnel { Forward = forward, Socket = socket };
			lock (channels)
			{
				channels[id] = tunnel;
			}
			events.Kc(id);
			Thread reader = new Thread(() => Receive(id, tunnel));
			reader.IsBackground = true;
			reader.Start();
			return id;
		}

		private void Receive(string id, Tunnel tunnel)
		{
			byte[] buffer = new byte[65536];
			try
			{
				int read;
				Stream stream = tunnel.Socket.GetStream();
				while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
				{
					byte[] data = new byte[read];
					Array.Copy(buffer, data, read);
					events.iN(id, data);
				}
				events.KG(id);
			}
			catch (Exception ex)
			{
				if (tunnel.Socket.Connected)
				{
					events.ii(2, StringUtil.dY(ex));
				}
			}
		}

		public void f(string channel, byte[] data, int offset, int length)
		{
			Tunnel tunnel;
			lock (channels)
			{
				if (!channels.TryGetValue(channel, out tunnel))
				{
					throw new xL("SSH", "No open channel " + channel + ".");
				}
			}
			lock (tunnel)
			{
				tunnel.Socket.GetStream().Write(data, offset, length);
			}
		}

		public void R(string channel, byte[] data)
		{
			f(channel, data, 0, data.Length);
		}

		public void yR(string channel)
		{
			Tunnel tunnel;
			lock (channels)
			{
				if (!channels.TryGetValue(channel, out tunnel))
				{
					return;
				}
				channels.Remove(channel);
			}
			tunnel.Socket.Close();
			tunnel.Forward.Stop();
			client.RemoveForwardedPort(tunnel.Forward);
			events.KS(channel);
		}

		public int p()
		{
			lock (channels)
			{
				return channels.Count;
			}
		}

		/// <summary>
		/// Closes the channels and signs out.
		/// </summary>
		public void R()
		{
			string[] ids;
			lock (channels)
			{
				ids = new List<string>(channels.Keys).ToArray();
			}
			foreach (string id in ids)
			{
				yR(id);
			}
			if (client != null)
			{
				client.Disconnect();
				client.Dispose();
				client = null;
				events.iM(0, "OK");
			}
		}

		public void Dispose()
		{
			R();
		}

		private sealed class Tunnel
		{
			public ForwardedPortLocal Forward;

			public TcpClient Socket;
		}
	}
}
