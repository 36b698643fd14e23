/*
 * Builds an XML schema script describing a JSON data source's columns and saves it to disk.
 * GenerateSchema resets the per-field width table and then picks the legacy or the current layout.
 * Each layout checks its parameters, resolves the target file, runs column discovery (which must
 * leave at least one entry in columns) and writes the header with aligned column attributes. It
 * then writes the source settings and the four method scripts into one shared output buffer, and
 * SaveSchema writes that buffer out. The file also defines a plain column record and a wrapper
 * that runs schema work and discards any error.
 */
using System;

namespace App.Licensing {

  /// <summary>
  /// Holds three pieces of state across one generation: the discovered columns, the widest escaped
  /// value per tracked field, and the output buffer.
  /// </summary>
  internal class JsonSchemaGenerator : SchemaWriterBase, ISchemaCommand, ISchemaWriter {
    public void GenerateSchema(RequestContext context) {
      Initialize(context);
      ProviderContext.Log(LogLevel.Verbose, "CreateSchema");
      // Start with some validation.
      string[] fields = LengthTrackedFields;
      // Every tracked width starts at 0. FormatAttribute drops an attribute entirely while its
      // width is still 0, so a field that no column sets never appears in the schema.
      int index = 0;
      while (index < fields.Length) {
        string field = fields[index];
        columnLengths.Put(field, 0);
        index++;
      }
      // A missing or unparsable BackwardsCompatibilityMode value counts as false and selects the
      // current layout.
      if (PlatformFilter.ToBoolean(Parameters.Get("BackwardsCompatibilityMode"), false))
        WriteLegacySchema(context);
      else
        WriteSchema(context);
    }

    /// <summary>
    /// This is the legacy layout. It requires JSONPath and writes it as RepeatElement, keeps raw
    /// column names and writes valueFormat instead of key, References and pushElementName.
    /// </summary>
    public void WriteLegacySchema(RequestContext context) {
      ValidateParameters(Parameters, false);
      // A missing Method becomes GET. The value is upper-cased, so "post" is written as POST in
      // the GET script.
      string method = PlatformFilter.ValueOrDefault(Parameters.Get("Method"), "GET").ToUpper();
      string data = Parameters.Get("Data");
      string contentType = Parameters.Get("ContentType");
      string tableName = Parameters.Get("TableName");
      string location = GetSchemaPath(tableName);
      Parameters.Set("table", tableName);
      // This passes this object as the writer. In the code shown, columns grows only through
      // AddColumn.
      context.Execute(new ColumnDiscoveryCommand(), Parameters, this);
      // An empty column list means the URI or JSONPath produced nothing usable, so no file is
      // written.
      if (columns.Size() == 0)
        throw new DataException("JSONCreateSchema", "No columns were able to be identified " +
          "when generating the schema.  Please ensure the URI maps to a valid JSON" +
          " document and that the JSONPath is correct.");
      WriteHeader(tableName, false);
      output.Append("  <api:set attr=\"BackwardsCompatibilityMode\" value=\"").
        Append(EscapeAttribute(Parameters.Get("BackwardsCompatibilityMode"))).Append("\" />\n");
      output.Append("  <api:set attr=\"uri\" value=\"").Append(FormatUris(Parameters.Get("URI"))).Append("\" />\n\n");
      output.Append("  <!-- Column XPaths are relative to a RepeatElement that splits the JSON" +
        " into rows. -->\n");
      output.Append("  <api:set attr=\"RepeatElement\" value=\"").Append(EscapeAttribute(Parameters.Get("JSONPath")))
        .Append("\" />\n\n");

      WriteMethods(method, data, contentType);
      output.Append("</api:script>");
      SaveSchema(context, tableName, location);
    }

