using System;
using SharePointActions;
using SharePointConnector;
using Xunit;

namespace Providers.Tests.SharePoint
{
    /// <summary>
    /// The REST (OData) side of the SharePoint operations: GetListFieldsOperation reads a list's
    /// fields from _api/web through SharePointClientBase and ODataResponseParser.
    /// </summary>
    public class SharePointRestOperationTests : IClassFixture<SharePointStandIn>
    {
        private readonly SharePointStandIn site;

        public SharePointRestOperationTests(SharePointStandIn site)
        {
            this.site = site;
        }

        private ConnectionContext Fields(string list)
        {
            JsonNodeBuilder input = new JsonNodeBuilder();
            input.Put("SiteURL", site.Url);
            input.Put("user", "tester");
            input.Put("password", "secret");
            input.Put("list", list);
            ConnectionContext context = new ConnectionContext(input);
            new GetListFieldsOperation().Execute(context);
            return context;
        }

        [Fact]
        public void ListFieldsAreReadWithTheirTypes()
        {
            string list = "Fields" + Guid.NewGuid().ToString("N").Substring(0, 8);
            new ActionCall(site.Url).With("list", list).With("template", "Generic List").With("description", "fields")
                .With("columns", "Age int, Code varchar(10) NOT NULL").Run(new ClassCreateList());
            ConnectionContext result = Fields(list);
            Assert.Equal(4, result.GetRecords().Count);
            Assert.Equal("ID", result.GetRecords()[0].GetValue("name"));
            Assert.Equal("true", result.GetRecords()[0].GetValue("iskey"));
            Assert.Equal("Text", result.GetRecords()[1].GetValue("type"));
            Assert.Equal("255", result.GetRecords()[1].GetValue("columnsize"));
            Assert.Equal("Code", result.GetRecords()[3].GetValue("name"));
            Assert.Equal("true", result.GetRecords()[3].GetValue("isrequired"));
        }

        [Fact]
        public void AnUnknownListGivesTheServerMessage()
        {
            Exception error = Assert.ThrowsAny<Exception>(() => Fields("NoSuchList"));
            Assert.Contains("List 'NoSuchList' does not exist", error.Message);
        }

        [Fact]
        public void AMethodOtherThanGetOrPostIsRefused()
        {
            JsonNodeBuilder input = new JsonNodeBuilder();
            input.Put("SiteURL", site.Url);
            ConnectionContext context = new ConnectionContext(input);
            SharePointClientBase client = new SharePointClientBase(context, new ODataResponseParser(null, false));
            client.SetSiteUrl(site.Url);

            ConnectorException error = Assert.Throws<ConnectorException>(() => client.ExecuteRequest(context, client.GetWebApiUrl() + "/lists", "DELETE", null));

            Assert.Contains("The DELETE method is not supported.", error.Message);
        }

        private sealed class Entries : IRequestOperation
        {
            public readonly System.Collections.Generic.List<ResultEntry> Read = new System.Collections.Generic.List<ResultEntry>();

            public void ParseResponse(ResultEntry entry) => Read.Add(entry);
        }

        [Fact]
        public void AnObjectValueWithoutMetadataIsReadAsANestedEntry()
        {
            Entries entries = new Entries();
            new ODataResponseParser(entries, false).FeedChunk("{\"d\":{\"results\":[{\"__metadata\":{\"type\":\"SP.Field\"},\"Title\":\"Code\",\"Author\":{\"Name\":\"alice\"}}]}}");
            Assert.Single(entries.Read);
            ResultEntry author = (ResultEntry)entries.Read[0].Values.T(1);
            Assert.Equal("Name", author.Names.T(0));
            Assert.Equal("alice", author.Values.T(0));
        }
    }
}
