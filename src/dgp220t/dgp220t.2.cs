/*
 * Implements two ITransport variants and the plumbing for a custom symmetric cipher.
 * SocketTransport drives a SocketClient directly: its constructor configures the client, and the
 * client reports events back through ISocketEvents. Outgoing bytes pass through ht, and incoming
 * bytes come back through x to either a packet handler or a stream handler. SshTransport carries
 * the same traffic over an SSH channel from SshTunnelClient, optionally wrapped in a TLS session
 * run by its nested PX, whose callbacks move ciphertext onto the channel and plaintext to the
 * stream handler. Uik, Uie and UiU form a SymmetricAlgorithm that accepts two extra mode values,
 * with Uie choosing transform classes and UiU routing blocks by mode.
 */
using Microsoft.VisualBasic;
using System;
using EvdeFen.Sql;

namespace dgp220t
{
    /// <summary>
    /// Owns one SocketClient built with this object as its event sink, so the client's callbacks
    /// (o, w, x, M, a, r, P) arrive here. Most ITransport members forward a single value to one
    /// client member. Exceptions thrown by the receive handlers are kept in lastError and read back
    /// through Ko, instead of being thrown back into the client.
    /// </summary>
    internal sealed class SocketTransport : ISocketEvents, ITransport
    {
        public SocketTransport(string host, int port)
        {
            client = new SocketClient(this);
            // Fixed line and buffer limits; 0x40000 is 262144 bytes.
            client.L("MaxLineLength=65536");
            client.L("InBufferSize=0x40000");
            // A null host, or one with no colon, counts as IPv4. Any colon switches the client to
            // IPv6: "::1" does, and so would a "name:port" string.
            bool isIPv4 = host == null || !(host.IndexOf(":") > -1);
            if (!isIPv4)
            {
                client.L("UseIPv6=true");
            }
            else
            {
                client.L("UseIPv6=false");
            }
            client.L("SSLIncludeCertChain=1");
            // The host and port set here can later be replaced through Kr and Ku, and the "NONE"
            // passed to X can be replaced through Kv(string).
            client.s(false);
            client.C(host);
            client.V(port);
            client.X("NONE");
            bufferSize = 40960;
            flags = 0;
            // This default prefix is used in every log line until KN sets a connection name.
            this.logPrefix = "ClientPort";
        }
        /// <summary>
        /// Passes a raw "Name=Value" setting to the client and returns the client's reply
        /// unchanged.
        /// </summary>
        public string Kh(string setting)
        {
            string result = client.L(setting);
            return result;
        }
        public void KF(bool value)
        {
            client.s(value);
        }
        public void KJ(int value)
        {
            // Zero means "leave the client's current value"; only nonzero values reach B.
            bool isSet = !(value == 0);
            if (!isSet)
            {
            }
            else
            {
                client.B(value);
            }
        }
        public void Eq(int storeType, string store, string password, string subject)
        {
            client.f(storeType, store, password, subject);
        }
        /// <summary>
        /// Installs a server certificate in up to three ways. If UU accepts the input, it goes to
        /// client.h. The input is then converted to text by I. If client.h did not load it, the
        /// text goes to q. Finally, the text is set as SSLServerCACerts. Failures in h or q are
        /// logged and rethrown; a failure on the last step is only logged.
        /// </summary>
        public void Kl(string cert)
        {
            // The raw value is kept even if loading fails below, because w passes it through UR to
            // ee.j on every certificate check.
            serverCert = cert;
            bool loaded = false;
            string certText = null;
            System.Exception error;
            int begin;
            int end;
            bool skip = !StringUtil.UU(cert);
            if (!skip)
            {
                try
                {
                    client.h(cert);
                    loaded = true;
                }
                catch (System.Exception ex)
                {
                    error = ex;
                    skip = logger == null;
                    if (!skip)
                    {
                        logger.Log(4, "SSLServerCert File", StringUtil.dY(error), "TCP", "");
                    }
                    throw new System.Exception("Set SSL server certificate failed: " + error);
                }
            }
            try
            {
                certText = StringUtil.I(cert, false);
            }
            catch (System.Exception ex)
            {
                error = ex;
                throw;
            }
            skip = StringUtil.pv(certText);
            if (!skip)
            {
                // Text that has a "-----BEGIN" header but no "-----END" after it is rejected. Text
                // with no header at all skips this check.
                begin = certText.IndexOf("-----BEGIN");
                skip = begin == -1;
                if (!skip)
                {
                    end = certText.IndexOf("-----END", begin + 5);
                    skip = !(end == -1);
                    if (!skip)
                    {
                        throw new System.Exception("Invalid certificate, could not find trailer after -----BEGIN");
                    }
                }
            }
            // q runs only when client.h did not already succeed and there is non-empty text to
            // load.
            skip = loaded || certText == null || !(certText.Length > 0);
            if (!skip)
            {
                try
                {
                    client.q(9, certText, "", "*");
                }
                catch (System.Exception ex)
                {
                    error = ex;
                    skip = logger == null;
                    if (!skip)
                    {
                        logger.Log(4, "SSLServerCert Encoded", StringUtil.dY(error), "TCP", "");
                    }
                    throw new System.Exception("Set SSL server certificate failed: " + error);
                }
            }
            try
            {
                // Errors in this block are logged but not rethrown, so a rejected CA setting does
                // not abort Kl once the certificate itself is installed.
                skip = certText == null || !(certText.Length > 0);
                if (!skip)
                {
                    client.L("SSLServerCACerts=" + certText);
                }
            }
            catch (System.Exception ex)
            {
                error = ex;
                skip = logger == null;
                if (!skip)
                {
                    logger.Log(4, "SSLServerCACert", StringUtil.dY(error), "TCP", "");
                }
            }
        }
        public void KM(ILogger value)
        {
            logger = value;
        }
        public void Ki(string value)
        {
            // Stored only to be handed to ee.j during server authentication in w.
            sslServerCertMode = value;
        }
        public void KN(string name)
        {
            // A null name is ignored and keeps the previous prefix. A non-null name changes the
            // prefix for all later log lines.
            bool isNull = name == null;
            if (!isNull)
            {
                connectionName = name;
                this.logPrefix = "[Connection: " + name + "]";
            }
        }
        public void Kb(Ubo handler)
        {
            // If both handlers are set, x delivers to this packet handler and never to the stream
            // handler.
            packetHandler = handler;
        }
        public void Kb(UxG handler)
        {
            streamHandler = handler;
        }
        public void KP(byte[] data)
        {
            // Sends the whole array. data must not be null, because Length is read before ht's own
            // null check.
            ht(data, 0, data.Length);
        }
        public void Kv(string value)
        {
            client.X(value);
        }
        public void Kt(string value)
        {
            client.A(value);
        }
        public void KD(int value)
        {
            client.N(value);
        }
        public void KK(string value)
        {
            client.d(value);
        }
        public void Ko(string value)
        {
            client.m(value);
        }
        public void Kx(int value)
        {
            client.K(value);
        }
        public bool Kl()
        {
            bool result = client.s();
            return result;
        }
        public void Ka(bool value)
        {
            client.p(value);
        }
        public void KM()
        {
            client.I();
        }
        public int Ki()
        {
            int result = client.d();
            return result;
        }
        public void KN()
        {
            client.t();
        }
        public void Kb()
        {
            // Wakes every thread blocked in Monitor.Wait on the client object. The lock is
            // required because Monitor.PulseAll throws SynchronizationLockException when the
            // caller does not hold the monitor.
            lock (client)
            {
                System.Threading.Monitor.PulseAll(client);
            }
        }
        public void Kr(string host)
        {
            client.C(host);
        }
        public void Ku(int port)
        {
            client.V(port);
        }
        public void KP()
        {
            client.e();
        }
        /// <summary>
        /// Does nothing for a direct socket; SshTransport's Kv opens its forwarded channel here
        /// instead.
        /// </summary>
        public void Kv()
        {
        }
        public int Kt()
        {
            int result = client.M();
            return result;
        }
        public void KD()
        {
            client.Dispose();
        }
        public string KK()
        {
            string result = client.Y();
            return result;
        }
        public xL Ko()
        {
            // Returns the last receive-handler failure recorded by x, or null if there has been
            // none. Nothing here clears it, so the same error keeps coming back until another
            // failure replaces it.
            xL result = lastError;
            return result;
        }
        public void ht(byte[] data, int offset, int length)
        {
            // Null data or a zero length returns without logging or sending. Otherwise the level-5
            // dump covers exactly the bytes from offset to offset+length that client.F then sends.
            bool hasData = data != null && length != 0;
            if (!hasData)
            {
            }
            else
            {
                hasData = logger == null;
                if (!hasData)
                {
                    logger.Log(3, this.logPrefix, "Send Begin - Length: " + length, "TCP", "SENT");
                    logger.Log(5, this.logPrefix, data, offset, length, "TCP", "SENT");
                }
                client.F(data, offset, length);
                hasData = logger == null;
                if (!hasData)
                {
                    logger.Log(3, this.logPrefix, "Send End.", "TCP", "SENT");
                }
            }
        }
        public void o(int code, string description)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(2, this.logPrefix, "Connected (" + code + " - " + description + ")", "TCP", "RECEIVE");
            }
        }
        /// <summary>
        /// Server certificate callback. accept is a one-element array used as an in/out flag. If
        /// the client already accepted, ee.j is not asked. Otherwise ee.j decides from the
        /// connection name, the decoded serverCert and the mode set by Ki(string).
        /// </summary>
        public void w(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
        {
            bool skip = accept[0];
            if (!skip)
            {
                try
                {
                    accept[0] = ee.j(connectionName, StringUtil.UR(serverCert), sslServerCertMode, certEncoded, accept[0]);
                }
                catch (System.Exception ex)
                {
                    skip = logger == null;
                    if (!skip)
                    {
                        logger.Log(0, this.logPrefix, emN.H(ex), "TCP", "");
                    }
                }
            }
            skip = logger == null;
            if (!skip)
            {
                logger.Log(2, this.logPrefix, "SSLServerAuthentication", "TCP", "");
                logger.Log(3, this.logPrefix, "CertEncoded: ", "TCP", "");
                logger.Log(3, this.logPrefix, certEncoded, "TCP", "");
                logger.Log(3, this.logPrefix, "Subject: " + subject, "TCP", "");
                logger.Log(3, this.logPrefix, "Issuer: " + issuer, "TCP", "");
                logger.Log(3, this.logPrefix, "Status: " + status, "TCP", "");
                logger.Log(3, this.logPrefix, "Accept: " + (accept[0] ? "true" : "false"), "TCP", "");
            }
        }
        /// <summary>
        /// Receive callback. The packet handler gets the whole array. Otherwise, the stream handler
        /// gets only the first client.R() bytes. A handler exception is turned into lastError
        /// rather than rethrown, so the client's event loop keeps running and the caller learns of
        /// it later through Ko.
        /// </summary>
        public void x(byte[] data, bool endOfLine)
        {
            int length;
            System.Exception error;
            bool hasData = !(data == null);
            if (!hasData)
            {
            }
            else
            {
                length = data.Length;
                hasData = streamHandler == null;
                if (!hasData)
                {
                    // With a stream handler set, the count to log comes from client.R() rather
                    // than the array length, matching the count handed to hN below.
                    length = client.R();
                }
                hasData = logger == null;
                if (!hasData)
                {
                    logger.Log(3, this.logPrefix, "DataIn, Length: " + length, "TCP", "RECEIVE");
                    logger.Log(5, this.logPrefix, data, 0, length, "TCP", "RECEIVE");
                }
                hasData = packetHandler == null;
                if (!hasData)
                {
                    try
                    {
                        packetHandler.c(data);
                    }
                    catch (System.Exception ex)
                    {
                        error = ex;
                        hasData = logger == null;
                        if (!hasData)
                        {
                            logger.Log(0, this.logPrefix, eox.B(error), "TCP", "RECEIVE");
                        }
                        // An xL is stored as it is. Any other exception, such as an
                        // InvalidOperationException, is wrapped in a new xL whose message comes
                        // from dY and whose inner exception is the original.
                        hasData = !(error is xL);
                        if (!hasData)
                        {
                            lastError = (xL)error;
                        }
                        else
                        {
                            lastError = new xL(null, StringUtil.dY(error), error);
                        }
                    }
                }
                else
                {
                    hasData = streamHandler == null;
                    if (!hasData)
                    {
                        try
                        {
                            // Re-reads client.R() rather than reusing length, so the stream
                            // handler always gets the client's count, whatever was logged.
                            streamHandler.hN(data, 0, client.R());
                        }
                        catch (System.Exception ex)
                        {
                            error = ex;
                            hasData = logger == null;
                            if (!hasData)
                            {
                                logger.Log(0, this.logPrefix, eox.B(error), "TCP", "RECEIVE");
                            }
                            hasData = !(error is xL);
                            if (!hasData)
                            {
                                lastError = (xL)error;
                            }
                            else
                            {
                                lastError = new xL(null, StringUtil.dY(error), error);
                            }
                        }
                    }
                }
            }
        }
        public void M(string status, int code, string description)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(2, this.logPrefix, "ConnectionStatus: " + status + " (" + code + " - " + description + ")", "TCP", "");
            }
        }
        /// <summary>
        /// Disconnect callback. A failure in the listener is caught and logged, so the
        /// "Disconnected" line below is still written.
        /// </summary>
        public void a(int code, string description)
        {
            bool noLogger;
            try
            {
                noLogger = listener == null;
                if (!noLogger)
                {
                    listener.a(code, description);
                }
            }
            catch (System.Exception ex)
            {
                noLogger = logger == null;
                if (!noLogger)
                {
                    logger.Log(0, this.logPrefix, eox.B(ex), "TCP", "");
                }
            }
            noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(2, this.logPrefix, "Disconnected (" + code + " - " + description + ")", "TCP", "");
            }
        }
        public void r(int code, string description)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(0, this.logPrefix, "Socket Error (" + code + " - " + description + ")", "TCP", "");
            }
        }
        /// <summary>
        /// Callback that is deliberately empty.
        /// </summary>
        public void h()
        {
        }
        public void P(string status)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(3, this.logPrefix, "SSLStatus: " + status, "TCP", "");
            }
        }
        private string serverCert;
        private string sslServerCertMode;
        private int bufferSize;
        private int flags;
        private Ubo packetHandler;
        private UxG streamHandler;
        private string logPrefix;
        private string connectionName;
        private ISocketEvents listener;
        private readonly SocketClient client;
        private xL lastError;
        private EvdeFen.Sql.ILogger logger = null;
    }
    /// <summary>
    /// Runs the transport over an SSH channel from SshTunnelClient, opened by Kv and closed by KM.
    /// When KP has created a PX, all traffic on that channel passes through TLS. host, port and the
    /// TLS-related settings are kept on this object and read by PX when it is created.
    /// </summary>
    internal sealed class SshTransport : ISshEvents, ITransport
    {
        public SshTransport()
        {
            sshClient = new SshTunnelClient(this);
        }
        public void W(string value)
        {
            sshClient.O(value);
        }
        public void V(int value)
        {
            sshClient.A(value);
        }
        public void f(string value)
        {
            sshClient.yM(value);
        }
        public void T(string value)
        {
            sshClient.d(value);
        }
        public void d(string value)
        {
            // Expected host key fingerprint, compared with the server's key in w; "*" accepts any
            // key.
            this.fingerprint = value;
        }
        public void KP(byte[] data)
        {
            ht(data, 0, data.Length);
        }
        public void Kv(string value)
        {
        }
        public void Kt(string value)
        {
            sshClient.j(value);
        }
        public void KD(int value)
        {
            sshClient.H(value);
        }
        public void KK(string value)
        {
            sshClient.C(value);
        }
        public void Ko(string value)
        {
            sshClient.e(value);
        }
        public void Kx(int value)
        {
            sshClient.T(value);
        }
        public bool Kl()
        {
            bool result = sshClient.e();
            return result;
        }
        public void Ka(bool value)
        {
            sshClient.R(value);
        }
        public void Kb(Ubo handler)
        {
            packetHandler = handler;
        }
        public void Kb(UxG handler)
        {
            streamHandler = handler;
        }
        public void KM()
        {
            // Closes the forwarded channel first, if one is open, and clears channelId so that the
            // next Kv opens a new channel. The client-level H runs in both cases.
            bool noChannel = channelId == null;
            if (!noChannel)
            {
                sshClient.yR(channelId);
                channelId = null;
            }
            sshClient.H();
        }
        public int Ki()
        {
            int result = sshClient.p();
            return result;
        }
        public void KN()
        {
            sshClient.R();
        }
        public void Kb()
        {
            lock (sshClient)
            {
                System.Threading.Monitor.PulseAll(sshClient);
            }
        }
        public void Kr(string value)
        {
            // Stored rather than forwarded: Kv uses host as the channel target, and PX sends it as
            // "HostName=".
            this.host = value;
        }
        public void Ku(int value)
        {
            port = value;
        }
        public void KP()
        {
            // The PX is created on the first call only, from the owner's settings at that moment.
            // Later calls reuse it and just restart the handshake, so protocol, certificate or
            // host changes made after the first call do not reach it. Handshake bytes leave
            // through PX.ha on channelId, so Kv must have opened the channel before this.
            bool exists = !(tlsTunnel == null);
            if (!exists)
            {
                tlsTunnel = new SshTransport.PX(this);
            }
            tlsTunnel.k();
        }
        public void Kv()
        {
            bool exists = !(null == channelId);
            if (!exists)
            {
                channelId = sshClient.e(this.host, port, "127.0.0.1", 0);
            }
        }
        public int Kt()
        {
            // This transport reports a fixed 0 here, where SocketTransport asks its client.
            int result = 0;
            return result;
        }
        public void KD()
        {
            sshClient.Dispose();
        }
        public string KK()
        {
            // Always returns null, where SocketTransport returns client.Y().
            string result = null;
            return result;
        }
        public xL Ko()
        {
            xL result;
            result = lastError;
            return result;
        }
        /// <summary>
        /// Without a TLS tunnel, the bytes go directly onto the SSH channel. With one, PX encrypts
        /// them and its ha callback writes the ciphertext to the channel. Logging happens in both
        /// cases and shows the plaintext.
        /// </summary>
        public void ht(byte[] data, int offset, int length)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(3, logPrefix, "Send Begin.", "TCP", "SENT");
                logger.Log(3, logPrefix, "Send Data Length: " + length, "TCP", "SENT");
                logger.Log(5, logPrefix, data, offset, length, "TCP", "SENT");
            }
            noLogger = tlsTunnel != null;
            if (!noLogger)
            {
                sshClient.f(channelId, data, offset, length);
            }
            else
            {
                tlsTunnel.H(data, offset, length);
            }
        }
        /// <summary>
        /// Intercepts two settings. Any setting containing "LogSSLPackets" turns the flag on;
        /// nothing in this class turns it off. Such a setting is still forwarded to yT unless it
        /// also contains "SSLEnabledProtocols=". A setting containing "SSLEnabledProtocols=" is
        /// consumed here, returns "", and is never forwarded. Both values only matter if they are
        /// set before KP creates the PX.
        /// </summary>
        public string Kh(string setting)
        {
            string result;
            bool skip = setting == null || setting.IndexOf("LogSSLPackets") == -1;
            if (!skip)
            {
                logSslPackets = true;
            }
            skip = setting == null || setting.IndexOf("SSLEnabledProtocols=") == -1;
            if (!skip)
            {
                try
                {
                    // T receives the setting and the prefix length, 20. ww receives that result
                    // together with the current sslProtocols. An xL from this step is swallowed
                    // and leaves sslProtocols unchanged.
                    sslProtocols = StringUtil.ww(SubstringUtil.T(setting, "SSLEnabledProtocols=".Length), sslProtocols);
                }
                catch (xL)
                {
                }
                result = "";
            }
            else
            {
                result = sshClient.yT(setting);
            }
            return result;
        }
        public void KF(bool value)
        {
        }
        public void KJ(int value)
        {
            // Zero leaves the client's value alone; only nonzero values reach yy.
            bool isSet = !(value == 0);
            if (!isSet)
            {
            }
            else
            {
                sshClient.yy(value);
            }
        }
        /// <summary>
        /// Kept only for the TLS layer: the PX constructor passes these to tls.H, and only when pv
        /// reports certStore as non-empty.
        /// </summary>
        public void Eq(int storeType, string store, string password, string subject)
        {
            certStoreType = storeType;
            certStore = store;
            certPassword = password;
            certSubject = subject;
        }
        public void Kl(string value)
        {
            // Read by the PX constructor as SSLServerCACerts and by PX.G for certificate checks.
            // It is not used on the SSH path itself.
            serverCert = value;
        }
        /// <summary>
        /// Unlike Eq, this sends the certificate store straight to the SSH client instead of
        /// keeping it for TLS.
        /// </summary>
        public void O(int storeType, string store, string password, string subject)
        {
            sshClient.m(storeType, store, password, subject);
        }
        public void L(string value)
        {
            sshClient.L(value);
        }
        public void KM(ILogger value)
        {
            logger = value;
        }
        public void Ki(string value)
        {
        }
        public void KN(string name)
        {
            bool isNull = name == null;
            if (!isNull)
            {
                logPrefix = "[Connection: " + name + "]";
            }
        }
        public void il(int code, string description)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(2, logPrefix, "Connected (" + code + " - " + description + ")", "TCP", "");
            }
        }
        public void hD(string status, int code, string description)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(2, logPrefix, "ConnectionStatus: " + status + " (" + code + " - " + description + ")", "TCP", "");
            }
        }
        public void iM(int code, string description)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(2, logPrefix, "Disconnected (" + code + " - " + description + ")", "TCP", "");
            }
        }
        public void ii(int code, string description)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(0, logPrefix, "Socket Error (" + code + " - " + description + ")", "TCP", "");
            }
        }
        /// <summary>
        /// The level and name arguments are dropped; every message is logged at level 4.
        /// </summary>
        public void hK(int level, string name, string message)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(4, logPrefix, message, "TCP", "");
            }
        }
        public void KS(string channel)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(3, logPrefix, "SSHChannelClosed: " + channel, "TCP", "");
            }
        }
        /// <summary>
        /// Channel data callback. With a TLS tunnel, the data is ciphertext, so it is fed to PX
        /// without logging here; PX.hx logs the decrypted result. Without a tunnel, the packet
        /// handler takes priority over the stream handler. Handler failures are only logged, and
        /// unlike SocketTransport.x they are not stored in lastError.
        /// </summary>
        public void iN(string channel, byte[] data)
        {
            System.Exception error;
            bool skip = logger == null || tlsTunnel != null;
            if (!skip)
            {
                logger.Log(4, logPrefix, "SSHChannelData:[" + channel + "]", "TCP", "RECEIVE");
                logger.Log(4, logPrefix, "Length: " + (data == null ? 0 : data.Length), "TCP", "RECEIVE");
                logger.Log(5, logPrefix, data, "TCP", "RECEIVE");
            }
            skip = tlsTunnel != null;
            if (!skip)
            {
                skip = packetHandler != null;
                if (!skip)
                {
                    skip = streamHandler != null;
                    if (!skip)
                    {
                    }
                    else
                    {
                        try
                        {
                            streamHandler.hN(data, 0, data.Length);
                        }
                        catch (System.Exception ex)
                        {
                            error = ex;
                            if (logger != null)
                            {
                                logger.Log(4, logPrefix, "SSHChannelData," + StringUtil.dY(error), "TCP", "RECEIVE");
                            }
                        }
                    }
                }
                else
                {
                    try
                    {
                        packetHandler.c(data);
                    }
                    catch (System.Exception ex)
                    {
                        error = ex;
                        if (logger != null)
                        {
                            logger.Log(4, logPrefix, "SSHChannelData," + StringUtil.dY(error), "TCP", "RECEIVE");
                        }
                    }
                }
            }
            else
            {
                tlsTunnel.f(data, 0, data.Length);
            }
        }
        public void KG(string channel)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(3, logPrefix, "SSHChannelEOF:" + channel, "TCP", "");
            }
        }
        public void Kc(string channel)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(3, logPrefix, "SSHChannelOpened:" + channel, "TCP", "");
            }
        }
        public void EZ(string a, string c, byte[] h, bool[] k)
        {
        }
        public void Kq(string a)
        {
        }
        public void wy(string a, string c, byte[] h, bool[] k)
        {
        }
        public void ho(string a, string c, byte[] h)
        {
        }
        public void KZ(string[] a)
        {
        }
        public void u(string a, string c, string h, string[] k, bool l)
        {
        }
        /// <summary>
        /// Host key callback with three outcomes. A configured "*" accepts straight away. A
        /// fingerprint equal to keyFingerprint leaves the block and is accepted below. A different
        /// fingerprint records a kVF in lastError, which Ko returns, and rejects the key.
        /// </summary>
        public void w(byte[] hostKey, string keyFingerprint, string h, string k, string l, string m, bool[] accept)
        {
            bool skip;
            // No fingerprint matches no host key; "*" accepts any.
            skip = false;
            if (!skip)
            {
                skip = !StringUtil.wQ("*", this.fingerprint);
                if (!skip)
                {
                    accept[0] = true;
                    return;
                }
                skip = StringUtil.wQ(this.fingerprint, keyFingerprint);
                if (!skip)
                {
                    lastError = new kVF("SSHFingerprintCert", StringUtil.RI("The sever’s host key does not match the RSA2 key fingerprint configured in the connection. The fingerprint of the key from the server is: <{0}>. Please set the fingerprint connection property appropriately to connect.", keyFingerprint));
                    accept[0] = false;
                    return;
                }
            }
            accept[0] = true;
        }
        public void oy(string status)
        {
            bool noLogger = logger == null;
            if (!noLogger)
            {
                logger.Log(3, logPrefix, "SSHStatus: " + status, "TCP", "");
            }
        }
        private readonly SshTunnelClient sshClient;
        private Ubo packetHandler;
        private UxG streamHandler;
        private ILogger logger;
        private string channelId;
        private string logPrefix;
        private string host;
        private int port;
        private string fingerprint;
        private xL lastError;
        private int certStoreType;
        private string certStore;
        private string certPassword;
        private string certSubject;
        private string serverCert;
        private bool logSslPackets;
        /// <summary>
        /// Default value handed to tls.R in the PX constructor, unless Kh has replaced it first.
        /// </summary>
        private int sslProtocols = 4032;
        /// <summary>
        /// Null until KP. Once set, it switches ht and iN onto the TLS path for the rest of this
        /// object's life; nothing here sets it back to null.
        /// </summary>
        private SshTransport.PX tlsTunnel;
        /// <summary>
        /// TLS session layered on the owner's SSH channel. As the TlsClient's event sink, it
        /// receives ciphertext to send (ha), decrypted plaintext (hx), certificate checks (G) and
        /// status. Its H and f push plaintext in and ciphertext in.
        /// </summary>
        private sealed class PX : ITlsEvents
        {
            /// <summary>
            /// Copies the owner's protocols, host, packet-logging flag, certificate store and
            /// server certificate at construction, so later owner changes do not affect this
            /// TlsClient. If UR fails on serverCert, the xL is rethrown as a plain Exception with
            /// the xL as its inner exception.
            /// </summary>
            public PX(SshTransport owner)
            {
                this.owner = owner;
                tls = new TlsClient(this, this);
                tls.X(true);
                tls.R(owner.sslProtocols);
                tls.Q("*");
                tls.f("HostName=" + owner.host);
                tls.f("SSLIncludeCertChain=True");
                tls.f("ReuseSSLSession=False");
                bool skip = !owner.logSslPackets;
                if (!skip)
                {
                    tls.f("LogSSLPackets=True");
                }
                skip = StringUtil.pv(owner.certStore);
                if (!skip)
                {
                    tls.H(owner.certStoreType, owner.certStore, owner.certPassword, owner.certSubject);
                }
                skip = StringUtil.pv(owner.serverCert);
                if (!skip)
                {
                    try
                    {
                        tls.f("SSLServerCACerts=" + StringUtil.UR(owner.serverCert));
                    }
                    catch (xL ex)
                    {
                        throw new System.Exception(null, ex);
                    }
                }
            }
            public void k()
            {
                // Starts the TLS handshake. Its output arrives in ha and goes onto the channel.
                tls.V();
            }
            public void H(byte[] data, int offset, int length)
            {
                // Plaintext from the owner's ht, handed to TLS for encryption.
                tls.f(data, offset, length, 1);
            }
            public void f(byte[] data, int offset, int length)
            {
                // Ciphertext received on the SSH channel, handed to TLS for decryption.
                tls.k(data, offset, length);
            }
            /// <summary>
            /// Decrypted data goes only to the owner's stream handler; the packet handler is not
            /// used on the TLS path. Any exception from the handler, including a missing one, is
            /// logged and swallowed.
            /// </summary>
            public void hx(byte[] data, int offset, int length)
            {
                bool noLogger = owner.logger == null;
                if (!noLogger)
                {
                    owner.logger.Log(4, owner.logPrefix, "Length: " + length, "TCP", "RECEIVE");
                    owner.logger.Log(4, owner.logPrefix, "SSHChannelData:[" + owner.channelId + "]", "TCP", "RECEIVE");
                    owner.logger.Log(5, owner.logPrefix, data, offset, length, "TCP", "RECEIVE");
                }
                try
                {
                    owner.streamHandler.hN(data, offset, length);
                }
                catch (System.Exception ex)
                {
                    noLogger = owner.logger == null;
                    if (!noLogger)
                    {
                        owner.logger.Log(4, owner.logPrefix, "SSHChannelData," + StringUtil.dY(ex), "TCP", "RECEIVE");
                    }
                }
            }
            public void ib(int code, string description)
            {
                bool noLogger = owner.logger == null;
                if (!noLogger)
                {
                    owner.logger.Log(0, owner.logPrefix, "SSL|Tls error with code " + code + ", " + description, "TCP", "RECEIVE");
                }
            }
            public void S(byte[] a, string c, string h, string l, bool[] m)
            {
            }
            public void Kx()
            {
            }
            public void ha(byte[] data, int offset, int length)
            {
                // ha copies exactly the valid range because sshClient.R takes a whole array. For
                // example, offset 5 and length 100 give a new 100-byte array holding data[5..104].
                byte[] buffer = new byte[length];
                eLA.L(data, offset, buffer, 0, length);
                owner.sshClient.R(owner.channelId, buffer);
            }
            public void Ka()
            {
            }
            /// <summary>
            /// TLS certificate check. A certificate that is already accepted stays accepted.
            /// Otherwise ee.H decides against the owner's decoded serverCert. Only an xL is caught:
            /// it is logged and leaves accept[0] false. Any other exception propagates to the
            /// TlsClient.
            /// </summary>
            public void G(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
            {
                bool skip;
                try
                {
                    skip = accept[0];
                    if (!skip)
                    {
                        accept[0] = ee.H(StringUtil.UR(owner.serverCert), null, certEncoded, accept[0]);
                    }
                }
                catch (xL ex)
                {
                    skip = owner.logger == null;
                    if (!skip)
                    {
                        owner.logger.Log(0, owner.logPrefix, emN.H(ex), "TCP", "RECEIVE");
                    }
                }
                skip = owner.logger == null;
                if (!skip)
                {
                    owner.logger.Log(2, owner.logPrefix, "SSLServerAuthentication", "TCP", "RECEIVE");
                    skip = StringUtil.pv(owner.serverCert);
                    if (!skip)
                    {
                        owner.logger.Log(3, owner.logPrefix, "User Authorized SSL Cert: [" + owner.serverCert + "]", "TCP", "RECEIVE");
                    }
                    owner.logger.Log(3, "Server Cert: [" + StringUtil.dJ(certEncoded) + "]", "RECEIVE");
                    owner.logger.Log(3, "Subject: " + subject, "RECEIVE");
                    owner.logger.Log(3, "Issuer: " + issuer, "RECEIVE");
                    owner.logger.Log(3, "Status: " + status, "RECEIVE");
                    owner.logger.Log(3, "Accept: " + (accept[0] ? "true" : "false"), "RECEIVE");
                }
            }
            public void oE(string status)
            {
                bool noLogger = owner.logger == null;
                if (!noLogger)
                {
                    owner.logger.Log(3, "fireSSLStatus:" + status, "");
                }
            }
            private readonly TlsClient tls;
            private SshTransport owner;
        }
    }
    /// <summary>
    /// SymmetricAlgorithm base that exposes KeySize, BlockSize, FeedbackSize, IV and Key through
    /// virtual methods. It overrides Mode so that mode values outside the framework's own checks
    /// can be stored.
    /// </summary>
    internal abstract class Uik : System.Security.Cryptography.SymmetricAlgorithm
    {
        public virtual int B()
        {
            int result = KeySize;
            return result;
        }
        public virtual void g(int value)
        {
            KeySize = value;
        }
        public virtual int d()
        {
            int result = BlockSize;
            return result;
        }
        public virtual void U(int value)
        {
            BlockSize = value;
        }
        public virtual int e()
        {
            int result = FeedbackSize;
            return result;
        }
        public virtual void n(int value)
        {
            FeedbackSize = value;
        }
        public virtual byte[] Kr()
        {
            byte[] result = IV;
            return result;
        }
        public virtual void ow(byte[] value)
        {
            // Stores a copy, so later changes to the caller's array do not alter the IV. A null
            // value throws NullReferenceException at Clone.
            IV = (byte[])value.Clone();
        }
        public virtual byte[] X()
        {
            byte[] result = Key;
            return result;
        }
        public virtual void oh(byte[] value)
        {
            // Stores a copy of the key for the same reason; a null value throws at Clone.
            Key = (byte[])value.Clone();
        }
        public override System.Security.Cryptography.CipherMode Mode
        {
            get
            {
                System.Security.Cryptography.CipherMode result = base.Mode;
                return result;
            }
            set
            {
                // In CipherMode, CBC=1, ECB=2, OFB=3, CFB=4 and CTS=5, so this test covers every
                // value from 1 to 7. Those values skip base.Mode and go straight into ModeValue,
                // which lets 6 and 7, which have no named member, be stored. Any other value goes
                // through base.Mode's validation, and if that throws, ModeValue keeps its old
                // value.
                bool custom = value == System.Security.Cryptography.CipherMode.CTS || value == (System.Security.Cryptography.CipherMode)6 || (int)value >= 1 && 4 >= (int)value || value == (System.Security.Cryptography.CipherMode)7;
                if (!custom)
                {
                    base.Mode = value;
                }
                ModeValue = value;
            }
        }
        protected Uik()
        {
        }
    }
    /// <summary>
    /// Concrete algorithm with a 128-bit block. For mode 7 it builds Uim transforms from the key
    /// alone; for every other mode it builds Uii (decrypt) or UiN (encrypt).
    /// </summary>
    internal class Uie : Uik
    {
        internal static int[] t;
        public Uie()
        {
            Uie keyOwner = this;
            System.Security.Cryptography.KeySizes[] sizes = new System.Security.Cryptography.KeySizes[1];
            // KeySizes(128, 256, 64) permits 128-, 192- and 256-bit keys.
            sizes[0] = new System.Security.Cryptography.KeySizes(128, 256, 64);
            keyOwner.LegalKeySizesValue = sizes;
            Uie blockOwner = this;
            sizes = new System.Security.Cryptography.KeySizes[1];
            // Block size is fixed at 128 bits: a skip of 0 with equal minimum and maximum.
            sizes[0] = new System.Security.Cryptography.KeySizes(128, 128, 0);
            blockOwner.LegalBlockSizesValue = sizes;
            // Defaults are a 256-bit key, 128-bit block and feedback size, CBC mode and no
            // padding. Inputs must therefore be whole blocks unless the mode or padding is
            // changed.
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            KeySizeValue = 256;
            ModeValue = System.Security.Cryptography.CipherMode.CBC;
            PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }
        public override void GenerateKey()
        {
            // Byte count is KeySizeValue / 8: 256 bits gives 32 bytes, 128 bits gives 16. The key
            // is stored through oh, which copies it.
            oh(RandomBytes.Generate(KeySizeValue / 8));
        }
        public override void GenerateIV()
        {
            // Block size 128 gives a 16-byte IV, stored as a copy through ow.
            ow(RandomBytes.Generate(BlockSizeValue / 8));
        }
        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            System.Security.Cryptography.ICryptoTransform transform;
            // Mode 7 builds Uim from the key alone, so iv is ignored; false selects the decrypting
            // direction. All other modes pass key, IV, mode, padding and feedback size to Uii.
            bool standard = !(ModeValue == (System.Security.Cryptography.CipherMode)7);
            if (!standard)
            {
                transform = new Uim(key, false);
            }
            else
            {
                transform = new Uii(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
            }
            return transform;
        }
        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            System.Security.Cryptography.ICryptoTransform transform;
            // Same choice as CreateDecryptor, but passes true to Uim and uses UiN for the other
            // modes.
            bool standard = !(ModeValue == (System.Security.Cryptography.CipherMode)7);
            if (!standard)
            {
                transform = new Uim(key, true);
            }
            else
            {
                transform = new UiN(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
            }
            return transform;
        }
    }
    /// <summary>
    /// Base ICryptoTransform. TransformBlock checks bounds and trims the input to whole blocks
    /// where the mode needs that; k then routes the call to the abstract routine for the current
    /// mode. The m routine buffers CTS input across calls in ctq.
    /// </summary>
    internal abstract class UiU : System.Security.Cryptography.ICryptoTransform, System.IDisposable
    {
        public abstract byte[] TransformFinalBlock(byte[] p0, int p1, int p2);
        protected abstract void c(byte[] p0, int p1, int p2, byte[] p3, int p4);
        protected abstract void q(byte[] p0, int p1, int p2, byte[] p3, int p4);
        protected abstract void Z(byte[] p0, int p1, int p2, byte[] p3, int p4);
        protected abstract void Ey(byte[] p0, int p1, int p2, byte[] p3, int p4);
        protected abstract void EE(byte[] p0, int p1, int p2, byte[] p3, int p4);
        protected abstract void Ew(byte[] p0, int p1, int p2, byte[] p3, int p4);
        protected abstract void Eh(byte[] p0, int p1, int p2, byte[] p3, int p4);
        protected abstract byte[] hr(byte[] p0, int p1, int p2);
        protected abstract void EF(byte[] p0, int p1, int p2, byte[] p3, int p4);
        /// <summary>
        /// The IV is cloned, or left null if none is given. ctl holds one input block, and ctq
        /// holds two for the CTS hold-back used by m. The hold-back count ctr starts at zero.
        /// </summary>
        protected UiU(byte[] iv, int inputBlockSize, int outputBlockSize, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackSize)
        {
            cti = inputBlockSize;
            ctj = outputBlockSize;
            ctk = feedbackSize;
            ctn = mode;
            cto = padding;
            ctm = ((iv != null) ? ((byte[])iv.Clone()) : null);
            ctl = new byte[cti];
            ctq = new byte[cti * 2];
            ctr = 0;
            cts = 0;
        }
        public virtual bool U()
        {
            bool result = ctg;
            return result;
        }
        public virtual bool p()
        {
            bool result = cth;
            return result;
        }
        public virtual int d()
        {
            int result = cti;
            return result;
        }
        public virtual int g()
        {
            int result = ctj;
            return result;
        }
        public virtual bool CanReuseTransform
        {
            get
            {
                bool result = U();
                return result;
            }
        }
        public virtual bool CanTransformMultipleBlocks
        {
            get
            {
                bool result = p();
                return result;
            }
        }
        public virtual int InputBlockSize
        {
            get
            {
                int result = d();
                return result;
            }
        }
        public virtual int OutputBlockSize
        {
            get
            {
                int result = g();
                return result;
            }
        }
        protected virtual void O(bool disposing)
        {
            // Only sets the disposed flag, once. Dispose and the finalizer both reach it, and the
            // disposing argument is not otherwise used.
            bool notDisposed = !this.disposed;
            if (!notDisposed)
            {
            }
            else
            {
                this.disposed = true;
            }
        }
        ~UiU()
        {
            O(false);
        }
        public void Dispose()
        {
            O(true);
        }
        public int TransformBlock(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
            int result;
            // The output bound is checked with inputCount because every mode here writes as many
            // bytes as it reads.
            bool ok = inputOffset + inputCount <= input.Length;
            if (!ok)
            {
                throw new System.Exception("Input offset and length combination goes beyond bounds of array.");
            }
            ok = outputOffset + inputCount <= output.Length;
            if (!ok)
            {
                throw new System.Exception("Output offset and length combination goes beyond bounds of array.");
            }
            // With ctp set, the whole input goes to Eh with no trimming, and all of it is reported
            // as processed.
            ok = !ctp;
            if (!ok)
            {
                Eh(input, inputOffset, inputCount, output, outputOffset);
                result = inputCount;
            }
            else
            {
                // CFB, OFB and mode 6 without padding can handle partial blocks. Every other mode,
                // CTS included, is cut down to whole blocks. For example, with cti=16, an
                // inputCount of 40 becomes 32: the last 8 bytes are not read, and 32 is returned
                // so the caller knows.
                ok = ctn == System.Security.Cryptography.CipherMode.CFB || ctn == System.Security.Cryptography.CipherMode.OFB || (ctn == (System.Security.Cryptography.CipherMode)6 && cto == System.Security.Cryptography.PaddingMode.None);
                if (!ok)
                {
                    inputCount = inputCount / cti * cti;
                }
                result = k(input, inputOffset, inputCount, output, outputOffset);
            }
            return result;
        }
        /// <summary>
        /// Routes to the abstract routine for the mode. OFB and CFB use separate routines when the
        /// feedback size is 8. CTS returns m's count, which can be smaller than inputCount; every
        /// other path reports all of inputCount as processed.
        /// </summary>
        public int k(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
            int result;
            bool other = !(ctn == System.Security.Cryptography.CipherMode.ECB);
            if (!other)
            {
                c(input, inputOffset, inputCount, output, outputOffset);
            }
            else
            {
                other = !(ctn == System.Security.Cryptography.CipherMode.CBC);
                if (!other)
                {
                    q(input, inputOffset, inputCount, output, outputOffset);
                }
                else
                {
                    other = !(ctn == System.Security.Cryptography.CipherMode.OFB);
                    if (!other)
                    {
                        other = !(ctk == 8);
                        if (!other)
                        {
                            Ey(input, inputOffset, inputCount, output, outputOffset);
                        }
                        else
                        {
                            Z(input, inputOffset, inputCount, output, outputOffset);
                        }
                    }
                    else
                    {
                        other = !(ctn == System.Security.Cryptography.CipherMode.CFB);
                        if (!other)
                        {
                            other = !(ctk == 8);
                            if (!other)
                            {
                                Ew(input, inputOffset, inputCount, output, outputOffset);
                            }
                            else
                            {
                                EE(input, inputOffset, inputCount, output, outputOffset);
                            }
                        }
                        else
                        {
                            other = !(ctn == System.Security.Cryptography.CipherMode.CTS);
                            if (!other)
                            {
                                result = m(input, inputOffset, inputCount, output, outputOffset);
                                return result;
                            }
                            other = !(ctn == (System.Security.Cryptography.CipherMode)6);
                            if (!other)
                            {
                                EF(input, inputOffset, inputCount, output, outputOffset);
                            }
                        }
                    }
                }
            }
            result = inputCount;
            return result;
        }
        /// <summary>
        /// CTS buffering. Held-back bytes plus new input are combined, and whole blocks are
        /// encrypted with the CBC routine q, but only while more than two blocks would remain. The
        /// rest is saved in ctq for later. Example with cti=16, ctr=0 and 48 new bytes: one block
        /// is processed, 16 bytes are written, 32 are held, and 16 is returned. Another 16 bytes
        /// then gives 48 again, which writes 16 more and holds 32.
        /// </summary>
        protected int m(byte[] input, int inputOffset, int inputCount, byte[] output, int outputOffset)
        {
            int processed = 0;
            // Stops at the largest number of blocks that leaves more than one block but at most
            // two blocks held back. That keeps ctr within ctq's 2*cti capacity.
            while (ctr + inputCount - processed > 2 * cti)
            {
                processed += cti;
            }
            if (processed > 0)
            {
                byte[] combined = new byte[ctr + inputCount];
                System.Array.Copy(ctq, 0, combined, 0, ctr);
                System.Array.Copy(input, inputOffset, combined, ctr, inputCount);
                q(combined, 0, processed, output, outputOffset);
                ctr = combined.Length - processed;
                System.Array.Copy(combined, processed, ctq, 0, ctr);
            }
            else
            {
                // Nothing is processed yet. Because the loop did not run, ctr + inputCount is at
                // most 2*cti, so the append fits in ctq.
                System.Array.Copy(input, inputOffset, ctq, ctr, inputCount);
                ctr += inputCount;
            }
            return processed;
        }
        /// <summary>
        /// Increments the array as a big-endian counter, carrying leftward while bytes wrap to 0.
        /// For example, {0x00, 0xFF} becomes {0x01, 0x00}, and an all-0xFF array wraps to all
        /// zeros.
        /// </summary>
        protected void Q(byte[] counter)
        {
            for (int index = counter.Length - 1; index >= 0; index--)
            {
                counter[index] = (byte)((int)counter[index] + 1 & 255);
                if (counter[index] != 0)
                {
                    break;
                }
            }
        }
        /// <summary>
        /// Backs CanReuseTransform; starts false.
        /// </summary>
        protected bool ctg = false;
        /// <summary>
        /// Backs CanTransformMultipleBlocks; starts false.
        /// </summary>
        protected bool cth = false;
        protected int cti = 0;
        protected int ctj = 0;
        /// <summary>
        /// Feedback size from the constructor. k compares it with 8 to choose the special OFB and
        /// CFB routines.
        /// </summary>
        protected int ctk = 0;
        protected byte[] ctl = null;
        protected byte[] ctm = null;
        protected System.Security.Cryptography.CipherMode ctn = System.Security.Cryptography.CipherMode.ECB;
        protected System.Security.Cryptography.PaddingMode cto = System.Security.Cryptography.PaddingMode.None;
        /// <summary>
        /// When true, TransformBlock sends all input to Eh, bypassing block trimming and mode
        /// routing.
        /// </summary>
        protected bool ctp = false;
        /// <summary>
        /// CTS hold-back buffer of two blocks; ctr is the number of valid bytes in it.
        /// </summary>
        protected byte[] ctq = null;
        protected int ctr = 0;
        protected int cts = 0;
        private bool disposed = false;
    }
}