    /// <summary>
    /// This is the current layout. It uses canonical column names, optional table metadata and
    /// generate-schema options, and JSONPath may be omitted.
    /// </summary>
    public void WriteSchema(RequestContext context) {
      // Passing true skips the JSONPath requirement, so validation fails only when URI is empty.
      ValidateParameters(Parameters, true);
      string method = PlatformFilter.ValueOrDefault(Parameters.Get("Method"), "GET").ToUpper();
      string data = Parameters.Get("Data");
      string contentType = Parameters.Get("ContentType");
      string tableName = Parameters.Get("TableName");
      string location = GetSchemaPath(tableName);
      Parameters.Set("table", tableName);
      context.Execute(new ColumnDiscoveryCommand(), Parameters, this);
      if (columns.Size() == 0)
        throw new DataException("JSONCreateSchema", "No columns were able to be identified " +
        "when generating the schema.  Please ensure the URI maps to a valid JSON" +
          " document and that the JSONPath is correct.");

      // Retrieve any important table metadata set during schema compilation.
      string jsonPath = null, parentTableName = null, parentTablePath = null;
      // Any failure while reading table metadata is ignored and leaves all three values null, so
      // the parameters are used instead.
      try {
        EvdeFen.Sql.TableInfo tableInfo = SchemaInspector.GetTableInfo(context, tableName, false);
        jsonPath = tableInfo.GetExtraInfo("jsonpath");
        parentTableName = tableInfo.GetExtraInfo("parenttablename");
        parentTablePath = tableInfo.GetExtraInfo("parenttablepath");
      }
      catch (System.Exception) {
      }

      ObjectList<string> options = new ObjectList<string>();
      // The options are upper-cased before splitting, so omituri and OMITURI both match the exact
      // Contains check below.
      string[] optionValues = PlatformFilter.Split(PlatformFilter.ValueOrDefault(Parameters.Get("generateschemaoptions"), "").ToUpper(), ",");
      int optionIndex = 0;
      while (optionIndex < optionValues.Length) {
        options.Add(optionValues[optionIndex]);
        optionIndex++;
      }

      WriteHeader(tableName, true);

      bool isJsonRows = false;
      // This branch runs only when JSONFormat is set to something other than JSON, in any case.
      // For example, "jsonrows" is written out and sets isJsonRows.
      if (!PlatformFilter.ValueOrDefault(Parameters.Get("JSONFormat"), "JSON").ToUpper().Equals("JSON")) {
        output.Append("  <api:set attr=\"JSONFormat\" value=\"").Append(EscapeAttribute(Parameters.Get("JSONFormat")))
          .Append("\" />\n");
        isJsonRows = Parameters.Get("JSONFormat").ToUpper().Equals("JSONROWS");
      }

      // DataModel is written for every format except JSONROWS.
      if (!isJsonRows)
        output.Append("  <api:set attr=\"DataModel\" value=\"").Append(EscapeAttribute(Parameters.Get("DataModel")))
            .Append("\" />\n");

      if (!options.Contains("OMITURI")) {
        output.Append("  <api:set attr=\"URI\" value=\"").Append(FormatUris(Parameters.Get("URI"))).Append("\" />\n");
      }
      output.Append("\n");

      // JSONPath from the table metadata takes priority. Otherwise the parameter is used, and an
      // empty value is written as an empty attribute rather than skipped.
      if (PlatformFilter.IsNullOrEmpty(jsonPath)) {
        jsonPath = PlatformFilter.ValueOrDefault(Parameters.Get("JSONPath"), "");
      }
      output.Append("  <api:set attr=\"JSONPath\" value=\"").Append(EscapeAttribute(jsonPath)).Append("\" />\n");
      // Parent table settings appear only when the metadata supplied them.
      if (!PlatformFilter.IsNullOrEmpty(parentTableName))
        output.Append("  <api:set attr=\"ParentTableName\" value=\"").Append(EscapeAttribute(parentTableName)).Append("\" />\n");
      if (!PlatformFilter.IsNullOrEmpty(parentTablePath))
        output.Append("  <api:set attr=\"ParentTablePath\" value=\"").Append(EscapeAttribute(parentTablePath)).Append("\" />\n");
      output.Append("\n");

      WriteMethods(method, data, contentType);
      output.Append("</api:script>");
      SaveSchema(context, tableName, location);
    }


