/*
 * Runs HTTP requests for connector operations and turns response bodies into output rows.
 * RequestExecutor reads request settings from the operation input into a RequestSettings object
 * stored in the context under "OpSettings". It builds a ResponseDialect for the response format
 * and sets up an HttpCall with headers and authorization. During the transfer, response bytes go
 * both to a small error buffer and to a StreamingDecoder; decoded characters go to the dialect,
 * and the end of the incoming transfer calls the dialect's Finish. Each dialect loads its path and
 * name mappings from those same settings while it is constructed, so the settings must be in the
 * context before the dialect is created. The other classes provide OAuth token and redirect
 * commands, paged row output with an inferred schema, affected-row reporting, error creation,
 * per-connection setting storage and query-string assembly.
 */
namespace SharePointConnector {

using System;
using System.IO;



internal partial class RequestExecutor : OperationDispatcher, FileSource, CertificateSource, TextParserBase, IAuthOperation, ResponseChunk, ResultReceiver, IChunkSink {
/// <summary>
/// SetUrl or SetBody rebuilds this from the current settings, with this executor as its event
/// listener. Every execute or read path closes it in a finally block.
/// </summary>
public HttpCall transport;
public HttpRequest settings;
public ResponseDialect dialect;
/// <summary>
/// Holds a failure caught during settings loading, data receipt or dialect finishing. ThrowIfError
/// rethrows it after the transfer, so nothing is thrown from inside a transport callback.
/// </summary>
protected internal Exception lastError;
private StreamingDecoder decoder;
/// <summary>
/// Keeps the first bytes of the response body so ThrowIfError can put them into error details. It
/// is cleared at the start of every transfer.
/// </summary>
protected internal ByteBuilder responseBuffer = new ByteBuilder();
/// <summary>
/// Appending stops once the buffer holds at least this many bytes, but the chunk that crosses the
/// limit is kept whole.
/// </summary>
private int maxBufferSize = 1024;
/// <summary>
/// There is no context here, so InitializeDecoder falls back to utf-8.
/// </summary>
public RequestExecutor() {
InitializeDecoder();
}
/// <summary>
/// Starts with empty settings and a dialect for their default Raw format. RouteRequest later
/// replaces both.
/// </summary>
public RequestExecutor(ConnectionContext requestContext) {
context = requestContext;
settings = new RequestSettings();
dialect = CreateDialect();
InitializeDecoder();
}
/// <summary>
/// Reuses a settings object already in the context under "OpSettings". LoadFrom fills only fields
/// that are still empty, so values set earlier take precedence over the input.
/// </summary>
public override void RouteRequest() {
if (context.GetObject("OpSettings") != null) {
settings = (RequestSettings) context.GetObject("OpSettings");
} else {
settings = new RequestSettings();
}
try {
((RequestSettings)settings).LoadFrom(context.GetInput());
// Must come before CreateDialect below: each dialect's constructor calls LoadSettings, which reads
// its paths and mappings from this context entry.
context.SetObject("OpSettings", settings);
}
 catch (Exception error) {
// Kept rather than thrown, so the request is still set up. The failure surfaces through
// ThrowIfError once the transport call has finished.
lastError = error;
}
dialect = CreateDialect();
((RequestSettings)settings).SetResponseType(dialect.GetResultType());
ApplySettings(((RequestSettings)settings).GetPostData(), settings.GetUrl());
if (((RequestSettings)settings).UseTransformSink() && dialect != null) {
dialect.RegisterObserver(this);
}
// Runs again now that the dialect exists, so a FileOutputDialect is told the configured charset.
InitializeDecoder();
ExecuteWithHandling(((RequestSettings)settings).GetRequestType());
}
/// <summary>
/// The second argument (the URL, when called from RouteRequest) goes to SetRequestBody, which
/// configures the settings. The first (the post data) goes to SetUrl, which builds the transport
/// and sets it as the body. The settings are configured first because SetUrl builds the HttpCall
/// from them.
/// </summary>
public virtual void ApplySettings(string postData, string url) {
SetRequestBody(url);
SetUrl(postData);
}
/// <summary>
/// Runs the transport with the request type, then turns any recorded failure into an exception. The
/// finally block always clears "OpSettings" from the context and closes the transport. The final
/// ThrowIfError also checks the dialect's output sink and result code, which catches failures
/// reported after a transfer that raised nothing.
/// </summary>
public virtual void ExecuteWithHandling(string requestType) {
try {
transport.y(requestType);
}
 catch (ParseException error) {
// A ParseException from the transport is rethrown through ThrowIfError, which keeps
// HttpStatusException and ParseException as their own types.
ThrowIfError(error);
if (lastError is RequestExecutor.AbortException) {
lastError = null;
}
}
 finally {
context.SetObject("OpSettings", null);
transport.Close();
}
ThrowIfError(lastError);
}
/// <summary>
/// Convenience form of ReadText with the charset fixed to utf-8.
/// </summary>
public string ReadUtf8Text(string requestType) {
return this.ReadText(requestType, "utf-8");
}
/// <summary>
/// Reads the whole response as text through HttpClient, bypassing the dialect pipeline. The
/// transport is closed in every case, and a failure recorded by callbacks during the read is thrown
/// before the text is returned.
/// </summary>
public string ReadText(string requestType, string charset) {
string text = null;
try {
text = new HttpClient().ReadText(transport, requestType, charset);
}
 catch (ParseException error) {
ThrowIfError(error);
}
 finally {
transport.Close();
}
ThrowIfError(lastError);
return text;
}
/// <summary>
/// Same flow as ReadText, returning the raw response bytes instead of decoded text.
/// </summary>
public byte[] ReadBytes(string requestType) {
byte[] data = null;
try {
data = new HttpClient().ReadBytes(transport, requestType);
}
 catch (ParseException error) {
ThrowIfError(error);
}
 finally {
transport.Close();
}
ThrowIfError(lastError);
return data;
}
/// <summary>
/// Creates settings if none exist, configures them from the operation input with a logger for this
/// context, and sets the URL and active flag. It then adds the format's content headers and an
/// authorization header. ApplyAuthorization can throw, so a missing credential stops the request
/// before any transport is built.
/// </summary>
public virtual void SetRequestBody(string url) {
if (settings == null) {
settings = new RequestSettings();
}
settings.Configure(context.GetInput(), DataTypeConverter.GetLogger(context));
settings.SetUrl(url);
settings.SetActive(true);
ApplyContentType();
ApplyAuthorization();
}
/// <summary>
/// Replaces the transport with one built from the settings as they are at this point. It registers
/// this executor for the transport's events and sets the given text as the request body.
/// </summary>
public virtual void SetUrl(string postData) {
transport = new HttpCall(settings);
transport.SetListener(this);
transport.SetBody(postData);
}
/// <summary>
/// Byte-array counterpart of SetUrl: a new transport from the current settings, with this executor
/// as listener and the bytes as body.
/// </summary>
public virtual void SetBody(byte[] body) {
transport = new HttpCall(settings);
transport.SetListener(this);
transport.SetBody(body);
}
/// <summary>
/// Called when the incoming transfer ends. A ParseException from Finish is stored rather than
/// thrown, because this runs inside a transport event.
/// </summary>
public virtual void CloseDialect() {
try {
dialect.Finish();
}
 catch (ParseException error) {
lastError = error;
}
}
/// <summary>
/// Picks Accept and Content-Type from the response format. The JSON-style dialects and Raw ask for
/// and send JSON, and the XML formats use XML. Csv sets only Content-Type, and any other format,
/// such as File, adds neither header.
/// </summary>
public virtual void ApplyContentType() {
ResponseFormat format = ((RequestSettings)settings).GetResponseType();
if (format == ResponseFormat.Element || format == ResponseFormat.RecordSet || format == ResponseFormat.Record || format == ResponseFormat.NestedRecord || format == ResponseFormat.Subtree || format == ResponseFormat.Json || format == ResponseFormat.Raw) {
settings.SetAccept("application/json");
settings.SetContentType("application/json");
} else if (format == ResponseFormat.XmlElement || format == ResponseFormat.XmlWriter || format == ResponseFormat.XmlBuffered || format == ResponseFormat.XmlSimple || format == ResponseFormat.XmlStreamed) {
settings.SetAccept("application/xml");
settings.SetContentType("application/xml");
} else if (format == ResponseFormat.Csv) {
settings.SetContentType("text/csv");
}
}
public virtual ResponseDialect CreateDialect() {
ResponseDialect result = ResponseDialect.Create(((RequestSettings)settings).GetResponseType(), context);
if (((RequestSettings)settings).UseTransformSink()) {
result.RegisterObserver(this);
}
return result;
}
/// <summary>
/// Given an error, it rethrows HttpStatusException and ParseException unchanged and wraps anything
/// else in a ParseException with its message. Without an error, it looks for a failure recorded by
/// the dialect's output sink. When the dialect has no output and its result code is 0 or 1, it
/// builds ErrorDetails from the HTTP status and the buffered body, and throws if they produce a
/// message.
/// </summary>
public virtual void ThrowIfError(Exception error) {
if (error != null) {
if (error is HttpStatusException) {
throw (HttpStatusException) error;
} else if (error is ParseException) {
throw (ParseException) error;
}
throw new ParseException("ExecuteRequest", AttributeMatcher.GetMessage(error));
}
if (dialect.output != null) {
Exception outputError = dialect.output.GetError();
if (outputError != null) {
throw new ParseException("ExecuteRequest", AttributeMatcher.GetMessage(outputError));
}
} else if (dialect.resultCode == 0 || dialect.resultCode == 1) {
ErrorDetails details = new ErrorDetails(transport.GetStatusCode(), settings);
// The body is asked for only at status 400 or above: a 404 passes true here, a 200 passes false.
details.SetIncludeBody(transport.GetStatusCode() >= 400);
details.SetBody(responseBuffer.ToArray());
if (!AttributeMatcher.IsNullOrEmpty(context.GetString(""))) {
responseBuffer.Reset();
}
if (!AttributeMatcher.IsNullOrEmpty(details.GetMessage())) {
throw new ParseException("500", details.GetMessage());
}
}
}
/// <summary>
/// A token from "token", or else "authtoken", wins and becomes a Bearer header. Otherwise Basic
/// credentials are sent as Base64 of "user:password" when the authentication setting is "basic" and
/// either value is non-null. For example, user "a" with no password encodes "a:", because C#
/// concatenates null as empty text. If neither applies, an error is thrown unless that setting is
/// "none"; the message depends on whether Basic was requested.
/// </summary>
public virtual void ApplyAuthorization() {
string token = context.GetString("token");
if (AttributeMatcher.IsNullOrEmpty(token)) {
token = context.GetString("authtoken");
}
string user = context.GetString("user");
string password = context.GetString("password");
bool useBasic = AttributeMatcher.EqualsIgnoreCase(context.GetString(""), "basic");
if (!AttributeMatcher.IsNullOrEmpty(token)) {
settings.SetAuthorization("Bearer " + token);
} else if (useBasic && (user != null || password != null)) {
settings.SetAuthorization("Basic " + AttributeMatcher.Base64Encode(user + ":" + password));
} else if (!AttributeMatcher.EqualsIgnoreCase(context.GetString(""), "none")) {
if (useBasic) {
throw ErrorMessages.CreateError("500", "Username and Password must be specified.");
}
throw ErrorMessages.CreateError("500", "You must provide the OAuth access token. Refer to the help documentation to obtain the access token.");
}

}
public int GetMaxBufferSize() {
return maxBufferSize;
}
/// <summary>
/// Builds text from the bytes OnDataReceived kept, so at most about maxBufferSize bytes plus one
/// chunk.
/// </summary>
public string GetBufferedText() {
return responseBuffer.ExtractCompleteText();
}
/// <summary>
/// Replaces the decoder with one for the context's "charset" setting. It falls back to utf-8 when
/// there is no context, the setting is empty, or reading it throws a ParseException. The same name
/// is passed to a FileOutputDialect.
/// </summary>
private void InitializeDecoder() {
string charset = "utf-8";
if (context != null) {
try {
string configured = context.GetString("charset");
if (!AttributeMatcher.IsNullOrEmpty(configured)) {
charset = configured;
}
}
 catch (ParseException) {
}
}
decoder = new StreamingDecoder(charset, (TextParserBase) this);
if (dialect is FileOutputDialect) {
((FileOutputDialect)dialect).SetEncoding(charset);
}
}
public virtual void OnConnected(int statusCode, string description) {
}
public virtual void OnConnectionStatus(string connectionEvent, int statusCode, string description) {
}
public virtual void OnDisconnected(int statusCode, string description) {
}
/// <summary>
/// Only the end of direction 1, the direction whose data OnDataReceived processes, finishes the
/// dialect.
/// </summary>
public virtual void OnEndTransfer(int direction) {
if (direction == 1) {
this.CloseDialect();
}
}
public virtual void OnError(int errorCode, string description) {
}
/// <summary>
/// Passes the Content-Type to the dialect and, when the header names a charset, switches to a
/// decoder for it. For "text/xml; charset=Windows-31J; x=1", skipping 8 characters past "charset"
/// (the word plus its equals sign) leaves "Windows-31J; x=1". Cutting at the semicolon leaves
/// "Windows-31J", which is mapped to "shift_jis" before normalizing.
/// </summary>
public virtual void OnHeaderReceived(string field, string value) {
if (AttributeMatcher.EqualsIgnoreCase(field, "Content-Type")) {
dialect.SetContentType(value);
if (value.ToLower().Contains("charset")) {
string charset = StringHelper.Substring(value, value.ToLower().IndexOf("charset") + 8);
if (charset.Contains(";")) {
charset = StringHelper.Substring(charset, 0, charset.IndexOf(";"));
}
if (AttributeMatcher.EqualsIgnoreCase(charset, "windows-31j")) {
charset = "shift_jis";
}
charset = AttributeMatcher.NormalizeEncodingName(charset);
try {
decoder = new StreamingDecoder(charset, (TextParserBase) this);
if (dialect is FileOutputDialect) {
((FileOutputDialect)dialect).SetEncoding(charset);
}
}
 catch (Exception error) {
try {
((EvdeFen.Sql.IDataConnection)context.GetObject("connection")).GetLogger().LogException(3, "300", error);
}
 catch (ParseException) {
}
InitializeDecoder();
}
}
}
}
public virtual void OnLog(int logLevel, string message, string logType) {
}
public virtual void OnRedirect(string location, bool[] accept) {
}
public virtual void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
}
public virtual void OnCertificateReceived(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
}
public virtual void OnSslStatus(string message) {
}
/// <summary>
/// Clears the error buffer when a transfer starts in either direction, so it holds only the current
/// body.
/// </summary>
public virtual void OnStartTransfer(int direction) {
responseBuffer.Reset();
}
public virtual void OnStatus(string httpVersion, int statusCode, string description) {
}
/// <summary>
/// Handles only direction 1 and does nothing once a failure is recorded. Bytes are buffered while
/// the buffer holds fewer than maxBufferSize bytes. With 1000 bytes held, a 500-byte chunk is still
/// appended, giving 1500, and later chunks are no longer kept. Every chunk is still decoded.
/// </summary>
public virtual void OnDataReceived(int direction, long bytesTransferred, int percentDone, byte[] data) {
if (direction == 1 && lastError == null) {
try {
if (responseBuffer.GetLength() < maxBufferSize) {
responseBuffer.AppendBytes(data);
}
decoder.Write(data, 0, data.Length);
}
 catch (Exception error) {
// Stored instead of thrown because this runs inside a transport callback. Setting it also makes
// later chunks be skipped.
lastError = error;
}
}
}
/// <summary>
/// Receives decoded characters from the decoder, which was constructed with this executor as its
/// target. They are forwarded unchanged to the current dialect.
/// </summary>
public virtual void WriteChars(char[] buffer, int offset, int count) {
dialect.WriteChars(buffer, offset, count);
}
public virtual void jjP(ConnectionContext requestContext) {
ReceiveRow(requestContext.GetOutput());
}
public virtual void OnRowsReceived(ItemList<JsonNodeBuilder> rows) {
}
// HttpCall raises the transfer's events to an IChunkSink under these names.
void IChunkSink.OnIndex(int direction) { OnStartTransfer(direction); }
void IChunkSink.OnChunk(int direction, long bytesTransferred, int percentDone, byte[] text) { OnDataReceived(direction, bytesTransferred, percentDone, text); }
/// <summary>
/// A section start from the transport is handled as the end of a transfer, which finishes the
/// dialect for direction 1.
/// </summary>
void IChunkSink.OnSectionStart(int direction) { OnEndTransfer(direction); }
void IChunkSink.OnNamedIndex(string httpVersion, int statusCode, string description) { OnStatus(httpVersion, statusCode, description); }
void IChunkSink.OnPair(string field, string value) { OnHeaderReceived(field, value); }
void IChunkSink.WriteBytes(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) { OnCertificateReceived(certEncoded, certSubject, certIssuer, status, accept); }
void IChunkSink.WriteBlobIndex(int logLevel, string message, string logType) { OnLog(logLevel, message, logType); }
}


