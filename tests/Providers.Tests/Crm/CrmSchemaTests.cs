using System.Collections.Generic;
using System.Linq;
using EvdeFen.Sql;
using HubSpotConnector;
using Xunit;

namespace Providers.Tests.Crm
{
    /// <summary>
    /// Tables, columns and the connection test.
    /// </summary>
    public class CrmSchemaTests : IClassFixture<CrmStandIn>
    {
        private readonly CrmStandIn api;

        public CrmSchemaTests(CrmStandIn api)
        {
            this.api = api;
        }

        [Fact]
        public void ListTablesWithCustomObjects()
        {
            api.Call("POST", "/crm-object-schemas/v3/schemas", "{\"name\":\"car\",\"labels\":{\"singular\":\"Car\",\"plural\":\"Cars\"},\"properties\":[{\"name\":\"model\",\"label\":\"Model\"}]}");
            string[] tables = new CrmSession(api).Source.GetTables(null, null, null, null).Select(t => t.GetTableName()).ToArray();
            Assert.Contains("Contacts", tables);
            Assert.Contains("EngagementsNotes", tables);
            Assert.Contains("Car__c", tables);
        }

        [Fact]
        public void ListColumnsOfATable()
        {
            ColumnInfo[] columns = new CrmSession(api).Source.GetColumns(null, null, "Contacts");
            ColumnInfo id = columns.Single(c => c.GetColumnName() == "Id");
            Assert.True(id.GetIsKey());
            Assert.Equal((int)DataType.BIGINT, id.GetDataType());
            Assert.Equal("email", columns.Single(c => c.GetColumnName() == "email").GetExtraInfo("other:internalname"));
        }

        [Fact]
        public void SchemaNamesOfAPlainList()
        {
            Assert.Equal(new[] { "Boats" }, new SchemaProvider(new Definitions()).ListSchemaNames());
        }

        private sealed class Definitions : System.Data.CData.HubSpot.ISchemaDefinition
        {
            public List<string> ListSchemas() => new List<string> { "Boats" };

            public string GetSchema(string name) => null;
        }

        [Fact]
        public void TestConnection()
        {
            new CrmSession(api).Source.TestConnection();
            Assert.Contains("\"path\": \"/crm/v3/objects/contacts\", \"query\": \"limit=1&properties=id\"", api.State());
        }

        [Fact]
        public void UnknownTokenGivesInvalidCredentials()
        {
            var error = Assert.Throws<UnauthorizedException>(() => new CrmSession(api, "wrong").Source.TestConnection());
            Assert.Equal("Invalid credentials", error.Message);
        }
    }
}
