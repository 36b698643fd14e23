/*
 * Performs operations against the Box API: it reads JWT app credentials from a JSON config, copies
 * files and folders, deletes and downloads files, runs paged API requests and empties the trash.
 * Most actions share one shape. They copy the caller's inputs into a fresh record, build an
 * HttpRequest with a bearer token from the accesstoken input and an optional As-User header, send
 * it through an HttpCall, then set outputs and call PushRecord. Reply rows reach the copy actions
 * and SearchAction through ErrorHandler callbacks. SearchAction keeps per-run state (row counts,
 * URL, stored errors) across those callbacks so it can build the next-page key.
 */
namespace SharePointConnector {
    using System;
    
    
    /// <summary>
    /// Turns a JSON app-settings document into a map of six named credentials. The document is
    /// given either as a file path or as the JSON text itself. LoadCertificate rejects the document
    /// before any value is read if one of the six required paths is absent.
    /// </summary>
    internal class JwtCertificateReader {
        
        private ConnectionContext context;
        
        /// <summary>
        /// Either a path to the JSON file or the JSON text itself, depending on the is_blob input.
        /// </summary>
        private string certificate;

        public JwtCertificateReader(ConnectionContext context, string certificate) {
            this.context = context;
            this.certificate = certificate;
        }

        /// <summary>
        /// The is_blob input defaults to false, so the certificate string is treated as a file path
        /// unless it is set. Each value is passed through DecodeEscapes and stored under a fixed
        /// camel-case key. OAuthTokenAction reads the keys clientId, clientSecret, privateKey,
        /// enterpriseId and publicKeyId back by these exact names, so renaming a key here breaks
        /// the token flow.
        /// </summary>
        public ValueMap<string, string> ReadCredentials() {
            bool isBlob = AttributeMatcher.ToBoolean(this.context.GetInput("is_blob"), false);
            JsonParser reader = LoadCertificate(this.certificate, isBlob);

            ValueMap<string, string> credentials = new ValueMap<string, string>();
            reader.w("/json/boxAppSettings/clientID");
            string str = AttributeMatcher.DecodeEscapes(reader.p(), true);
            credentials.MI("clientId", str);
            reader.w("/json/boxAppSettings/clientSecret");
            string str2 = AttributeMatcher.DecodeEscapes(reader.p(), true);
            credentials.MI("clientSecret", str2);
            reader.w("/json/boxAppSettings/appAuth/publicKeyID");
            string str3 = AttributeMatcher.DecodeEscapes(reader.p(), true);
            credentials.MI("publicKeyId", str3);
            reader.w("/json/boxAppSettings/appAuth/privateKey");
            string str4 = AttributeMatcher.DecodeEscapes(reader.p(), true);
            credentials.MI("privateKey", str4);
            reader.w("/json/boxAppSettings/appAuth/passphrase");
            string str5 = AttributeMatcher.DecodeEscapes(reader.p(), true);
            credentials.MI("passphrase", str5);
            reader.w("/json/enterpriseID");
            string str6 = AttributeMatcher.DecodeEscapes(reader.p(), true);
            credentials.MI("enterpriseId", str6);
            return credentials;
        }

        /// <summary>
        /// Throws GetOAuthAccessTokenException errors in order: for an empty certificate, for a
        /// file that cannot be opened (path mode only), for text that fails in U, and then for the
        /// first of the six required paths that is absent. The underlying exception is kept as the
        /// cause and its message is put into the text.
        /// </summary>
        private static JsonParser LoadCertificate(string certificate, bool isBlob) {
            if (AttributeMatcher.IsNullOrEmpty(certificate)) {
                throw SearchErrorFactory.CreateError("GetOAuthAccessTokenException", "The OAuthJWTCert must be specified.", new object[0]);
            } else {
                string jsonContent;
                // In path mode, the exception from reading the file is wrapped so the caller
                // learns why it could not be opened.
                if (!isBlob) {
                    try {
                        jsonContent = AttributeMatcher.e(certificate);
                    } catch (Exception exception) {
                        throw SearchErrorFactory.CreateErrorWithCause(exception, "GetOAuthAccessTokenException",
                            "Could not open JWT certificate file: {0}",
                            new object[] {
                                AttributeMatcher.GetMessage(exception)
                            });
                    }
                } else {
                    // In blob mode the string is already the JSON text and is used as is.
                    jsonContent = certificate;
                }
                JsonParser result = new JsonParser();
                result.L(true);
                result.SetText(jsonContent);
                try {
                    result.U();
                } catch (Exception exception) {
                    throw SearchErrorFactory.CreateErrorWithCause(exception, "GetOAuthAccessTokenException",
                        "Could not read JWT certificate file: {0}",
                        new object[] {
                            AttributeMatcher.GetMessage(exception)
                        });
                }

                // Each required path is checked on its own, so the error names the exact field.
                // The order of these checks decides which field is reported when several are
                // missing: clientID first, enterpriseID last.
                if (!result.a("/json/boxAppSettings/clientID")) {
                    throw SearchErrorFactory.CreateError("GetOAuthAccessTokenException", "The JWT certificate is missing a field: {0}.", new object[] {
                                "clientID"
                            });
                }
                if (!result.a("/json/boxAppSettings/clientSecret")) {
                    throw SearchErrorFactory.CreateError("GetOAuthAccessTokenException", "The JWT certificate is missing a field: {0}.", new object[] {
                                "clientSecret"
                            });
                }
                if (!result.a("/json/boxAppSettings/appAuth/publicKeyID")) {
                    throw SearchErrorFactory.CreateError("GetOAuthAccessTokenException", "The JWT certificate is missing a field: {0}.", new object[] {
                                "publicKeyID"
                            });
                }
                if (!result.a("/json/boxAppSettings/appAuth/privateKey")) {
                    throw SearchErrorFactory.CreateError("GetOAuthAccessTokenException", "The JWT certificate is missing a field: {0}.", new object[] {
                                "privateKey"
                            });
                }
                if (!result.a("/json/boxAppSettings/appAuth/passphrase")) {
                    throw SearchErrorFactory.CreateError("GetOAuthAccessTokenException", "The JWT certificate is missing a field: {0}.", new object[] {
                                "passphrase"
                            });
                }
                if (!result.a("/json/enterpriseID")) {
                    throw SearchErrorFactory.CreateError("GetOAuthAccessTokenException", "The JWT certificate is missing a field: {0}.", new object[] {
                                "enterpriseID"
                            });
                }
                return result;
            }
        }
    }
    