/// <summary>
/// Writes the decoded response text to a file instead of producing rows. The base constructor calls
/// the empty Initialize and WriteRecords overrides, so nothing runs before the file is opened.
/// </summary>
internal class FileOutputDialect : ResponseDialect {
private StreamTextWriter writer;
private FileStream fileStream;
private string encoding = "utf-8";
/// <summary>
/// Append mode adds to an existing file or creates it; otherwise the file is created or truncated.
/// An IOException while opening becomes a ProviderException.
/// </summary>
public FileOutputDialect(ConnectionContext context, string filePath, bool append) : base(context) {
try {
if (append) {
fileStream = new FileStream(filePath, FileMode.Append);
} else {
fileStream = new FileStream(filePath, FileMode.Create);
}
writer = new StreamTextWriter((ByteSource2)(Stream) fileStream, this.encoding);
}
 catch (IOException error) {
throw new ProviderException(error);
}
}
public void SetEncoding(string encoding) {
this.encoding = encoding;
}
public override void SetContentType(string contentType) {
}
public override void Initialize(ConnectionContext context) {
}
public override void RegisterObserver(object observer) {
}
public override void WriteRecords() {
}
public override void WriteChars(char[] buffer, int offset, int count) {
writer.Write(buffer, offset, count);
}
/// <summary>
/// Flushes buffered text before closing the stream. An IOException from either step becomes a
/// ParseException that also carries the original exception.
/// </summary>
public override void Finish() {
try {
writer.Flush();
fileStream.Close();
}
 catch (IOException error) {
throw new ParseException("500", AttributeMatcher.GetMessage(error), error);
}
}
}


