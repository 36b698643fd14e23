using System.Collections.Generic;
using System.Linq;
using EvdeFen.Sql;
using MongoDB.Bson;
using Xunit;

namespace Providers.Tests.Mongo
{
    public class QueryTests
    {
        [Fact]
        public void SelectWithWhereOrderAndLimitUsesTheLegacyQueryOnOldServers()
        {
            using (MongoFixture mongo = new MongoFixture("4.4.0"))
            {
                List<object[]> rows = mongo.Rows("SELECT name, price FROM items WHERE price > 2 ORDER BY price DESC LIMIT 2");
                Assert.Equal(new[] { "ink", "ink" }, rows.Select(r => r[0]).ToArray());
                Assert.Equal(new object[] { 6.0, 4.0 }, rows.Select(r => r[1]).ToArray());
            }
        }

        [Fact]
        public void SelectUsesTheFindCommandFromServer53On()
        {
            using (MongoFixture mongo = new MongoFixture("6.0.0"))
            {
                List<object[]> rows = mongo.Rows("SELECT n FROM items WHERE name = @name ORDER BY n", new QueryParameter("@name", 16, "ink"));
                Assert.Equal(new object[] { 2, 4 }, rows.Select(r => r[0]).ToArray());
                Assert.Contains(mongo.Server.Received, d => d.Contains("find") && d.Contains("filter") && d["filter"].ToString() == "{ \"name\" : { \"$eq\" : \"ink\" } }");
            }
        }

        [Fact]
        public void ArrayTableSelectIsSortedByItsOrderBy()
        {
            using (MongoFixture mongo = new MongoFixture("6.0.0", "DataModel", "RELATIONAL"))
            {
                mongo.Server.Insert("shop", "bags", new BsonDocument { { "_id", 1 }, { "tags", new BsonArray { "a" } } }, new BsonDocument { { "_id", 2 }, { "tags", new BsonArray { "b" } } });
                Assert.Equal(new[] { "2 b", "1 a" }, mongo.Rows("SELECT P_id, tags FROM [bags.tags] ORDER BY tags DESC").Select(r => r[0] + " " + r[1]).ToArray());
            }
        }

        [Fact]
        public void SelectDocumentGivesWholeDocumentsAsJson()
        {
            using (MongoFixture mongo = new MongoFixture("6.0.0"))
            {
                List<object[]> rows = mongo.Rows("SELECT DOCUMENT(*) FROM items WHERE n = 1");
                Assert.Single(rows);
                Assert.Contains("\"tags\": [\"blue\", \"cheap\"]", (string)rows[0][0]);
            }
        }

        [Fact]
        public void CountUsesTheCountCommand()
        {
            using (MongoFixture mongo = new MongoFixture("4.4.0"))
            {
                Assert.Equal(2, mongo.Rows("SELECT COUNT(*) FROM items WHERE price >= 2.5 AND name <> 'pad'")[0][0]);
            }
        }

        [Fact]
        public void AggregatesGroupThroughThePipeline()
        {
            using (MongoFixture mongo = new MongoFixture("6.0.0"))
            {
                List<object[]> rows = mongo.Rows("SELECT name, SUM(price), MAX(n) FROM items GROUP BY name ORDER BY name");
                Assert.Equal(new[] { "ink", "pad", "pen" }, rows.Select(r => r[0]).ToArray());
                Assert.Equal(10.0, rows[0][1]);
                Assert.Equal(4, rows[0][2]);
            }
        }

        [Fact]
        public void ShellQueryFindsWithItsJsonFilter()
        {
            using (MongoFixture mongo = new MongoFixture("4.4.0"))
            {
                List<object[]> rows = mongo.Rows("db.items.find({name: 'ink', price: {$lt: 5}})");
                Assert.Single(rows);
                Assert.Contains(2, rows[0]);
            }
        }

        [Fact]
        public void ShellQueryWithoutDbIsRefused()
        {
            using (MongoFixture mongo = new MongoFixture("4.4.0", "QueryPassthrough", "True"))
            {
                dgp220t.xL error = Assert.Throws<dgp220t.xL>(() => mongo.Connection.Execute("items.find({})", null));
                Assert.Equal("The command must start with the 'db' keyword.", error.Message);
            }
        }

        [Fact]
        public void SelectFromAnUnknownCollectionFindsNoSuchColumn()
        {
            using (MongoFixture mongo = new MongoFixture("6.0.0"))
            {
                dgp220t.xL error = Assert.Throws<dgp220t.xL>(() => mongo.Rows("SELECT name FROM nothing"));
                Assert.Equal("The column 'name' was not found.", error.Message);
            }
        }

        [Fact]
        public void ServerErrorReplyIsRaised()
        {
            using (MongoFixture mongo = new MongoFixture("6.0.0"))
            {
                dgp220t.xL error = Assert.Throws<dgp220t.xL>(() => mongo.Connection.Execute("EXEC Eval 'db.version()'", null));
                Assert.Equal("no such command: '$eval'", error.Message);
            }
        }

        [Fact]
        public void AFieldWrittenOnTheConnectionCanBeSelectedAfterwards()
        {
            using (MongoFixture mongo = new MongoFixture("6.0.0"))
            {
                Assert.Empty(mongo.Read("SELECT * FROM bins"));
                mongo.Command("INSERT INTO bins (_id, size) VALUES (1, 4)").ExecuteNonQuery();
                Assert.Equal(4, mongo.Read("SELECT size FROM bins")[0][0]);
            }
        }

        [Fact]
        public void AnExpiredServerCursorOfALaterBatchIsRaised()
        {
            using (MongoFixture mongo = new MongoFixture("6.0.0", "DataModel", "RELATIONAL"))
            {
                mongo.Server.Insert("shop", "bags", Enumerable.Range(1, 102).Select(i => new MongoDB.Bson.BsonDocument { { "_id", i }, { "tags", new MongoDB.Bson.BsonArray { "t" } } }).ToArray());
                IResultSet result = mongo.Connection.Execute("SELECT P_id, tags FROM [bags.tags]", new QueryParameterCollection());
                // The server drops its cursors, as it does when they time out.
                ((System.Collections.IDictionary)typeof(MongoServer.MongoStandIn).GetField("cursors", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(mongo.Server)).Clear();
                Assert.Contains("not found", Assert.Throws<dgp220t.xL>(() => { while (result.Next()) { } }).Message);
            }
        }
    }
}