    /// <summary>
    /// Private utility method to generate script into the output buffer.
    /// </summary>
    /// <param name="tableName">The name of the table.</param>
    /// <param name="useCanonicalNames">If true, uses canonical names for columns.</param>
    private void WriteHeader(string tableName, bool useCanonicalNames) {
      // WriteHeader must run after discovery, because it writes one attr line per entry already in
      // columns, in the order AddColumn added them.
      output.Append("<api:script xmlns:api=\"http://apiscript.com/ns?v1\" " +
        "xmlns:xs=\"http://www.w3.org/2001/XMLSchema\">\n\n");
      output.Append("  <!-- See Column Definitions to specify column behavior and use XPaths to " +
        "extract column values from JSON. -->\n");
      output.Append("  <api:info title=\"").Append(EscapeValue(tableName)).Append("\" desc=\"Generated schema " +
        "file.\" xmlns:other=\"http://apiscript.com/ns?v1\">\n");
      output.Append("    <!-- You can modify the name, type, and column size here. -->\n");
      foreach (ColumnDefinition column in columns)
        WriteColumn(column, useCanonicalNames);
      output.Append("  </api:info>\n\n");
    }

    /// <summary>
    /// The fixed padding keeps the attributes aligned in columns. readonly="true" plus two spaces
    /// is 17 characters, the same as readonly="false" plus one, and key="true" with its spaces is
    /// 12 characters, matching the 12 blanks.
    /// </summary>
    private void WriteColumn(ColumnDefinition column, bool useCanonicalNames) {
      string columnName = useCanonicalNames ? PlatformFilter.ToCanonicalName(column.ColumnName, false, true) : column.ColumnName;
      output.Append("    <attr").Append(FormatAttribute("ColumnName", columnName, "name"));
      output.Append(FormatAttribute("DataTypeName", column.DataTypeName, "xs:type"));
      if (column.IsReadOnly) output.Append(" readonly=\"true\"  ");
      else output.Append(" readonly=\"false\" ");
      if (useCanonicalNames)
        if (column.IsKey) output.Append(" key=\"true\" ");
        else output.Append("            ");
      output.Append(FormatAttribute("other:xPath", column.XPath));
      // The current layout writes References and pushElementName. The legacy layout writes
      // valueFormat instead.
      if (useCanonicalNames) {
        output.Append(FormatAttribute("References", column.References, "references"));
        output.Append(FormatAttribute("other:pushElementName", column.PushElementName));
      }
      else
        output.Append(FormatAttribute("other:valueFormat", column.ValueFormat));

      output.Append(" />\n");
    }

