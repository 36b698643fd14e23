using System;
using System.IO;
using System.Net;
using EvdeFen.Sql;
using SharePointConnector;
using Xunit;

namespace Providers.Tests.Aws
{
    /// <summary>
    /// The AWS sign-in the S3 back ends use: the access key and secret of the connection's settings,
    /// and the temporary credentials the data-access chain's outer layer fetches from STS
    /// (stubs/AwsSts/sts_stub.py, which checks the SigV4 signature, reached as
    /// sts.us-east-1.amazonaws.com through the cloud stand-in's proxy) before the session opens.
    /// </summary>
    public class AwsSignInTests : IDisposable
    {
        private const string AccessKey = "AKIDLOCALTEST";
        private const string SecretKey = "local/secret+key";
        private const string RoleArn = "arn:aws:iam::123456789012:role/books";

        private readonly StandInProcess sts;
        private readonly StandInProcess proxy;

        public AwsSignInTests()
        {
            sts = new StandInProcess("sts", Path.Combine("AwsSts", "sts_stub.py"), " --access-key " + AccessKey + " --secret-key " + SecretKey);
            proxy = new StandInProcess("cloud", Path.Combine("CloudStorage", "cloud_stub.py"), " --forward sts.us-east-1.amazonaws.com=" + sts.Port);
        }

        public void Dispose()
        {
            proxy.Dispose();
            sts.Dispose();
        }

        private static ConnectionContext2 Session(int proxyPort, params string[] properties)
        {
            ConnectionContext2 session = new ConnectionContext2();
            session.SetConnectionProperty("URI", Path.GetTempPath());
            session.SetConnectionProperty("AWSRegion", "NORTHERNVIRGINIA");
            session.SetConnectionProperty("proxy_server", "127.0.0.1");
            session.SetConnectionProperty("proxy_port", proxyPort.ToString());
            session.SetConnectionProperty("SSLServerCert", "*");
            for (int index = 0; index + 1 < properties.Length; index += 2)
            {
                session.SetConnectionProperty(properties[index], properties[index + 1]);
            }
            return session;
        }

        [Fact]
        public void KeyAndSecretOfTheConnectionGoToTheS3Settings()
        {
            JsonNodeBuilder settings = new JsonNodeBuilder();
            ConnectionAuthHelpers.ApplyRegionSettings(settings, Session(proxy.Port, "AWSAccessKey", AccessKey, "AWSSecretKey", SecretKey, "AWSSessionToken", "session-token"));
            Assert.Equal(AccessKey, settings.jlu("AccessKey"));
            Assert.Equal(SecretKey, settings.jlu("SecretKey"));
            Assert.Equal("us-east-1", settings.jlu("Region"));
            Assert.Equal("session-token", settings.jlu("SecurityToken"));
        }

        [Fact]
        public void FirewallServerWithoutATypeGoesToTheS3ClientAsNoFirewall()
        {
            JsonNodeBuilder settings = new JsonNodeBuilder();
            settings.cB("accesskey", AccessKey);
            settings.cB("secretkey", SecretKey);
            settings.cB("firewall_server", "127.0.0.1");
            S3ConnectionBase client = new S3ConnectionBase();
            S3RequestHelper.ApplyRequestOptions(settings, client, false);
            Assert.Equal(0, client.v());
        }

