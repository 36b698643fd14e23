/*
 * Uploads a file to Dropbox from either a local path or a supplied content stream. Execute checks
 * the inputs, derives the file name, loads the bytes and posts them to the content upload
 * endpoint, with options serialized into the Dropbox-API-Arg header. The JSON reply is parsed with
 * column mappings taken from the UploadFile procedure's internal names. ProcessResult sets Success
 * from whether the reply carried an id.
 */
using EvdeFen.Sql;

#nullable disable
namespace SharePointConnector
{
  internal class UploadFileAction : ICommand, IAuthOperation
  {
    public void Execute(ConnectionContext context)
    {
        ConnectionContext2 connection = (ConnectionContext2) context.zR("connection");
        if (!AttributeMatcher.DT(context.zH("LocalFilePath")))
            connection.f(LogLevel.F, "UploadFile");
        string path = context.zH("Path");
        string localFilePath = context.zH("LocalFilePath");
        ByteSource2 contentStream = (ByteSource2) context.zR("stream:content");
        string fileName = context.zH("FileName");
        // Path is always required. Besides it, either LocalFilePath or both the content stream and
        // FileName must be given, because && binds tighter than ||.
        if (AttributeMatcher.DT(path) || AttributeMatcher.DT(localFilePath) && (contentStream == null || AttributeMatcher.DT(fileName)))
            throw new ParseException("Execute Request", "Path and LocalFilePath (or Content and FileName), are required inputs to upload a file.");
        // Without FileName, the name is taken from the local file path through ConfigFile.y.
        if (AttributeMatcher.DT(fileName) && !AttributeMatcher.DT(localFilePath))
            fileName = new ConfigFile(localFilePath).y();
        // An empty LocalFilePath means the stream supplies the bytes; otherwise the local file is
        // read.
        byte[] content = AttributeMatcher.DT(localFilePath) ? AttributeMatcher.T(contentStream) : FileSaver.K(context, localFilePath, 2);
        DropboxRequest request = new DropboxRequest(context);
        request.D((PropertyDictionary) null, "https://content.dropboxapi.com/2/files/upload");
        request.dialect.RegisterObserver(this);
        request.transport.T(content);
        request.settings.ml(true);
        request.settings.Kp("application/octet-stream");
        request.settings.K("Dropbox-API-Arg", this.BuildApiArgument(context, path, fileName));
        string response = request.ReadUtf8Text("post");
        this.ParseUploadResponse(context, connection, response);
    }

      private void ParseUploadResponse(ConnectionContext context, ConnectionContext2 connection, string response)
    {
        StoredProcedureInfo procedure = connection.K("", "", "UploadFile");
        PropertyDictionary mappings = new PropertyDictionary();
        // Only parameters carrying other:internalname are mapped. For example, internal name id on
        // column Id maps /json/id to Id.
        for (int index = 0; index < procedure.r(); ++index)
        {
          string internalName = procedure.Qk(index, "other:internalname");
          if (!AttributeMatcher.DT(internalName))
          {
            string columnName = procedure.i(index);
            mappings.J("/json/" + internalName, columnName);
          }
        }
        ErrorHandler handler = new ErrorHandler(context);
        handler.i(mappings);
        handler.ge(false);
        handler.gy(false);
        handler.ga(this);
        handler.D(response, "/json");
    }

      private string BuildApiArgument(ConnectionContext context, string folder, string fileName)
    {
        string mode = AttributeMatcher.gB(context.zH("Mode"), "add");
        bool autoRename = AttributeMatcher.gS(context.zH("AutoRename"), false);
        bool mute = AttributeMatcher.gS(context.zH("Mute"), false);
        bool strictConflict = AttributeMatcher.gS(context.zH("StrictConflict"), false);
        string clientModified = context.zH("ClientModified");
        string contentHash = context.zH("ContentHash");
        string propertyGroups = context.zH("PropertyGroups");
        JsonBodyBuilder builder = new JsonBodyBuilder();
        builder.p(false);
        // A trailing slash is ensured, so Path /docs and name a.txt give /docs/a.txt.
        folder = AttributeMatcher.IL(folder, "/", true) ? folder : folder + "/";
        // The path is JSON-escaped and quoted by hand before being added with writer g.
        string quotedPath = "\"" + JsonEscaper.Escape(folder + fileName) + "\"";
        builder.h("/json/path", quotedPath, JsonValueWriters<JsonConstants>.g);
        builder.h("/json/mode", AttributeMatcher.DA(mode), JsonValueWriters<JsonConstants>.imo);
        // autorename and mute are always written as lower-cased text. strict_conflict and the
        // optional string fields appear only when set.
        builder.h("/json/autorename", AttributeMatcher.Dy(autoRename).ToLower(), JsonValueWriters<JsonConstants>.imp);
        builder.h("/json/mute", AttributeMatcher.Dy(mute).ToLower(), JsonValueWriters<JsonConstants>.imp);
        if (strictConflict)
          builder.h("/json/strict_conflict", "true", JsonValueWriters<JsonConstants>.imp);
        if (!AttributeMatcher.DT(clientModified))
          builder.h("/json/client_modified", clientModified, JsonValueWriters<JsonConstants>.imo);
        if (!AttributeMatcher.DT(contentHash))
          builder.h("/json/content_hash", contentHash, JsonValueWriters<JsonConstants>.imo);
        if (!AttributeMatcher.DT(propertyGroups))
          builder.h("/json/property_groups", propertyGroups, JsonValueWriters<JsonConstants>.g);
        return builder.ToString();
    }

    public string GetDefaultValue() => null;

    public void ProcessResult(ConnectionContext context)
    {
      string id = context.Ru().jlu("id");
      // A reply without an id yields the false form of Success.
      context.cO("Success", AttributeMatcher.Dy(!AttributeMatcher.DT(id)));
      context.RF();
    }

    /// <summary>
    /// Does nothing with the rows it receives.
    /// </summary>
    public void ProcessResponse(ItemList<JsonNodeBuilder> rows)
    {
    }
  }
}