/// <summary>
/// A single shared instance, created by the static constructor, is passed to ResourceHelper by
/// every factory method here. The translations map starts empty.
/// </summary>
internal class ErrorMessages : ResourceBase {
private ValueMap<string, string> translations;
public static ErrorMessages Instance;
static ErrorMessages() {
Instance = new ErrorMessages();
}
protected internal ErrorMessages() {
translations = new ValueMap<string, string>();
}
/// <summary>
/// Passes an empty argument array, so the message carries no format arguments.
/// </summary>
public static ParseException CreateError(string code, string message) {
return CreateErrorWithArgs(code, message, new object[0]);
}
public static ParseException CreateErrorWithArgs(string code, string message, object[] args) {
return ResourceHelper.CreateError((ResourceBase) Instance, code, message, args);
}
/// <summary>
/// Always uses code "500", with the given arguments for the message.
/// </summary>
public static ParseException CreateFormattedError(string message, params object[] args) {
return ResourceHelper.CreateError((ResourceBase) Instance, "500", message, args);
}
/// <summary>
/// Looks up a translation only for the default language. An empty or missing translation keeps the
/// original message.
/// </summary>
public string Localize(string language, string message) {
string result = message;
if (language.Equals(ResourceHelper.DefaultLanguage)) {
string translated = translations.Get(message);
if (!AttributeMatcher.IsNullOrEmpty(translated)) {
result = translated;
}
}
return result;
}
}


/// <summary>
/// Accepts every transport event and ignores all of them except incoming data, which is decoded;
/// the decoded characters are forwarded to a stream listener.
/// </summary>
internal class NullResponseSink : FileSource, CertificateSource, TextParserBase {
private IStreamListener listener;
private StreamingDecoder decoder;
private Exception error;
public void OnConnected(int statusCode, string description) {
}
public void OnConnectionStatus(string connectionEvent, int statusCode, string description) {
}
public void OnDisconnected(int statusCode, string description) {
}
public void OnEndTransfer(int direction) {
}
public void OnError(int errorCode, string description) {
}
public void OnHeaderReceived(string field, string value) {
}
public void OnLog(int logLevel, string message, string logType) {
}
public void OnRedirect(string location, bool[] accept) {
}
public void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
}
public void OnCertificateReceived(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
}
public void OnSslStatus(string message) {
}
public void OnStartTransfer(int direction) {
}
public void OnStatus(string httpVersion, int statusCode, string description) {
}
/// <summary>
/// Only direction 1 is decoded, and once an error is stored, later data is ignored.
/// </summary>
public void OnDataReceived(int direction, long bytesTransferred, int percentDone, byte[] data) {
if (direction == 1 && error == null) {
try {
this.decoder.Write(data, 0, data.Length);
}
 catch (Exception caught) {
// Keeps the first failure, either as the ParseException itself or wrapped in a ProviderException.
error = caught is ParseException ? (ParseException) caught : new ProviderException(caught);
}
}
}
public void WriteChars(char[] buffer, int offset, int count) {
listener.Write(buffer, offset, count);
}
}


