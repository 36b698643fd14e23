using System;
using System.IO;
using System.Xml;

namespace SharePointConnector {
  /// <summary>
  /// The schema files (.rsd, .rsb) of a connection's Location folder. Each file is listed as an entry
  /// whose "rsb:fullpath" names it within the folder; its items are the api:info elements of the file,
  /// one record of their attributes (qualified names such as "title" or "other:uri") each.
  /// </summary>
  internal class ResultCacheStore {
    private readonly string folder;

    /// <summary>The kind of file o() loads: g, a script (.rsb).</summary>
    public const int g = 1;

    /// <summary>The store of a folder; null takes the connection's Location.</summary>
    public ResultCacheStore(ConnectionContext2 connection, string location) {
      folder = location ?? connection.GetConnectionProperty("Location") ?? "";
    }

    /// <summary>One entry per schema file of the folder, in name order; none when the folder is missing.</summary>
    public ItemList<JsonNodeBuilder> GetEntries() {
      ItemList<JsonNodeBuilder> entries = new ItemList<JsonNodeBuilder>();
      if (AttributeMatcher.IsNullOrEmpty(folder) || !Directory.Exists(folder)) return entries;
      string[] files = Directory.GetFiles(folder);
      Array.Sort(files, StringComparer.OrdinalIgnoreCase);
      foreach (string file in files) {
        string extension = Path.GetExtension(file);
        if (!AttributeMatcher.EqualsIgnoreCase(extension, ".rsd") && !AttributeMatcher.EqualsIgnoreCase(extension, ".rsb")) continue;
        JsonNodeBuilder entry = new JsonNodeBuilder();
        entry.SetAttribute("rsb:fullpath", Path.GetFileName(file));
        entries.Add(entry);
      }
      return entries;
    }

    /// <summary>The file's path: a relative path is taken within the folder.</summary>
    public string ResolvePath(string path) {
      return Path.IsPathRooted(path) ? path : Path.Combine(folder, path);
    }

    /// <summary>
    /// Loads a schema file of the folder: of kind g it must be a script (.rsb), of any other kind a
    /// table file (.rsd). Null when there is no such file.
    /// </summary>
    public CachedResult o(string path, int kind) {
      string file = ResolvePath(path);
      bool script = AttributeMatcher.EqualsIgnoreCase(Path.GetExtension(file), ".rsb");
      if (!File.Exists(file) || script != (kind == g)) return null;
      return new CachedResult(GetItems(file));
    }

    /// <summary>The context a script runs in: its input is the request's arguments, its records go to receiver.</summary>
    public ConnectionContext G(QueryBuilder request, IConnectionCommand receiver) {
      return new ConnectionContext(request.GetInput(), receiver);
    }

    /// <summary>Runs a script in a context: each of its records is pushed as an output record.</summary>
    public void a(ConnectionContext context, CachedResult script) {
      foreach (JsonNodeBuilder record in script.GetItems()) {
        foreach (string name in record.GetNames()) context.SetOutput(name, record.jlu(name));
        context.PushRecord();
      }
    }

    /// <summary>The api:info records of a schema file.</summary>
    public ItemList<JsonNodeBuilder> GetItems(string path) {
      ItemList<JsonNodeBuilder> items = new ItemList<JsonNodeBuilder>();
      XmlDocument document = new XmlDocument();
      document.Load(path);
      foreach (XmlNode node in document.GetElementsByTagName("info", "http://apiscript.com/ns?v1")) {
        JsonNodeBuilder item = new JsonNodeBuilder();
        foreach (System.Xml.XmlAttribute attribute in node.Attributes) {
          if (attribute.Prefix == "xmlns" || attribute.Name == "xmlns") continue;
          item.SetAttribute(attribute.Name, attribute.Value);
        }
        items.Add(item);
      }
      return items;
    }
  }
}
