using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using Xunit;

namespace Providers.Tests.Mongo
{
    public class CommandTests
    {
        [Fact]
        public void EvalReturnsTheScriptResultAsRow()
        {
            using (MongoFixture mongo = new MongoFixture("3.6.0"))
            {
                Assert.Equal(4, mongo.Rows("EXEC Eval 'db.items.count()'")[0][0]);
            }
        }

        [Fact]
        public void InsertDocumentSendsTheJsonDocument()
        {
            using (MongoFixture mongo = new MongoFixture("6.0.0"))
            {
                mongo.Rows("EXEC InsertDocument @collection = 'items', @document = '{n: 9, size: {w: 2, h: 3}}'");
                Assert.Equal("{ \"w\" : 2, \"h\" : 3 }", mongo.Server.Documents("shop", "items").Last()["size"].ToString());
            }
        }

        [Fact]
        public void JsonQueryRunsTheFilterOnTheCollection()
        {
            using (MongoFixture mongo = new MongoFixture("4.4.0"))
            {
                List<object[]> rows = mongo.Rows("EXEC JsonQuery 'items', '{price: {$gte: 4}}', '{}'");
                Assert.Equal(2, rows.Count);
            }
        }

        [Theory]
        [InlineData("4.4.0")]
        [InlineData("6.0.0")]
        public void GetDocumentReadsOneDocumentById(string version)
        {
            using (MongoFixture mongo = new MongoFixture(version))
            {
                mongo.Server.Insert("shop", "notes", new BsonDocument { { "_id", 7 }, { "text", "hi" } });
                Assert.Equal("{\"_id\": 7, \"text\": \"hi\"}", mongo.Rows("EXEC GetDocument 'notes', 7")[0][0]);
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData("QueryPassthrough=True")]
        public void ShellQueryThroughTheCommandReachesTheEngine(string setting)
        {
            using (MongoFixture mongo = new MongoFixture("6.0.0", setting.Split('=')))
            {
                List<object[]> rows = mongo.Read("db.items.find({price: {$gt: 2}})");
                Assert.Equal(new[] { "ink", "pad", "ink" }, rows.Select(r => r[2]).ToArray());
            }
        }

        [Fact]
        public void JsonQueryProjectsTheFieldsOnTheFindCommand()
        {
            using (MongoFixture mongo = new MongoFixture("6.0.0"))
            {
                List<object[]> rows = mongo.Read("EXEC JsonQuery 'items', '{n: 1}', '{name: 1}'");
                Assert.Equal("pen", rows.Single()[2]);
                Assert.Equal(System.DBNull.Value, rows.Single()[3]);
            }
        }
    }
}
