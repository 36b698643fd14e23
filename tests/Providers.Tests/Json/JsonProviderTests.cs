using System;
using System.Collections.Generic;
using System.Data;
using System.Data.CData.JSON;
using System.Data.Common;
using System.IO;
using System.Linq;
using Xunit;

namespace Providers.Tests.Json
{
	public class JsonProviderTests : IDisposable
	{
		private readonly JsonFixture fixture = new JsonFixture();

		public void Dispose() {
			fixture.Dispose();
		}

		[Fact]
		public void ConnectionStringBuilderRoundTripsSettings() {
			JSONConnectionStringBuilder builder = new JSONConnectionStringBuilder();
			builder.URI = fixture.File;
			builder.JSONPath = "$.people";
			builder.FlattenObjects = false;

			JSONConnectionStringBuilder read = new JSONConnectionStringBuilder(builder.ConnectionString);

			Assert.Equal(fixture.File, read.URI);
			Assert.Equal("$.people", read.JSONPath);
			Assert.False(read.FlattenObjects);
			Assert.Throws<ArgumentException>(() => new JSONConnectionStringBuilder("NoSuchSetting=1"));
		}

		[Fact]
		public void ClearedBuilderWritesNoOldSettings() {
			JSONConnectionStringBuilder builder = new JSONConnectionStringBuilder();
			builder.URI = fixture.File;
			builder.Clear();

			Assert.DoesNotContain("uri", builder.ConnectionString);
		}

		[Fact]
		public void OpensAndClosesOnALocalFile() {
			JSONConnection connection = fixture.Open("");
			Assert.Equal(ConnectionState.Open, connection.State);

			connection.Close();

			Assert.Equal(ConnectionState.Closed, connection.State);
		}

		[Fact]
		public void SelectFiltersSortsLimitsAndBindsParameters() {
			JSONConnection connection = fixture.Open("");
			JSONCommand command = new JSONCommand("SELECT name, [address.city] AS city FROM people WHERE active = @active AND age > @age ORDER BY age DESC LIMIT 2", connection);
			command.Parameters.Add(new JSONParameter("@active", true));
			command.Parameters.Add(new JSONParameter("@age", 30));

			List<string> rows = new List<string>();
			using (JSONDataReader reader = JsonFixture.Execute(command)) {
				Assert.True(reader.HasRows);
				while (reader.Read())
					rows.Add(reader.GetString(0) + "/" + reader["city"]);
			}

			Assert.Equal(new[] { "Grace/New York", "Edsger/Nuenen" }, rows);
		}

		[Fact]
		public void FlattenedDocumentsJoinsNestedArraysIntoOneTable() {
			JSONConnection connection = fixture.Open("JSONPath='$.people;$.people.orders';DataModel=FlattenedDocuments");
			JSONCommand command = new JSONCommand("SELECT name, [orders.sku] FROM orders ORDER BY id", connection);

			List<string> rows = new List<string>();
			using (JSONDataReader reader = JsonFixture.Execute(command))
				while (reader.Read())
					rows.Add(reader.GetString(0) + "/" + (reader.IsDBNull(1) ? "-" : reader.GetString(1)));

			Assert.Equal(new[] { "Ada/A1", "Ada/A2", "Alan/B1", "Grace/-", "Edsger/D1" }, rows);
		}

		[Fact]
		public void RelationalLinksChildRowsToTheirParentsId() {
			JSONConnection connection = fixture.Open("JSONPath='$.people;$.people.orders';DataModel=Relational");
			JSONCommand command = new JSONCommand("SELECT sku FROM orders WHERE people_id = 1", connection);

			List<string> skus = new List<string>();
			using (JSONDataReader reader = JsonFixture.Execute(command))
				while (reader.Read())
					skus.Add(reader.GetString(0));

			Assert.Equal(new[] { "A1", "A2" }, skus);
			Assert.Equal("people_id", connection.GetSchema("Columns", new[] { null, null, "orders" }).Rows[1]["COLUMN_NAME"]);
		}

		[Fact]
		public void FlattenArraysAndRowScanDepthDecideTheColumns() {
			JSONConnection connection = fixture.Open("FlattenArrays=1;RowScanDepth=1;JSONPath=$.people");

			DataTable columns = connection.GetSchema("Columns", new[] { null, null, "people" });

			Assert.Equal(new[] { "id", "name", "age", "active", "address.city", "orders.0.sku" }, columns.Rows.Cast<DataRow>().Select(r => (string)r["COLUMN_NAME"]));
		}