    /// <summary>
    /// The private constructor prevents instances, and the class declares no other members.
    /// </summary>
    internal class ConnectorConstants {
        private ConnectorConstants() {
        }
    }
    
    /// <summary>
    /// Copies one file into a destination folder through the files copy endpoint, optionally
    /// picking a version and a new name. Each reply row is cut down to its id column by
    /// RemoveNonIdFields.
    /// </summary>
    internal class FileCopyAction : ICommand, IAuthOperation, ResultReceiver {
        
        /// <summary>
        /// These paths are handed to JT with the record. The second one reaches the per-item
        /// messages nested under context_info/errors.
        /// </summary>
        public static string[] ResponseErrorPaths = new string[] {
                "/json/message",
                "/json/context_info/errors/*/message"};
        public static string[] ResponseStatusPaths = new string[] {
                "/json/status"};
        
        /// <summary>
        /// Order matters. Inputs are copied into record before the bearer token is read from it.
        /// The handler gets this object as its observer before the reply text is given to it, so
        /// reply rows pass through RemoveNonIdFields.
        /// </summary>
        public void Execute(ConnectionContext request) {
            JsonNodeBuilder record = request.CreateInput();
            AttributeMatcher.CopyAttributes(
                request.GetInput(),
                record,
                false);
            AttributeMatcher.JT(record, ResponseErrorPaths, ResponseStatusPaths);
            ErrorHandler resp = new ErrorHandler(request);
            resp.ga(this);
            // The request takes its settings from the copied record. The token read from record's
            // accesstoken is prefixed with "Bearer ".
            HttpRequest client = new HttpRequest(record, DataTypeConverter.GetLogger(request));
            client.s(("Bearer " + record.jlu("accesstoken")));
            client.f("*/*");
            client.AddHeader("Expect", "100-Continue");
            client.AddHeader("Proxy-Connection", "Keep-Alive");

            // AsUserId is optional. When it is non-empty it is sent as the As-User header, so the
            // copy runs as that user.
            string asUserId = request.GetInput("AsUserId");
            if (!AttributeMatcher.IsNullOrEmpty(asUserId)) {
                client.AddHeader("As-User", asUserId);
            }

            // FileID, DestinationFolderId, FileVersionID and NewName are read from the output
            // record, not from the inputs. An empty FileID or DestinationFolderId throws a
            // ParseException with code 500 before any request is sent.
            string srcFileId = request.GetOutput().jlu("FileID");
            if (AttributeMatcher.IsNullOrEmpty(srcFileId)) {
                throw new ParseException("500", "FileID input is required.");
            }
            string destinationFolderId = request.GetOutput().jlu("DestinationFolderId");
            string fileVersionID = request.GetOutput().jlu("FileVersionID");
            string newName = request.GetOutput().jlu("NewName");
            // The body is built path by path. For destination folder 456 and name a.txt, the path
            // /json/parent/id gets 456 and /json/name gets a.txt. /json/version is added only when
            // FileVersionID is set.
            JsonXPathBuilder reqJson = new JsonXPathBuilder();
            if (!AttributeMatcher.IsNullOrEmpty(destinationFolderId)) {
                reqJson.AddPath("/json/parent/id",
                    destinationFolderId,
                    JsonTreeNode.A);
            } else {
                throw new ParseException("500", "DestinationFolderId input is required.");
            }
            if (!AttributeMatcher.IsNullOrEmpty(fileVersionID)) {
                reqJson.AddPath("/json/version",
                    fileVersionID,
                    JsonTreeNode.A);
            }
            if (!AttributeMatcher.IsNullOrEmpty(newName)) {
                reqJson.AddPath("/json/name",
                    newName,
                    JsonTreeNode.A);
            }

            // The source id is part of the path. For FileID 123 the request goes to files/123/copy
            // under the 2.0 API root.
            string urlPath = "https://api.box.com/2.0/files/" + srcFileId + "/copy";
            client.SetUrl(urlPath);

            HttpClient response = new HttpClient();
            HttpCall connection = new HttpCall(client);
            connection.f(response);
            connection.n(reqJson.ToString());
            // The finally block calls o on the connection whether or not Post throws. A thrown
            // exception still propagates, and then Success is never written.
            try {
                connection.Post();
            } finally {
                connection.o();
            }
            // The raw reply text is handed to the handler, and reply rows go through the
            // ResultReceiver hook below. Success is set to True only after Post returned without
            // throwing.
            resp.D(
                response.T(),
                "/json");
            request.SetOutput("Success",
                "True");
            request.PushRecord();
        }
        
        public string GetLookupKey() {
            return null;
        }
        
        // ErrorHandler hands each row of the reply to its observer as a ResultReceiver.
        void ResultReceiver.jjP(ConnectionContext request) { RemoveNonIdFields(request); }

        /// <summary>
        /// Removes every output column whose name is not id, compared case-insensitively. The names
        /// are taken into an array first, so removals during the loop do not change the list being
        /// walked.
        /// </summary>
        public void RemoveNonIdFields(ConnectionContext request) {
            string[] colNames = request.GetOutput().GetNames();
            for (int i = 0; (i < colNames.Length); i = (i + 1)) {
                if (!AttributeMatcher.EqualsIgnoreCase(colNames[i], "id")) {
                    request.GetOutput().Remove(colNames[i]);
                }
            }
        }
        
        public void OnResponseBatch(ItemList<JsonNodeBuilder> rs) {
        }
    }
    
