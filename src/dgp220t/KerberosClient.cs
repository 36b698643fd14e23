using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace dgp220t
{
	/// <summary>
	/// Kerberos client over the system's GSSAPI library (MIT libgssapi_krb5): signs the user in
	/// at the KDC (m, n) with a password (B), a keytab or a credentials cache, and asks for a
	/// ticket to the service (H); k gives the GSSAPI token that carries it. The security context
	/// stays open for the rest of a SASL exchange (Continue, Unwrap, Wrap) until Release. U
	/// reads ("Name") and sets ("Name=Value") settings.
	/// </summary>
	internal sealed class KerberosClient
	{
		private const string Library = "libgssapi_krb5.so.2";

		private static readonly byte[] HostBasedService = { 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x12, 0x01, 0x02, 0x01, 0x04 };

		private static readonly byte[] PrincipalName = { 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x12, 0x01, 0x02, 0x02, 0x01 };

		private static readonly byte[] KerberosMechanism = { 0x2a, 0x86, 0x48, 0x86, 0xf7, 0x12, 0x01, 0x02, 0x02 };

		/// <summary>
		/// Keys ignore case, so "usetcp" and "USETCP" are one setting.
		/// </summary>
		private readonly Dictionary<string, string> settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		private IKerberosEvents events;

		private string password;

		private string service;

		private string user;

		private string kdcHost;

		/// <summary>
		/// Default KDC port; TGS and intermediate KDC ports also default to 88.
		/// </summary>
		private int kdcPort = 88;

		private byte[] ticket;

		private string profile;

		private IntPtr context = IntPtr.Zero;

		private IntPtr credentials = IntPtr.Zero;

		private IntPtr serviceName = IntPtr.Zero;

		public void L(IKerberosEvents sink)
		{
			events = sink;
		}

		/// <summary>
		/// A missing setting reads as "". Only the first '=' splits and both sides are trimmed: " A
		/// = x=y " sets A to "x=y".
		/// </summary>
		public string U(string setting)
		{
			int equals = setting.IndexOf('=');
			if (equals < 0)
			{
				string value;
				return settings.TryGetValue(setting, out value) ? value : "";
			}
			settings[setting.Substring(0, equals).Trim()] = setting.Substring(equals + 1).Trim();
			return "";
		}

		public void B(string value)
		{
			password = value;
		}

		public void H(string value)
		{
			service = value;
		}

		public void C(string value)
		{
			user = value;
		}

		public void m(string host)
		{
			kdcHost = host;
		}

		public void n(int port)
		{
			kdcPort = port;
		}

		public byte[] k()
		{
			return ticket;
		}

		/// <summary>
		/// Signs in and gets the service ticket, keeping the security context open; failures
		/// raise xRS with the GSSAPI minor code.
		/// </summary>
		public void I()
		{
			// The realm follows the first '@' of the user; with no '@', or '@' first, TGSRealm is
			// used.
			string realm = user.IndexOf('@') > 0 ? user.Substring(user.IndexOf('@') + 1) : U("TGSRealm");
			Release();
			// A unique file name per sign-in; Release deletes it.
			profile = Path.Combine(Path.GetTempPath(), "krb5-" + Guid.NewGuid().ToString("N") + ".conf");
			File.WriteAllText(profile, Profile(realm));
			// Set before the first GSSAPI call below so the library reads this profile and cache;
			// without a cache file a fresh memory cache is used.
			Environment.SetEnvironmentVariable("KRB5_CONFIG", profile);
			Environment.SetEnvironmentVariable("KRB5CCNAME", StringUtil.pv(U("CredentialsCacheFile")) ? "MEMORY:xci-" + Guid.NewGuid().ToString("N") : "FILE:" + U("CredentialsCacheFile"));
			if (!StringUtil.pv(U("KerberosKeytabFile")))
			{
				Environment.SetEnvironmentVariable("KRB5_CLIENT_KTNAME", U("KerberosKeytabFile"));
			}
			IntPtr userName = IntPtr.Zero;
			IntPtr nameType = Oid(PrincipalName), serviceType = Oid(HostBasedService), mechanism = Oid(KerberosMechanism);
			try
			{
				uint minor;
				IntPtr text = Buffer(user);
				uint major = gss_import_name(out minor, text, nameType, out userName);
				Free(text);
				Check(major, minor, "import the user name");
				// The password is used only when neither a cache file nor a keytab is set;
				// otherwise existing credentials are looked up.
				if (password != null && StringUtil.pv(U("CredentialsCacheFile")) && StringUtil.pv(U("KerberosKeytabFile")))
				{
					IntPtr secret = Buffer(password);
					// Usage 1 asks for initiator credentials; time 0 asks for the default
					// lifetime.
					Check(gss_acquire_cred_with_password(out minor, userName, secret, 0, IntPtr.Zero, 1, out credentials, IntPtr.Zero, IntPtr.Zero), minor, "get the initial ticket");
					Free(secret);
				}
				else
				{
					Check(gss_acquire_cred(out minor, userName, 0, IntPtr.Zero, 1, out credentials, IntPtr.Zero, IntPtr.Zero), minor, "find the user's credentials");
				}
				string[] parts = service.Split('/');
				// "svc/host" becomes "svc@host", the host-based service form; any other shape is
				// passed unchanged.
				text = Buffer(parts.Length == 2 ? parts[0] + "@" + parts[1] : service);
				major = gss_import_name(out minor, text, serviceType, out serviceName);
				Free(text);
				Check(major, minor, "import the service name");
				GssBuffer token;
				uint flags, lifetime;
				IntPtr actual;
				// Flags 2 | 8 ask for mutual authentication and sequence checking; the null input
				// token starts the exchange.
				major = gss_init_sec_context(out minor, credentials, ref context, serviceName, mechanism, 2 | 8, 0, IntPtr.Zero, IntPtr.Zero, out actual, out token, out flags, out lifetime);
				// The mask keeps only the error bits, so continue-needed, which a mutual exchange
				// returns here, is not a failure.
				Check(major & 0xFFFF0000, minor, "get the service ticket");
				ticket = new byte[(int)token.Length];
				Marshal.Copy(token.Value, ticket, 0, ticket.Length);
				gss_release_buffer(out minor, ref token);
				if (events != null)
				{
					events.hv(2, "Got a ticket of " + ticket.Length + " bytes for " + service + ".", "Kerberos");
				}
			}
			catch
			{
				Release();
				throw;
			}
			finally
			{
				// The user name and the OIDs are freed on both paths; only the service name,
				// credentials and context outlive this call.
				uint minor;
				if (userName != IntPtr.Zero)
				{
					gss_release_name(out minor, ref userName);
				}
				Free(nameType);
				Free(serviceType);
				Free(mechanism);
			}
		}

		/// <summary>
		/// Goes on with the security context I began: takes the service's token (its reply for
		/// mutual authentication) and gives the token to send back, if any.
		/// </summary>
		public byte[] Continue(byte[] input)
		{
			uint minor, flags, lifetime;
			IntPtr actual, mechanism = Oid(KerberosMechanism);
			GssBuffer token, received = Pin(input);
			try
			{
				// Same credentials, service name, mechanism and flags as the first call, now with
				// the service's token as input.
				uint major = gss_init_sec_context(out minor, credentials, ref context, serviceName, mechanism, 2 | 8, 0, IntPtr.Zero, ref received, out actual, out token, out flags, out lifetime);
				Check(major & 0xFFFF0000, minor, "check the service's reply");
			}
			finally
			{
				Marshal.FreeHGlobal(received.Value);
				Free(mechanism);
			}
			// An empty array means there is nothing to send back.
			return Take(ref token);
		}

		/// <summary>
		/// The message a wrapped token of the service carries (integrity checked).
		/// </summary>
		public byte[] Unwrap(byte[] wrapped)
		{
			uint minor;
			int encrypted, quality;
			GssBuffer message, received = Pin(wrapped);
			try
			{
				Check(gss_unwrap(out minor, context, ref received, out message, out encrypted, out quality), minor, "read the service's message");
			}
			finally
			{
				Marshal.FreeHGlobal(received.Value);
			}
			return Take(ref message);
		}

		/// <summary>
		/// The message wrapped for the service, signed, not encrypted.
		/// </summary>
		public byte[] Wrap(byte[] message)
		{
			uint minor;
			int encrypted;
			GssBuffer wrapped, plain = Pin(message);
			try
			{
				// Encryption off (integrity only) and quality 0, the default protection.
				Check(gss_wrap(out minor, context, 0, 0, ref plain, out encrypted, out wrapped), minor, "sign the message for the service");
			}
			finally
			{
				Marshal.FreeHGlobal(plain.Value);
			}
			return Take(ref wrapped);
		}

		/// <summary>
		/// Ends the security context and drops the credentials and the profile.
		/// </summary>
		public void Release()
		{
			// Each handle is checked for zero and the profile for null, so parts already released
			// are skipped.
			uint minor;
			if (context != IntPtr.Zero)
			{
				gss_delete_sec_context(out minor, ref context, IntPtr.Zero);
			}
			if (credentials != IntPtr.Zero)
			{
				gss_release_cred(out minor, ref credentials);
			}
			if (serviceName != IntPtr.Zero)
			{
				gss_release_name(out minor, ref serviceName);
			}
			if (profile != null)
			{
				File.Delete(profile);
				profile = null;
			}
		}

		private static GssBuffer Pin(byte[] bytes)
		{
			// At least one byte is allocated so an empty input still has a pointer to free.
			GssBuffer buffer = new GssBuffer { Length = new UIntPtr((uint)bytes.Length), Value = Marshal.AllocHGlobal(Math.Max(bytes.Length, 1)) };
			Marshal.Copy(bytes, 0, buffer.Value, bytes.Length);
			return buffer;
		}

		private static byte[] Take(ref GssBuffer buffer)
		{
			uint minor;
			// Copies the library's buffer into managed memory, then releases it; a zero length
			// gives an empty array.
			byte[] bytes = new byte[(int)buffer.Length];
			if (bytes.Length > 0)
			{
				Marshal.Copy(buffer.Value, bytes, 0, bytes.Length);
			}
			gss_release_buffer(out minor, ref buffer);
			return bytes;
		}

		/// <summary>
		/// The krb5 profile of the settings: the realm's KDC, the service realm's and the
		/// intermediate realms' KDCs, TCP or UDP, and the encryption types.
		/// </summary>
		private string Profile(string realm)
		{
			StringBuilder profile = new StringBuilder();
			profile.Append("[libdefaults]\n default_realm = ").Append(realm).Append("\n dns_lookup_kdc = false\n dns_lookup_realm = false\n");
			// A limit of 1 sends every request over TCP; otherwise only messages above 1465 bytes
			// use TCP.
			profile.Append(" udp_preference_limit = ").Append(StringUtil.wQ("True", U("USETCP")) ? "1" : "1465").Append('\n');
			// Forwardable only when KDCOptions is exactly "0x40000000".
			profile.Append(" forwardable = ").Append(U("KDCOptions") == "0x40000000" ? "true" : "false").Append('\n');
			if (!StringUtil.pv(U("KerberosEncryptionTypes")))
			{
				// The comma list becomes a space list: "aes256-cts,aes128-cts" gives "aes256-cts
				// aes128-cts".
				string types = U("KerberosEncryptionTypes").Replace(",", " ");
				profile.Append(" default_tkt_enctypes = ").Append(types).Append("\n default_tgs_enctypes = ").Append(types).Append('\n');
			}
			profile.Append("[realms]\n ").Append(realm).Append(" = {\n  kdc = ").Append(kdcHost).Append(':').Append(kdcPort).Append("\n }\n");
			// The TGS realm gets its own entry only when set, different from the user's realm and
			// given a KDC host.
			if (!StringUtil.pv(U("TGSRealm")) && !StringUtil.wQ(U("TGSRealm"), realm) && !StringUtil.pv(U("TGSKDCHost")))
			{
				profile.Append(' ').Append(U("TGSRealm")).Append(" = {\n  kdc = ").Append(U("TGSKDCHost")).Append(':').Append(StringUtil.ww(U("TGSKDCPort"), 88)).Append("\n }\n");
			}
			// Intermediate realms are read by index from 0 to the count minus 1; their ports
			// default to 88.
			int intermediates = StringUtil.ww(U("IntermediateTGSCount"), 0);
			for (int i = 0; i < intermediates; i++)
			{
				profile.Append(' ').Append(U("IntermediateTGSRealms[" + i + "]")).Append(" = {\n  kdc = ").Append(U("IntermediateTGSKDCHosts[" + i + "]"))
					.Append(':').Append(StringUtil.ww(U("IntermediateTGSKDCPorts[" + i + "]"), 88)).Append("\n }\n");
			}
			return profile.ToString();
		}

		private void Check(uint major, uint minor, string step)
		{
			if (major == 0)
			{
				return;
			}
			// The minor code is shown as a mechanism status (type 2) when set, else the major code
			// as a GSSAPI status (type 1).
			string message = "Unable to " + step + ": " + (minor != 0 ? Status(minor, 2) : Status(major, 1));
			if (events != null)
			{
				events.iF((int)minor, message);
			}
			// The event is raised before the exception, with the same code and text.
			throw new xRS((int)minor, message);
		}

		private static string Status(uint code, int type)
		{
			uint minor, context = 0;
			GssBuffer text;
			// Only the first status message is read; context 0 starts the listing.
			gss_display_status(out minor, code, type, IntPtr.Zero, ref context, out text);
			string message = Marshal.PtrToStringAnsi(text.Value, (int)text.Length);
			gss_release_buffer(out minor, ref text);
			return message;
		}

		/// <summary>
		/// A gss_buffer_desc (length, pointer) in unmanaged memory; Free releases both allocations.
		/// </summary>
		private static IntPtr Buffer(string text)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(text);
			IntPtr data = Marshal.AllocHGlobal(bytes.Length);
			Marshal.Copy(bytes, 0, data, bytes.Length);
			IntPtr buffer = Marshal.AllocHGlobal(IntPtr.Size * 2);
			Marshal.WriteIntPtr(buffer, 0, new IntPtr(bytes.Length));
			Marshal.WriteIntPtr(buffer, IntPtr.Size, data);
			return buffer;
		}

		private static IntPtr Oid(byte[] elements)
		{
			IntPtr data = Marshal.AllocHGlobal(elements.Length);
			Marshal.Copy(elements, 0, data, elements.Length);
			IntPtr oid = Marshal.AllocHGlobal(IntPtr.Size * 2);
			// gss_OID_desc holds a 32-bit length, then the pointer at IntPtr.Size because of
			// alignment.
			Marshal.WriteInt32(oid, 0, elements.Length);
			Marshal.WriteIntPtr(oid, IntPtr.Size, data);
			return oid;
		}

		/// <summary>
		/// Frees the data the pair points to, then the pair itself; fits both Buffer and Oid
		/// results.
		/// </summary>
		private static void Free(IntPtr pair)
		{
			Marshal.FreeHGlobal(Marshal.ReadIntPtr(pair, IntPtr.Size));
			Marshal.FreeHGlobal(pair);
		}

		/// <summary>
		/// Laid out as gss_buffer_desc: a size_t length, then the pointer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct GssBuffer
		{
			public UIntPtr Length;

			public IntPtr Value;
		}

		[DllImport(Library)]
		private static extern uint gss_import_name(out uint minor, IntPtr name, IntPtr nameType, out IntPtr output);

		[DllImport(Library)]
		private static extern uint gss_acquire_cred_with_password(out uint minor, IntPtr name, IntPtr password, uint time, IntPtr mechanisms, int usage, out IntPtr credentials, IntPtr actualMechanisms, IntPtr timeLeft);

		[DllImport(Library)]
		private static extern uint gss_acquire_cred(out uint minor, IntPtr name, uint time, IntPtr mechanisms, int usage, out IntPtr credentials, IntPtr actualMechanisms, IntPtr timeLeft);

		[DllImport(Library)]
		private static extern uint gss_init_sec_context(out uint minor, IntPtr credentials, ref IntPtr context, IntPtr target, IntPtr mechanism, uint flags, uint time, IntPtr bindings, IntPtr input, out IntPtr actualMechanism, out GssBuffer output, out uint actualFlags, out uint timeLeft);

		/// <summary>
		/// Same entry point, taking an input token; used by Continue.
		/// </summary>
		[DllImport(Library, EntryPoint = "gss_init_sec_context")]
		private static extern uint gss_init_sec_context(out uint minor, IntPtr credentials, ref IntPtr context, IntPtr target, IntPtr mechanism, uint flags, uint time, IntPtr bindings, ref GssBuffer input, out IntPtr actualMechanism, out GssBuffer output, out uint actualFlags, out uint timeLeft);

		[DllImport(Library)]
		private static extern uint gss_wrap(out uint minor, IntPtr context, int encrypt, uint quality, ref GssBuffer message, out int encrypted, out GssBuffer wrapped);

		[DllImport(Library)]
		private static extern uint gss_unwrap(out uint minor, IntPtr context, ref GssBuffer wrapped, out GssBuffer message, out int encrypted, out int quality);

		[DllImport(Library)]
		private static extern uint gss_display_status(out uint minor, uint code, int type, IntPtr mechanism, ref uint context, out GssBuffer text);

		[DllImport(Library)]
		private static extern uint gss_release_buffer(out uint minor, ref GssBuffer buffer);

		[DllImport(Library)]
		private static extern uint gss_release_name(out uint minor, ref IntPtr name);

		[DllImport(Library)]
		private static extern uint gss_release_cred(out uint minor, ref IntPtr credentials);

		[DllImport(Library)]
		private static extern uint gss_delete_sec_context(out uint minor, ref IntPtr context, IntPtr output);
	}
}