		[Fact]
		public void LineDelimitedDocumentsAreRowsOfOneTable() {
			File.WriteAllText(Path.Combine(fixture.Folder, "events.ldjson"), "{\"kind\":\"a\",\"n\":1}\n{\"kind\":\"b\",\"n\":2}\n");
			JSONConnection connection = new JSONConnection("URI=" + Path.Combine(fixture.Folder, "events.ldjson") + ";JSONFormat=LDJSON");
			connection.DataConnection.Open();

			using (JSONDataReader reader = JsonFixture.Execute(new JSONCommand("SELECT kind FROM events WHERE n = 2", connection))) {
				Assert.True(reader.Read());
				Assert.Equal("b", reader.GetString(0));
				Assert.False(reader.Read());
			}
		}

		[Fact]
		public void ConnectionStringCannotChangeWhileOpen() {
			JSONConnection connection = fixture.Open("");

			Assert.Throws<InvalidOperationException>(() => connection.ConnectionString = "URI=other.json");
		}

		[Fact]
		public void GetSchemaListsTablesColumnsAndProcedures() {
			JSONConnection connection = fixture.Open("");

			DataTable tables = connection.GetSchema("Tables");
			DataTable columns = connection.GetSchema("Columns", new[] { null, null, "people" });
			DataTable procedures = connection.GetSchema("Procedures");

			Assert.Equal("people", tables.Rows[0]["TABLE_NAME"]);
			Assert.Contains(columns.Rows.Cast<DataRow>(), r => (string)r["COLUMN_NAME"] == "address.city" && (Type)r["PROVIDER_TYPE"] == typeof(string));
			Assert.Contains(columns.Rows.Cast<DataRow>(), r => (string)r["COLUMN_NAME"] == "age" && (Type)r["PROVIDER_TYPE"] == typeof(int));
			Assert.Equal(new[] { "CreateSchema", "SyncCache" }, procedures.Rows.Cast<DataRow>().Select(r => (string)r["SPECIFIC_NAME"]));
		}

		[Fact]
		public void FactoryHandsOutTheProviderClassesAndTheAdapterFillsBehindTheLicence() {
			JSONProviderFactory factory = JSONProviderFactory.Instance;
			Assert.IsType<JSONConnection>(factory.CreateConnection());
			Assert.IsType<JSONCommand>(factory.CreateCommand());
			Assert.IsType<JSONParameter>(factory.CreateParameter());
			Assert.IsType<JSONCommandBuilder>(factory.CreateCommandBuilder());
			JSONDataAdapter adapter = (JSONDataAdapter)factory.CreateDataAdapter();
			adapter.SelectCommand = new JSONCommand("SELECT * FROM people", new JSONConnection(fixture.ConnectionString("")));
			JSONCommandBuilder builder = new JSONCommandBuilder(adapter);

			DbException refused = Assert.ThrowsAny<DbException>(() => adapter.Fill(new DataSet()));

			Assert.Contains("valid license", refused.Message);
			Assert.Equal("[a\\]b]", builder.QuoteIdentifier("a]b"));
		}

		private sealed class GateFreeAdapter : JSONDataAdapter {
			internal int FillFrom(DataTable table, IDataReader reader) {
				return Fill(new[] { table }, reader, 0, 0);
			}
		}

		private sealed class GateFreeBuilder : JSONCommandBuilder {
			internal DataTable Schema;

			protected override DataTable GetSchemaTable(DbCommand srcCommand) {
				return Schema;
			}
		}

		[Fact]
		public void AdapterFillsAndBuilderWritesCommandsFromTheReader() {
			JSONConnection connection = fixture.Open("DataModel=Relational");
			JSONCommand select = new JSONCommand("SELECT _id, name FROM people", connection);
			GateFreeAdapter adapter = new GateFreeAdapter();
			adapter.SelectCommand = select;
			DataTable people = new DataTable();
			GateFreeBuilder builder = new GateFreeBuilder();

			Assert.Equal(4, adapter.FillFrom(people, JsonFixture.Execute(select)));
			using (JSONDataReader reader = JsonFixture.Execute(select))
				builder.Schema = reader.GetSchemaTable();
			builder.DataAdapter = adapter;

			Assert.Equal(typeof(int), people.Columns["_id"].DataType);
			Assert.Equal("Grace", people.Rows[2]["name"]);
			Assert.Equal("DELETE FROM [CData].[JSON].[people] WHERE (([_id] = @p1) AND ((@p2 = 1 AND [name] IS NULL) OR ([name] = @p3)))", builder.GetDeleteCommand().CommandText);
		}

