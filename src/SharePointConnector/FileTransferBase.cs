using System;
using System.IO;

namespace SharePointConnector
{
    /// <summary>
    /// Base of the FTP and SFTP components: the host, user and password, the remote directory and
    /// file, the download and upload streams and whether the transfer was interrupted. Dispose
    /// logs off (ResetState).
    /// </summary>
    internal abstract class FileTransferBase : RemoteComponentBase, IDisposable
    {
        protected string host = "";
        protected string user;
        protected string password;
        protected string remotePath = "";
        protected string remoteFile = "";
        protected Stream downloadStream;
        protected Stream uploadStream;
        protected volatile bool interrupted;

        public void SetRemoteDirectory(string path)
        {
            remotePath = path ?? "";
        }

        public void SetRemoteFileName(string file)
        {
            remoteFile = file ?? "";
        }

        /// <summary>
        /// The remote directory, "/" when none is set.
        /// </summary>
        protected string RemoteDirectory()
        {
            return AttributeMatcher.IsNullOrEmpty(remotePath) ? "/" : remotePath;
        }

        protected string RemotePath(string name)
        {
            if (name.StartsWith("/"))
            {
                return name;
            }
            string directory = RemoteDirectory();
            return directory.EndsWith("/") ? directory + name : directory + "/" + name;
        }

        /// <summary>
        /// The path of the remote file a download reads; the download is no longer interrupted.
        /// </summary>
        protected string DownloadPath()
        {
            if (AttributeMatcher.IsNullOrEmpty(remoteFile))
            {
                throw new ConnectorException("", "Please specify a remote file.");
            }
            interrupted = false;
            return RemotePath(remoteFile);
        }

        /// <summary>
        /// Logs off and forgets the listing.
        /// </summary>
        public abstract void ResetState();

        public void Dispose()
        {
            ResetState();
        }
    }
}
