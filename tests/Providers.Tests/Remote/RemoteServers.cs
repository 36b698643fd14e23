using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Providers.Tests.Remote
{
    /// <summary>
    /// Starts, for the tests of one class, the servers the remote workbook sources are tried
    /// against, each on a free loopback port, and stops them after the tests: s3rver (S3 and the
    /// S3-compatible prefixes, path style), Azurite (Azure Blob), pyftpdlib (FTP), an OpenSSH
    /// server (SFTP, key login), Python's HTTP server (http://, and https:// and pyftpdlib's
    /// TLS handler for ftps:// with a self-signed certificate made by openssl) and the cloud stand-in
    /// (stubs/CloudStorage/cloud_stub.py: OAuth token endpoint, Google Drive and Cloud Storage,
    /// OneDrive, Box, Dropbox, WebHDFS, Azure Files, Data Lake), which is also the proxy that
    /// carries the https requests for the services' own host names to the others.
    /// </summary>
    public class RemoteServers : IDisposable
    {
        public const string ClientId = "remote-client";
        public const string ClientSecret = "remote-secret";
        public const string S3AccessKey = "S3RVER";
        public const string S3SecretKey = "S3RVER";
        public const string AzureAccount = "devstoreaccount1";
        public const string AzureKey = "Eby8vdM02xNOcqFlqUwJPLlmEtlCDXJ1OUzFT50uSRZ6IFsuFq2UVErCz4I6tq/K1SZFPTOtr/KBHBeksoGMGw==";
        public const string FtpUser = "user";
        public const string FtpPassword = "secret";

        private readonly List<Process> processes = new List<Process>();
        private readonly StandInProcess cloud;

        public RemoteServers()
        {
            Folder = Path.Combine(Path.GetTempPath(), "remote-servers-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            FilesFolder = Directory.CreateDirectory(Path.Combine(Folder, "files")).FullName;
            S3Port = StandInProcess.FreePort();
            Start("s3rver", "-d \"" + Directory.CreateDirectory(Path.Combine(Folder, "s3")).FullName + "\" -a 127.0.0.1 -p " + S3Port + " --no-vhost-buckets --configure-bucket books", S3Port);
            BlobPort = StandInProcess.FreePort();
            Start("azurite-blob", "--blobHost 127.0.0.1 --blobPort " + BlobPort + " --location \"" + Directory.CreateDirectory(Path.Combine(Folder, "azurite")).FullName + "\" --loose --skipApiVersionCheck --silent", BlobPort);
            FtpPort = StandInProcess.FreePort();
            Start("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + FtpPort + " -u " + FtpUser + " -P " + FtpPassword + " -d \"" + FilesFolder + "\" -w", FtpPort);
            HttpPort = StandInProcess.FreePort();
            Start("python3", "-m http.server " + HttpPort + " --bind 127.0.0.1 --directory \"" + FilesFolder + "\"", HttpPort);
            StartTls();
            StartSsh();
            cloud = new StandInProcess("cloud", Path.Combine("CloudStorage", "cloud_stub.py"), " --client-id " + ClientId + " --client-secret " + ClientSecret
                + " --forward amazonaws.com=" + S3Port + " --forward wasabisys.com=" + S3Port + " --forward oraclecloud.com=" + S3Port
                + " --forward blob.core.windows.net=" + BlobPort);
            ProxyPort = cloud.Port;
        }

        /// <summary>Folder of the servers' files; FilesFolder is served by FTP, SFTP and HTTP.</summary>
        public string Folder { get; private set; }

        public string FilesFolder { get; private set; }

        public int S3Port { get; private set; }

        public int BlobPort { get; private set; }

        public int FtpPort { get; private set; }

        public int SshPort { get; private set; }

        public int HttpPort { get; private set; }

        /// <summary>HTTPS and FTPS (explicit TLS) on FilesFolder, with a self-signed certificate (accept with SSLServerCert=*).</summary>
        public int HttpsPort { get; private set; }

        public int FtpsPort { get; private set; }

        /// <summary>The cloud stand-in: proxy (ProxyServer=127.0.0.1, ProxyPort=this, SSLServerCert=*) and services.</summary>
        public int ProxyPort { get; private set; }

        /// <summary>The private key (OpenSSH PEM) that logs in as root on the SFTP server.</summary>
        public string SshKeyFile { get; private set; }

        /// <summary>The properties and the connection's ProxyServer/ProxyPort that send the code's requests through the cloud stand-in, accepting its certificate.</summary>
        public string[] Proxied(params string[] properties)
        {
            return properties.Concat(new[] { "ProxyServer", "127.0.0.1", "ProxyPort", ProxyPort.ToString(), "SSLServerCert", "*" }).ToArray();
        }

        /// <summary>Plays the browser: opens the URL (through the proxy, or directly) and reads the code from the redirect.</summary>
        public static string SignIn(string url, IWebProxy proxy)
        {
            HttpWebRequest request = (HttpWebRequest) WebRequest.Create(url);
            request.AllowAutoRedirect = false;
            request.Proxy = proxy;
            using (HttpWebResponse response = (HttpWebResponse) request.GetResponse())
            {
                string location = response.Headers["Location"];
                return Uri.UnescapeDataString(location.Substring(location.IndexOf("code=", StringComparison.Ordinal) + 5).Split('&')[0]);
            }
        }

        public void Dispose()
        {
            cloud.Dispose();
            foreach (Process process in processes)
            {
                try
                {
                    if (!process.HasExited)
                    {
                        process.Kill();
                    }
                }
                catch (InvalidOperationException)
                {
                }
                process.Dispose();
            }
            try
            {
                Directory.Delete(Folder, true);
            }
            catch (IOException)
            {
            }
        }

        private void StartTls()
        {
            string cert = Path.Combine(Folder, "tls.crt"), key = Path.Combine(Folder, "tls.key");
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 -keyout \"" + key + "\" -out \"" + cert + "\"");
            HttpsPort = StandInProcess.FreePort();
            Start("python3", "-c \"import functools,http.server,ssl,sys; s=http.server.ThreadingHTTPServer(('127.0.0.1',int(sys.argv[1])),functools.partial(http.server.SimpleHTTPRequestHandler,directory=sys.argv[2]));"
                + " c=ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER); c.load_cert_chain(sys.argv[3],sys.argv[4]); s.socket=c.wrap_socket(s.socket,server_side=True); s.serve_forever()\" "
                + HttpsPort + " \"" + FilesFolder + "\" \"" + cert + "\" \"" + key + "\"", HttpsPort);
            FtpsPort = StandInProcess.FreePort();
            Start("/usr/bin/python3", "-c \"import sys; from pyftpdlib.authorizers import DummyAuthorizer; from pyftpdlib.handlers import TLS_FTPHandler; from pyftpdlib.servers import FTPServer;"
                + " a=DummyAuthorizer(); a.add_user(sys.argv[2],sys.argv[3],sys.argv[4],perm='elradfmw'); h=TLS_FTPHandler; h.authorizer=a; h.certfile=sys.argv[5]; h.keyfile=sys.argv[6];"
                + " FTPServer(('127.0.0.1',int(sys.argv[1])),h).serve_forever()\" " + FtpsPort + " " + FtpUser + " " + FtpPassword + " \"" + FilesFolder + "\" \"" + cert + "\" \"" + key + "\"", FtpsPort);
        }

        private void StartSsh()
        {
            string folder = Directory.CreateDirectory(Path.Combine(Folder, "ssh")).FullName;
            SshKeyFile = Path.Combine(folder, "client_key");
            Run("ssh-keygen", "-q -t ed25519 -N \"\" -f \"" + Path.Combine(folder, "host_key") + "\"");
            Run("ssh-keygen", "-q -t rsa -b 2048 -m PEM -N \"\" -f \"" + SshKeyFile + "\"");
            File.Copy(SshKeyFile + ".pub", Path.Combine(folder, "authorized_keys"));
            SshPort = StandInProcess.FreePort();
            string config = Path.Combine(folder, "sshd_config");
            File.WriteAllText(config, "Port " + SshPort + "\nListenAddress 127.0.0.1\nHostKey " + Path.Combine(folder, "host_key")
                + "\nPidFile " + Path.Combine(folder, "sshd.pid") + "\nAuthorizedKeysFile " + Path.Combine(folder, "authorized_keys")
                + "\nPasswordAuthentication no\nKbdInteractiveAuthentication no\nPermitRootLogin prohibit-password\nStrictModes no\nUsePAM no\nSubsystem sftp internal-sftp\n");
            Directory.CreateDirectory("/run/sshd");
            Start("/usr/sbin/sshd", "-D -e -f \"" + config + "\"", SshPort);
        }

        private void Start(string program, string arguments, int port)
        {
            Launch(program, arguments);
            DateTime deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                try
                {
                    using (TcpClient client = new TcpClient())
                    {
                        client.Connect(IPAddress.Loopback, port);
                        return;
                    }
                }
                catch (SocketException)
                {
                    if (DateTime.UtcNow > deadline)
                    {
                        throw new InvalidOperationException(program + " did not start on port " + port + ".");
                    }
                    Thread.Sleep(200);
                }
            }
        }

        private void Launch(string program, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(program, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
                WorkingDirectory = Folder
            });
            processes.Add(process);
        }

        private static void Run(string program, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, CreateNoWindow = true }))
            {
                process.WaitForExit();
            }
        }

    }
}