		[Fact]
		public void TransactionCommitsOnceOnAnOpenConnection() {
			JSONConnection connection = fixture.Open("");

			JSONTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted);
			transaction.Commit();

			Assert.Same(connection, transaction.Connection);
			Assert.Throws<InvalidOperationException>(() => transaction.Commit());
		}

		[Fact]
		public void CreateSchemaWritesTheSchemaFileIntoLocation() {
			string location = Path.Combine(fixture.Folder, "schema");
			JSONConnection connection = fixture.Open("Location=" + location);
			JSONCommand command = new JSONCommand("CreateSchema", connection);
			command.CommandType = CommandType.StoredProcedure;
			command.Parameters.Add(new JSONParameter("@TableName", "persons"));

			using (JSONDataReader reader = JsonFixture.Execute(command)) {
				Assert.True(reader.Read());
				Assert.Equal("Success", reader["Result"]);
			}

			string schema = File.ReadAllText(Path.Combine(location, "persons.rsd"));
			Assert.Contains("name=\"address_city\"", schema);
			Assert.Contains("other:xPath=\"$.people.address.city\"", schema);
			Assert.Contains("<api:set attr=\"JSONPath\" value=\"$.people\" />", schema);
		}

		[Fact]
		public void CreateSchemaDescribesTheTableNamedInTableName() {
			string location = Path.Combine(fixture.Folder, "schema");
			JSONConnection connection = fixture.Open("JSONPath='$.people;$.people.orders';Location=" + location);

			JsonFixture.Execute(new JSONCommand("EXEC CreateSchema @TableName = 'orders'", connection)).Close();

			string schema = File.ReadAllText(Path.Combine(location, "orders.rsd"));
			Assert.Contains("name=\"sku\"", schema);
			Assert.DoesNotContain("name=\"name\"", schema);
		}