    /// <summary>
    /// Follows the same flow as FileCopyAction against the folders copy endpoint, with no version
    /// option. FolderID and DestinationFolderId are both required.
    /// </summary>
    internal class FolderCopyAction : ICommand, IAuthOperation, ResultReceiver {
        
        public static string[] ResponseErrorPaths = new string[] {
                "/json/message",
                "/json/context_info/errors/*/message"};
        public static string[] ResponseStatusPaths = new string[] {
                "/json/status"};
        
        public void Execute(ConnectionContext request) {
            JsonNodeBuilder record = request.CreateInput();
            AttributeMatcher.CopyAttributes(
                request.GetInput(),
                record,
                false);
            AttributeMatcher.JT(record, ResponseErrorPaths, ResponseStatusPaths);
            ErrorHandler resp = new ErrorHandler(request);
            resp.ga(this);
            HttpRequest client = new HttpRequest(record, DataTypeConverter.GetLogger(request));
            client.s(("Bearer " + record.jlu("accesstoken")));
            client.f("*/*");
            client.AddHeader("Expect", "100-Continue");
            client.AddHeader("Proxy-Connection", "Keep-Alive");

            string asUserId = request.GetInput("AsUserId");
            if (!AttributeMatcher.IsNullOrEmpty(asUserId)) {
                client.AddHeader("As-User", asUserId);
            }

            // The source folder id comes from the output record's FolderID. An empty value throws
            // before the body is built.
            string srcFolderId = request.GetOutput().jlu("FolderID");
            if (AttributeMatcher.IsNullOrEmpty(srcFolderId)) {
                throw new ParseException("500", "folderID input is required.");
            }
            string destinationFolderId = request.GetOutput().jlu("DestinationFolderId");
            string newName = request.GetOutput().jlu("NewName");
            JsonXPathBuilder reqJson = new JsonXPathBuilder();
            if (!AttributeMatcher.IsNullOrEmpty(destinationFolderId)) {
                reqJson.AddPath("/json/parent/id",
                    destinationFolderId,
                    JsonTreeNode.A);
            } else {
                throw new ParseException("500", "DestinationFolderId input is required.");
            }
            if (!AttributeMatcher.IsNullOrEmpty(newName)) {
                reqJson.AddPath("/json/name",
                    newName,
                    JsonTreeNode.A);
            }

            // For FolderID 77 the request goes to folders/77/copy under the 2.0 API root.
            string urlPath = "https://api.box.com/2.0/folders/" + srcFolderId + "/copy";
            client.SetUrl(urlPath);

            HttpClient response = new HttpClient();
            HttpCall connection = new HttpCall(client);
            connection.f(response);
            connection.n(reqJson.ToString());
            try {
                connection.Post();
            } finally {
                connection.o();
            }
            resp.D(
                response.T(),
                "/json");
            request.SetOutput("Success",
                "True");
            request.PushRecord();
        }
        
        public string GetLookupKey() {
            return null;
        }
        
        // ErrorHandler hands each row of the reply to its observer as a ResultReceiver.
        void ResultReceiver.jjP(ConnectionContext request) { RemoveNonIdFields(request); }

        /// <summary>
        /// Same rule as the file copy: only the id column survives in each reply row.
        /// </summary>
        public void RemoveNonIdFields(ConnectionContext request) {
            string[] colNames = request.GetOutput().GetNames();
            for (int i = 0; (i < colNames.Length); i = (i + 1)) {
                if (!AttributeMatcher.EqualsIgnoreCase(colNames[i], "id")) {
                    request.GetOutput().Remove(colNames[i]);
                }
            }
        }
        
        public void OnResponseBatch(ItemList<JsonNodeBuilder> rs) {
        }
    }
    
    /// <summary>
    /// Deletes one file through BoxRequest. Success is reported only for status 200 or 204; any
    /// other status pushes no record and throws nothing here.
    /// </summary>
    internal class DeleteFileAction : ICommand {
        
        private int statusCode;
        
        private string fileId;

        public void Execute(ConnectionContext request) {
            // The endpoint is composed before the empty check, but Send runs only after FileID
            // passed that check, so no request goes out for an empty id.
            this.fileId = request.GetInput("FileID");

            BoxRequest httpReq = new BoxRequest(request);
            httpReq.SetMethod("DELETE");
            httpReq.SetEndpoint(("files/" + this.fileId));
            httpReq.SetRequestBody("");
            if (AttributeMatcher.IsNullOrEmpty(this.fileId)) {
                throw SearchErrorFactory.CreateError("Box | DeleteResource",
                    "Column {0} is required",
                    new object[] {
                        "FileID"});
            }

            httpReq.Send();
            this.statusCode = httpReq.GetStatusCode();
            // Both 200 and 204 count as success. Any other code leaves the output untouched, and
            // no record is pushed.
            if (((this.statusCode == 200)
                        || (this.statusCode == 204))) {
                // Delete was successful!
                request.GetOutput();
                request.SetOutput(
                    "Success",
                 "true");
                // Indicate we're done
                request.PushRecord();
            }
        }
        
        public string GetLookupKey() {
            return null;
        }
    }
    
    /// <summary>
    /// Downloads file content in one of three ways: into a stream the caller supplies, into a file
    /// under DownloadTo, or as FileData in the output. When DownloadTo is set but Name is not, the
    /// file name comes from the Content-Disposition header of the reply. In that case this object
    /// acts as the reader, and the output stream is opened mid-response in OnHeaderReceived.
    /// </summary>
    internal class DownloadFileAction : HttpResponseReader, ICommand {
        
        public static string[] ResponseMessagePaths = new string[] {
                "/json/message",
                "/json/context_info/errors/*/message"};
        public static string[] ResponseStatusPaths = new string[] {
                "/json/status"};
        
        /// <summary>
        /// Kept so that OnHeaderReceived, which only receives a header, can read the DownloadTo and
        /// UseSimpleName inputs.
        /// </summary>
        private ConnectionContext context;

