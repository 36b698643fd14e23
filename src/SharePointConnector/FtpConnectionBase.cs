using System;
using System.IO;
using FluentFTP;

namespace SharePointConnector
{
    /// <summary>
    /// FTP and FTPS client (on FluentFTP): host, port, user, password, timeout, TLS start mode
    /// (0 automatic, 1 implicit, 2 explicit, 3 none), remote directory and file; it lists the
    /// remote directory, downloads the remote file to the listener's transfer events (or to the
    /// download stream), uploads from the upload stream, deletes files and directories and makes
    /// directories. Replies go to OnReply and server certificates to SendData.
    /// </summary>
    internal class FtpConnectionBase : FileTransferBase
    {
        /// <summary>
        /// Kept between operations and reused while still connected, so setting changes made while
        /// connected take effect only after ResetState or a dropped connection.
        /// </summary>
        private FtpClient client;
        private int port = 21;
        /// <summary>
        /// 3 means no TLS, so plain FTP is used until a mode is chosen.
        /// </summary>
        private int sslStartMode = 3;
        private bool passive = true;
        private int transferMode;
        private IFtpListener listener;
        /// <summary>
        /// Empty rather than null, so GetListingCount is 0 before the first listing.
        /// </summary>
        private FtpListItem[] listing = new FtpListItem[0];

        // Settings.
        public void o(string value)
        {
            host = value ?? "";
        }

        public void T(int value)
        {
            port = value;
        }

        public void p(string value)
        {
            user = value;
        }

        public void f(string value)
        {
            password = value;
        }

        public void J(int seconds)
        {
            timeoutSeconds = seconds;
        }

        public void y(bool value)
        {
            passive = value;
        }

        public void e(int mode)
        {
            transferMode = mode;
        }

        public void SetSslStartMode(int mode)
        {
            sslStartMode = mode;
        }

        /// <summary>
        /// The TLS start mode by name: Automatic, Implicit, Explicit or None.
        /// </summary>
        public void h(string mode)
        {
            if (AttributeMatcher.EqualsIgnoreCase(mode, "IMPLICIT"))
            {
                sslStartMode = 1;
            }
            else if (AttributeMatcher.EqualsIgnoreCase(mode, "EXPLICIT"))
            {
                sslStartMode = 2;
            }
            else if (AttributeMatcher.EqualsIgnoreCase(mode, "NONE"))
            {
                sslStartMode = 3;
            }
            else
            {
                // Any other name, Automatic included, selects mode 0.
                sslStartMode = 0;
            }
        }

        public string y()
        {
            return remotePath;
        }

        public void SetRemotePath(string path)
        {
            remotePath = path ?? "";
        }

        public string D()
        {
            return remoteFile;
        }

        public void SetRemoteFile(string file)
        {
            remoteFile = file ?? "";
        }

        public void D(IFtpListener target)
        {
            listener = target;
        }

        /// <summary>
        /// The stream a download writes to when the listener takes no transfer events.
        /// </summary>
        public void SetDownloadStream(Stream stream)
        {
            downloadStream = stream;
        }

        /// <summary>
        /// The stream an upload reads.
        /// </summary>
        public void SetUploadStream(Stream stream)
        {
            uploadStream = stream;
        }

        // Events.
        /// <summary>
        /// A command sent (0) or a reply received (1) on the control connection.
        /// </summary>
        public virtual void OnReply(int direction, string message)
        {
        }

        /// <summary>
        /// The server's certificate; accept[0] says whether it is trusted.
        /// </summary>
        public virtual void SendData(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept)
        {
        }

        // Operations.
        private FtpClient Connection()
        {
            if (client != null && client.IsConnected)
            {
                return client;
            }
            // A null user becomes anonymous and a null password an empty one.
            client = new FtpClient(host, user ?? "anonymous", password ?? "", port);
            // Any mode other than 0, 1 or 2 means no encryption.
            client.Config.EncryptionMode = sslStartMode == 1 ? FtpEncryptionMode.Implicit : sslStartMode == 2 ? FtpEncryptionMode.Explicit : sslStartMode == 0 ? FtpEncryptionMode.Auto : FtpEncryptionMode.None;
            client.Config.DataConnectionType = passive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;
            // Seconds to milliseconds, e.g. 30 becomes 30000; above 2147483 seconds the int
            // product overflows.
            client.Config.ConnectTimeout = timeoutSeconds * 1000;
            client.Config.ReadTimeout = timeoutSeconds * 1000;
            client.Config.DataConnectionReadTimeout = timeoutSeconds * 1000;
            client.Config.ValidateAnyCertificate = AttributeMatcher.EqualsIgnoreCase(serverCert, "*") || AttributeMatcher.ToBoolean(AddOption("AcceptAnyServerCert"), false);
            client.ValidateCertificate += (control, args) =>
            {
                // Trusted by default only when the chain has no policy errors; an override of
                // SendData may change accept[0] either way.
                bool[] accept = new bool[] { args.PolicyErrors == System.Net.Security.SslPolicyErrors.None };
                SendData(args.Certificate.GetRawCertData(), args.Certificate.Subject, args.Certificate.Issuer, args.PolicyErrors.ToString(), accept);
                args.Accept = accept[0];
            };
            // Every library log line is reported as direction 1, whatever its level.
            client.LegacyLogger = (level, message) => OnReply(1, message);
            try
            {
                client.Connect();
            }
            catch (Exception ex)
            {
                // The failed client is dropped so the next operation attempts a fresh connect; the
                // inner exception's message is preferred when there is one.
                client.Dispose();
                client = null;
                throw new ConnectorException("", AttributeMatcher.Coalesce(ex.InnerException == null ? null : ex.InnerException.Message, ex.Message), ex);
            }
            return client;
        }