		/// <summary>
		/// The rows of the query, each row's values joined by '/'.
		/// </summary>
		private static List<string> Rows(JSONConnection connection, string sql) {
			List<string> rows = new List<string>();
			using (JSONDataReader reader = JsonFixture.Execute(new JSONCommand(sql, connection)))
				while (reader.Read())
					rows.Add(string.Join("/", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
			return rows;
		}

		[Fact]
		public void AScalarCountTakesAParameter() {
			JSONCommand command = new JSONCommand("SELECT COUNT(*) FROM people WHERE age > @age", fixture.Open(""));
			command.Parameters.Add(new JSONParameter("@age", 40));

			using (JSONDataReader reader = JsonFixture.Execute(command)) {
				Assert.True(reader.Read());
				Assert.Equal(3, Convert.ToInt32(reader.GetValue(0)));
			}
		}

		[Fact]
		public void CountDistinctCountsEachValueOnce() {
			Assert.Equal(new[] { "4/2" }, Rows(fixture.Open(""), "SELECT COUNT(active), COUNT(DISTINCT active) FROM people"));
		}

		[Fact]
		public void GroupByComputesAnAggregatePerGroup() {
			Assert.Equal(new[] { "False/1/41", "True/3/85" }, Rows(fixture.Open(""), "SELECT active, COUNT(*), MAX(age) FROM people GROUP BY active ORDER BY active"));
		}

		[Fact]
		public void WhereTakesLikeInAndBetween() {
			Assert.Equal(new[] { "Ada" }, Rows(fixture.Open(""), "SELECT name FROM people WHERE name LIKE '%a%' AND id IN (1, 3, 4) AND age BETWEEN 30 AND 80"));
		}

		[Fact]
		public void JoinsTwoJsonPathTables() {
			JSONConnection connection = fixture.Open("JSONPath='$.people;$.people.orders';DataModel=Relational");

			Assert.Equal(new[] { "Ada/A1", "Ada/A2", "Alan/B1", "Edsger/D1" }, Rows(connection, "SELECT p.name, o.sku FROM people p JOIN orders o ON o.people_id = p.id ORDER BY o.sku"));
		}

		private sealed class Twice : EvdeFen.Sql.IFunction
		{
			public object Evaluate(EvdeFen.Sql.FunctionEvaluationContext ctx, object[] parameters) { return Convert.ToInt32(parameters[0]) * 2; }
			public EvdeFen.Sql.IFunctionArg Prepare(EvdeFen.Sql.IFunctionArg[] args) { return null; }
			public string GetName() { return "TWICE"; }
			public int GetReturnDataType() { return (int)EvdeFen.Sql.DataType.INT; }
			public int GetMaxArgs() { return 1; }
			public int GetMinArgs() { return 1; }
			public bool IsServerSideFunction() { return false; }
			public bool IsAggregateFunction() { return false; }
			public bool IsPreEvaluatable() { return false; }
		}

		[Fact]
		public void ARegisteredFunctionIsEvaluatedByTheEngine() {
			JSONConnection.RegisterFunction(new Twice());

			Assert.Equal(new[] { "72" }, Rows(fixture.Open(""), "SELECT TWICE(age) FROM people WHERE id = 1"));
		}

		[Fact]
		public void SyncCacheClearsTheCachedColumnsOfATable() {
			string settings = "CacheMetadata=true;CacheLocation=" + fixture.Folder;
			Assert.Equal(6, fixture.Open(settings).GetSchema("Columns", new[] { null, null, "people" }).Rows.Count);
			File.WriteAllText(fixture.File, JsonFixture.People.Replace("\"id\": 1,", "\"id\": 1, \"email\": \"ada@example.org\","));
			JSONConnection connection = fixture.Open(settings);
			Assert.Equal(6, connection.GetSchema("Columns", new[] { null, null, "people" }).Rows.Count);
			JSONCommand sync = new JSONCommand("EXEC SyncCache @CacheType = 'TABLECOLUMNS', @Name = 'people'", connection);

			JsonFixture.Execute(sync).Close();

			Assert.Equal(7, connection.GetSchema("Columns", new[] { null, null, "people" }).Rows.Count);
		}

		[Fact]
		public void LicenceApiRefusesMadeUpKeys() {
			JSONConnection connection = new JSONConnection(fixture.ConnectionString("OEMKey=MADE-UP-OEM-KEY"));

			Assert.Equal("", connection.RuntimeLicense);
			Assert.False(connection.CheckRuntimeLicense);
			Assert.ThrowsAny<DbException>(() => connection.Open());
			Assert.Equal(ConnectionState.Closed, connection.State);
			Assert.ThrowsAny<System.ComponentModel.LicenseException>(() => new JSONConnection(fixture.ConnectionString(""), "MADE-UP-RTK-0123456789"));
		}

		[Fact]
		public void CommandExecutionIsRefusedWithoutALicence() {
			JSONCommand command = new JSONCommand("SELECT COUNT(*) FROM people", new JSONConnection(fixture.ConnectionString("")));

			DbException refused = Assert.ThrowsAny<DbException>(() => command.ExecuteScalar());

			Assert.Contains("valid license", refused.Message);
		}

		[Fact]
		public void AMissingFileIsReportedWhenTheSessionOpens() {
			JSONConnection connection = new JSONConnection("URI=" + Path.Combine(fixture.Folder, "none.json"));

			DbException error = Assert.ThrowsAny<DbException>(() => connection.DataConnection.Open());

			Assert.Contains("could not be found", error.Message);
		}

		[Fact]
		public void AnUnknownTableIsReportedByTheStatement() {
			JSONCommand command = new JSONCommand("SELECT * FROM nothing", fixture.Open(""));

			DbException error = Assert.ThrowsAny<DbException>(() => JsonFixture.Execute(command));

			Assert.Contains("'nothing' does not exist", error.Message);
		}

		[Fact]
		public void ABadJsonPathIsReportedWhenTheSessionOpens() {
			JSONConnection connection = new JSONConnection("URI=" + fixture.File + ";JSONPath=people.name");

			DbException error = Assert.ThrowsAny<DbException>(() => connection.DataConnection.Open());

			Assert.Contains("Invalid JSONPath 'people.name'", error.Message);
		}

		[Fact]
		public void SchemaNamesOfAPlainList() {
			Assert.Equal(new[] { "people" }, new App.Licensing.SchemaAdapter(new Definitions()).GetSchemaList());
		}

		private sealed class Definitions : ISchemaDefinition {
			public List<string> ListSchemas() => new List<string> { "people" };

			public string GetSchema(string name) => null;
		}
	}
}