    /// <summary>
    /// Writes GET, POST, MERGE and DELETE scripts. Only GET performs a call without throwing, and
    /// the other three throw code 500 before the push.
    /// </summary>
    private void WriteMethods(string method, string data, string contentType) {
      output.Append("  <!-- The GET method corresponds to SELECT. " +
          "Here you can override the default processing of the " +
          "SELECT statement. " +
          "The results of processing are pushed to the schema's output. " +
          "See SELECT Execution for more information. -->\n");
      output.Append("  <api:script method=\"GET\">\n");
      output.Append("    <api:set attr=\"method\" value=\"").Append(EscapeAttribute(method)).Append("\"/>\n");
      // The content type is written only together with non-empty request data. Data is escaped
      // once, as element text, rather than through EscapeAttribute.
      if (!PlatformFilter.IsNullOrEmpty(data)) {
        if (!PlatformFilter.IsNullOrEmpty(contentType))
          output.Append("    <api:set attr=\"contenttype\" value=\"").Append(EscapeAttribute(contentType)).Append("\"/>\n");
        output.Append("    <api:setc attr=\"data\">").Append(PlatformFilter.EscapeXml(data)).Append("</api:setc>\n");
      }
      output.Append("    <api:call op=\"").Append(OperationName).Append("\">\n");
      output.Append("      <api:push/>\n");
      output.Append("    </api:call>\n");
      output.Append("  </api:script>\n\n");

      output.Append("  <!-- To add support for INSERTS please see the" +
          " INSERT Execution page within the help for further" +
          " information and examples. -->\n");
      output.Append("  <api:script method=\"POST\">\n");
      output.Append("    <api:set attr=\"method\" value=\"POST\"/>\n");
      output.Append("    <api:call op=\"").Append(OperationName).Append("\">\n");
      output.Append("      <api:throw code=\"500\" desc=\"Inserts are not currently supported.\"/>\n");
      output.Append("      <api:push/>\n");
      output.Append("    </api:call>\n");
      output.Append("  </api:script>\n\n");

      output.Append("  <!-- To add support for UPDATES please see the" +
          " UPDATE Execution page within the help for further" +
          " information and examples. -->\n");
      // The MERGE script sets the request method to PUT.
      output.Append("  <api:script method=\"MERGE\">\n");
      output.Append("    <api:set attr=\"method\" value=\"PUT\"/>\n");
      output.Append("    <api:call op=\"").Append(OperationName).Append("\">\n");
      output.Append("      <api:throw code=\"500\" desc=\"Updates are not currently supported.\"/>\n");
      output.Append("      <api:push/>\n");
      output.Append("    </api:call>\n");
      output.Append("  </api:script>\n\n");

      output.Append("  <!-- To add support for DELETES please see the" +
          " DELETE Execution page within the help for further" +
          " information and examples. -->\n");
      output.Append("  <api:script method=\"DELETE\">\n");
      output.Append("    <api:set attr=\"method\" value=\"DELETE\"/>\n");
      output.Append("    <api:call op=\"").Append(OperationName).Append("\">\n");
      output.Append("      <api:throw code=\"500\" desc=\"Deletes are not currently supported.\"/>\n");
      output.Append("      <api:push/>\n");
      output.Append("    </api:call>\n");
      output.Append("  </api:script>\n\n");
    }

    /// <summary>
    /// If any step of the renaming throws, the schema is saved at location unchanged.
    /// </summary>
    private void SaveSchema(RequestContext context, string tableName, string location) {
      string path = location;
      try {
        // Note, only correct last filename/table name segment due
        // to risk of table name also being part of the path.
        string baseName = PlatformFilter.GetFileBaseName(location);
        // The last occurrence of the base name is used, so a directory that contains the table
        // name keeps its spelling. For example, C:\Orders\Orders.rsd only canonicalizes the final
        // Orders.
        int index = location.LastIndexOf(baseName);
        string directory = PathHelper.Substring(location, 0, index);
        // The extension is taken from path, which still equals location at this point.
        path = directory + PlatformFilter.ToCanonicalName(baseName, false, true) + PlatformFilter.GetFileExtension(path);
      } catch (System.Exception) {
      }
      SchemaFileWriter.Save(context, output.ToString(), path, 2, false);
      context.SetOutput("result", "Success");
      // The message always names tableName plus .rsd, even when FileName or canonicalization
      // produced a different file name.
      context.AddMessage("Schema: " + tableName + ".rsd", "The schema " + path + " was created.");
    }

    /// <summary>
    /// Null or empty values are returned as they are. Others are XML-escaped twice. AddColumn
    /// measures widths with this same function, so the padding matches what is written.
    /// </summary>
    private string EscapeValue(string value) {
      if (PlatformFilter.IsNullOrEmpty(value))
        return value;
      return PlatformFilter.EscapeXml(PlatformFilter.EscapeXml(value));
    }

    private string EscapeAttribute(string value) {
      if (PlatformFilter.IsNullOrEmpty(value))
        return value;
      value = PlatformFilter.EscapeXml(value);
      // Backslashes are doubled first, so the backslashes added before brackets are not doubled
      // again. For example, a[1] becomes a\[1\].
      value = value.Replace("\\", "\\\\").Replace("[", "\\[").Replace("]", "\\]");
      return value;
    }

