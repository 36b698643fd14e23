using System;
using SharePointActions;
using SharePointConnector;
using Xunit;

namespace Providers.Tests.SharePoint
{
    /// <summary>
    /// The SOAP list operations of SharePointOperations.cs run in a context whose connection
    /// settings point at the stand-in: the lists of the site, and the items of a list.
    /// </summary>
    public class SharePointListOperationTests : IClassFixture<SharePointStandIn>
    {
        private readonly SharePointStandIn site;

        public SharePointListOperationTests(SharePointStandIn site)
        {
            this.site = site;
        }

        [Fact]
        public void ListsMatchingTheMaskAreReadWithTheirTemplateName()
        {
            string list = site.NewList("Masked");
            ConnectionContext result = site.Run(new GetListsOperation(), "mask", "Masked*");
            JsonNodeBuilder row = Assert.Single(result.GetRecords(), r => r.GetValue("title") == list);
            Assert.Equal("GenericList", row.GetValue("BaseTemplate"));
            Assert.DoesNotContain(result.GetRecords(), r => r.GetValue("title") == "Shared Documents");
        }

        [Fact]
        public void RolesOfTheSiteAreReadWithFullMaskAsMinusOne()
        {
            ConnectionContext result = site.Run(new GetRolesOperation());
            JsonNodeBuilder full = Assert.Single(result.GetRecords(), r => r.GetValue("name") == "Full Control");
            Assert.Equal("-1", full.GetValue("permissions"));
            Assert.Equal("Administrator", full.GetValue("roletype"));
        }

        [Fact]
        public void UsersOfAGroupAreRead()
        {
            string group = "Group" + Guid.NewGuid().ToString("N").Substring(0, 8);
            new ActionCall(site.Url).With("name", group).With("description", "g").With("ownerlogin", "owner1").With("ownertype", "user").Run(new ClassCreateGroup());
            new ActionCall(site.Url).With("group", group).With("loginname", "dom\\ann").With("name", "Ann").With("email", "ann@example.org").Run(new ClassAddUserToGroup());
            JsonNodeBuilder user = Assert.Single(site.Run(new GetUserGroupsOperation(), "group", group).GetRecords());
            Assert.Equal("dom\\ann", user.GetValue("loginname"));
            Assert.Equal("False", user.GetValue("isindomaingroup"));
        }

        [Fact]
        public void PermissionsOfTheWebNameTheUsersOfTheRoles()
        {
            new ActionCall(site.Url).With("role", "Read").With("loginname", "dom\\cid").Run(new ClassAddUserToRole());
            ConnectionContext permissions = site.Run(new GetPermissionsOperation(), "objectType", "web");
            Assert.Contains(permissions.GetRecords(), r => r.GetValue("rolename") == "dom\\cid");
        }

        [Fact]
        public void PermissionsOfAnObjectOtherThanWebOrListAreRefused()
        {
            SharePointException error = Assert.Throws<SharePointException>(() => site.Run(new GetPermissionsOperation(), "objectType", "site"));
            Assert.Equal("An ObjectType value must be one of web/list.", error.Message);
        }

        [Fact]
        public void SiteTemplatesAreReported()
        {
            ConnectionContext result = site.Run(new GetTemplatesOperation());
            Assert.Contains(result.GetMessages(), m => m.StartsWith("STS#0"));
        }

        [Fact]
        public void ViewsOfAListAreRead()
        {
            string list = site.NewList("Viewed");
            new ActionCall(site.Url).With("list", list).With("name", "Recent").With("fields", "Title").With("isdefault", "true").Run(new ClassAddView());
            JsonNodeBuilder view = Assert.Single(site.Run(new GetViewsOperation(), "list", list).GetRecords());
            Assert.Equal("Recent", view.GetValue("name"));
            Assert.Equal("True", view.GetValue("IsDefault"));
        }

        [Fact]
        public void ItemsOfAListAreReadWithTheirFields()
        {
            string list = site.NewList("Read");
            new ActionCall(site.Url).With("list", list).With("name", "Title").With("value", "Apple").Run(new ClassAddListItem());
            ConnectionContext result = site.Run(new GetListItemsOperation(), "list", list);
            JsonNodeBuilder row = Assert.Single(result.GetRecords());
            Assert.Equal("Apple", row.GetValue("ows_title"));
            Assert.Equal("1", row.GetValue("id"));
        }

        [Fact]
        public void AnUnknownListGivesTheMessageOfTheSitesFault()
        {
            ProviderException error = Assert.Throws<ProviderException>(() => site.Run(new GetListItemsOperation(), "list", "NoSuchList"));
            Assert.Contains("List does not exist.", error.Message);
        }

        private string LibraryOfTwoFiles()
        {
            string library = "Lib" + Guid.NewGuid().ToString("N").Substring(0, 8);
            new ActionCall(site.Url).With("list", library).With("template", "Document Library").With("description", "docs").Run(new ClassCreateList());
            string file = System.IO.Path.GetTempFileName();
            new ActionCall(site.Url).With("library", library).With("file", file).With("name", "a.txt").Run(new ClassUploadDocument());
            new ActionCall(site.Url).With("library", library).With("file", file).With("name", "b.txt").Run(new ClassUploadDocument());
            return library;
        }

        [Fact]
        public void FilesOfALibraryAreOneRecordEach()
        {
            string library = LibraryOfTwoFiles();
            ConnectionContext result = site.Run(new GetLibraryFilesOperation(), "library", library);
            Assert.Equal(new[] { "a.txt", "b.txt" }, result.GetRecords().ConvertAll(r => r.GetValue("ows_FileLeafRef")));
        }

        [Fact]
        public void RefreshingTheAddInTokenFailsWhenTheSiteGivesNoRealm()
        {
            JsonNodeBuilder input = new JsonNodeBuilder();
            input.Put("siteURL", site.Url);
            input.Put("client_id", "addin");
            input.Put("oauthrefreshtoken", "r");
            ConnectorException error = Assert.Throws<ConnectorException>(() => new RefreshTokenOperation().Execute(new ConnectionContext(input)));
            Assert.Equal("Retrieving SharePoint realm failed.", error.Message);
        }

        [Fact]
        public void FilesOfALibraryWithCheckoutAreOneRecordEach()
        {
            string library = LibraryOfTwoFiles();
            ConnectionContext result = site.Run(new FileAttachmentReader(), "library", library);
            Assert.Equal(new[] { "a.txt", "b.txt" }, result.GetRecords().ConvertAll(r => r.GetValue("filename")));
        }
    }
}