/// <summary>
/// Static helpers for per-connection settings, schema rows, record copying and SQL queries against
/// the connection.
/// </summary>
internal class ConnectionHelper {
public static bool Enabled = false;
/// <summary>
/// Settings live as SettingsHolder entries in the store taken from the context's "connection"
/// object. A missing name reads as null.
/// </summary>
public static object GetSetting(ConnectionContext context, string name) {
return GetSettingValue(GetSettingsStore(context), name);
}
public static object GetSettingValue(ConfigStore store, string name) {
ConnectionHelper.SettingsHolder holder = (ConnectionHelper.SettingsHolder) store.Get(name);
if (holder != null) {
return holder.Value;
}
return null;
}
public static void SetSetting(ConnectionContext context, string name, object value) {
StoreSettingValue(GetSettingsStore(context), name, value);
}
/// <summary>
/// Reuses the existing holder for a name and puts it back, so the store keeps one holder per name.
/// A null value is stored like any other.
/// </summary>
public static void StoreSettingValue(ConfigStore store, string name, object value) {
ConnectionHelper.SettingsHolder holder = (ConnectionHelper.SettingsHolder) store.Get(name);
if (holder == null) {
holder = new ConnectionHelper.SettingsHolder();
}
holder.Value = value;
store.Put(name, holder);
}
public static ConfigStore GetSettingsStore(ConnectionContext context) {
return ((ConnectionContext2)context.GetObject("connection")).HK();
}
public static void WriteColumnMetadata(ConnectionContext context, EvdeFen.Sql.ColumnInfo column) {
JsonNodeBuilder output = context.GetOutput();
output.Set("@isschema", "true");
if (!AttributeMatcher.IsNullOrEmpty(column.GetCatalogName())) {
output.Set("CatalogName", column.GetCatalogName());
}
if (!AttributeMatcher.IsNullOrEmpty(column.GetSchemaName())) {
output.Set("SchemaName", column.GetSchemaName());
}
output.Set("TableName", column.GetTableName());
output.Set("ColumnName", column.GetColumnName());
output.Set("DataTypeName", column.GetDataTypeName());
output.Set("Description", column.GetDescription());
output.Set("IsKey", column.GetIsKey() ? "true" : "false");
output.Set("IsNullable", column.GetIsNullable() ? "true" : "false");
output.Set("Ordinal", "" + column.GetOrdinal());
context.Push();
}
/// <summary>
/// Clears the target, then copies the completeness flag and, for each name, every value with its
/// index. Three "tag" values therefore keep positions 0, 1 and 2.
/// </summary>
public static void CopyRecord(JsonNodeBuilder source, JsonNodeBuilder target) {
target.Reset(null);
target.SetComplete(source.IsComplete());
foreach (string name in source.GetNames()) {
for (int index = 0; index < source.Count(name); index++) {
target.dS(name, source.Get(name, index), index);
}
}
}
/// <summary>
/// Parses the SQL text, runs it on the connection and returns one record per result row, keyed by
/// column name. Values become text, and null becomes an empty string. The result set is closed even
/// when reading fails, and any failure, including a parse error, is rethrown as a
/// ProviderException.
/// </summary>
public static JsonNodeBuilder[] QueryRecords(string query, ConnectionContext2 connection) {
try {
EvdeFen.Sql.IResultSet resultSet = connection.Fz().ExecuteQuery(new QueryAttachable(connection, new EvdeFen.Sql.SQLQuery(EvdeFen.Sql.SqlParser.Parse(query), 1)), new EvdeFen.Sql.QueryParameterCollection(), 0);
try {
ItemList<JsonNodeBuilder> records = new ItemList<JsonNodeBuilder>();
while (resultSet.Next()) {
JsonNodeBuilder record = JsonObjectFactory.Create();
foreach (EvdeFen.Sql.ColumnInfo column in resultSet.GetMetadata()) {
object value = resultSet.GetValue(column.GetOrdinal());
record.Set(column.GetColumnName(), value == null ? "" : value.ToString());
}
records.Add(record);
}
return records.ToArray();
}
 finally {
resultSet.Close();
}
}
 catch (Exception error) {
throw new ProviderException(error);
}
}
/// <summary>
/// Needs a public parameterless constructor. Without one, GetConstructor returns null, and the
/// resulting exception is wrapped in a ParseException like any other failure.
/// </summary>
public static object CreateInstance(System.Type type) {
try {
return type.GetConstructor(new System.Type[0]).Invoke(new object[0]);
}
 catch (Exception error) {
throw new ParseException("500", AttributeMatcher.GetMessage(error));
}
}
/// <summary>
/// Compares exact runtime types, so an instance of a subclass of the given type does not match.
/// </summary>
public static bool ContainsType(object[] values, System.Type type) {
for (int index = 0; index < values.Length; index++) {
if (values[index].GetType().Equals(type)) {
return true;
}
}
return false;
}

/// <summary>
/// Mutable box, so a setting can change its value while the store keeps the same entry. Reset
/// clears the value.
/// </summary>
public sealed class SettingsHolder : IStorage {
public object Value;
public SettingsHolder() {
}
public void Reset() {
this.Value = null;
}
}
}


/// <summary>
/// Runs an OAuth authorization-code exchange and outputs the resulting tokens as one row.
/// Subclasses can adjust the flow through ConfigureFlow and HandleFlowError.
/// </summary>
internal class OAuthAuthCodeFlow : ICommand {
protected internal string authMode;
protected internal CodeChallengeSource oauthContext;
/// <summary>
/// Builds the OAuth state from the context, copies a non-empty "scope", and lets ConfigureFlow
/// adjust it before authorizing. The mode argument is 0 when "AuthMode" equals "WEB" (ignoring
/// case) and 1 otherwise. The base HandleFlowError throws on every path, so unless an override
/// returns normally, WriteTokens runs only after a successful authorization.
/// </summary>
public void Execute(ConnectionContext context) {
oauthContext = CodeChallengeSource.Create(context);
if (!AttributeMatcher.IsNullOrEmpty(context.GetString("scope"))) {
oauthContext.GetParameters().Set("scope", context.GetString("scope"));
}
authMode = context.GetString("AuthMode");
ConfigureFlow(context, oauthContext);
try {
if (!AttributeMatcher.IsNullOrEmpty(authMode) && AttributeMatcher.EqualsIgnoreCase(authMode, "WEB")) {
OAuthFlowHelper.Authorize(oauthContext, context, true, 0);
} else {
OAuthFlowHelper.Authorize(oauthContext, context, true, 1);
}
}
 catch (ParseException error) {
HandleFlowError(error);
}
WriteTokens(context, oauthContext);
}
public virtual void ConfigureFlow(ConnectionContext context, CodeChallengeSource tokens) {
}
/// <summary>
/// Writes the access token, refresh token and expiry (as text) into a single pushed row.
/// </summary>
public virtual void WriteTokens(ConnectionContext context, CodeChallengeSource tokens) {
context.SetOutputValue("OAuthAccessToken", tokens.GetAccessToken());
context.SetOutputValue("OAuthRefreshToken", tokens.GetRefreshToken());
context.SetOutputValue("ExpiresIn", "" + tokens.GetExpiresIn());
context.Push();
}
/// <summary>
/// An error in the provider response with no authorization code becomes the thrown message. The
/// error value and, if present, the description both pass through AttributeMatcher.Dl and are
/// joined by " : ". With the description parameter name at its default "error", both come from the
/// same response key. Otherwise a timeout message is replaced by a longer explanation, and any
/// other error is rethrown unchanged.
/// </summary>
public virtual void HandleFlowError(ParseException error) {
string descriptionParameter = AttributeMatcher.Coalesce(oauthContext.GetContext().GetString("errorDescriptionParameterName"), "error");
string errorCode = (string) oauthContext.GetResponse().Get("error");
if (!AttributeMatcher.IsNullOrEmpty(errorCode) && AttributeMatcher.IsNullOrEmpty(oauthContext.GetAuthCode())) {
string message = AttributeMatcher.Dl(errorCode);
string description = (string) oauthContext.GetResponse().Get(descriptionParameter);
if (!AttributeMatcher.IsNullOrEmpty(description)) {
message = message + " : " + AttributeMatcher.Dl(description);
}
throw ErrorMessages.CreateError("500", message);
}
if (error.GetMessageText().Equals("Timeout. Please try again.")) {
throw ErrorMessages.CreateError("500", "Request timed out. Either there is a server issue, or you've entered wrong credentials or wrong callback url.");
}
throw error;
}
public string GetOutputText() {
return "";
}
}


