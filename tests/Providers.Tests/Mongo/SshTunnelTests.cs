using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using dgp220t;
using MongoServer;
using Xunit;

namespace Providers.Tests.Mongo
{
    /// <summary>
    /// The SSH tunnel transport, through Debian's OpenSSH server started for the test on a
    /// loopback port (a fresh host key, the user's key from ssh-keygen), to the stand-in.
    /// </summary>
    public sealed class SshTunnelTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ssh-" + Guid.NewGuid().ToString("N"));

        private readonly int port = StandInProcess.FreePort();

        private readonly Process sshd;

        private readonly string fingerprint;

        public SshTunnelTests()
        {
            Directory.CreateDirectory(folder);
            Directory.CreateDirectory("/run/sshd");
            Run("ssh-keygen", "-q -t ed25519 -N \"\" -f host_key");
            Run("ssh-keygen", "-q -t ed25519 -N \"\" -f user_key");
            File.Copy(Path.Combine(folder, "user_key.pub"), Path.Combine(folder, "authorized_keys"));
            fingerprint = Run("ssh-keygen", "-l -E md5 -f host_key.pub").Split(' ')[1].Substring(4);
            File.WriteAllText(Path.Combine(folder, "sshd_config"), "Port " + port + "\nListenAddress 127.0.0.1\nHostKey " + folder + "/host_key\nPidFile " + folder
                + "/sshd.pid\nAuthorizedKeysFile " + folder + "/authorized_keys\nPasswordAuthentication no\nKbdInteractiveAuthentication no\nUsePAM no\nStrictModes no\n"
                + "PermitRootLogin prohibit-password\nAllowTcpForwarding yes\n");
            sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -f " + folder + "/sshd_config") { UseShellExecute = false });
            for (int i = 0; i < 50 && !Listening(); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
        }


        private string Run(string program, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.StandardError.ReadToEnd();
                process.WaitForExit();
                return output;
            }
        }

        private bool Listening()
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private string[] Tunnel(string serverFingerprint, params string[] more)
        {
            string[] settings = { "UseSSH", "True", "SSHServer", "127.0.0.1", "SSHPort", port.ToString(), "SSHUser", Environment.UserName, "SSHAuthMode", "PUBLIC_KEY",
                "SSHClientCert", Path.Combine(folder, "user_key"), "SSHServerFingerprint", serverFingerprint };
            string[] all = new string[settings.Length + more.Length];
            settings.CopyTo(all, 0);
            more.CopyTo(all, settings.Length);
            return all;
        }

        [Fact]
        public void QueriesRunThroughTheTunnel()
        {
            using (MongoFixture mongo = new MongoFixture("6.0.0", Tunnel(fingerprint)))
            {
                Assert.Equal(4, mongo.Rows("SELECT COUNT(*) FROM items")[0][0]);
            }
        }

        [Fact]
        public void TlsRunsInsideTheTunnel()
        {
            Run("openssl", "req -x509 -newkey rsa:2048 -keyout key.pem -out server.pem -days 2 -nodes -subj /CN=localhost");
            Run("openssl", "pkcs12 -export -out server.pfx -inkey key.pem -in server.pem -passout pass:test -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
            MongoStandIn server = new MongoStandIn("6.0.0", new X509Certificate2(Path.Combine(folder, "server.pfx"), "test"));
            using (MongoFixture mongo = new MongoFixture(server, Tunnel(fingerprint, "UseSSL", "True", "SSLServerCert", Path.Combine(folder, "server.pem"))))
            {
                Assert.Equal("pen", mongo.Rows("SELECT name FROM items WHERE n = 1")[0][0]);
            }
        }

        [Fact]
        public void AnotherHostKeyIsRefused()
        {
            xL error = Assert.Throws<xL>(() => new MongoFixture("6.0.0", Tunnel("00:11:22:33:44:55:66:77:88:99:aa:bb:cc:dd:ee:ff")));
            Assert.StartsWith("SSH sign-in at 127.0.0.1:" + port + " failed", error.Message);
        }

        [Fact]
        public void AHostKeyIsRefusedWithoutAFingerprint()
        {
            xL error = Assert.Throws<xL>(() => new MongoFixture("6.0.0", Tunnel("")));
            Assert.StartsWith("SSH sign-in at 127.0.0.1:" + port + " failed", error.Message);
        }

        public void Dispose()
        {
            sshd.Kill();
            sshd.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}
