using System.Collections.Generic;
using SharePointConnector;
using Xunit;

namespace Providers.Tests.Streams
{
    /// <summary>
    /// JSON responses fed through JsonStream as the HTTP handlers feed it (the char feed, in
    /// pieces), rows out on the context.
    /// </summary>
    public class JsonStreamTests
    {
        private const string Drive =
            "{\"@odata.nextLink\":\"http://127.0.0.1/next\",\"value\":[" +
            "{\"id\":\"A1\",\"name\":\"Book1.xlsx\",\"size\":812,\"file\":{\"mimeType\":\"x\"}}," +
            "{\"id\":\"B2\",\"name\":\"Tab \\\"2\\\".xlsx\",\"size\":null}]}";

        private static void Feed(SharePointConnector.IStreamListener stream, string json, int piece)
        {
            char[] chars = json.ToCharArray();
            for (int i = 0; i < chars.Length; i += piece)
            {
                stream.Write(chars, i, System.Math.Min(piece, chars.Length - i));
            }
            stream.End();
        }

        [Fact]
        public void ArrayEntriesBecomeRows()
        {
            ConnectionContext context = new ConnectionContext(new JsonNodeBuilder());
            JsonStream stream = new JsonStream(context);
            stream.ReadPathInput("value");
            PropertyDictionary map = new PropertyDictionary();
            map.J("value.name", "FileName");
            stream.SetElementMap(map);
            Feed(stream, Drive, 9);

            List<JsonNodeBuilder> rows = context.GetRecords();
            Assert.Equal(2, rows.Count);
            Assert.Equal("A1", rows[0].GetValue("id"));
            Assert.Equal("Book1.xlsx", rows[0].GetValue("filename"));
            Assert.Equal("812", rows[0].GetValue("size"));
            Assert.Equal("x", rows[0].GetValue("file.mimeType"));
            Assert.Equal("B2", rows[1].GetValue("id"));
            Assert.Equal("Tab \"2\".xlsx", rows[1].GetValue("filename"));
            Assert.Null(rows[1].GetValue("size"));
        }

        [Fact]
        public void WildcardNameMapWorksWithoutAnElementMap()
        {
            ConnectionContext context = new ConnectionContext(new JsonNodeBuilder());
            JsonStream stream = new JsonStream(context);
            stream.ReadPathInput("/json/%");
            PropertyDictionary names = new PropertyDictionary();
            names.J("/json/%/%", "Field");
            stream.SetNameElementMap(names);
            Feed(stream, "{\"a\":{\"x\":\"1\"},\"b\":{\"y\":\"2\"}}", 5);

            List<JsonNodeBuilder> rows = context.GetRecords();
            Assert.Equal(2, rows.Count);
            Assert.Equal("x", rows[0].GetValue("Field"));
            Assert.Equal("y", rows[1].GetValue("Field"));
        }

        [Fact]
        public void TargetPathValueIsTheResult()
        {
            JsonStream stream = new JsonStream(new ConnectionContext(new JsonNodeBuilder()));
            stream.SetAutoPaging(false);
            stream.SetTargetPath("/json/[@odata.nextLink]");
            stream.ProcessWithKey(Drive, "value");
            Assert.Equal("http://127.0.0.1/next", stream.GetResult());
        }

        [Fact]
        public void BrokenJsonIsReported()
        {
            JsonStream stream = new JsonStream(new ConnectionContext(new JsonNodeBuilder()));
            stream.ReadPathInput("value");
            ParseException error = Assert.Throws<ParseException>(() => stream.Write("{\"value\":[1,}".ToCharArray(), 0, 13));
            Assert.Contains("Expected json", error.Message);
        }

        [Fact]
        public void DelimitedPathsOfTheOperationSettingsNameTheirColumns()
        {
            JsonNodeBuilder input = new JsonNodeBuilder();
            input.cB("repeatelementxpath", "/json/value");
            input.cB("delimitedpath", "/json/value/name");
            input.cB("delimitedname", "FileName");
            ConnectionContext context = new ConnectionContext(input);
            RequestSettings settings = new RequestSettings();
            settings.LoadFrom(input);
            context.SetObject("OpSettings", settings);
            ElementDialect dialect = new ElementDialect(context);
            dialect.SetContentType("application/json");
            char[] chars = Drive.ToCharArray();
            dialect.WriteChars(chars, 0, chars.Length);
            dialect.Finish();

            List<JsonNodeBuilder> rows = context.GetRecords();
            Assert.Equal(2, rows.Count);
            Assert.Equal("Book1.xlsx", rows[0].GetValue("filename"));
        }
    }
}
