using System;
using System.Collections.Generic;
using System.Data.CData.MongoDB;
using System.Data.Common;
using System.Linq;
using dgp220t;
using EvdeFen.Sql;
using MongoDB.Bson;
using MongoServer;

namespace Providers.Tests.Mongo
{
    /// <summary>
    /// Starts the MongoDB stand-in (stubs/MongoServer) with a small shop database and opens the
    /// engine connection an opened MongoDBConnection uses, behind the licence gate.
    /// </summary>
    internal sealed class MongoFixture : IDisposable
    {
        public readonly MongoStandIn Server;

        public readonly pR Connection;

        private readonly string connectionString;

        private MongoDBConnection caller;

        public MongoFixture(string version, params string[] settings) : this(new MongoStandIn(version), settings)
        {
        }

        public MongoFixture(MongoStandIn server, params string[] settings)
        {
            Server = server.Start();
            Server.Insert("shop", "items",
                new BsonDocument { { "n", 1 }, { "name", "pen" }, { "price", 1.5 }, { "tags", new BsonArray { "blue", "cheap" } } },
                new BsonDocument { { "n", 2 }, { "name", "ink" }, { "price", 4.0 } },
                new BsonDocument { { "n", 3 }, { "name", "pad" }, { "price", 2.5 } },
                new BsonDocument { { "n", 4 }, { "name", "ink" }, { "price", 6.0 } });
            Dictionary<string, string> properties = new Dictionary<string, string>
            {
                { "Server", "127.0.0.1" }, { "Port", Server.Port.ToString() }, { "Database", "shop" }
            };
            for (int i = 0; i + 1 < settings.Length; i += 2)
            {
                properties[settings[i]] = settings[i + 1];
            }
            connectionString = string.Join(";", properties.Select(p => p.Key + "=" + p.Value));
            Connection = new pR(properties);
            Connection.Open();
        }

        public List<object[]> Rows(string sql, params QueryParameter[] parameters)
        {
            QueryParameterCollection values = new QueryParameterCollection();
            foreach (QueryParameter parameter in parameters)
            {
                values.Add(parameter);
            }
            IResultSet result = Connection.Execute(sql, values);
            List<object[]> rows = new List<object[]>();
            while (result.Next())
            {
                object[] row = new object[result.GetColumnCount()];
                for (int i = 0; i < row.Length; i++)
                {
                    row[i] = result.GetValue(i);
                }
                rows.Add(row);
            }
            return rows;
        }

        /// <summary>
        /// A statement run as a caller runs it: through MongoDBCommand on a MongoDBConnection of
        /// the same settings, its session opened past the licence gate.
        /// </summary>
        public MongoDBCommand Command(string sql)
        {
            if (caller == null)
            {
                caller = new MongoDBConnection(connectionString);
                caller.DataConnection.Open();
            }
            return new MongoDBCommand(sql, caller);
        }

        /// <summary>
        /// The rows of a query run through MongoDBCommand.ExecuteReader.
        /// </summary>
        public List<object[]> Read(string sql)
        {
            List<object[]> rows = new List<object[]>();
            using (DbDataReader reader = Command(sql).ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        public void Dispose()
        {
            if (caller != null)
            {
                caller.Dispose();
            }
            Connection.Close();
            Server.Dispose();
        }
    }
}