    private string FormatAttribute(string key, string value) {
      return FormatAttribute(key, value, key);
    }

    /// <summary>
    /// Returns an attribute padded to the widest value seen for key. For DataTypeName with width 8,
    /// the value string gives xs:type="string" plus 2 spaces, which is 18 characters. An empty
    /// value gives 8+7+3 = 18 spaces, so rows stay aligned.
    /// </summary>
    private string FormatAttribute(string key, string value, string attributeName) {
      // A width of 0 means no column supplied this field, so the attribute and its padding are
      // both left out.
      int width = columnLengths.Lookup(key);
      if (width == 0)
        return "";

      XmlBuilder builder = new XmlBuilder(" ");
      value = EscapeValue(value);
      int length;
      if (!PlatformFilter.IsNullOrEmpty(value)) {
        if (key.Length > 0)
          builder.Append(attributeName).Append("=\"").Append(value).Append("\"");

        length = value.Length;
      }
      else {
        length = 0;
        width += attributeName.Length + 3;
      }

      for (int i = length; i < width; i++) {
        builder.Append(" ");
      }
      return builder.ToString();
    }

    /// <summary>
    /// Splits on UriSeparator and rejoins with commas after normalizing each part, then escapes the
    /// result as an attribute.
    /// </summary>
    private string FormatUris(string uris) {
      string[] parts = PlatformFilter.Split(uris, this.UriSeparator);
      XmlBuilder builder = new XmlBuilder();
      int index = 0;
      while (index < parts.Length) {
        if (index > 0) builder.Append(",");

        // The scheme check is case-insensitive. Web and remote URIs only have their backslashes
        // turned into forward slashes.
        if (parts[index].ToLower().StartsWith("http://") || parts[index].ToLower().StartsWith("https://") || UriHelper.IsRemoteUri(parts[index])) {
          builder.Append(parts[index].Replace("\\", "/"));
        }
        else if (parts[index].StartsWith("file://")) {
          builder.Append("file://").Append(PlatformFilter.NormalizePath(parts[index].Substring(7)));
        }
        else {
          builder.Append(PlatformFilter.NormalizePath(parts[index]));
        }
        index++;
      }
      return EscapeAttribute(builder.ToString());
    }

    /// <summary>
    /// A FileName that is set and does not end in the table name plus .rsd is returned as given.
    /// Otherwise a directory is required, taken from FileLocation, then the provider default, and
    /// failing both an exception is thrown.
    /// </summary>
    private string GetSchemaPath(string tableName) {
      string fileName = Parameters.Get("FileName");
      string location;
      if (PlatformFilter.IsNullOrEmpty(fileName) || PathHelper.EndsWith(fileName, tableName + ".rsd")) {
        if (!PlatformFilter.IsNullOrEmpty(Parameters.Get("FileLocation")))
          location = PlatformFilter.ValueOrDefault(Parameters.Get("FileLocation"), "");
        else if (!PlatformFilter.IsNullOrEmpty(ProviderContext.GetDefaultSchemaLocation()))
          location = PlatformFilter.ValueOrDefault(ProviderContext.GetDefaultSchemaLocation(), "");
        else
          throw new DataException("JSONCreateSchema", "You must set the FileLocation parameter " +
            "for the schema file to be generated.");
        // For example, FileLocation C:\schemas with table Orders and no FileName gives
        // CombinePath(C:\schemas, Orders.rsd).
        if (!PlatformFilter.IsNullOrEmpty(fileName))
          fileName = PlatformFilter.CombinePath(location, fileName);
        else
          fileName = PlatformFilter.CombinePath(location, tableName + ".rsd");
      }
      return fileName;
    }

    public string GetDefaultName() {
      return "";
    }