        /// <summary>
        /// Kept so OnHeaderReceived can point the running call at a stream opened after the headers
        /// arrive.
        /// </summary>
        private HttpCall connection;

        /// <summary>
        /// The output target. It is either the caller's FileStream object or a file opened here,
        /// and it stays null when neither applies.
        /// </summary>
        private ByteSource2 stream;

        /// <summary>
        /// Errors raised inside the header callback are stored here instead of thrown. Execute
        /// rethrows them once the transfer has returned.
        /// </summary>
        private ParseException error;

        public void Execute(ConnectionContext request) {
            this.context = request;
            // FileID is required. An empty value throws before any request is built.
            if (AttributeMatcher.IsNullOrEmpty(request.GetInput("FileID"))) {
                throw new ParseException("", "FileId is required.");
            }
            ConnectionContext2 conn = ((ConnectionContext2)(request.GetObject("connection")));
            string downloadTo = request.GetInput("DownloadTo");
            // A non-empty DownloadTo means the content should be written to a file instead of
            // returned.
            bool downloadFile = !AttributeMatcher.IsNullOrEmpty(downloadTo);
            if (downloadFile) {
                conn.f(EvdeFen.Sql.LogLevel.F, "DownloadFile");
            }
            JsonNodeBuilder record = request.CreateInput();
            AttributeMatcher.CopyAttributes(
                request.GetInput(),
                record,
                false);
            AttributeMatcher.JT(record, ResponseMessagePaths, ResponseStatusPaths);
            HttpRequest client = new HttpRequest(record, DataTypeConverter.GetLogger(request));
            client.s(("Bearer " + record.jlu("accesstoken")));
            client.f("*/*");
            client.AddHeader("Expect", "100-Continue");
            client.AddHeader("Proxy-Connection", "Keep-Alive");
            // This option is set so the transfer leaves the output stream open; Execute calls jkk
            // on the stream itself afterwards.
            client.AddOption("CloseStreamAfterTransfer=FALSE");

            string asUserId = request.GetInput("AsUserId");
            if (!AttributeMatcher.IsNullOrEmpty(asUserId)) {
                client.AddHeader("As-User", asUserId);
            }
            string fileVersionID = request.GetInput("FileVersionID");
            // For version 42 the suffix becomes ?version=42, so the URL ends in
            // /content?version=42. An empty version leaves the plain content URL.
            fileVersionID = (AttributeMatcher.IsNullOrEmpty(fileVersionID) ? "" : ("?version=" + fileVersionID));
            string urlPath = (("https://api.box.com/2.0/files/" + request.GetInput("FileID")) + ("/content" + fileVersionID));
            client.SetUrl(urlPath);
            HttpResponseReader resp = new HttpResponseReader();
            // Check if using the Stream is specified
            this.stream = ((ByteSource2)(request.GetObject("stream:FileStream")));
            // With a DownloadTo path and no caller stream, a known Name opens the file before the
            // request. Without Name, resp is set to this, so the Content-Disposition callback
            // below runs during the transfer and opens the file then.
            if (((this.stream == null) 
                        && downloadFile)) {
                // Download File Path is specified
                // Expecting that response headers
                //   contain Content-Disposition
                //   to determine filename
                // However, if Name must be set, known in advance.
                string name = request.GetInput("Name");
                if (!AttributeMatcher.IsNullOrEmpty(name)) {
                    // Check for whether to strip bad chars from filename
                    if (AttributeMatcher.ToBoolean(request.GetInput("UseSimpleName"), false)) {
                        name = SanitizeFileName(name);
                    }
                    // UseSimpleName has already stripped the eight path and wildcard characters
                    // from name. The folder and name are then combined with h and opened through
                    // FileSaver.
                    string PathName = AttributeMatcher.h(downloadTo, name);
                    this.stream = ((ByteSource2)(FileSaver.h(request, PathName, 2)));
                }
                else {
                    // Filename is not known until we get headers...
                    // Send ourself in as headers handler
                    resp = this;
                }
            }
            client.SetOutputStream(this.stream);
            // Set up the connection
            this.connection = new HttpCall(client);
            // Set up the request handler
            byte[] RESULT = resp.y(this.connection, "GET");
            // An error from the header callback only surfaces now, after the transfer finished.
            if ((this.error != null)) {
                throw this.error;
            }
            // Any failure from jkk on the stream is replaced by a generic error, and the original
            // exception is not kept.
            if ((this.stream != null)) {
                try {
                    this.stream.jkk();
                }
                catch (System.Exception) {
                    throw SearchErrorFactory.CreateError(
                        "",
                        "Failed to close the stream for the FileStream object/File handle you have specified.",
                        new object[0]);
                }
            }
            // All output columns are cleared first. The pushed row then holds only Success, plus
            // FileData when bytes came back.
            request.GetOutput().Remove("*");
            if (((RESULT != null) 
                        && (RESULT.Length != 0))) {
                request.SetOutput("FileData",
                    AttributeMatcher.yI(RESULT));
            }
            request.SetOutput("Success",
             "true");
            // Indicate we're done
            request.PushRecord();
        }

        /// <summary>
        /// Runs for each reply header, and only Content-Disposition is acted on. The file name is
        /// parsed, optionally sanitised and joined to DownloadTo; the result must resolve inside
        /// that folder. A stream is then opened and swapped into the live connection. A
        /// ParseException is stored rather than thrown, so Execute rethrows it after the transfer.
        /// </summary>
        public override void OnHeaderReceived(string name, string value) {
            base.OnHeaderReceived(name, value);
            if (AttributeMatcher.EqualsIgnoreCase(name, "content-disposition")) {
                try {
                    string downloadTo = this.context.GetInput("DownloadTo");
                    string filenameToSave = ParseFileName(value);
                    if (AttributeMatcher.ToBoolean(this.context.GetInput("UseSimpleName"), false)) {
                        filenameToSave = SanitizeFileName(filenameToSave);
                    }
                    string PathName = AttributeMatcher.h(downloadTo, filenameToSave);
                    if (!IsWithinFolder(downloadTo, PathName)) {
                        throw new ParseException("", "The file name '" + filenameToSave + "' does not resolve to a location inside DownloadTo.");
                    }
                    this.stream = ((ByteSource2)(FileSaver.h(this.context, PathName, 2)));
                    this.connection.SetOutputStream(this.stream);
                }
                catch (ParseException exc) {
                    this.error = exc;
                }
            }
        }
        
