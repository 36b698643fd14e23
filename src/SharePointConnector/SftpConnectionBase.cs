using System;
using System.Collections.Generic;
using System.IO;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace SharePointConnector
{
    /// <summary>
    /// SFTP client (on SSH.NET): host, port, user, password or private key, timeout, remote
    /// directory and file; it lists the remote directory, downloads the remote file to the
    /// listener's transfer events (or to the download stream), uploads from the upload stream and
    /// deletes files. Log lines go to WriteLog and the server's host key to SetResumeFlag, which
    /// decides whether it is trusted.
    /// </summary>
    internal class SftpConnectionBase : FileTransferBase
    {
        private SftpClient client;
        private int port = 22;
        private string keyFile;
        private string keyPassword;
        private bool overwrite = true;
        private SftpFileInfo listener;
        private List<ISftpFile> listing = new List<ISftpFile>();

        // Settings.
        public void o(string value)
        {
            host = value ?? "";
        }

        public void SetPort(int value)
        {
            port = value;
        }

        public void h(string value)
        {
            user = value;
        }

        public void T(string value)
        {
            password = value;
        }

        /// <summary>
        /// The private key (a key file, or the key's text) and its passphrase.
        /// </summary>
        public void SetPrivateKey(int storeType, string store, string storePassword, string subject)
        {
            keyFile = store;
            keyPassword = storePassword;
        }

        public void J(int seconds)
        {
            timeoutSeconds = seconds;
        }

        /// <summary>
        /// Whether an upload replaces an existing file.
        /// </summary>
        public void f(bool value)
        {
            overwrite = value;
        }

        public void D(SftpFileInfo target)
        {
            listener = target;
        }

        /// <summary>
        /// The stream a download writes to when the listener takes no transfer events.
        /// </summary>
        public void p(Stream stream)
        {
            downloadStream = stream;
        }

        /// <summary>
        /// The stream an upload reads.
        /// </summary>
        public void U(Stream stream)
        {
            uploadStream = stream;
        }

        // Events.
        public virtual void WriteLog(int level, string message, string logType)
        {
        }

        /// <summary>
        /// The server's host key; accept[0] says whether it is trusted.
        /// </summary>
        public virtual void SetResumeFlag(byte[] hostKey, string fingerprint, string keyAlgorithm, string certSubject, string certIssuer, string status, bool[] accept)
        {
        }

        // Operations.
        private SftpClient Connection()
        {
            if (client != null && client.IsConnected)
            {
                return client;
            }
            List<AuthenticationMethod> methods = new List<AuthenticationMethod>();
            if (!AttributeMatcher.IsNullOrEmpty(keyFile))
            {
                Stream key = File.Exists(keyFile) ? (Stream) File.OpenRead(keyFile) : new MemoryStream(System.Text.Encoding.UTF8.GetBytes(keyFile));
                using (key)
                {
                    methods.Add(new PrivateKeyAuthenticationMethod(user, AttributeMatcher.IsNullOrEmpty(keyPassword) ? new PrivateKeyFile(key) : new PrivateKeyFile(key, keyPassword)));
                }
            }
            if (password != null)
            {
                methods.Add(new PasswordAuthenticationMethod(user, password));
            }
            ConnectionInfo info = new ConnectionInfo(host, port, user, methods.ToArray());
            info.Timeout = TimeSpan.FromSeconds(timeoutSeconds);
            client = new SftpClient(info);
            client.OperationTimeout = TimeSpan.FromSeconds(timeoutSeconds);
            client.HostKeyReceived += (sender, args) =>
            {
                bool[] accept = new bool[] { false };
                SetResumeFlag(args.HostKey, BitConverter.ToString(args.FingerPrint).Replace('-', ':').ToLowerInvariant(), args.HostKeyName, "", "", "", accept);
                args.CanTrust = accept[0];
            };
            try
            {
                client.Connect();
            }
            catch (Exception ex)
            {
                client.Dispose();
                client = null;
                throw new ConnectorException("", ex.Message, ex);
            }
            WriteLog(2, "Connected to " + host + ":" + port + ".", "Info");
            return client;
        }

        /// <summary>
        /// Lists the remote directory, without "." and "..".
        /// </summary>
        public void RefreshListing()
        {
            string directory = RemoteDirectory();
            try
            {
                listing = new List<ISftpFile>();
                foreach (ISftpFile entry in Connection().ListDirectory(directory))
                {
                    if (entry.Name != "." && entry.Name != "..")
                    {
                        listing.Add(entry);
                    }
                }
            }
            catch (Renci.SshNet.Common.SftpPathNotFoundException ex)
            {
                throw new ConnectorException("2", "The path does not exist: " + directory, ex);
            }
        }

        public int GetListingCount()
        {
            return listing.Count;
        }

        public bool IsDirectoryAt(int index)
        {
            return listing[index].IsDirectory;
        }

        public string GetNameAt(int index)
        {
            return listing[index].Name;
        }

        /// <summary>
        /// The modification time of a listed entry (yyyy-MM-dd'T'HH:mm:ssK).
        /// </summary>
        public string y(int index)
        {
            return listing[index].LastWriteTimeUtc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Downloads the remote file.
        /// </summary>
        public void CommitUpload()
        {
            string path = DownloadPath();
            IChunkSink sink = listener as IChunkSink;
            Stream input;
            try
            {
                input = Connection().OpenRead(path);
            }
            catch (Renci.SshNet.Common.SftpPathNotFoundException ex)
            {
                throw new ConnectorException("2", "The remote file was not found: " + path, ex);
            }
            using (input)
            {
                if (sink != null)
                {
                    sink.OnIndex(1);
                }
                byte[] buffer = new byte[32768];
                long total = 0;
                long length = input.Length;
                int count;
                while (!interrupted && (count = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    total += count;
                    if (sink != null)
                    {
                        byte[] chunk = new byte[count];
                        Buffer.BlockCopy(buffer, 0, chunk, 0, count);
                        sink.OnChunk(1, total, length > 0 ? (int) (total * 100 / length) : 0, chunk);
                    }
                    else if (downloadStream != null)
                    {
                        downloadStream.Write(buffer, 0, count);
                    }
                }
                if (sink != null)
                {
                    sink.OnSectionStart(1);
                }
            }
        }

        /// <summary>
        /// Uploads the upload stream as the remote file.
        /// </summary>
        public void ResetTransfer()
        {
            Connection().UploadFile(uploadStream ?? new MemoryStream(), RemotePath(remoteFile), overwrite);
        }

        public void e(string path)
        {
            Connection().DeleteFile(path);
        }

        /// <summary>
        /// Logs off and forgets the listing.
        /// </summary>
        public override void ResetState()
        {
            interrupted = true;
            listing = new List<ISftpFile>();
            if (client != null)
            {
                client.Dispose();
                client = null;
            }
        }
    }
}