        /// <summary>
        /// Lists the remote directory.
        /// </summary>
        public void o()
        {
            string directory = RemoteDirectory();
            try
            {
                // On failure the previous listing stays, since it is replaced only on success.
                listing = Connection().GetListing(directory);
            }
            catch (FluentFTP.Exceptions.FtpCommandException ex)
            {
                throw new ConnectorException(ex.CompletionCode, "The directory not found: " + directory + " (" + ex.Message + ")", ex);
            }
        }

        public void RefreshListing()
        {
            o();
        }

        public int GetListingCount()
        {
            return listing.Length;
        }

        public bool IsDirectoryAt(int index)
        {
            // An index outside 0 to GetListingCount()-1 throws IndexOutOfRangeException.
            return listing[index].Type == FtpObjectType.Directory;
        }

        public string GetNameAt(int index)
        {
            return listing[index].Name;
        }

        /// <summary>
        /// Downloads the remote file.
        /// </summary>
        public void CommitUpload()
        {
            string path = DownloadPath();
            // A listener that takes transfer events gets OnIndex(1) before the data and
            // OnSectionStart(1) after it, the same start and end pair HttpCall raises.
            IChunkSink sink = listener as IChunkSink;
            if (sink != null)
            {
                sink.OnIndex(1);
            }
            bool done;
            try
            {
                // With neither a sink nor a download stream, the data is read and discarded into
                // Stream.Null.
                done = Connection().DownloadStream(sink != null ? new SinkStream(this, sink) : downloadStream ?? Stream.Null, path);
            }
            catch (FluentFTP.Exceptions.FtpException ex)
            {
                Exception cause = ex.InnerException ?? ex;
                throw new ConnectorException(cause is FluentFTP.Exceptions.FtpCommandException ? ((FluentFTP.Exceptions.FtpCommandException) cause).CompletionCode : "", "The remote file could not be read: " + path + " (" + cause.Message + ")", ex);
            }
            // A false result after Interrupt is not an error, and the end event is still raised.
            if (!done && !interrupted)
            {
                throw new ConnectorException("", "The remote file could not be read: " + path);
            }
            if (sink != null)
            {
                sink.OnSectionStart(1);
            }
        }

        /// <summary>
        /// Uploads the upload stream as the remote file.
        /// </summary>
        public void Upload()
        {
            // With no upload stream, an empty remote file is written. An existing file is
            // overwritten, and missing remote directories are created.
            Connection().UploadStream(uploadStream ?? new MemoryStream(), RemotePath(remoteFile), FtpRemoteExists.Overwrite, true);
        }

        public void ResetTransfer()
        {
            Upload();
        }

        public void U(string path)
        {
            Connection().DeleteFile(path);
        }

        public void DeleteDirectory(string path)
        {
            Connection().DeleteDirectory(path);
        }

        public void Z(string path)
        {
            Connection().CreateDirectory(path);
        }

        /// <summary>
        /// Interrupts the transfer in progress.
        /// </summary>
        public void Interrupt()
        {
            interrupted = true;
        }

        /// <summary>
        /// Logs off and forgets the listing.
        /// </summary>
        public override void ResetState()
        {
            listing = new FtpListItem[0];
            // The next operation connects again with the current settings.
            if (client != null)
            {
                client.Dispose();
                client = null;
            }
        }

        /// <summary>
        /// Hands what a download writes to the listener as transfer events.
        /// </summary>
        private sealed class SinkStream : Stream
        {
            private readonly FtpConnectionBase owner;
            private readonly IChunkSink sink;
            private long total;

            public SinkStream(FtpConnectionBase owner, IChunkSink sink)
            {
                this.owner = owner;
                this.sink = sink;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                // Throwing here stops the library's download mid-transfer; the check runs once per
                // chunk.
                if (owner.interrupted)
                {
                    throw new IOException("The transfer was interrupted.");
                }
                // The caller may reuse its buffer after Write returns, so the sink gets its own
                // copy.
                byte[] chunk = new byte[count];
                Buffer.BlockCopy(buffer, offset, chunk, 0, count);
                total += count;
                // The size is not known here, so percent is always 0; total is the running byte
                // count.
                sink.OnChunk(1, total, 0, chunk);
            }

            public override bool CanRead { get { return false; } }
            public override bool CanSeek { get { return false; } }
            public override bool CanWrite { get { return true; } }
            /// <summary>
            /// Length and Position both report the bytes written so far.
            /// </summary>
            public override long Length { get { return total; } }
            public override long Position { get { return total; } set { throw new NotSupportedException(); } }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
            public override void SetLength(long value) { throw new NotSupportedException(); }
        }
    }
}