        public string GetLookupKey() {
            return null;
        }

        /// <summary>
        /// Both paths are made absolute, and the folder gets a trailing separator. This stops a
        /// sibling such as /data/out2/x from matching /data/out. For folder /data/out and name
        /// ../x, the full path /data/x fails the prefix test. An empty folder means the current
        /// directory, the comparison is ordinal and therefore case-sensitive, and any exception
        /// during resolution gives false.
        /// </summary>
        private static bool IsWithinFolder(string folder, string path) {
            try {
                string basePath = System.IO.Path.GetFullPath(AttributeMatcher.IsNullOrEmpty(folder) ? "." : folder);
                if (!basePath.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString())
                        && !basePath.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString())) {
                    basePath = basePath + System.IO.Path.DirectorySeparatorChar;
                }
                string fullPath = System.IO.Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.Ordinal);
            } catch (Exception) {
                return false;
            }
        }

        /// <summary>
        /// The header value goes through DA with ';' and the element at index 2 is taken. That
        /// element is Split on '' and piece 1 is kept. Double quotes are then removed, and the
        /// result is passed to Dl.
        /// </summary>
        private static string ParseFileName(string val) {
            return AttributeMatcher.Dl(AttributeMatcher.Replace(AttributeMatcher.Split(AttributeMatcher.DA(val, ';')[2], "''")[1], "\"", ""));
        }

        /// <summary>
        /// Each of the eight characters / \ : * ? &lt; &gt; | is removed wherever it occurs, with
        /// nothing put in its place, so a:b?.txt becomes ab.txt. Dots are not removed.
        /// </summary>
        private static string SanitizeFileName(string value) {
            string[] arry = new string[] {
                    "/",
                    "\\",
                    ":",
                    "*",
                    "?",
                    "<",
                    ">",
                    "|"};

            for (int i = 0; (i < arry.Length); i = (i + 1)) {
                value = AttributeMatcher.Replace(value, arry[i], "");
            }
            return value;
        }
    }

    /// <summary>
    /// Runs an API request (GET, POST, PUT or DELETE) against the caller's URL and feeds the JSON
    /// reply, chunk by chunk, to an ErrorHandler that calls ReceiveRow for each row. Error rows
    /// become exceptions. On the last row of a page, a rows@next value is written that holds the
    /// next page's URL and the running row total.
    /// </summary>
    internal class SearchAction : ICommand, IAuthOperation, IConnectionCommand, FileSource, CertificateSource {
        
        public static readonly string JsonContentType = "application/json";

        public static readonly string JsonPatchContentType = "application/json-patch+json";

        /// <summary>
        /// Rows seen in this run. It is compared with the handler's row count to detect the last
        /// row of the page.
        /// </summary>
        private int rowCount;

        /// <summary>
        /// Rows returned by earlier pages, from the resultsSoFar input. It is added to rowCount to
        /// give the totals written into rows@next.
        /// </summary>
        private int resultsSoFar;

        private ErrorHandler responseHandler;

        private bool hasError;

        private string errorMessage;

        private int errorCode;

        /// <summary>
        /// Set by OnChunkReceived when feeding a chunk fails. Execute rethrows it after the request
        /// returns, so the error leaves Execute rather than the chunk callback.
        /// </summary>
        private ParseException streamError;

        private int limit = -1;
        
        /// <summary>
        /// The request URL. ProcessResponse rewrites its paging parameter in place to form the next
        /// page's URL.
        /// </summary>
        private string url = "";
        
        /// <summary>
        /// Collects the raw reply bytes, and the text taken out with ExtractCompleteText is passed
        /// to the handler on each chunk.
        /// </summary>
        private ByteBuilder buffer = new ByteBuilder();

        private ConnectionContext context;

        // ConnectionContext.ExecuteTransferProcedure has made the row the context's output record.
        public void ReceiveRow(JsonNodeBuilder row) { ProcessResponse(this.context); }

        /// <summary>
        /// An error row throws a ParseException with its status as the code. The exception is a 404
        /// row on a run whose recurring input is set, which passes through. Messages from
        /// context_info_errors_message are joined with commas, so entries A and B give "A, B". When
        /// there are none, the top-level message is used instead.
        /// </summary>
        public void ProcessResponse(ConnectionContext request) {
            this.rowCount = (this.rowCount + 1);
            JsonNodeBuilder obj = request.GetOutput();
            if (((!AttributeMatcher.IsNullOrEmpty(obj.jlu("type")))
                        && AttributeMatcher.EqualsIgnoreCase(obj.jlu("type"), "error"))) {
                if (((!AttributeMatcher.EqualsIgnoreCase(obj.jlu("status"), "404"))
                            || AttributeMatcher.IsNullOrEmpty(request.GetInput("recurring")))) {
                    string messageToOuput = "";
                    if (!AttributeMatcher.IsNullOrEmpty(request.GetOutput().Get("context_info_errors_message", 0))) {
                        int i = 0;
                        while (!AttributeMatcher.IsNullOrEmpty(request.GetOutput().Get("context_info_errors_message", i))) {
                            messageToOuput = (messageToOuput + request.GetOutput().Get("context_info_errors_message", i));
                            i = (i + 1);
                            if (!AttributeMatcher.IsNullOrEmpty(request.GetOutput().Get("context_info_errors_message", i))) {
                                messageToOuput = (messageToOuput + ", ");
                            }
                        }
                    } else {
                        messageToOuput = request.GetOutput().jlu("message");
                    }
                    throw new ParseException(request.GetOutput().jlu("status"),
                        messageToOuput);
                }
            }
            if (this.hasError) {
                string msg;
                if ((!AttributeMatcher.IsNullOrEmpty(request.GetOutput().jlu("message")))) {
                    msg = request.GetOutput().jlu("message");
                } else {
                    msg = this.errorMessage;
                }
                throw new ParseException(this.errorCode.ToString(), msg);
            }
            // Paging is decided only on the last row of the page, when this run's row count equals
            // the handler's count. Three schemes are tried in order: stream position when
            // chunk_size is present, offset when total_count is present, and marker when
            // next_marker is present.
            if (this.responseHandler.L().GetCount() == this.rowCount) {
                // rows@next holds the next URL and the running total, each preceded by a pipe.
                // After a first page of 25 rows it looks like |<url>|25.
                string nextPageKey = "rows@next";
                string nextMarker = obj.jlu("next_marker");
                if (!AttributeMatcher.IsNullOrEmpty(obj.Get("chunk_size", 0))) {
                    // Stream paging swaps the old position for next_stream_position, or appends it
                    // when it is absent. The old position is parsed from everything after
                    // stream_position=, so that parameter has to be last in the URL. A next page
                    // is offered while the handler's count does not exceed chunk_size.
                    if (this.url.Contains("stream_position=")) {
                        int start = this.url.IndexOf("stream_position=") + "stream_position=".Length;
                        long position = long.Parse(StringHelper.Substring(this.url, start));
                        this.url = AttributeMatcher.Replace(this.url, "stream_position=" + position, "stream_position=" + obj.Get("next_stream_position", 0));
                    } else {
                        this.url = this.url + "&stream_position=" + obj.Get("next_stream_position", 0);
                    }
                    if (this.responseHandler.L().GetCount() <= int.Parse(obj.Get("chunk_size", 0))) {
                        request.SetOutput(nextPageKey, "|" + this.url + "|" + (this.rowCount + this.resultsSoFar));
                    }
                } else if (!AttributeMatcher.IsNullOrEmpty(obj.Get("total_count", 0))) {
                    // Offset paging moves the offset forward by the larger of this page's rows and
                    // 30. With offset=0 and 25 rows it becomes offset=30. The 7 skipped here is
                    // the length of offset=, and the value runs to the end of the URL. A next page
                    // is offered only while rows so far stay below total_count; for example 25
                    // rows after 50 earlier compares 75.
                    if (this.url.Contains("offset=")) {
                        int start = this.url.IndexOf("offset=");
                        start = start + 7;
                        int offset = int.Parse(StringHelper.Substring(this.url, start));
                        this.url = AttributeMatcher.Replace(this.url, "offset=" + offset, "offset=" + (offset + Math.Max(this.rowCount, 30)));
                    } else {
                        this.url = this.url + "&offset=" + (this.rowCount + this.resultsSoFar);
                    }
                    if (this.rowCount + this.resultsSoFar < int.Parse(obj.Get("total_count", 0))) {
                        request.SetOutput(nextPageKey, "|" + this.url + "|" + (this.rowCount + this.resultsSoFar));
                    }
                } else if (!AttributeMatcher.IsNullOrEmpty(nextMarker)) {
                    // Marker paging replaces everything after &marker= up to the end of the URL
                    // with next_marker, so the marker must be the last parameter. A next page is
                    // always offered in this branch.
                    if (this.url.Contains("&marker=")) {
                        string marker = StringHelper.Substring(this.url, this.url.IndexOf("&marker=") + 8);
                        this.url = AttributeMatcher.Replace(this.url, "&marker=" + marker, "&marker=" + nextMarker);
                    } else {
                        this.url = this.url + "&marker=" + nextMarker;
                    }
                    request.SetOutput(nextPageKey, "|" + this.url + "|" + (this.rowCount + this.resultsSoFar));
                }
            }
            request.PushRecord();
        }

        /// <summary>
        /// An empty accesstoken fails at once. requesttype is compared case-sensitively, and only
        /// the four handled values set applyMapping; any other value sends no request. For GET, the
        /// element-map columns and aggregate paths are registered unless the table is
        /// filemetadatainstances, which gets fixed handler settings instead.
        /// </summary>
        public void Execute(ConnectionContext request) {
            this.context = request;
            if (AttributeMatcher.IsNullOrEmpty(request.GetInput("accesstoken"))) {
                throw SearchErrorFactory.CreateError("500",
                    "You must provide the OAuth access token. Refer to the help documentation to obtain the access token.",
                    new object[0]);
            }
            // url is kept in a field because ProcessResponse rewrites it for the next page.
            this.url = request.GetInput("url");
            string requestType = request.GetInput("requesttype");
            string table = request.GetInput("query:table");
            string repeatElement = "/json";
            bool metadataQuery = AttributeMatcher.EqualsIgnoreCase(table, "filemetadatainstances");

            this.responseHandler = new ErrorHandler(request);
            if (metadataQuery) {
                this.responseHandler.gy(false);
                this.responseHandler.gv(1);
                this.responseHandler.ge(false);
            }
            this.responseHandler.v(true);
            this.responseHandler.y(ErrorHandler.ijg);

            HttpRequest client = new HttpRequest(request.GetInput(), DataTypeConverter.GetLogger(request));
            client.f(SearchAction.JsonContentType);
            client.s(("Bearer " + request.GetInput("accesstoken")));
            string asUserId = request.GetInput("AsUserId");
            if (!AttributeMatcher.IsNullOrEmpty(asUserId)) {
                client.AddHeader("As-User", asUserId);
            }
            client.SetUrl(this.url);

            // The paging fields are always mapped, so ProcessResponse can read them from each row
            // even when no metadata describes the reply.
            PropertyDictionary colPaths2 = new PropertyDictionary();

            // Handle these next_* columns in case
            //  the response is self-describing,
            //  no metadata needed.
            colPaths2.J("/json/next_stream_position", "next_stream_position");
            colPaths2.J("/json/chunk_size", "chunk_size");
            colPaths2.J("/json/total_count", "total_count");
            colPaths2.J("/json/offset", "offset");
            colPaths2.J("/json/next_marker", "next_marker");

            // Look for optional column inputs
            string password = "";
            if (!AttributeMatcher.IsNullOrEmpty(request.GetInput("sharedlinkpassword"))) {
                password = request.GetInput("sharedlinkpassword");
            }
            // A shared link, with an optional password, is sent in the BoxApi header. Without a
            // link, a query on shareditems goes to ValidateTableQuery.
            if (!AttributeMatcher.IsNullOrEmpty(request.GetInput("sharedlink"))) {
                client.AddHeader("BoxApi", ("shared_link=" + (request.GetInput("sharedlink") + (AttributeMatcher.IsNullOrEmpty(password) ? "" : ("&shared_link_password=" + password)))));
            }
            else if (AttributeMatcher.EqualsIgnoreCase("shareditems", table)) {
                SearchErrorFactory.ValidateTableQuery(table);
            }

            bool isJsonPatch = false;
            // isjsonpatch only has an effect for PUT, where it selects the JSON Patch content
            // type.
            if (!AttributeMatcher.IsNullOrEmpty(request.GetInput("isjsonpatch"))) {
                isJsonPatch = AttributeMatcher.ToBoolean(request.GetInput("isjsonpatch"), true);
            }

            string bodyToWrite = null;

            bool applyMapping = false;
            if (requestType.Equals("GET")) {
                if (!AttributeMatcher.IsNullOrEmpty(request.GetInput("limit"))) {
                    this.limit = int.Parse(request.GetInput("limit"));
                }
                if (!AttributeMatcher.IsNullOrEmpty(request.GetInput("resultsSoFar"))) {
                    this.resultsSoFar = int.Parse(request.GetInput("resultsSoFar"));
                }

                PropertyDictionary aggregateColPaths = new PropertyDictionary();
                // Aggregate and element-map paths and names are lower-cased before they are
                // registered, so lookups against them have to use lower case.
                for (int i = 0; i < request.GetCount("aggregatexpaths"); i++) {
                    aggregateColPaths.J(
                        request.cd("aggregatexpaths", i).ToLower(),
                        request.cd("aggregatenames", i).ToLower()
                    );
                }
                // Look for user specified col-paths only
                //  if we're NOT querying file_metadata of
                //  any scope/template.
                if (!metadataQuery) {
                    for (int i = 0; i < request.GetCount("elementmap:path"); i++) {
                        colPaths2.J(request.cd("elementmap:path", i).ToLower(), request.cd("elementmap:name", i).ToLower());
                    }
                }

                if (!AttributeMatcher.IsNullOrEmpty(request.GetInput("subRepeatElement"))) {
                    this.responseHandler.e(request.GetInput("subRepeatElement"));
                }
                if (!AttributeMatcher.IsNullOrEmpty(request.GetInput("repeatElementXpath"))) {
                    repeatElement = request.GetInput("repeatElementXpath");
                }

                // Response handler
                this.responseHandler.ga(this);

                if (metadataQuery) {
                    this.responseHandler.gv(1);
                    this.responseHandler.gy(false);
                    this.responseHandler.ge(false);
                }
                else {
                    this.responseHandler.T(false);
                    this.responseHandler.gT("json");
                    this.responseHandler.gK(aggregateColPaths);
                }
                this.responseHandler.v(true);
                applyMapping = true;
            }
            else if (requestType.Equals("POST")) {
                client.SetContentType(SearchAction.JsonContentType);
                bodyToWrite = request.GetInput("postdata");
                applyMapping = true;
            }
            else if (requestType.Equals("PUT")) {
                if (isJsonPatch) {
                    client.SetContentType(SearchAction.JsonPatchContentType);
                }
                else {
                    client.SetContentType(SearchAction.JsonContentType);
                }
                bodyToWrite = request.GetInput("postdata");
                client.SetUrl(this.url);
                applyMapping = true;
            }
            else if (requestType.Equals("DELETE")) {
                // [2.0] No parameters required
                applyMapping = true;
            }

            // Setup connection and response
            HttpCall connection = new HttpCall(client);
            connection.f(this);

            // POST, PUT Command body
            if ((bodyToWrite != null)) {
                connection.n(bodyToWrite);
            }

            // Finalize work
            if (applyMapping) {
                // The handler gets the column paths and repeat element before the request, because
                // OnChunkReceived feeds it while the transfer is still running.
                this.responseHandler.D(
                    colPaths2,
                    repeatElement,
                    true);
                // An error stored by OnChunkReceived is rethrown here, so HandleError treats it
                // like a transport error. The connection's o runs in finally either way.
                // responseHandler.w runs only when no exception leaves HandleError.
                try {
                    connection.y(requestType);
                    if (this.streamError != null) {
                        throw this.streamError;
                    }
                }
                catch (ParseException exc) {
                    this.HandleError(exc,
                        asUserId);
                }
                finally {
                    connection.o();
                }
                this.responseHandler.w();
            }
        }

        /// <summary>
        /// Maps failures to outcomes. A message containing both 401 and Unauthorized becomes a
        /// CacheException. A 404 code or one of the two listed 400 messages becomes
        /// ItemNotFoundException. When AsUserId is set, a message containing one of the three
        /// listed texts is swallowed, and Execute goes on. Anything else is rethrown unchanged.
        /// </summary>
        private void HandleError(ParseException exc, string asUserId) {
            string fullMsg = AttributeMatcher.GetMessage(exc);
            string code = exc.G();

            if ((AttributeMatcher.Ia(fullMsg, "401", true)
                        && AttributeMatcher.Ia(fullMsg, "Unauthorized", true))) {
                throw new CacheException(code, exc);
            }

            string[] weirdCases = new string[] {
                        "[400] Bad Request. 'file_version' is required.",
                        "[400] Invalid metadata scope."};
            if ((AttributeMatcher.EqualsIgnoreCase("404", code)
                        || AttributeMatcher.Iw(weirdCases,
                            fullMsg.Trim(),
                            true))) {
                throw new ItemNotFoundException("Key not found!");
            }
            bool isLocked = false;
            string[] lockFriendlyCodes = new string[] {
                    "Access denied - insufficient permission",
                    "User must accept custom terms of service before action can be taken.",
                    "User needs to complete email confirmation"};
            if (!AttributeMatcher.IsNullOrEmpty(asUserId)) {
                foreach (string str in lockFriendlyCodes) {
                    if (AttributeMatcher.Ia(fullMsg, str, true)) {
                        isLocked = true;
                    }
                }
            }

            if (!isLocked) {
                throw exc;
            }
        }
        
        /// <summary>
        /// The callbacks from here to OnSegment do nothing. Reply data is taken only through
        /// OnChunkReceived.
        /// </summary>
        public void OnResponseBatch(ItemList<JsonNodeBuilder> rs) {
        }
        
        public void OnRowBegin(JsonNodeBuilder headers) {
        }
        
        public void OnFieldBegin(int len, string name) {
        }
        
        public void OnFieldValue(string name, int len, string value) {
        }
        
        public void OnAttribute(int len, string name) {
        }
        
        public void OnIndex(int len) {
        }

        public void OnComment(int len, string name) {
        }

        public void OnHeaderReceived(string name, string value) {
        }

        public void OnTextChunk(int len, string name, string value) {
        }

        public void OnFlags(string data, bool[] doMore) {
        }

        public void OnMetadata(string name, string defName, string type, string data, string MIMEhdr, bool isBinary) {
        }

        public void OnBinary(byte[] data, string name, string filename, string type, bool[] doMore) {
        }

        public void OnCompleted(string data) {
        }

        public void OnDepth(int len) {
        }

        public void OnSegment(string name, int len, string value) {
        }
        
        /// <summary>
        /// Only calls with code 1 are processed. The new bytes are appended, the text taken from
        /// the buffer is given to the handler, and a ParseException is stored for Execute instead
        /// of leaving the callback.
        /// </summary>
        public void OnChunkReceived(int code, long len, int readLen, byte[] newbytes) {
            if (code == 1) {
                try {
                    this.buffer.AppendBytes(newbytes);
                    this.responseHandler.a(this.buffer.ExtractCompleteText());
                }
                catch (ParseException exc) {
                    this.streamError = exc;
                }
            }
        }
        
        public string GetLookupKey() {
            return null;
        }
    }

    /// <summary>
    /// Lists the trashed items with a SQL query on the connection and removes each one permanently
    /// with its own HTTP call, stopping at the first failure. With AsUserId set, that user must
    /// exist and the listing is limited to that user's items.
    /// </summary>
    internal class EmptyTrashAction : ICommand {
        public void Execute(ConnectionContext request) {
            string sqlQuery = "SELECT Id, type FROM TrashedItems";
            if ((!AttributeMatcher.IsNullOrEmpty(request.GetInput("AsUserId")))) {
                // Single quotes in AsUserId are doubled before the id is placed inside quoted SQL
                // literals in both queries.
                string escapedUserId = request.GetInput("AsUserId").Replace("'", "''");
                // Gets the user with the same id as present in AsUserId
                JsonNodeBuilder[] userItem = ConnectionHelper.QueryRecords(
                    ("SELECT Id FROM Users WHERE Id = '"
                                + (escapedUserId + "'")),
                    ((ConnectionContext2)(request.GetObject("connection"))));

                // An unknown user ends the action before anything is deleted.
                if ((userItem.Length == 0)) {
                    throw SearchErrorFactory.CreateError("Box | EmptyTrash",
                        "User with id {0} does not exist.",
                        new object[] {
                                request.GetInput("AsUserId")});
                }
                sqlQuery = sqlQuery + " WHERE AsUserId ='" + escapedUserId + "'";
            }
            JsonNodeBuilder[] itemsToDelete = ConnectionHelper.QueryRecords(sqlQuery,
                ((ConnectionContext2)(request.GetObject("connection"))));
            // success starts out true, so an empty trash pushes success true without making any
            // call.
            bool success = true;
            // iterate through the items
            foreach (JsonNodeBuilder item in itemsToDelete) {
                success = DeleteFromTrash(
                    request,
                    item.jlu("id"),
                    item.jlu("type"));
                // Items removed before a failure stay removed. The error only says that the trash
                // could not be fully deleted.
                if (!success) {
                    break;
                }
            }
            if (!success) {
                throw SearchErrorFactory.CreateError("500",
                    "Trash could not be deleted successfully",
                    new object[0]);
            }
            request.SetOutput("success",
                "true");
            // Indicate we're done
            request.PushRecord();
        }

        /// <summary>
        /// The endpoint is chosen by type, compared case-insensitively: file, folder, and anything
        /// else as a web link. Any exception from the call becomes false, so the caller gets no
        /// detail about what failed.
        /// </summary>
        private static bool DeleteFromTrash(ConnectionContext request, string id, string type) {
            // Removes the item from the trash
            string permRemovalUrl = AttributeMatcher.EqualsIgnoreCase(type, "file") ? "https://api.box.com/2.0/files/{0}/trash" : (AttributeMatcher.EqualsIgnoreCase(type, "folder") ? "https://api.box.com/2.0/folders/{0}/trash" : "https://api.box.com/2.0/web_links/{0}/trash");

            HttpRequest client = new HttpRequest(request.GetInput(), DataTypeConverter.GetLogger(request));
            client.s(("Bearer " + request.GetInput("accesstoken")));
            string asUserId = request.GetInput("AsUserId");
            if (!AttributeMatcher.IsNullOrEmpty(asUserId)) {
                client.AddHeader("As-User", asUserId);
            }
            client.SetUrl(AttributeMatcher.DM(permRemovalUrl, id));

            HttpCall connection = new HttpCall(client);
            try {
                connection.x();
            } catch (Exception) {
                return false;
            } finally {
                connection.o();
            }

            return true;
        }

        public string GetLookupKey() {
            return "";
        }
    }
}