        [Fact]
        public void ProfileOfTheCredentialsFileGivesTheKeys()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "[default]\naws_access_key_id = other\n\n[Books]\r\naws_access_key_id = " + AccessKey + "\r\naws_secret_access_key = " + SecretKey + "\r\nrole_arn = " + RoleArn + "\r\n");
            try
            {
                JsonNodeBuilder settings = new JsonNodeBuilder();
                ConnectionAuthHelpers.ApplyRegionSettings(settings, Session(proxy.Port, "AuthScheme", "AWSCredentialsFile", "AWSCredentialsFile", file, "AWSCredentialsFileProfile", "Books"));
                Assert.Equal(AccessKey, settings.jlu("AccessKey"));
                Assert.Equal(SecretKey, settings.jlu("SecretKey"));
                Assert.Equal(RoleArn, settings.jlu("RoleARN"));
                ConnectorException error = Assert.Throws<ConnectorException>(() => ConnectionAuthHelpers.ApplyRegionSettings(new JsonNodeBuilder(),
                    Session(proxy.Port, "AuthScheme", "AWSCredentialsFile", "AWSCredentialsFile", file, "AWSCredentialsFileProfile", "none")));
                Assert.Contains("profile [none]", error.Message);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void MissingAccessKeyIsReportedBeforeAnyRequest()
        {
            Exception error = Assert.ThrowsAny<Exception>(() => ConnectionAuthHelpers.ApplyRegionSettings(new JsonNodeBuilder(), Session(proxy.Port, "AWSSecretKey", SecretKey)));
            Assert.Contains("An Access Key must be specified.", error.Message);
        }

        /// <summary>The data-access chain the session runs on.</summary>
        private static IDataAccess Chain(ConnectionContext2 session)
        {
            return ProviderSetup.CreateDataAccess(session, DataAccessOptions.EnhancedQuery);
        }

        [Fact]
        public void ConnectAssumesTheRoleAndKeepsItsTemporaryCredentials()
        {
            ConnectionContext2 session = Session(proxy.Port, "AWSAccessKey", AccessKey, "AWSSecretKey", SecretKey, "AWSRoleARN", RoleArn);
            Chain(session).Connect();
            Assert.True(session.IsOpen());
            string state = new WebClient { Proxy = null }.DownloadString("http://127.0.0.1:" + sts.Port + "/_stub/state");
            Assert.StartsWith("ASIA", session.GetConnectionProperty("_accesskey"));
            Assert.Contains("\"access_key\": \"" + session.GetConnectionProperty("_accesskey") + "\"", state);
            Assert.Contains("\"token\": \"" + session.GetConnectionProperty("_sessiontoken") + "\"", state);
            Assert.Contains(RoleArn, state);
            Assert.False(AwsCredentialResolver.IsCredentialExpired(session));
            JsonNodeBuilder settings = new JsonNodeBuilder();
            ConnectionAuthHelpers.ApplyRegionSettings(settings, session);
            Assert.Equal(session.GetConnectionProperty("_accesskey"), settings.jlu("AccessKey"));
            Assert.Equal(session.GetConnectionProperty("_sessiontoken"), settings.jlu("SecurityToken"));
        }

        [Fact]
        public void SessionOpenedByTheConnectionSignsInAtItsFirstMetadataCall()
        {
            ConnectionContext2 session = Session(proxy.Port, "AWSAccessKey", AccessKey, "AWSSecretKey", SecretKey, "AWSRoleARN", RoleArn,
                "URI", Excel.XlsxFixture.Write(("Books", new[] { new[] { "Title" }, new[] { "Dune" } })));
            session.Open();
            Assert.Single(Chain(session).GetTables(null, null, null, null));
            Assert.StartsWith("ASIA", session.GetConnectionProperty("_accesskey"));
        }

        [Fact]
        public void ConnectWithAnMfaCodeGetsASessionToken()
        {
            ConnectionContext2 session = Session(proxy.Port, "AWSAccessKey", AccessKey, "AWSSecretKey", SecretKey, "MfaSerialNumber", "arn:aws:iam::123456789012:mfa/user", "MfaToken", "123456");
            Chain(session).Connect();
            string state = new WebClient { Proxy = null }.DownloadString("http://127.0.0.1:" + sts.Port + "/_stub/state");
            Assert.Contains("\"token\": \"" + session.GetConnectionProperty("_sessiontoken") + "\", \"expiration\": \"" + session.GetConnectionProperty("_expires") + "\", \"role\": null", state);
        }

        [Fact]
        public void KeysAloneOpenTheSessionWithoutCallingSts()
        {
            ConnectionContext2 session = Session(proxy.Port, "AWSAccessKey", AccessKey, "AWSSecretKey", SecretKey);
            Chain(session).Connect();
            Assert.True(session.IsOpen());
            Assert.Null(session.GetConnectionProperty("_accesskey"));
            Assert.Contains("\"issued\": []", new WebClient { Proxy = null }.DownloadString("http://127.0.0.1:" + sts.Port + "/_stub/state"));
        }

        [Fact]
        public void WrongSecretKeyGetsTheSignatureErrorAndNoCredentials()
        {
            ConnectionContext2 session = Session(proxy.Port, "AWSAccessKey", AccessKey, "AWSSecretKey", "wrong", "AWSRoleARN", RoleArn);
            Exception error = Assert.ThrowsAny<Exception>(() => Chain(session).Connect());
            Assert.Contains("signature", error.Message);
            Assert.Null(session.GetConnectionProperty("_accesskey"));
            Assert.False(session.IsOpen());
        }

        [Fact]
        public void IbmTokenOperationGetsAndRefreshesTokens()
        {
            JsonNodeBuilder input = new JsonNodeBuilder();
            input.cB("apikey", "ibm-api-key");
            input.cB("proxy_server", "127.0.0.1");
            input.cB("proxy_port", proxy.Port.ToString());
            input.cB("SSLServerCert", "*");
            ConnectionContext first = new ConnectionContext(input);
            new IbmTokenAction().Execute(first);
            string refreshToken = first.GetRecords()[0].jlu("OAuthRefreshToken");
            input.cB("isRefreshToken", "true");
            input.cB("oauthrefreshtoken", refreshToken);
            ConnectionContext second = new ConnectionContext(input);
            new IbmTokenAction().Execute(second);
            string state = new WebClient { Proxy = null }.DownloadString("http://127.0.0.1:" + proxy.Port + "/_stub/state");
            Assert.Contains("\"" + first.GetRecords()[0].jlu("OAuthAccessToken") + "\"", state);
            Assert.Contains("\"" + second.GetRecords()[0].jlu("OAuthAccessToken") + "\"", state);
            Assert.NotEqual(first.GetRecords()[0].jlu("OAuthAccessToken"), second.GetRecords()[0].jlu("OAuthAccessToken"));
        }
    }
}