/// <summary>
/// Produces only the authorization URL for a browser redirect, written as a "url" output row. No
/// token exchange happens here.
/// </summary>
internal class OAuthRedirectFlow : ICommand {
public string GetOutputText() {
return "";
}
/// <summary>
/// Same preparation as the authorization-code flow: a non-empty "scope" is copied, then
/// ConfigureFlow runs before the URL is built.
/// </summary>
public void Execute(ConnectionContext context) {
CodeChallengeSource tokens = CodeChallengeSource.Create(context);
if (!AttributeMatcher.IsNullOrEmpty(context.GetString("scope"))) {
tokens.GetParameters().Set("scope", context.GetString("scope"));
}
this.ConfigureFlow(context, tokens);
try {
string url = OAuthFlowHelper.GetAuthorizationUrl(tokens, context, true);
WriteRedirectUrl(context, url);
}
 catch (ParseException error) {
HandleFlowError(error);
}
}
public virtual void ConfigureFlow(ConnectionContext context, CodeChallengeSource tokens) {
}
public virtual void HandleFlowError(ParseException error) {
throw error;
}
public virtual void WriteRedirectUrl(ConnectionContext context, string url) {
context.SetOutputValue("url", url);
context.Push();
}
}


/// <summary>
/// Dialect that hands decoded text to an ErrorHandler writer configured from the request's paths
/// and mappings.
/// </summary>
internal class ElementDialect : ResponseDialect {
public ErrorHandler elementWriter;
public ElementDialect() {
}
public ElementDialect(ConnectionContext context) : base(context) {
}
public ElementDialect(ConnectionContext context, bool writeRecords) : base(context, writeRecords) {
}
/// <summary>
/// The writer already exists because Initialize ran during construction. Its listener is set to the
/// output sink created here.
/// </summary>
public override void CreateOutput() {
base.CreateOutput();
elementWriter.SetListener((global::IStreamListener) this.output);
}
public override void SetContentType(string contentType) {
elementWriter.p(contentType);
}
/// <summary>
/// Runs from the base constructor, before this class's constructor body, so the writer is created
/// here when null. A single sub-repeat path is passed on its own; otherwise the whole list is
/// passed.
/// </summary>
public override void Initialize(ConnectionContext context) {
if (elementWriter == null) {
elementWriter = new ErrorHandler(context);
}
elementWriter.K(true);
elementWriter.G(false);
LoadSettings(context);
if (this.subRepeatPaths.Size() == 1) {
elementWriter.D(this.subRepeatPaths.Get(0));
} else {
elementWriter.T(this.subRepeatPaths);
}
elementWriter.L(aggregateMap);
elementWriter.a(delimitedMap);
}
/// <summary>
/// Only observers implementing IAuthOperation are registered, cast to ResponseChunk.
/// </summary>
public override void RegisterObserver(object observer) {
if (observer != null && observer is IAuthOperation) {
elementWriter.v((ResponseChunk) observer);
}
}
public override void WriteRecords() {
if (this.repeatPaths.Size() == 1) {
elementWriter.D(this.elementMap, this.repeatPaths.Get(0), true);
} else {
elementWriter.y(this.elementMap, this.repeatPaths, true);
}
}
public override void WriteChars(char[] buffer, int offset, int count) {
elementWriter.o(new string(buffer, offset, count));
}
/// <summary>
/// Captures the writer's result code before finishing it. When there is no output sink,
/// RequestExecutor.ThrowIfError treats values 0 and 1 as a reason to build error details.
/// </summary>
public override void Finish() {
resultCode = elementWriter.K();
if (elementWriter != null) {
elementWriter.D();
}
}
}


/// <summary>
/// Dialect that streams decoded JSON into an indexed JSON writer, using repeat paths and an element
/// map.
/// </summary>
internal class RecordDialect : ResponseDialect {
public JsonStreamIndexed recordWriter;
public RecordDialect() {
}
public RecordDialect(ConnectionContext context) : base(context) {
}
public override void CreateOutput() {
base.CreateOutput();
this.recordWriter.SetListener((global::IStreamListener) this.output);
}
public override void SetContentType(string contentType) {
((JsonStreamBase) this.recordWriter).SetContentType(contentType);
}
/// <summary>
/// Loads mappings first and creates the writer only if none is set. It then adds the sub-repeat
/// paths to the repeat paths, so the writer gets one combined list.
/// </summary>
public override void Initialize(ConnectionContext context) {
LoadSettings(context);
if (this.recordWriter == null) {
this.recordWriter = new JsonStreamIndexed(context);
}
this.repeatPaths.AddAll(this.subRepeatPaths);
}
public override void RegisterObserver(object observer) {
if (observer != null && observer is IAuthOperation) {
this.recordWriter.SetResultHandler((ResultReceiver) observer);
}
}
/// <summary>
/// Adds every aggregate mapping to the element map under its path before the element map is handed
/// to the writer.
/// </summary>
public override void WriteRecords() {
this.recordWriter.SetPaths(this.repeatPaths);
if (aggregateMap.Size() > 0) {
IDataValueProvider keys = aggregateMap.GetKeys();
while (keys.HasValue()) {
string path = (string) keys.GetValue();
string name = (string) aggregateMap.Get(path);
this.elementMap.Put(path, name);
}
}
this.recordWriter.SetElementMap(this.elementMap);
}
public override void WriteChars(char[] buffer, int offset, int count) {
this.recordWriter.ParseChars(buffer, offset, count);
}
public override void Finish() {
if (this.recordWriter != null) {
this.recordWriter.FinishInput();
}
}
public override string GetOutputText() {
return ((JsonStream) this.recordWriter).GetResult();
}
}


/// <summary>
/// JSON dialect whose writer kind depends on whether aggregate mappings exist. Subclasses replace
/// the writer before initialization.
/// </summary>
internal class RecordSetDialect : ResponseDialect {
public JsonStream recordWriter;
public RecordSetDialect() {
}
public RecordSetDialect(ConnectionContext context) : base(context) {
}
public override void CreateOutput() {
base.CreateOutput();
recordWriter.SetListener((global::IStreamListener) this.output);
}
public override void SetContentType(string contentType) {
((JsonStreamBase) recordWriter).SetContentType(contentType);
}
/// <summary>
/// With no aggregate mappings a plain JsonStream is used; with any, the indexed variant gets them
/// as its element map. A subclass can set recordWriter before calling this to keep its own writer,
/// because one is created only when the field is null.
/// </summary>
public override void Initialize(ConnectionContext context) {
LoadSettings(context);
if (recordWriter == null) {
recordWriter = aggregateMap.Size() == 0 ? new JsonStream(context) : new JsonStreamIndexed(context);
}
this.repeatPaths.AddAll(this.subRepeatPaths);
if (aggregateMap.Size() > 0) {
recordWriter.SetElementMap(aggregateMap);
}
}
public override void RegisterObserver(object observer) {
if (observer != null && observer is IAuthOperation) {
recordWriter.SetResultHandler((ResultReceiver) observer);
}
}
/// <summary>
/// Runs after Initialize, from the base constructor. The writer gets repeat paths that already
/// include the sub-repeat paths, and the element map is set after any aggregate map set during
/// Initialize.
/// </summary>
public override void WriteRecords() {
recordWriter.SetPaths(this.repeatPaths);
recordWriter.SetElementMap(this.elementMap);
}
public override void WriteChars(char[] buffer, int offset, int count) {
recordWriter.ParseChars(buffer, offset, count);
}
public override void Finish() {
if (recordWriter != null) {
recordWriter.FinishInput();
}
}
public override string GetOutputText() {
return recordWriter.GetResult();
}
}


