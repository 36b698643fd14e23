using System.Collections.Generic;
using SharePointConnector;
using Xunit;

namespace Providers.Tests.Streams
{
    /// <summary>
    /// XML responses fed through the streaming engine as the HTTP handlers feed it (the char feed of
    /// IStreamListener, in pieces), rows out on the context.
    /// </summary>
    public class XmlStreamTests
    {
        private const string Items =
            "<?xml version=\"1.0\"?><items><item id=\"1\"><name>first</name></item>" +
            "<item id=\"2\"><name>second</name><size>7</size></item></items>";

        private static void Feed(SharePointConnector.IStreamListener stream, string xml, int piece)
        {
            char[] chars = xml.ToCharArray();
            for (int i = 0; i < chars.Length; i += piece)
            {
                stream.Write(chars, i, System.Math.Min(piece, chars.Length - i));
            }
            stream.End();
        }

        [Fact]
        public void RepeatedElementsBecomeRows()
        {
            ConnectionContext context = new ConnectionContext(new JsonNodeBuilder());
            XmlStream stream = new XmlStream(context);
            stream.Initialize("/items/item");
            Feed(stream, Items, 5);

            List<JsonNodeBuilder> rows = context.GetRecords();
            Assert.Equal(2, rows.Count);
            Assert.Equal("1", rows[0].GetValue("id"));
            Assert.Equal("first", rows[0].GetValue("name"));
            Assert.Equal("2", rows[1].GetValue("id"));
            Assert.Equal("second", rows[1].GetValue("name"));
            Assert.Equal("7", rows[1].GetValue("size"));
        }

        [Fact]
        public void WildcardRowsWithMappedColumnsAsTheSoapClientAsks()
        {
            // SoapRequest.CreateWriter: an aggregate writer, a path map (element path -> column) and a
            // wildcard repeat path; the rows go to the handler.
            ConnectionContext context = new ConnectionContext(new JsonNodeBuilder());
            XmlStreamAggregate stream = new XmlStreamAggregate(context);
            PropertyDictionary map = new PropertyDictionary();
            map.J("/Envelope/Body/data/*/Title", "Name");
            stream.SetPathMap(map);
            ItemList<string> paths = new ItemList<string>();
            paths.Add("/soap:Envelope/soap:Body/data/*/");
            stream.ConfigurePaths(paths);
            Feed(stream, "<soap:Envelope xmlns:soap=\"urn:s\"><soap:Body><data>" +
                "<z:row xmlns:z=\"urn:z\" ows_ID=\"4\"><Title>a</Title></z:row><z:row ows_ID=\"9\"><Title>b</Title></z:row>" +
                "</data></soap:Body></soap:Envelope>", 7);

            List<JsonNodeBuilder> rows = context.GetRecords();
            Assert.Equal(2, rows.Count);
            Assert.Equal("4", rows[0].GetValue("ows_ID"));
            Assert.Equal("a", rows[0].GetValue("name"));
            Assert.Equal("9", rows[1].GetValue("ows_ID"));
            Assert.Equal("b", rows[1].GetValue("name"));
        }

        [Fact]
        public void WildcardRowsAreHandedOnWhenTheDocumentElementEnds()
        {
            // The SOAP client never closes its writer: the rows must go out at the end of the
            // document element, after the wildcard step replaced the row element's name.
            ConnectionContext context = new ConnectionContext(new JsonNodeBuilder());
            XmlStreamAggregate stream = new XmlStreamAggregate(context);
            stream.Initialize("/Envelope/Body/data/*/");
            char[] xml = "<Envelope><Body><data><row a=\"1\"/><row a=\"2\"/></data></Body></Envelope>".ToCharArray();
            stream.Write(xml, 0, xml.Length);

            Assert.Equal(2, context.GetRecords().Count);
            Assert.Equal("2", context.GetRecords()[1].GetValue("a"));
        }

        [Fact]
        public void AggregatePathKeepsItsElementsAsOneXmlColumn()
        {
            ConnectionContext context = new ConnectionContext(new JsonNodeBuilder());
            XmlStreamAggregate stream = new XmlStreamAggregate(context);
            PropertyDictionary columns = new PropertyDictionary();
            columns.J("/r/item/id", "Id");
            columns.J("/r/item/tags", "Tags");
            PropertyDictionary aggregates = new PropertyDictionary();
            aggregates.J("/r/item/tags", "Tags");
            stream.SetPathMap(columns);
            stream.SetAggregatePaths(aggregates);
            stream.Initialize("/r/item");
            Feed(stream, "<r><item><id>1</id><tags><tag k=\"a\">x</tag><tag k=\"b\">y</tag></tags></item>" +
                "<item><id>2</id><tags/></item></r>", 11);

            List<JsonNodeBuilder> rows = context.GetRecords();
            Assert.Equal(2, rows.Count);
            Assert.Equal("1", rows[0].GetValue("id"));
            Assert.Equal("<tags><tag k=\"a\">x</tag><tag k=\"b\">y</tag></tags>", rows[0].GetValue("tags"));
            Assert.Equal("2", rows[1].GetValue("id"));
            Assert.Equal("<tags/>", rows[1].GetValue("tags"));
        }

        [Fact]
        public void MalformedContentTypeIsRefused()
        {
            XmlStream stream = new XmlStream(new ConnectionContext(new JsonNodeBuilder()));
            stream.Initialize("/a");
            stream.SetXml("application/json");
            ParseException error = Assert.Throws<ParseException>(() => stream.Write("<a/>".ToCharArray(), 0, 4));
            Assert.Contains("Expected xml", error.Message);
        }

        private class RowReceiver : ResultReceiver
        {
            public readonly List<string> Names = new List<string>();
            public void jjP(ConnectionContext record) { Names.Add(record.GetOutput().GetValue("name")); }
        }

        [Fact]
        public void TheXmlDialectHandsItsRowsToTheRegisteredReceiver()
        {
            // RestRequestHandler (the bucket listings) registers itself, a ResultReceiver, on its XML dialect.
            JsonNodeBuilder input = new JsonNodeBuilder();
            input.cB("repeatelementxpath", "/items/item");
            ConnectionContext context = new ConnectionContext(input);
            WriterAdapter dialect = new WriterAdapter(context);
            RowReceiver receiver = new RowReceiver();
            dialect.RegisterObserver(receiver);
            char[] xml = Items.ToCharArray();
            dialect.WriteChars(xml, 0, xml.Length);
            dialect.Finish();

            Assert.Equal(new[] { "first", "second" }, receiver.Names);
            Assert.Empty(context.GetRecords());
        }
    }
}
