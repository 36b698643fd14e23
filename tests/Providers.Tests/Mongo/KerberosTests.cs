using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using dgp220t;
using MongoDBDataProvider.Kerberos;
using MongoServer;
using Xunit;

namespace Providers.Tests.Mongo
{
    /// <summary>
    /// Signs in at a KDC of Debian's krb5-kdc, set up on 127.0.0.1 for the test with realm
    /// TEST.LOCAL, user alice (password secret) and service mongodb/localhost, whose key the
    /// MongoDB stand-in takes from a keytab.
    /// </summary>
    public sealed class KerberosTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "kdc-" + Guid.NewGuid().ToString("N"));

        private readonly int port;

        private readonly Process kdc;

        public KerberosTests()
        {
            port = StandInProcess.FreePort();
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "krb5.conf"), "[libdefaults]\n default_realm = TEST.LOCAL\n[realms]\n TEST.LOCAL = {\n  kdc = 127.0.0.1:" + port + "\n }\n");
            File.WriteAllText(Path.Combine(folder, "kdc.conf"), "[kdcdefaults]\n kdc_ports = " + port + "\n kdc_tcp_ports = " + port + "\n[realms]\n TEST.LOCAL = {\n  database_name = " + folder + "/principal\n  key_stash_file = " + folder + "/stash\n }\n");
            Run("/usr/sbin/kdb5_util", "create -s -r TEST.LOCAL -P master-secret", true);
            Run("/usr/sbin/kadmin.local", "-q \"addprinc -pw secret alice\"", true);
            Run("/usr/sbin/kadmin.local", "-q \"addprinc -randkey mongodb/localhost\"", true);
            Run("/usr/sbin/kadmin.local", "-q \"ktadd -k " + folder + "/mongodb.keytab mongodb/localhost\"", true);
            kdc = Run("/usr/sbin/krb5kdc", "-n", false);
            for (int i = 0; i < 50 && !Listening(); i++)
            {
                System.Threading.Thread.Sleep(100);
            }
        }

        private Process Run(string program, string arguments, bool wait)
        {
            ProcessStartInfo start = new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            start.EnvironmentVariables["KRB5_CONFIG"] = Path.Combine(folder, "krb5.conf");
            start.EnvironmentVariables["KRB5_KDC_PROFILE"] = Path.Combine(folder, "kdc.conf");
            Process process = Process.Start(start);
            if (wait)
            {
                process.WaitForExit();
            }
            return process;
        }

        private bool Listening()
        {
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        private pR Connection(string password)
        {
            return new pR(new Dictionary<string, string>
            {
                { "Server", "localhost" }, { "User", "alice" }, { "Password", password }, { "KerberosRealm", "TEST.LOCAL" },
                { "KerberosKDC", "127.0.0.1:" + port }, { "KerberosSPN", "mongodb/localhost" }
            });
        }

        [Fact]
        public void GssapiLoginLetsTheSessionQuery()
        {
            MongoStandIn server = new MongoStandIn("6.0.0");
            server.AcceptKerberos(Path.Combine(folder, "mongodb.keytab"));
            server.AddUser("$external", "alice@TEST.LOCAL", "");
            using (MongoFixture mongo = new MongoFixture(server, "AuthMechanism", "GSSAPI", "User", "alice", "Password", "secret", "KerberosRealm", "TEST.LOCAL",
                "KerberosKDC", "127.0.0.1:" + port, "KerberosSPN", "mongodb/localhost"))
            {
                Assert.Equal(4, mongo.Rows("SELECT COUNT(*) FROM items")[0][0]);
            }
        }

        [Fact]
        public void WrongPasswordIsRefusedByTheKdc()
        {
            xL error = Assert.Throws<xL>(() => new KerberosAuthenticator(Connection("wrong")).Authenticate());
            Assert.Equal("Kerberos authentication failed.", error.Message);
        }

        [Fact]
        public void AFailingFirstKdcOfTheRealmIsPassedForTheNext()
        {
            string config = Path.Combine(folder, "two-kdcs.conf");
            File.WriteAllText(config, "[realms]\n TEST.LOCAL = {\n  kdc = 127.0.0.1:" + StandInProcess.FreePort() + "\n  kdc = 127.0.0.1:" + port + "\n }\n");
            Environment.SetEnvironmentVariable("KRB5_CONFIG", config);
            try
            {
                Dictionary<string, string> settings = new Dictionary<string, string> { { "User", "alice" }, { "Password", "secret" }, { "KerberosRealm", "TEST.LOCAL" }, { "KerberosSPN", "mongodb/localhost" } };
                Assert.NotEmpty(new KerberosAuthenticator(new pR(settings)).Authenticate());
            }
            finally
            {
                Environment.SetEnvironmentVariable("KRB5_CONFIG", null);
            }
        }

        public void Dispose()
        {
            kdc.Kill();
            kdc.WaitForExit();
            Directory.Delete(folder, true);
        }
    }
}
