using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Providers.Tests.Remote;
using SharePointActions;
using SharePointConnector;
using Xunit;

namespace Providers.Tests.SharePoint
{
    public sealed class SignedInSharePointStandIn : SharePointStandIn
    {
        public SignedInSharePointStandIn() : base("alice", "secret")
        {
        }
    }

    /// <summary>
    /// A request the site refuses fails the action with the status the site gave.
    /// </summary>
    public class SharePointLoginTests : IClassFixture<SignedInSharePointStandIn>
    {
        private readonly SignedInSharePointStandIn site;

        public SharePointLoginTests(SignedInSharePointStandIn site)
        {
            this.site = site;
        }

        [Fact]
        public void AFailedRequestGivesTheStatusTheSiteAnswered()
        {
            ActionCall call = new ActionCall(site.Url).Setting("User", "alice").Setting("Password", "wrong").With("list", "Tasks").With("name", "All");

            EvdeFenSharePointException error = Assert.Throws<EvdeFenSharePointException>(() => call.Run(new ClassAddView()));

            Assert.Equal(401, error.GetCode());
        }

        [Fact]
        public void AnEmptyRealmInTheOnlineChallengeGivesTheIdcrlError()
        {
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/sites/test/";
            free.Stop();
            using (HttpListener listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                Task.Run(() =>
                {
                    try
                    {
                        while (true)
                        {
                            HttpListenerContext context = listener.GetContext();
                            context.Response.StatusCode = 401;
                            context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"\"");
                            context.Response.Close();
                        }
                    }
                    catch (Exception)
                    {
                    }
                });

                Exception error = Assert.ThrowsAny<Exception>(() => ConnectionFactoryTests.Download("sp://Shared Documents/Orders.xlsx", "StorageBaseURL", url,
                    "sharepointedition", "SharepointOnline", "User", "alice@contoso.onmicrosoft.com", "Password", "secret"));

                Assert.Contains("Cannot extract required information from IDCRL header", error.ToString());
            }
        }

        [Fact]
        public void AWrongPasswordFailsTheRestOperationWithTheStatus()
        {
            JsonNodeBuilder input = new JsonNodeBuilder();
            input.Put("SiteURL", site.Url);
            input.Put("user", "alice");
            input.Put("password", "wrong");
            input.Put("list", "Tasks");

            ConnectorException error = Assert.Throws<ConnectorException>(() => new GetListFieldsOperation().Execute(new ConnectionContext(input)));

            Assert.Contains("401", error.Message);
        }
    }
}