/// <summary>
/// Record-set dialect with a flattening JSON writer. It passes only repeat paths to the writer, not
/// the element map.
/// </summary>
internal class NestedRecordDialect : RecordSetDialect {
public NestedRecordDialect(ConnectionContext context) : base(context) {
}
/// <summary>
/// Assigning the writer before base.Initialize makes the base skip its own choice of writer.
/// </summary>
public override void Initialize(ConnectionContext context) {
recordWriter = new JsonStreamFlatten(context);
base.Initialize(context);
}
public override void WriteRecords() {
recordWriter.SetPaths(this.repeatPaths);
}
}


/// <summary>
/// Record-set dialect with a JsonFieldNamer writer. Like NestedRecordDialect, it gives the writer
/// only repeat paths.
/// </summary>
internal class SubtreeDialect : RecordSetDialect {
public SubtreeDialect(ConnectionContext context) : base(context) {
}
/// <summary>
/// Assigning the writer before base.Initialize makes the base skip its own choice of writer.
/// </summary>
public override void Initialize(ConnectionContext context) {
recordWriter = new JsonFieldNamer(context);
base.Initialize(context);
}
public override void WriteRecords() {
recordWriter.SetPaths(this.repeatPaths);
}
}


/// <summary>
/// Holds request parameters parsed from the operation input, plus the response format, which starts
/// as Raw.
/// </summary>
internal class RequestSettings : HttpRequest {
private bool useTransformSink;
private string requestType;
private string baseUrl;
private string postData;
private PropertyDictionary elementMap;
private PropertyDictionary aggregateMap;
private PropertyDictionary delimitedMap;
private ItemList<string> subRepeatPaths;
private ItemList<string> repeatPaths;
protected internal ResponseFormat responseType;
public RequestSettings() {
requestType = "";
baseUrl = "";
postData = "";
elementMap = new PropertyDictionary();
aggregateMap = new PropertyDictionary();
delimitedMap = new PropertyDictionary();
subRepeatPaths = new ItemList<string>();
repeatPaths = new ItemList<string>();
responseType = ResponseFormat.Raw;
}
public string GetRequestType() {
return requestType;
}
public PropertyDictionary GetElementMap() {
return elementMap;
}
public PropertyDictionary GetAggregateMap() {
return aggregateMap;
}
public PropertyDictionary GetDelimitedMap() {
return delimitedMap;
}
public ItemList<string> GetSubRepeatPaths() {
return this.subRepeatPaths;
}
public ItemList<string> GetRepeatPaths() {
return repeatPaths;
}
public string GetPostData() {
return postData;
}
public bool UseTransformSink() {
return useTransformSink;
}
public ResponseFormat GetResponseType() {
return responseType;
}
public void SetResponseType(ResponseFormat format) {
responseType = format;
}
/// <summary>
/// Each value is filled only while it is still empty, so the first source to provide it wins. A
/// second call with the same input leaves lists and maps unchanged. Pairs are matched by index:
/// with two "elementname" values, "elementpath" 0 and 1 become their keys. The aggregate and
/// delimited loops count paths instead of names.
/// </summary>
public void LoadFrom(JsonNodeBuilder source) {
if (AttributeMatcher.IsNullOrEmpty(requestType) && !AttributeMatcher.IsNullOrEmpty(source.Get("requesttype"))) {
requestType = source.Get("requesttype");
}
if (AttributeMatcher.IsNullOrEmpty(postData) && !AttributeMatcher.IsNullOrEmpty(source.Get("postdata"))) {
postData = source.Get("postdata");
}
if (AttributeMatcher.IsNullOrEmpty(baseUrl) && !AttributeMatcher.IsNullOrEmpty(source.Get("baseurl"))) {
baseUrl = source.Get("baseurl");
}
if (AttributeMatcher.IsNullOrEmpty(url) && !AttributeMatcher.IsNullOrEmpty(source.Get("url"))) {
url = source.Get("url");
}
// Once true, the flag is not changed by later calls.
if (!useTransformSink && !AttributeMatcher.IsNullOrEmpty(source.Get("usetransformsink"))) {
useTransformSink = AttributeMatcher.ParseBool(source.Get("usetransformsink"), false);
}
if (repeatPaths.Size() == 0) {
for (int index = 0; index < source.Count("repeatelementxpath"); index++) {
repeatPaths.Add(source.Get("repeatelementxpath", index));
}
}
if (this.subRepeatPaths.Size() == 0) {
for (int index = 0; index < source.Count("subrepeatelement"); index++) {
this.subRepeatPaths.Add(source.Get("subrepeatelement", index));
}
}
if (elementMap.Size() == 0) {
for (int index = 0; index < source.Count("elementname"); index++) {
elementMap.Put(source.Get("elementpath", index), source.Get("elementname", index));
}
}
if (aggregateMap.Size() == 0) {
for (int index = 0; index < source.Count("aggregatepath"); index++) {
aggregateMap.Put(source.Get("aggregatepath", index), source.Get("aggregatename", index));
}
}
if (delimitedMap.Size() == 0) {
for (int index = 0; index < source.Count("delimitedpath"); index++) {
delimitedMap.Put(source.Get("delimitedpath", index), source.Get("delimitedname", index));
}
}
}
}


internal partial class RawResponseDialect : ResponseDialect {
/// <summary>
/// Decides whether Finish outputs the text as is or Base64-encoded.
/// </summary>
private readonly RawResponseDialect.ResponseEncoding encoding;
private readonly string responseAttribute;
protected internal ByteBuilder responseBuffer;
private bool writeResponse;
/// <summary>
/// Reads the Base64 option and the output attribute name, which defaults to "response". The base
/// constructor runs first, but this class's Initialize and WriteRecords are empty, so nothing reads
/// these fields before they are set.
/// </summary>
public RawResponseDialect(ConnectionContext context) : base(context) {
encoding = this.ParseEncoding(context.GetString("RawResponseDialect_Encoding_Option"));
this.responseAttribute = AttributeMatcher.IsNullOrEmpty(context.GetString("RawResponseDialect_Response_Attr_Option")) ? DefaultAttribute : context.GetString("RawResponseDialect_Response_Attr_Option");
responseBuffer = new ByteBuilder();
writeResponse = true;
}
public void SetWriteResponse(bool writeResponse) {
this.writeResponse = writeResponse;
}
public override void SetContentType(string contentType) {
}
public override void Initialize(ConnectionContext context) {
}
public override void RegisterObserver(object observer) {
}
public override void WriteRecords() {
}
public override void WriteChars(char[] buffer, int offset, int count) {
responseBuffer.AppendString(new string(buffer, offset, count));
}
/// <summary>
/// Pushes a single complete row holding the whole decoded response, unless SetWriteResponse(false)
/// was called.
/// </summary>
public override void Finish() {
if (this.writeResponse) {
this.requestContext.GetOutput().SetComplete(true);
this.requestContext.SetOutputValue(this.responseAttribute, GetResponseText());
this.requestContext.Push();
}
}
/// <summary>
/// Base64 is applied to the text extracted from the buffer, not to the bytes received from the
/// network.
/// </summary>
private string GetResponseText() {
if (encoding != RawResponseDialect.ResponseEncoding.Base64) {
return responseBuffer.ExtractCompleteText();
}
return AttributeMatcher.Base64Encode(responseBuffer.ExtractCompleteText());
}
/// <summary>
/// Any value other than "Base64" (ignoring case), including an empty one, means plain text.
/// </summary>
private RawResponseDialect.ResponseEncoding ParseEncoding(string value) {
if (AttributeMatcher.EqualsIgnoreCase(value, "Base64")) {
return RawResponseDialect.ResponseEncoding.Base64;
}
return RawResponseDialect.ResponseEncoding.Plain;
}
public static string DefaultAttribute = "response";
}