    private void ValidateParameters(ConnectionParameters parameters, bool ignoreJsonPath) {
      // Validate the connection strings.
      bool noUri = PlatformFilter.IsNullOrEmpty(parameters.Get("uri"));
      bool noJsonPath = (!ignoreJsonPath) && PlatformFilter.IsNullOrEmpty(parameters.Get("jsonpath"));
      bool noFileLocation = PlatformFilter.IsNullOrEmpty(parameters.Get("filelocation"));
      bool noFileName = PlatformFilter.IsNullOrEmpty(parameters.Get("filename"));
      bool allMissing = noUri && noJsonPath;
      bool anyMissing = noUri || noJsonPath;
      if (!anyMissing)
        allMissing = allMissing && (noFileLocation || noFileName);
      // Taken case by case, this throws only when exactly one of URI and JSONPath is missing. When
      // both are present or both are missing, it passes.
      if (!(!anyMissing || allMissing))
        throw new DataException("JSONConnection", "A URI, JSONPath, and either a FileLocation" +
          " or FileName parameter must be specified.");
    }

    /// <summary>
    /// Handles a single column declaration and tracks the lengths of its values.
    /// </summary>
    /// <param name="parameters">The script state.</param>
    public void AddColumn(ConnectionParameters parameters) {
      // Builds one column from the values supplied for it. Columns are written in the order they
      // arrive here.
      ColumnDefinition column = new ColumnDefinition();
      column.ColumnName = parameters.Get("ColumnName");
      column.DataTypeName = parameters.Get("DataTypeName");
      column.IsReadOnly = PlatformFilter.ToBoolean(parameters.Get("IsReadOnly"), false);
      column.IsKey = PlatformFilter.ToBoolean(parameters.Get("IsKey"), false);
      column.XPath = parameters.Get("other:xPath");
      column.ValueFormat = parameters.Get("other:valueFormat");
      column.References = parameters.Get("References");
      column.PushElementName = parameters.Get("other:pushElementName");
      // Also track specific lengths of certain fields.
      string[] fields = LengthTrackedFields;
      int index = 0;
      while (index < fields.Length) {
        string field = fields[index];
        string value = parameters.Get(field);
        string escaped;
        // Null values leave the width alone. An empty value escapes to length 0 and never raises
        // it.
        if (value != null) {
          escaped = EscapeValue(value);
          int length = escaped.Length;
          if (length > columnLengths.Lookup(field))
            columnLengths.Put(field, length);
        }
        index++;
      }
      columns.Add(column);
    }

    private ColumnList<ColumnDefinition> columns = new ColumnList<ColumnDefinition>();
    private ColumnLengthMap<string, int> columnLengths = new ColumnLengthMap<string, int>();
    /// <summary>
    /// Accumulates the whole script across WriteHeader, the layout settings and WriteMethods, and
    /// SaveSchema writes it as one string.
    /// </summary>
    private XmlBuilder output = new XmlBuilder();

    /// <summary>
    /// Written as the op of every method script.
    /// </summary>
    protected internal string OperationName = "jsonproviderGet";
    /// <summary>
    /// Shared by GenerateSchema, which zeroes these keys, and AddColumn, which widens them.
    /// FormatAttribute looks up the same keys.
    /// </summary>
    private static string[] LengthTrackedFields = new string[] {
      "ColumnName", "DataTypeName", "References", "other:xPath", "other:valueFormat",
      "other:pushElementName"
    };
  }

  /// <summary>
  /// Plain record filled by AddColumn. The string fields start empty but take whatever the
  /// parameters return.
  /// </summary>
  internal sealed class ColumnDefinition {
    internal string ColumnName = "";
    internal string DataTypeName = "";
    internal bool IsReadOnly = false;
    internal bool IsKey = false;
    internal string XPath = "";
    internal string ValueFormat = "";
    internal string References = "";
    internal string PushElementName = "";
  }

  internal class SafeSchemaCreator : SchemaWriterBase, ISchemaCommand {
    /// <summary>
    /// Calls Initialize and then Run. An exception from either is caught and dropped, so the caller
    /// gets no sign of failure.
    /// </summary>
    public void ExecuteSafely(RequestContext context) {
      try {
        Initialize(context);
        Run();
      } catch (System.Exception) {
      }
    }

    public string GetFallbackName() {
      return "";
    }
  }
}
