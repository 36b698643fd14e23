using System.Collections.Generic;
using System.Data;
using System.Data.CData.HubSpot;
using System.Net;
using System.Threading.Tasks;
using EvdeFen.Sql;
using Xunit;

namespace Providers.Tests.Crm
{
    /// <summary>
    /// The legacy API (Schema=HubSpot), through the session a connection builds, behind the
    /// licence gate: its tables, a paged read, the LIMIT the API takes and the one the engine
    /// keeps (QueryEvaluator), counts, writes and the connection test.
    /// </summary>
    public class CrmLegacyTests : IClassFixture<CrmStandIn>
    {
        private readonly CrmStandIn api;

        public CrmLegacyTests(CrmStandIn api)
        {
            this.api = api;
        }

        private HubSpotConnection Open(string url = null)
        {
            HubSpotConnection connection = new HubSpotConnection("Schema=HubSpot;URL=" + (url ?? api.Url) + ";OAuthAccessToken=" + CrmStandIn.Token);
            connection.Initialize();
            connection.DataConnection.Open();
            return connection;
        }

        private static List<object[]> Rows(HubSpotConnection connection, string sql)
        {
            IResultSet result = connection.CreateStatement((int)CommandType.Text, sql).Execute(new QueryParameterCollection());
            List<object[]> rows = new List<object[]>();
            while (result.Next())
            {
                object[] row = new object[result.GetColumnCount()];
                for (int i = 0; i < row.Length; i++) row[i] = result.GetValue(i);
                rows.Add(row);
            }
            return rows;
        }

        [Fact]
        public void SelectReadsAllPages()
        {
            for (int i = 0; i < 260; i++) api.Create("companies", "{\"name\":\"legacy" + i + "\",\"domain\":\"l" + i + ".example\"}");
            List<object[]> rows = Rows(Open(), "SELECT Id, Name, Domain FROM Companies WHERE Name LIKE 'legacy%'");
            Assert.Equal(260, rows.Count);
            Assert.Contains("offset=250", api.State());
        }

        [Fact]
        public void LimitGoesToTheApi()
        {
            api.Create("companies", "{\"name\":\"first\"}");
            api.Create("companies", "{\"name\":\"second\"}");
            Assert.Single(Rows(Open(), "SELECT Name FROM Companies LIMIT 1"));
            Assert.Contains("limit=1\"", api.State());
        }

        [Fact]
        public void SortedLimitIsLeftToTheEngine()
        {
            foreach (string name in new[] { "aa", "zz1", "zz3", "zz2" }) api.Create("companies", "{\"name\":\"" + name + "\"}");
            List<object[]> rows = Rows(Open(), "SELECT Name FROM Companies ORDER BY Name DESC LIMIT 2");
            Assert.Equal(new object[] { "zz3", "zz2" }, rows.ConvertAll(r => r[0]));
        }

        [Fact]
        public void CountIsTakenOnce()
        {
            api.Create("companies", "{\"name\":\"counted\"}");
            api.Create("companies", "{\"name\":\"counted\"}");
            Assert.Equal(2L, System.Convert.ToInt64(Rows(Open(), "SELECT COUNT(*) FROM Companies WHERE Name = 'counted'")[0][0]));
        }

        [Fact]
        public void TotalCountFromRecent()
        {
            api.Create("companies", "{\"name\":\"recent\"}");
            HubSpotConnection connection = Open();
            object count = Rows(connection, "SELECT COUNT(*) FROM Companies")[0][0];
            List<object[]> rows = Rows(connection, "EXEC GetTotalCountFromRecent EndpointUrl = 'https://api.hubapi.com/companies/v2/companies/recent/modified'");
            Assert.Equal(count.ToString(), rows[0][0]);
            Assert.Contains("\"path\": \"/companies/v2/companies/recent/modified\", \"query\": \"count=1\"", api.State());
        }

        [Fact]
        public void ListsTablesOfSchemaFile()
        {
            TableInfo[] tables = Open().DataConnection.getDataAccess().GetTables(null, null, null, null);
            Assert.Contains(tables, t => t.GetTableName() == "Contacts" && t.GetExtraInfo("other:endpoint") == "Contacts");
            Assert.Contains(Open().DataConnection.getDataAccess().GetColumns(null, null, "Deals"), c => c.GetColumnName() == "DealName" && c.GetExtraInfo("other:selectname") == "dealname");
        }

        [Fact]
        public void InsertPostsProperties()
        {
            Assert.Equal(1, Open().CreateStatement((int)CommandType.Text, "INSERT INTO Companies (Name, Domain) VALUES ('Legacy Co', 'lc.example')").Execute(new QueryParameterCollection()).GetRowsAffected());
            Assert.Contains("{\\\"name\\\":\\\"name\\\",\\\"value\\\":\\\"Legacy Co\\\"}", api.State());
            Assert.Contains("\"name\": \"Legacy Co\", \"domain\": \"lc.example\"", api.State());
        }

        [Fact]
        public void InsertAnsweredWithNoContentGivesOneRow()
        {
            string url = "http://127.0.0.1:" + StandInProcess.FreePort() + "/";
            HttpListener server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            Task.Run(() =>
            {
                HttpListenerContext call = server.GetContext();
                call.Request.InputStream.CopyTo(System.IO.Stream.Null);
                call.Response.StatusCode = 204;
                call.Response.Close();
            });
            IResultSet result = Open(url).CreateStatement((int)CommandType.Text, "INSERT INTO Companies (Name) VALUES ('Quiet Co')").Execute(new QueryParameterCollection());
            server.Stop();
            Assert.Equal(1, result.GetRowsAffected());
        }

        [Fact]
        public void UpdatePutsChangedProperties()
        {
            string id = api.Create("companies", "{\"name\":\"Old\",\"domain\":\"old.example\"}");
            Open().CreateStatement((int)CommandType.Text, "UPDATE Companies SET Domain = 'new.example' WHERE Id = '" + id + "'").Execute(new QueryParameterCollection());
            Assert.Contains("\"path\": \"/companies/v2/companies/" + id + "\"", api.State());
            Assert.Contains("\"name\": \"Old\", \"domain\": \"new.example\"", api.State());
        }

        [Fact]
        public void DeleteRemovesRecord()
        {
            string id = api.Create("companies", "{\"name\":\"Gone\"}");
            Open().CreateStatement((int)CommandType.Text, "DELETE FROM Companies WHERE Id = '" + id + "'").Execute(new QueryParameterCollection());
            Assert.Contains("{\"method\": \"DELETE\", \"path\": \"/companies/v2/companies/" + id + "\"", api.State());
            Assert.DoesNotContain("\"name\": \"Gone\"", api.State());
        }

        [Fact]
        public void TestConnectionReadsOwners()
        {
            Open().DataConnection.getDataAccess().TestConnection();
            Assert.Contains("\"path\": \"/owners/v2/owners\"", api.State());
        }
    }
}