/// <summary>
/// Runs another command with this collector as its row receiver. It then reports how many rows that
/// command produced, followed by the rows themselves.
/// </summary>
internal class AffectedRowsCollector : ICommand , IConnectionCommand {
private readonly bool countEmptyAsOne;
private ICommand command;
private ItemList<JsonNodeBuilder> rows;
/// <summary>
/// The invoked command gets a new record filled from the input, plus "FromRecordsAffected" set to
/// "true". With countEmptyAsOne set, zero collected rows are reported as 1.
/// </summary>
public void Execute(ConnectionContext context) {
JsonNodeBuilder input = JsonObjectFactory.Create();
AttributeMatcher.CopyAttributes(context.GetInput(), input, false);
input.Set("FromRecordsAffected", "true");
context.Invoke(this.command, input, (IConnectionCommand) this);
if (countEmptyAsOne && this.rows.Size() == 0) {
WriteAffectedCount(context, 1);
} else {
WriteAffectedCount(context, this.rows.Size());
}
WriteRows(context, this.rows);
}
public static void WriteRows(ConnectionContext context, ItemList<JsonNodeBuilder> records) {
using (ItemEnumerator<JsonNodeBuilder> enumerator = records.GetItemEnumerator()) {
while (enumerator.MoveNext()) {
ConnectionHelper.CopyRecord(enumerator.Current, context.GetOutput());
context.Push();
}
}
}
public static void WriteAffectedCount(ConnectionContext context, int count) {
context.GetOutput().Set("@affectedrows", "" + count);
context.Push();
}
public string GetOutputText() {
return null;
}
public void ReceiveRow(JsonNodeBuilder record) {
this.rows.Add(record);
}
}


/// <summary>
/// Exchanges a refresh token for new tokens, using grant type "refresh" and mode 0. WriteTokens
/// sits inside the try, so a ParseException while writing also goes through HandleFlowError.
/// </summary>
internal class OAuthRefreshFlow : ICommand {
protected internal CodeChallengeSource oauthContext;
public string GetOutputText() {
return null;
}
public void Execute(ConnectionContext context) {
oauthContext = CodeChallengeSource.Create(context);
oauthContext.SetGrantType("refresh");
this.ConfigureFlow(context, oauthContext);
try {
OAuthFlowHelper.Authorize(oauthContext, context, true, 0);
WriteTokens(context, oauthContext);
}
 catch (ParseException error) {
this.HandleFlowError(error);
}
}
public virtual void ConfigureFlow(ConnectionContext context, CodeChallengeSource tokens) {
}
public virtual void HandleFlowError(ParseException error) {
throw error;
}
public virtual void WriteTokens(ConnectionContext context, CodeChallengeSource tokens) {
context.SetOutputValue("OAuthAccessToken", tokens.GetAccessToken());
context.SetOutputValue("OAuthRefreshToken", tokens.GetRefreshToken());
context.SetOutputValue("ExpiresIn", "" + tokens.GetExpiresIn());
context.Push();
}
}


/// <summary>
/// Base class for the parsers that turn decoded response characters into output. It holds the path
/// and name mappings every subclass draws on.
/// </summary>
internal abstract class ResponseDialect {
public ConnectionContext requestContext;
public OutputSink output;
/// <summary>
/// Set by dialects such as ElementDialect in Finish. RequestExecutor.ThrowIfError checks it when
/// output is null.
/// </summary>
protected internal int resultCode;
public PropertyDictionary aggregateMap = new PropertyDictionary();
public PropertyDictionary elementMap = new PropertyDictionary();
public PropertyDictionary delimitedMap = new PropertyDictionary();
public ItemList<string> repeatPaths = new ItemList<string>();
public ItemList<string> subRepeatPaths = new ItemList<string>();
public abstract void SetContentType(string contentType);
public abstract void Initialize(ConnectionContext context);
public abstract void RegisterObserver(object observer);
public abstract void WriteRecords();
public abstract void WriteChars(char[] buffer, int offset, int count);
public abstract void Finish();
public ResponseDialect() {
}
public ResponseDialect(ConnectionContext context) : this(context, true) {
}
/// <summary>
/// Calls the abstract Initialize and, if asked, WriteRecords before any subclass constructor body
/// runs. Overrides can rely only on fields that have initializers, and must create their own
/// helpers when those are null.
/// </summary>
public ResponseDialect(ConnectionContext context, bool writeRecords) {
this.requestContext = context;
Initialize(context);
if (writeRecords) {
WriteRecords();
}
}
public virtual void CreateOutput() {
this.output = new OutputSink(this.requestContext);
}
/// <summary>
/// Order matters: SubtreeDialect derives from RecordSetDialect and is tested first.
/// NestedRecordDialect matches the RecordSetDialect test and reports RecordSet.
/// </summary>
public ResponseFormat GetResultType() {
if (this is ElementDialect) {
return ResponseFormat.Element;
} else if (this is SubtreeDialect) {
return ResponseFormat.Subtree;
} else if (this is RecordSetDialect) {
return ResponseFormat.RecordSet;
} else if (this is RecordDialect) {
return ResponseFormat.Record;
} else if (this is ElementWriter) {
return ResponseFormat.XmlElement;
} else if (this is WriterAdapter) {
return ResponseFormat.XmlWriter;
} else if (this is BufferedWriter) {
return ResponseFormat.XmlBuffered;
} else if (this is SimpleWriterAdapter) {
return ResponseFormat.XmlSimple;
} else if (this is StreamedWriterAdapter) {
return ResponseFormat.XmlStreamed;
} else if (this is FileOutputDialect) {
return ResponseFormat.File;
} else if (this is CsvReader) {
return ResponseFormat.Csv;
}
return ResponseFormat.Raw;
}
/// <summary>
/// Prefers the settings object under "OpSettings" and adds its mappings to this dialect's
/// collections. Without it, LoadFromRequest reads them from repeated request values.
/// </summary>
public void LoadSettings(ConnectionContext context) {
RequestSettings opSettings = (RequestSettings) context.GetObject("OpSettings");
if (opSettings == null) {
LoadFromRequest(context);
return;
}
aggregateMap.PutAll(opSettings.GetAggregateMap());
this.elementMap.PutAll(opSettings.GetElementMap());
this.repeatPaths.AddAll(opSettings.GetRepeatPaths());
this.subRepeatPaths.AddAll(opSettings.GetSubRepeatPaths());
delimitedMap.PutAll(opSettings.GetDelimitedMap());
}
/// <summary>
/// Formats without a case here, such as Raw, Json, XmlWriter, XmlSimple and XmlStreamed, get a
/// RawResponseDialect. File output takes its path from "filepath" and passes true as the fallback
/// for "append".
/// </summary>
public static ResponseDialect Create(ResponseFormat format, ConnectionContext context) {
if (format == ResponseFormat.Element) {
return new ElementDialect(context);
} else if (format == ResponseFormat.RecordSet) {
return new RecordSetDialect(context);
} else if (format == ResponseFormat.Record) {
return new RecordDialect(context);
} else if (format == ResponseFormat.Subtree) {
return new SubtreeDialect(context);
} else if (format == ResponseFormat.NestedRecord) {
return new NestedRecordDialect(context);
} else if (format == ResponseFormat.XmlElement) {
return new ElementWriter(context);
} else if (format == ResponseFormat.XmlBuffered) {
return new BufferedWriter(context);
} else if (format == ResponseFormat.File) {
return new FileOutputDialect(context, context.GetString("filepath"), AttributeMatcher.ParseBool(context.GetString("append"), true));
} else if (format == ResponseFormat.Csv) {
return new CsvReader(context, null);
}
return new RawResponseDialect(context);
}
/// <summary>
/// Pairs are matched by index and counted on the name key: with two "aggregatename" values,
/// "aggregatepath" 0 and 1 are their keys.
/// </summary>
public void LoadFromRequest(ConnectionContext context) {
for (int index = 0; index < context.GetCount("aggregatename"); index++) {
aggregateMap.Put(context.cd("aggregatepath", index), context.cd("aggregatename", index));
}
for (int index = 0; index < context.GetCount("elementname"); index++) {
this.elementMap.Put(context.cd("elementpath", index), context.cd("elementname", index));
}
for (int index = 0; index < context.GetCount("repeatelementxpath"); index++) {
this.repeatPaths.Add(context.cd("repeatelementxpath", index));
}
for (int index = 0; index < context.GetCount("subrepeatelement"); index++) {
this.subRepeatPaths.Add(context.cd("subrepeatelement", index));
}
for (int index = 0; index < context.GetCount("delimitedname"); index++) {
delimitedMap.Put(context.cd("delimitedpath", index), context.cd("delimitedname", index));
}
}
public virtual string GetOutputText() {
return null;
}
}


/// <summary>
/// Buffers up to one page of rows to infer column types, writes the schema rows once, then passes
/// every later row straight through.
/// </summary>
internal abstract class PagedQuery : ICommand , IConnectionCommand {
private ItemList<JsonNodeBuilder> pendingRows;
private int pageSize;
private int rowCount;
private ConnectionContext context;
private bool schemaWritten;
private string tableName;
public abstract ICommand CreateDialect();
/// <summary>
/// The table name comes from the parsed query when one is in the context, otherwise from
/// "TableName". Page size comes from the connection's "PageSize" setting, with 100 as fallback. A
/// non-empty "rows@next" marks a continuation: rowCount starts past the page size, so each row goes
/// out immediately through FlushAll.
/// </summary>
public void Execute(ConnectionContext context) {
EvdeFen.Sql.SqlParser parser = (EvdeFen.Sql.SqlParser) context.GetObject("query");
ConnectionContext2 connection = (ConnectionContext2) context.GetObject("connection");
tableName = parser == null ? context.GetString("TableName") : parser.GetStatement().GetTableName();
schemaWritten = false;
this.context = context;
pendingRows = new ItemList<JsonNodeBuilder>();
pageSize = connection.GetIntSetting("PageSize", 100);
if (!AttributeMatcher.IsNullOrEmpty(context.GetString("rows@next"))) {
rowCount = pageSize + 1;
context.Invoke(CreateDialect(), context.GetInput(), (IConnectionCommand) this);
return;
}
context.Invoke(CreateDialect(), context.GetInput(), (IConnectionCommand) this);
FlushAll();
}
public string GetOutputText() {
return null;
}
/// <summary>
/// With pageSize 100, the first 100 rows are buffered. The 101st sees rowCount 100: it triggers the
/// schema from the buffered rows and writes them, then is written itself, as is every later row.
/// With fewer rows, the FlushAll in Execute writes them.
/// </summary>
public void ReceiveRow(JsonNodeBuilder record) {
if (rowCount >= pageSize) {
FlushAll();
WriteRow(record);
} else {
pendingRows.Add(record);
}
rowCount++;
}
/// <summary>
/// Detects a type for each name across all buffered rows, then writes one metadata row per name
/// except "rows@next". Ordinals count from 0 over the names actually written. With nothing
/// buffered, no metadata rows are written, but the schema is still marked done.
/// </summary>
private void WriteSchema() {
if (!schemaWritten) {
ColumnTypeRegistry registry = new ColumnTypeRegistry();
int ordinal;
using (ItemEnumerator<JsonNodeBuilder> rows = pendingRows.GetItemEnumerator()) {
while (rows.MoveNext()) {
JsonNodeBuilder row = rows.Current;
foreach (string name in row.GetNames()) {
registry.DetectType(name, row.Get(name));
}
}
}
ordinal = 0;
using (ItemEnumerator<string> names = registry.GetNames().GetItemEnumerator()) {
while (names.MoveNext()) {
string name = names.Current;
if (!AttributeMatcher.EqualsIgnoreCase(name, "rows@next")) {
ConnectionHelper.WriteColumnMetadata(this.context, new EvdeFen.Sql.ColumnInfo(ordinal++, tableName, tableName, name, name, TicksOffset.GetDataType(registry.GetTypeName(name)), registry.GetSize(name)));
}
}
}
}
schemaWritten = true;
}
private void FlushAll() {
this.WriteSchema();
this.FlushRows();
}
/// <summary>
/// Writes buffered rows in arrival order, then empties the buffer.
/// </summary>
private void FlushRows() {
using (ItemEnumerator<JsonNodeBuilder> rows = pendingRows.GetItemEnumerator()) {
while (rows.MoveNext()) {
JsonNodeBuilder row = rows.Current;
WriteRow(row);
}
}
pendingRows.Clear();
}
/// <summary>
/// Each row is marked complete before Push.
/// </summary>
private void WriteRow(JsonNodeBuilder record) {
ConnectionHelper.CopyRecord(record, this.context.GetOutput());
this.context.GetOutput().SetComplete(true);
this.context.Push();
}
protected PagedQuery() {
}
}


/// <summary>
/// Has only a parameterless constructor and no state.
/// </summary>
internal class PlaceholderDialect {
public PlaceholderDialect() {
}
}


/// <summary>
/// Builds a URL from a base and named parameters, each holding one or more values.
/// </summary>
internal class QueryStringBuilder {
private readonly string baseUrl;
private bool encodeValues;
private bool joinValues;
private ValueMap<string, ItemList<string>> parameters;
/// <summary>
/// Prefixes "&amp;" before every pair except the first, and encodes the value when encodeValues is
/// set.
/// </summary>
private void AppendParameter(TextBuffer buffer, string name, string value, bool first) {
if (!first) {
buffer.Append("&");
}
buffer.Append(name);
buffer.Append("=");
buffer.Append(encodeValues ? AttributeMatcher.Encode(value) : value);
}
/// <summary>
/// Returns the base unchanged when there are no parameters. With base "items" and a parameter "id"
/// holding "1" and "2", the result is "items?id=1&amp;id=2". When joinValues is set, the whole list
/// instead goes through AttributeMatcher.DD with a comma separator and is appended as a single
/// value.
/// </summary>
public override string ToString() {
if (parameters.Size() == 0) {
return baseUrl;
}
TextBuffer buffer = new TextBuffer(baseUrl);
IDataValueProvider keys = parameters.GetKeys();
bool first = !baseUrl.Contains("?");
buffer.Append(first ? "?" : "&");
while (keys.HasValue()) {
string name = (string) keys.GetValue();
if (this.joinValues) {
string joined = AttributeMatcher.DD(",", (System.Collections.Generic.IList<string>) parameters.Get(name));
AppendParameter(buffer, name, joined, first);
first = false;
} else {
using (ItemEnumerator<string> values = parameters.Get(name).GetItemEnumerator()) {
while (values.MoveNext()) {
string value = values.Current;
AppendParameter(buffer, name, value, first);
first = false;
}
}
}
}
return buffer.ToString();
}
}

}
