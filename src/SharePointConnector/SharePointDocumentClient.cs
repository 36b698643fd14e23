/*
 * Performs document operations on a SharePoint library on top of SharePointOnlineConnection.
 * Upload, delete, move, metadata and, unless useSoap is on, check-in and check-out are text
 * commands built in commandText and sent by SendAuthorRequest; CheckServerResponse turns a reply
 * that carries a message into a SoapException. Listing, versions, library lookup and SOAP check-in
 * or check-out go through BuildSoapRequest and base.SendRequestWithPaths, and each returned row is
 * read from attachments via pendingPart. Most operations first call EnsureLibrary, which resolves
 * and caches the library path used in URLs. Results go to the optional IBlobWriter sink, and
 * ProcessSetting reads and writes configuration and stored results.
 */
using System;
using System.Security;

namespace SharePointConnector {

    internal class SharePointDocumentClient : SharePointOnlineConnection {

        /// <summary>
        /// Receives list rows and versions through ReportListItem and ReportVersion. It stays null
        /// when the constructor's argument is not an IBlobWriter, and those reports are then
        /// dropped.
        /// </summary>
        private IBlobWriter sink;
        private readonly TextBuilder libraryName = new TextBuilder();
        private readonly TextBuilder rawEntry = new TextBuilder();
        private readonly TextBuilder subfolder = new TextBuilder();
        /// <summary>
        /// useSoap selects the SOAP path for check-in and check-out. includeOrderById adds an ID
        /// ordering when no custom query is set. includeFieldsWithViewId keeps viewFields even when
        /// a view is named. allowTransferEventOnly lets DownloadFile run without a local file or
        /// response stream.
        /// </summary>
        private bool checkOutToLocal, useSoap, includeOrderById, includeFieldsWithViewId, allowTransferEventOnly;
        /// <summary>
        /// When true, library and folder names are looked up among the site's lists by
        /// ResolveLibraryName; when false, names are only stripped of characters outside codes 1 to
        /// 128.
        /// </summary>
        private bool resolveLibraryNames;
        /// <summary>
        /// pagingId holds just the p_ID value of the paging token, while pagingPosition holds the
        /// whole token that is sent back in the next GetListItems request.
        /// </summary>
        private readonly TextBuilder pagingId = new TextBuilder();
        private readonly TextBuilder scope = new TextBuilder();

        /// <summary>
        /// Meta info and comment text that the upload command inserts in escaped form.
        /// </summary>
        private readonly TextBuilder docMetaInfo = new TextBuilder();
        private readonly TextBuilder docComment = new TextBuilder();
        /// <summary>
        /// Passed unchanged as the rowLimit parameter of GetListItems.
        /// </summary>
        private readonly TextBuilder rowLimit = new TextBuilder();
        /// <summary>
        /// Cache for the library path that is actually used in URLs. GetResolvedLibrary and
        /// EnsureLibrary fill it once, and GetOptionValue clears it when the library name changes.
        /// </summary>
        private readonly TextBuilder resolvedLibrary = new TextBuilder();
        /// <summary>
        /// Sent as viewName to GetListItems; when it is set, viewFields goes out empty unless
        /// includeFieldsWithViewId is on.
        /// </summary>
        private readonly TextBuilder viewId = new TextBuilder();

        private readonly TextBuilder lastModified = new TextBuilder();
        /// <summary>
        /// Custom query text; when it is empty, GetResponseBody sends either the default ordering
        /// by ID or nothing.
        /// </summary>
        private readonly TextBuilder query = new TextBuilder();
        /// <summary>
        /// Full ListItemCollectionPositionNext token, such as Paged=TRUE&amp;p_ID=12, which is
        /// copied into the Paging element of the next query.
        /// </summary>
        private readonly TextBuilder pagingPosition = new TextBuilder();
        /// <summary>
        /// The value -1 from the constructor means no CheckinType is sent with a SOAP check-in.
        /// </summary>
        private int checkInType;
        /// <summary>
        /// -1 makes the field settings read currentFields, the row parsed last; a value of 0 or
        /// more selects a row stored in documentFields.
        /// </summary>
        private int documentIndex;
        /// <summary>
        /// Filled with VersionRecord entries by GetVersions, and cleared at the start of that
        /// method and by InitializeEndpoints.
        /// </summary>
        private readonly MessageList versions = new MessageList();
        /// <summary>
        /// Holds one FieldMap per stored row, in the same order as the document lists below, and is
        /// filled only when storeDocumentList is on.
        /// </summary>
        private readonly MessageList documentFields = new MessageList();
        private readonly TextBuilder responseText = new TextBuilder();
        private readonly TextBuilder requestText = new TextBuilder();
        private readonly TextBuilder commandText = new TextBuilder();
        /// <summary>
        /// Local path used for upload or download; SetUserName writes it, and GetHandler and
        /// GetAuthSchemeIndex read it.
        /// </summary>
        private readonly TextBuilder localFile = new TextBuilder();
        /// <summary>
        /// One-shot download URL from the VersionURL setting. DownloadFile uses it instead of the
        /// library path and clears it afterwards.
        /// </summary>
        private readonly TextBuilder versionUrl = new TextBuilder();
        /// <summary>
        /// Compared with DownloadDocument in DownloadFile to relax the local-destination check; it
        /// is set through this class's ApplySiteRoot.
        /// </summary>
        private readonly TextBuilder operation = new TextBuilder();
        /// <summary>
        /// These lists are parallel: GetResponseBody adds one entry to each for every row while
        /// storeDocumentList is on, so a single index addresses the same document in all of them.
        /// </summary>
        private readonly StringList documentNames = new StringList();
        private readonly StringList documentReferences = new StringList();
        private readonly StringList documentCreated = new StringList();
        private readonly StringList documentModified = new StringList();
        private readonly StringList documentAuthors = new StringList();
        private readonly StringList documentCheckedOutBy = new StringList();
        private readonly StringList documentVersions = new StringList();
        private readonly StringList documentIsFolder = new StringList();
        /// <summary>
        /// rawFieldNames skips EncodeFieldName when listing fields are read; storeDocumentList
        /// keeps each listing row in the parallel lists.
        /// </summary>
        private bool isUpload, storeDocumentList, rawFieldNames;
        /// <summary>
        /// Field values of the row that GetResponseBody parsed last, keyed by the names from
        /// IncludedFieldNames.
        /// </summary>
        private readonly FieldMap currentFields = new FieldMap();
        /// <summary>
        /// Last status number parsed by CheckServerResponse, or 0 when the reply had none.
        /// </summary>
        private int statusCode;
        /// <summary>
        /// Byte offset for a Range header in DownloadFile; no header is sent while it is 0.
        /// </summary>
        private long rangeStart;
        /// <summary>
        /// Set to true at the start of EnsureLibrary and back to false once resolution has
        /// finished.
        /// </summary>
        public bool resolvingLibrary = false;

        public SharePointDocumentClient(object sink)
        : this(sink, null) {
        }

        /// <summary>
        /// InitializeEndpoints runs first and the flag defaults are set after it, so a later
        /// InitializeEndpoints call does not reset resolveLibraryNames, checkOutToLocal, useSoap,
        /// checkInType or storeDocumentList.
        /// </summary>
        public SharePointDocumentClient(object sink, object owner)
        : base(owner) {
            if (sink is IBlobWriter) {
                this.sink = (IBlobWriter) sink;
            }
            InitializeEndpoints();
            resolveLibraryNames = true;
            checkOutToLocal = false;
            useSoap = false;
            checkInType = -1;
            storeDocumentList = false;
        }

        /// <summary>
        /// Replaces or clears the sink at any time; a null writer turns reporting off.
        /// </summary>
        public void SetSink(IBlobWriter writer) {
            sink = writer;
        }

        /// <summary>
        /// Reads from the versions list filled by the last GetVersions call. The index-based
        /// accessors below do the same, and each casts its entry to VersionRecord.
        /// </summary>
        public int ApplyCredentials() {
            return versions.o();
        }

        public string GetVersionNumber(int index) {
            return ((VersionRecord) versions.o(index)).m();
        }

        public string GetVersionUrl(int index) {
            return ((VersionRecord) versions.o(index)).s();
        }

        public string GetVersionCreatedBy(int index) {
            return ((VersionRecord) versions.o(index)).T();
        }

        public int GetVersionSize(int index) {
            return ((VersionRecord) versions.o(index)).L();
        }

        public string GetVersionComments(int index) {
            return ((VersionRecord) versions.o(index)).v();
        }

        public string GetAuthSchemeName(int index) {
            return ((VersionRecord) versions.o(index)).U();
        }

        /// <summary>
        /// GetHandler and GetAuthSchemeIndex both return the local file path written by
        /// SetUserName.
        /// </summary>
        public string GetHandler() {
            return localFile.GetText();
        }

        public string GetAuthSchemeIndex() {
            return localFile.GetText();
        }

        private string GetLibraryName() {
            return libraryName.GetText();
        }

        /// <summary>
        /// Resolves lazily. The first call after the cache is cleared asks ResolveLibraryName, and
        /// if that leaves nothing, the raw library name is cached instead, so later calls return
        /// without a server round trip.
        /// </summary>
        private string GetResolvedLibrary() {
            if ((resolvedLibrary.GetLength()) == 0) {
                ResolveLibraryName(libraryName.GetText(), resolvedLibrary);
                if ((resolvedLibrary.GetLength()) == 0) {
                    resolvedLibrary.Set(libraryName.GetText());
                }
            }
            return resolvedLibrary.GetText();
        }

        public void SetUserName(string fileName) {
            localFile.Set(fileName);
        }

        /// <summary>
        /// Stores the operation name only; code in this class that changes the request URL calls
        /// base.ApplySiteRoot instead.
        /// </summary>
        public void ApplySiteRoot(string value) {
            operation.Set(value);
        }

        /// <summary>
        /// Replaces the p_ID value inside the paging token and keeps the rest, or builds a new
        /// token when none exists. Example: the token Paged=TRUE&amp;p_ID=12&amp;x=y with id 40
        /// gives start 16 and the prefix Paged=TRUE&amp;p_ID= plus 40. The text from the next
        /// ampersand is then added back, ending as Paged=TRUE&amp;p_ID=40&amp;x=y. An empty id
        /// clears the token.
        /// </summary>
        public void AppendPagingId(string id) {
            pagingId.Set(id);
            if ((pagingId.GetLength()) == 0) {
                pagingPosition.Clear();
                return;
            }
            if ((pagingPosition.GetLength()) > 0) {
                TextBuilder rest = new TextBuilder();
                int start = pagingPosition.IndexOf("p_ID=") + 5;
                rest.Set(pagingPosition.GetText());
                pagingPosition.Substring(0, start);
                pagingPosition.AppendText(id);
                // The search starts at the old p_ID position, so the ampersand it finds is the one
                // that ended the old id; when there is none, nothing after the id is kept.
                int end = rest.IndexOfFrom("&", start);
                if (end > 0) {
                    rest.KeepLeft(end);
                    pagingPosition.AppendText(rest.GetText());
                }
            }
            else {
                pagingPosition.AppendText("Paged=TRUE&p_ID=");
                pagingPosition.AppendText(id);
            }
        }

        /// <summary>
        /// Resets per-request and listing state to its defaults, including the list of fields read
        /// from each row. rowLimit, docMetaInfo, docComment, versionUrl, lastModified and the
        /// resolved library cache keep their values.
        /// </summary>
        public override void InitializeEndpoints() {
            base.InitializeEndpoints();
            localFile.Clear();
            libraryName.Set("");
            rawEntry.Set("");
            subfolder.Set("");
            pagingId.Set("");
            scope.Set("");
            versions.Clear();
            documentFields.Clear();
            currentFields.b();
            responseText.Set("");
            requestText.Set("");
            commandText.Set("");
            viewId.Set("");
            query.Set("");
            pagingPosition.Clear();
            documentNames.Clear();
            documentReferences.Clear();
            documentCreated.Clear();
            documentModified.Clear();
            documentAuthors.Clear();
            documentCheckedOutBy.Clear();
            documentVersions.Clear();
            documentIsFolder.Clear();
            isUpload = false;
            includeOrderById = true;
            rawFieldNames = false;
            includeFieldsWithViewId = false;
            allowTransferEventOnly = false;
            resolvingLibrary = false;
            statusCode = 0;
            rangeStart = 0;
            // -1 makes the field settings read the current row until DocumentIndex is set.
            documentIndex = -1;
            // Default fields read from every GetListItems row; each name is encoded by
            // EncodeFieldName unless raw field names are in use.
            IncludedFieldNames.Set("LinkFilename,Created Date,Last Modified,Editor,CheckoutUser,owshiddenversion,FSObjType");
        }

        /// <summary>
        /// Turns a text-command reply into an exception when it carries a message. An empty body
        /// throws 909. Otherwise the number after &lt;li&gt;status= up to the next newline goes to
        /// statusCode, and the text after msg= up to its newline becomes the 909 message. Example:
        /// text followed by &lt;li&gt;status=5, a newline, msg=Locked and a newline sets statusCode
        /// to 5 and throws with Locked. A reply with a status but no msg= returns normally.
        /// </summary>
        private void CheckServerResponse(string body) {
            if ((GetStringLength(body)) == 0) {
                throw new SoapException(909, "Request error, empty http response.");
            }
            else {
                string decoded = AttributeMatcher.DJ(body);
                TextBuilder message = new TextBuilder();
                message.Set(decoded);
                TextBuilder status = new TextBuilder();
                status.Set(decoded);
                int statusAt = status.IndexOf("<li>status=");
                if (statusAt > 0) {
                    // 11 is the length of <li>status=, so the kept range starts right after it and
                    // ends before the newline.
                    status.Substring(statusAt + 11, status.IndexOfCharFrom('\n', statusAt));
                    statusCode = status.GetInt();
                }
                else {
                    statusCode = 0;
                }
                int messageAt = message.IndexOf("msg=");
                if (messageAt > 0) {
                    // Adding 4 skips msg= itself.
                    message.Substring(messageAt + 4, message.IndexOfCharFrom('\n', messageAt));
                    throw new SoapException(909, message.GetText());
                }
                else {
                    return;
                }
            }
        }

        /// <summary>
        /// Sends one text command and copies the reply into result. Headers, cookies and timeout
        /// are set anew after Reset on each call. For uploads, the local file or request stream is
        /// attached and keep-alive is turned off. The URL is SiteUrl when that is set, otherwise a
        /// fixed path under SiteRoot.
        /// </summary>
        private void SendAuthorRequest(TextBuilder body, TextBuilder result) {
            Reset();
            SetStatusValue(1);
            ApplyUsername(base.GetUsername());
            base.SetUserName(base.GetEndpoint());
            SetContentType("application/x-vermeer-urlencoded");
            AddRequestHeader(("X-Vermeer-Content-Type"), "application/x-vermeer-urlencoded");
            ((SoapRequest) this).SetTimeout(0);
            EnsureFormCookies();
            EnsureOnlineCookies();
            // A local file takes precedence over a request stream; with neither, only the command
            // bytes are sent.
            if (isUpload) {
                if ((localFile.GetLength()) > 0) {
                    SetProxy(GetHandler());
                    SetKeepAlive(false);
                }
                else if ((GetRequestStreamValue()) != null) {
                    SetRequestBody(GetRequestStreamValue());
                    SetKeepAlive(false);
                }
            }
            // The command bytes are handed over before the URL and method are set, and the reply
            // is read right after SetHttpMethod.
            SendBytes(body.GetByteArray());
            if (!(SiteUrl.GetLength() > 0)) {
                TextBuilder endpoint = new TextBuilder();
                endpoint.Set(SiteRoot.GetText());
                endpoint.AppendText("_vti_bin/_vti_aut/author.dll");
                base.ApplySiteRoot(endpoint.GetText());
                SetHttpMethod(2);
            }
            else {
                base.ApplySiteRoot(SiteUrl.GetText());
                SetHttpMethod(2);
            }
            result.Set(((SoapRequest) this).GetResponseBody());
            // Cleared after the reply, so the next command is sent without file content unless a
            // caller sets it again.
            isUpload = false;
        }

        /// <summary>
        /// Prefixes each [ or ] with a backslash unless the character before it is already one
        /// (code 92), because square brackets delimit values in the command syntax. Example: a[b]
        /// becomes a\[b\], while a\[b is copied unchanged.
        /// </summary>
        private void EscapeBrackets(string text, TextBuilder target) {
            for (int length = GetStringLength(text), index = 0; index < length; index++) {
                char current = text[index];
                if (current == '[' || current == ']') {
                    int previous;
                    if (index <= 0) {
                        previous = 0;
                    }
                    else {
                        previous = text[index - 1];
                    }
                    if (previous != 92) {
                        target.AppendChar('\\');
                    }
                }
                target.AppendChar(current);
            }
        }

        /// <summary>
        /// Uploads the local file or request stream to the library under remoteName, overwriting
        /// any existing document and leaving it checked in; the DocMetaInfo and DocComment settings
        /// are escaped into the command. ValidateFileNames throws first when no local source exists
        /// or remoteName is empty.
        /// </summary>
        public void SetDomain(string remoteName) {
            TextBuilder name = new TextBuilder();
            name.Set(remoteName);
            EnsureLibrary();
            ValidateFileNames(GetAuthSchemeIndex(), remoteName);
            if ((name.GetLength()) == 0) {
                name.Set(GetAuthSchemeIndex());
                int backslash = name.LastIndexOfChar('\\');
                int slash = name.LastIndexOfChar('/');
                if (backslash != -1 && backslash > slash) {
                    name.KeepAtMost(backslash + 1);
                }
                else if (slash != -1) {
                    name.KeepAtMost(slash + 1);
                }
            }
            // Must be set before SendAuthorRequest so that the file content is attached.
            isUpload = true;
            TextBuilder escaped = new TextBuilder();
            EscapeBrackets(name.GetText(), escaped);
            commandText.Set("method=put+document%3a5%2e0%2e2%2e6738&service_name=&document=[document_name=");
            // The library and name go in through AppendUnescaped here, while the other commands
            // use AppendEscaped for the same parts.
            commandText.AppendUnescaped(GetResolvedLibrary());
            commandText.AppendText("/");
            commandText.AppendUnescaped(escaped.GetText());
            commandText.AppendText(";meta_info=[");
            commandText.AppendEscaped(docMetaInfo.GetText());
            commandText.AppendText("]]&put_option=overwrite&comment=");
            commandText.AppendEscaped(docComment.GetText());
            commandText.AppendText("&keep_checked_out=false\n");
            requestText.Set(commandText.GetText());
            SendAuthorRequest(requestText, responseText);
            CheckServerResponse(responseText.GetText());
        }

        /// <summary>
        /// Creates a folder named folderName at the library root with a create directories command.
        /// An empty name throws 903, and the reply is left in responseText.
        /// </summary>
        public void GetResponseValue(string folderName) {
            EnsureLibrary();
            if ((GetStringLength(folderName)) <= 0) {
                throw new SoapException(903, "The folder name you provided was invalid.");
            }
            TextBuilder escaped = new TextBuilder();
            EscapeBrackets(folderName, escaped);
            commandText.Clear();
            commandText.AppendText("method=create+url-directories%3a5%2e0%2e2%2e6738&urldirs=[[url=");
            commandText.AppendEscaped(GetResolvedLibrary());
            commandText.AppendText("/");
            commandText.AppendEscaped(escaped.GetText());
            commandText.AppendText(";meta_info=[vti_isbrowsable;BR|true;");
            commandText.AppendText("vti_isscriptable;BR|true]]]");
            requestText.Set(commandText.GetText());
            SendAuthorRequest(requestText, responseText);
        }

        /// <summary>
        /// Checks a document in. When a local file path is set, the file is first uploaded through
        /// SetDomain, so one call both uploads and checks in. Then either the SOAP CheckInFile call
        /// or a checkin text command is sent, depending on useSoap. A null or empty remoteName
        /// throws 908 before anything is sent.
        /// </summary>
        public void CompareOrdinal(string remoteName, string comment) {
            EnsureLibrary();
            if (remoteName == null || (remoteName.Length) == 0) {
                throw new SoapException(908, "The remote filename you provided is invalid.");
            }
            if ((localFile.GetLength()) != 0) {
                SetDomain(remoteName);
            }
            if (useSoap) {
                CheckInViaSoap(remoteName, comment, checkInType);
            }
            else {
                TextBuilder escaped = new TextBuilder();
                EscapeBrackets(remoteName, escaped);
                commandText.Set("method=checkin+document%3a5%2e0%2e2%2e6738&document_name=");
                commandText.AppendEscaped(GetResolvedLibrary());
                commandText.AppendText("/");
                commandText.AppendEscaped(escaped.GetText());
                commandText.AppendText("&comment=");
                commandText.AppendEscaped(comment);
                commandText.AppendText("&keep_checked_out=false\n");
                shouldParseResponse = false;
                SendAuthorRequest(commandText, responseText);
                CheckServerResponse(responseText.GetText());
            }
        }

        /// <summary>
        /// Builds the page URL from SiteRoot followed by the escaped library and document names;
        /// CheckinType is added only when type is not -1.
        /// </summary>
        private void CheckInViaSoap(string remoteName, string comment, int type) {
            TextBuilder method = new TextBuilder();
            TextBuilder pageUrl = new TextBuilder();
            TextBuilder typeText = new TextBuilder();
            typeText.AppendInt(type);
            pageUrl.Set(SiteRoot.GetText());
            pageUrl.AppendEscaped(GetResolvedLibrary());
            pageUrl.AppendText("/");
            pageUrl.AppendEscaped(remoteName);
            // Every SOAP call in this class runs base.ApplyCredentials before BuildSoapRequest and
            // then sends through base.SendRequestWithPaths.
            base.ApplyCredentials();
            BuildSoapRequest("CheckInFile", method);
            AddHttpHeader("pageUrl", pageUrl.GetText());
            AddHttpHeader("comment", comment);
            if (type != -1) {
                AddHttpHeader("CheckinType", typeText.GetText());
            }
            base.SendRequestWithPaths(ListsEndpoint.GetText(), method.GetText());
        }

        /// <summary>
        /// Checks a document out. When useSoap is on, it uses the SOAP CheckOutFile call with the
        /// CheckOutToLocal and LastModified settings; otherwise it sends a checkout text command.
        /// </summary>
        public void CheckOutFile(string remoteName) {
            EnsureLibrary();
            if (useSoap) {
                CheckOutViaSoap(remoteName, checkOutToLocal, lastModified.GetText());
            }
            else {
                TextBuilder escaped = new TextBuilder();
                EscapeBrackets(remoteName, escaped);
                commandText.Set("method=checkout+document%3a5%2e0%2e2%2e6738&document_name=");
                commandText.AppendEscaped(GetResolvedLibrary());
                commandText.AppendText("/");
                commandText.AppendEscaped(escaped.GetText());
                shouldParseResponse = false;
                SendAuthorRequest(commandText, responseText);
                CheckServerResponse(responseText.GetText());
            }
        }

        /// <summary>
        /// Follows the same pattern as CheckInViaSoap, with checkoutToLocal sent as true or false
        /// and lastmodified passed as given.
        /// </summary>
        private void CheckOutViaSoap(string remoteName, bool toLocal, string modified) {
            TextBuilder method = new TextBuilder();
            TextBuilder pageUrl = new TextBuilder();
            pageUrl.Set(SiteRoot.GetText());
            pageUrl.AppendEscaped(GetResolvedLibrary());
            pageUrl.AppendText("/");
            pageUrl.AppendEscaped(remoteName);
            base.ApplyCredentials();
            BuildSoapRequest("CheckOutFile", method);
            AddHttpHeader("pageUrl", pageUrl.GetText());
            AddHttpHeader("checkoutToLocal", toLocal ? "true" : "false");
            AddHttpHeader("lastmodified", modified);
            base.SendRequestWithPaths(ListsEndpoint.GetText(), method.GetText());
        }

        /// <summary>
        /// Releases a check-out with an uncheckout text command; an empty name throws 908.
        /// </summary>
        public void UndoCheckOut(string remoteName) {
            EnsureLibrary();
            if ((remoteName.Length) == 0) {
                throw new SoapException(908, "The remote filename you provided is invalid.");
            }
            TextBuilder escaped = new TextBuilder();
            EscapeBrackets(remoteName, escaped);
            commandText.Set("method=uncheckout+document%3a5%2e0%2e2%2e6738&rlsshortterm=false&document_name=");
            commandText.AppendEscaped(GetResolvedLibrary());
            commandText.AppendText("/");
            commandText.AppendEscaped(escaped.GetText());
            shouldParseResponse = false;
            SendAuthorRequest(commandText, responseText);
            CheckServerResponse(responseText.GetText());
        }

        /// <summary>
        /// Deletes one document by sending its library path as the only entry of url_list.
        /// </summary>
        public void DeleteDocument(string remoteName) {
            EnsureLibrary();
            if ((remoteName.Length) == 0) {
                throw new SoapException(908, "The remote filename you provided is invalid.");
            }
            TextBuilder escaped = new TextBuilder();
            EscapeBrackets(remoteName, escaped);
            commandText.Set("method=remove+documents%3a5%2e0%2e2%2e6738&url_list=[");
            commandText.AppendEscaped(GetResolvedLibrary());
            commandText.AppendText("/");
            commandText.AppendEscaped(escaped.GetText());
            commandText.AppendText("]");
            shouldParseResponse = false;
            SendAuthorRequest(commandText, responseText);
            CheckServerResponse(responseText.GetText());
        }

        /// <summary>
        /// Downloads remoteName, or the one-shot VersionURL, into the response stream when one is
        /// set and otherwise into the local file. The destination check is skipped when the
        /// operation is DownloadDocument or allowTransferEventOnly is on.
        /// </summary>
        public void DownloadFile(string remoteName) {
            EnsureLibrary();
            if (!(operation.EqualsIgnoreCase("DownloadDocument")) && !allowTransferEventOnly && (localFile.GetLength()) == 0 && (GetResponseStreamValue()) == null) {
                throw new SoapException(908, "The local filename you provided is invalid.");
            }
            if ((remoteName.Length) == 0) {
                throw new SoapException(908, "The remote filename you provided is invalid.");
            }
            else {
                Reset();
                SetStatusValue(1);
                ApplyUsername(base.GetUsername());
                base.SetUserName(base.GetEndpoint());
                EnsureFormCookies();
                EnsureOnlineCookies();
                bool hasRange = false;
                // A positive rangeStart adds Range: bytes=N so the transfer starts at byte N; for
                // example, 1024 gives bytes=1024.
                if (rangeStart > 0) {
                    AddRequestHeader("Range", "bytes=" + rangeStart);
                    hasRange = true;
                }
                // A response stream wins over the local file as the download target.
                if ((GetResponseStreamValue()) != null) {
                    SetResponseSink(GetResponseStreamValue());
                }
                else {
                    SetLocalFilePath(GetHandler());
                }
                // Without a version URL, the address is built from SiteRoot, the resolved library
                // and the name. It goes through _layouts/download.aspx with the escaped path when
                // base.GetAuthSchemeIndex returns 7, and is a direct path otherwise.
                if ((versionUrl.GetLength()) == 0) {
                    commandText.Set(SiteRoot.GetText());
                    if ((base.GetAuthSchemeIndex()) == 7) {
                        commandText.AppendText("_layouts/download.aspx?SourceUrl=");
                        commandText.AppendEscaped(GetResolvedLibrary() + "/" + remoteName);
                    }
                    else {
                        commandText.AppendUnescaped(GetResolvedLibrary());
                        commandText.AppendText("/");
                        commandText.AppendUnescaped(remoteName);
                    }
                }
                else {
                    commandText.CopyFrom(versionUrl);
                }
                shouldParseResponse = false;
                // base.ApplySiteRoot sets the request URL; this class's own ApplySiteRoot would
                // only change the operation name.
                base.ApplySiteRoot(commandText.GetText());
                SetInnerHandler(sink);
                // The finally block removes the Range header even when the request throws, so a
                // later request on this connection does not inherit it.
                try {
                    SetHttpMethod(1);
                }
                finally {
                    if (hasRange) {
                        AddRequestHeader("Range", null);
                    }
                }
                // Reached only when the request did not throw, so after a failed download the
                // version URL is still set.
                if ((versionUrl.GetLength()) > 0) {
                    versionUrl.Clear();
                }
            }
        }

        /// <summary>
        /// Lists the library's items with GetListItems and sends each row three ways: to the sink
        /// through ReportListItem, into currentFields, and, when storeDocumentList is on, into the
        /// parallel document lists and documentFields. It also captures the next-page token into
        /// pagingPosition and its p_ID into pagingId, and BuildQueryOptions sends that token on the
        /// next call.
        /// </summary>
        public void GetResponseBody() {
            TextBuilder method = new TextBuilder();
            TextBuilder options = new TextBuilder();
            EnsureLibrary();
            base.ApplyCredentials();
            BuildSoapRequest("GetListItems", method);
            AddHttpHeader("listName", GetLibraryName());
            AddHttpHeader("viewName", viewId.GetText());
            if ((query.GetLength()) > 0) {
                SetProperty("query", query.GetText());
            }
            else {
                // With no custom query, rows are ordered by ID unless IncludeOrderById is off; in
                // that case an empty query is sent.
                SetProperty("query", includeOrderById ? "<Query><OrderBy><FieldRef Name=\"ID\" /></OrderBy></Query>" : "");
            }
            TextBuilder viewFields = new TextBuilder();
            BuildViewFields(viewFields, rawFieldNames);
            // viewFields is sent when IncludeFieldsWithViewId is on or when no view is named; with
            // a view named and the flag off, it is sent empty.
            SetProperty("viewFields", includeFieldsWithViewId ? viewFields.GetText() : (viewId.GetLength()) > 0 ? "" : viewFields.GetText());
            AddHttpHeader("rowLimit", rowLimit.GetText());
            BuildQueryOptions(options);
            SetProperty("queryOptions", options.GetText());
            AddHttpHeader("webID", "");
            SetAttachmentsEnabled(true);
            // The path selects each row element of the response, and the loop below walks the
            // matches through attachments.
            base.SendRequestWithPaths(ListsEndpoint.GetText(), method.GetText() + "/listitems/rs:data/*/");
            TextBuilder position = new TextBuilder();
            pagingId.Clear();
            // Example: the token Paged=TRUE&p_ID=12 gives start 16 and no following ampersand, so
            // the substring runs to the end and pagingId becomes 12. Without Paged=TRUE, pagingId
            // stays empty while pagingPosition still holds whatever the response gave.
            pagingPosition.Set(base.GetResponseValue("ListItemCollectionPositionNext"));
            position.Set(pagingPosition.GetText());
            if ((position.IndexOf("Paged=TRUE")) > -1) {
                int start = position.IndexOf("p_ID=") + 5;
                int end = position.IndexOfFrom("&", start);
                position.Substring(start, end > 0 ? end : position.GetLength());
                pagingId.Set(position.GetText());
            }
            if (storeDocumentList) {
                documentNames.Clear();
                documentReferences.Clear();
                documentCreated.Clear();
                documentModified.Clear();
                documentAuthors.Clear();
                documentCheckedOutBy.Clear();
                documentVersions.Clear();
                documentIsFolder.Clear();
                documentFields.Clear();
            }
            // Reset so that the field settings read the row parsed last until DocumentIndex is set
            // again.
            documentIndex = -1;
            // Splits IncludedFieldNames on commas into two aligned lists. fieldNames keeps the
            // names as given and supplies the keys of the field maps; encodedNames holds the form
            // looked up in the response.
            LineReader fieldTokens = new LineReader(IncludedFieldNames.GetText(), ",");
            StringList encodedNames = new StringList();
            StringList fieldNames = new StringList();
            while (fieldTokens.a()) {
                string fieldName = fieldTokens.v();
                TextBuilder encoded = new TextBuilder();
                fieldNames.Add(fieldName);
                if (!rawFieldNames) {
                    TextBuilder source = new TextBuilder();
                    source.Set(fieldName);
                    EncodeFieldName(source, encoded);
                    encodedNames.Add(encoded.GetText());
                }
                else {
                    encodedNames.Add(fieldName);
                }
            }
            for (int row = 0; row < attachments.GetCount(); row++) {
                // pendingPart points the base response reader at this row, so every ReadFieldValue
                // below reads from it.
                pendingPart = attachments.Get(row);
                FieldMap rowFields = new FieldMap();
                currentFields.b();
                for (int field = 0; field < encodedNames.Count(); field++) {
                    TextBuilder value = new TextBuilder();
                    TextBuilder key = new TextBuilder();
                    key.Set("ows_");
                    key.AppendText(encodedNames.GetItemText(field));
                    // The ows_ prefixed attribute is tried first and the bare encoded name second;
                    // empty values are not stored.
                    ReadFieldValue(key.GetText(), value);
                    if ((value.GetLength()) == 0) {
                        ReadFieldValue(encodedNames.GetItemText(field), value);
                    }
                    if ((value.GetLength()) > 0) {
                        // Values are keyed by the unencoded name from IncludedFieldNames.
                        currentFields.q(fieldNames.GetItemText(field), value.GetText());
                        if (storeDocumentList) {
                            rowFields.q(fieldNames.GetItemText(field), value.GetText());
                        }
                    }
                }
                TextBuilder fileName = new TextBuilder();
                TextBuilder fileRef = new TextBuilder();
                TextBuilder created = new TextBuilder();
                TextBuilder modified = new TextBuilder();
                TextBuilder editor = new TextBuilder();
                TextBuilder checkedOutBy = new TextBuilder();
                TextBuilder version = new TextBuilder();
                TextBuilder objectType = new TextBuilder();
                // These fixed attributes are read whatever IncludedFieldNames holds. LinkFilename
                // falls back to NameOrTitle, and an FSObjType of 1, compared ignoring case, marks
                // a folder.
                ReadFieldValue("ows_LinkFilename", fileName);
                if ((fileName.GetLength()) == 0) {
                    ReadFieldValue("ows_NameOrTitle", fileName);
                }
                ReadFieldValue("ows_FileRef", fileRef);
                ReadFieldValue("ows_Created_x0020_Date", created);
                ReadFieldValue("ows_Last_x0020_Modified", modified);
                ReadFieldValue("ows_Editor", editor);
                ReadFieldValue("ows_CheckoutUser", checkedOutBy);
                ReadFieldValue("ows_owshiddenversion", version);
                ReadFieldValue("ows_FSObjType", objectType);
                ReportListItem(fileName.GetText(), fileRef.GetText(), created.GetText(), modified.GetText(), editor.GetText(), checkedOutBy.GetText(), version.GetText(), CompareIgnoreCase(objectType.GetText(), "1") == 0);
                // Cleared after each row, so a RawEntry value stored earlier is gone once at least
                // one row has been read.
                rawEntry.Clear();
                if (storeDocumentList) {
                    documentNames.Add(fileName.GetText());
                    documentReferences.Add(fileRef.GetText());
                    documentCreated.Add(created.GetText());
                    documentModified.Add(modified.GetText());
                    documentAuthors.Add(editor.GetText());
                    documentCheckedOutBy.Add(checkedOutBy.GetText());
                    documentVersions.Add(version.GetText());
                    // Stored as the text True or False, so the DocumentIsFolder setting can return
                    // it directly.
                    documentIsFolder.Add(CompareIgnoreCase(objectType.GetText(), "1") == 0 ? "True" : "False");
                    documentFields.Add(rowFields);
                }
            }
        }

        /// <summary>
        /// Reads a response attribute of the current row and drops everything up to and including
        /// the first ;# separator. Examples: 12;#Report.docx gives Report.docx, 12;# gives an empty
        /// value, and text without the separator is kept whole.
        /// </summary>
        private void ReadFieldValue(string name, TextBuilder value) {
            TextBuilder separator = new TextBuilder();
            value.Set(base.GetResponseValue(name));
            separator.Set(";#");
            int at = value.IndexOf(separator.GetText());
            if (at >= 0) {
                if ((at + separator.GetLength()) == value.GetLength()) {
                    value.Clear();
                    return;
                }
                value.KeepLeft(at + separator.GetLength());
            }
        }

        /// <summary>
        /// The local check passes when either a local name or a request stream exists, and only
        /// then is remoteName checked; both failures throw 908.
        /// </summary>
        private void ValidateFileNames(string localName, string remoteName) {
            if ((localName.Length) == 0 && (GetRequestStreamValue()) == null) {
                throw new SoapException(908, "The local filename you provided is invalid.");
            }
            else if ((remoteName.Length) == 0) {
                throw new SoapException(908, "The remote filename you provided is invalid.");
            }
        }

        /// <summary>
        /// Precondition for most operations. It validates the site URL, throws 904 when no library
        /// name is set, and fills the resolvedLibrary cache the same way GetResolvedLibrary does.
        /// </summary>
        private void EnsureLibrary() {
            resolvingLibrary = true;
            ValidateSiteUrl();
            if ((libraryName.GetLength()) == 0) {
                throw new SoapException(904, "No Library has been specified.");
            }
            else {
                if ((resolvedLibrary.GetLength()) == 0) {
                    ResolveLibraryName(libraryName.GetText(), resolvedLibrary);
                    if ((resolvedLibrary.GetLength()) == 0) {
                        resolvedLibrary.Set(libraryName.GetText());
                    }
                }
                resolvingLibrary = false;
                return;
            }
        }

        /// <summary>
        /// Sets the library name and clears the cached resolution only when base.CompareOrdinal
        /// finds the name different, so repeating the same name keeps the cache.
        /// </summary>
        public void GetOptionValue(string name) {
            if (base.CompareOrdinal(name, libraryName.GetText()) != 0) {
                resolvedLibrary.Clear();
                libraryName.Set(name);
            }
        }

        /// <summary>
        /// Moves with docopy set to false; the shared MoveOrCopyDocument builds the command.
        /// </summary>
        public void MoveDocument(string sourceName, string targetFolder, string newName) {
            MoveOrCopyDocument(sourceName, targetFolder, newName, false);
        }

        /// <summary>
        /// Finds the first item whose LinkFilename equals fileName and returns its Id and FileRef,
        /// plus DocumentId and DocumentIdUrl when present. Those two come from the lines of
        /// ows_MetaInfo when that field is non-empty, and otherwise from ows__dlc_DocIdUrl. No
        /// match returns an empty map. The raw library name is sent, without EnsureLibrary.
        /// </summary>
        public ValueMap<string, string> GetDocumentByLinkFilename(string fileName) {
            TextBuilder method = new TextBuilder();
            TextBuilder camlQuery = new TextBuilder();
            TextBuilder metaInfo = new TextBuilder();
            TextBuilder line = new TextBuilder();
            TextBuilder options = new TextBuilder();
            ValueMap<string, string> result = new ValueMap<string, string>();
            camlQuery.Set("<Query><Where><Eq><FieldRef Name='LinkFilename'/><Value Type='Text'>");
            // SecurityElement.Escape replaces XML special characters, so the name cannot break the
            // query markup.
            camlQuery.AppendText(SecurityElement.Escape(fileName));
            camlQuery.AppendText("</Value></Eq></Where></Query>");
            base.ApplyCredentials();
            BuildSoapRequest("GetListItems", method);
            BuildQueryOptions(options);
            AddHttpHeader("listName", GetLibraryName());
            SetProperty("queryOptions", options.GetText());
            SetProperty("query", camlQuery.GetText());
            SetAttachmentsEnabled(true);
            base.SendRequestWithPaths(ListsEndpoint.GetText(), "/soap:Envelope/soap:Body/GetListItemsResponse/GetListItemsResult/listitems/rs:data/*/");
            if ((attachments.GetCount()) > 0) {
                JsonNodeBuilder item = attachments.Get(0);
                result.MI("Id", item.jlu("ows_ID"));
                string fileRef = item.jlu("ows_FileRef");
                // FileRef is cut after its first ;#, as ReadFieldValue does for listing fields.
                if (AttributeMatcher.Ia(fileRef, ";#", false)) {
                    fileRef = StringHelper.Substring(fileRef, fileRef.IndexOf(";#") + 2);
                }
                result.MI("FileRef", fileRef);
                metaInfo.Set(item.jlu("ows_MetaInfo"));
                if ((metaInfo.GetLength()) > 0) {
                    LineReader lines = new LineReader(metaInfo.GetText(), "\r\n");
                    while (lines.a()) {
                        line.Set(lines.v());
                        if (line.StartsWith("_dlc_DocId:")) {
                            // KeepLeft drops the leading characters here and keeps the text from
                            // offset 14.
                            line.KeepLeft(14);
                            result.MI("DocumentId", line.GetText());
                        }
                        else if (line.StartsWith("_dlc_DocIdUrl:")) {
                            // Keeps the text from offset 17 up to the first comma and space.
                            line.Substring(17, line.IndexOf(", "));
                            result.MI("DocumentIdUrl", line.GetText());
                        }
                    }
                }
                else {
                    string docIdUrl = item.jlu("ows__dlc_DocIdUrl");
                    // The combined value is split at its comma and space; the first part is stored
                    // as DocumentIdUrl and the second as DocumentId.
                    if (!(AttributeMatcher.IsNullOrEmpty(docIdUrl)) && AttributeMatcher.Ia(docIdUrl, ", ", false)) {
                        string[] parts = AttributeMatcher.Split(docIdUrl, ", ");
                        result.MI("DocumentIdUrl", parts[0]);
                        result.MI("DocumentId", parts[1]);
                    }
                }
            }
            else {
                return result;
            }
            return result;
        }

        /// <summary>
        /// Fetches the version history of remoteName, using the resolved library, a slash and the
        /// escaped name as the fileName parameter. Each returned result element becomes a
        /// VersionRecord that is added to versions and passed to ReportVersion, so the accessors
        /// above and the sink see the same records.
        /// </summary>
        public void GetVersions(string remoteName) {
            TextBuilder method = new TextBuilder();
            TextBuilder fileName = new TextBuilder();
            EnsureLibrary();
            versions.Clear();
            base.ApplyCredentials();
            BuildSoapRequest("GetVersions", method);
            fileName.Set(GetResolvedLibrary());
            // A slash is added only when the library path lacks one, so Lib and Lib/ both lead to
            // Lib/name.
            if (!(fileName.EndsWith("/"))) {
                fileName.AppendText("/");
            }
            fileName.AppendEscaped(remoteName);
            AddHttpHeader("fileName", fileName.GetText());
            SetAttachmentsEnabled(true);
            // Two paths joined by a semicolon: the results element and each result inside it.
            base.SendRequestWithPaths(VersionsEndpoint.GetText(), method.GetText() + "/results;" + method.GetText() + "/results/result");
            for (int index = 0; index < attachments.GetCount(); index++) {
                VersionRecord version = new VersionRecord();
                pendingPart = attachments.Get(index);
                version.U(base.GetResponseValue("version"));
                version.r(base.GetResponseValue("url"));
                version.T(base.GetResponseValue("createdBy"));
                version.w(base.GetResponseValue("comments"));
                version.x(base.GetResponseValue("created"));
                version.p(ParseInt(base.GetResponseValue("size")));
                versions.Add(version);
                ReportVersion(version.m(), version.s(), version.T(), version.L(), version.v(), version.U());
            }
        }

        /// <summary>
        /// Requests meta info for documentName with a getDocsMetaInfo command. Unlike the other
        /// commands, the name goes into url_list with bracket escaping only and without the library
        /// prefix.
        /// </summary>
        public void GetDocsMetaInfo(string documentName) {
            EnsureLibrary();
            TextBuilder escaped = new TextBuilder();
            if ((GetStringLength(documentName)) == 0) {
                throw new SoapException(908, "The document name you provided is invalid.");
            }
            EscapeBrackets(documentName, escaped);
            commandText.Set("method=getDocsMetaInfo:");
            commandText.AppendText("&url_list=[");
            commandText.AppendText(escaped.GetText());
            commandText.AppendText("]");
            commandText.AppendText("&listHiddenDocs=true&listLinkInfo=true");
            commandText.AppendText("\n");
            requestText.Set(commandText.GetText());
            shouldParseResponse = false;
            SendAuthorRequest(requestText, responseText);
            CheckServerResponse(responseText.GetText());
        }

        /// <summary>
        /// Sends a get document command for the library path of documentName and leaves the reply
        /// in responseText.
        /// </summary>
        public void GetDocument(string documentName) {
            EnsureLibrary();
            TextBuilder escaped = new TextBuilder();
            if ((GetStringLength(documentName)) == 0) {
                throw new SoapException(908, "The document name you provided is invalid.");
            }
            EscapeBrackets(documentName, escaped);
            commandText.Set("method=get document:");
            commandText.AppendText("&service_name=/");
            commandText.AppendText("&document_name=");
            commandText.AppendEscaped(GetResolvedLibrary());
            commandText.AppendText("/");
            commandText.AppendEscaped(escaped.GetText());
            commandText.AppendText("&get_option=none");
            commandText.AppendText("\n");
            requestText.Set(commandText.GetText());
            SendAuthorRequest(requestText, responseText);
        }

        /// <summary>
        /// Builds one move command for both move and copy, with docopy carrying the copy flag.
        /// Example: source a.docx, an empty target and new name b.docx give oldUrl Lib/a.docx and
        /// newUrl Lib/b.docx, where Lib is the resolved library. A named target is used as is when
        /// resolveLibraryNames is off; otherwise it is resolved like the library and kept as typed
        /// when resolution finds nothing.
        /// </summary>
        private void MoveOrCopyDocument(string sourceName, string targetFolder, string newName, bool copy) {
            EnsureLibrary();
            TextBuilder oldUrl = new TextBuilder();
            TextBuilder newUrl = new TextBuilder();
            TextBuilder escapedSource = new TextBuilder();
            TextBuilder escapedTarget = new TextBuilder();
            if ((GetStringLength(sourceName)) == 0) {
                throw new SoapException(908, "The document name you provided is invalid.");
            }
            if ((GetStringLength(newName)) == 0) {
                throw new SoapException(908, "The new document name you provided is invalid.");
            }
            EscapeBrackets(sourceName, escapedSource);
            oldUrl.Set(GetResolvedLibrary());
            oldUrl.AppendText("/");
            oldUrl.AppendEscaped(escapedSource.GetText());
            if (targetFolder == null || (targetFolder.Length) == 0) {
                newUrl.Set(GetResolvedLibrary());
            }
            else if (!resolveLibraryNames) {
                newUrl.Set(targetFolder);
            }
            else {
                TextBuilder resolved = new TextBuilder();
                ResolveLibraryName(targetFolder, resolved);
                newUrl.Set((resolved.GetLength()) == 0 ? targetFolder : resolved.GetText());
            }
            EscapeBrackets(newName, escapedTarget);
            newUrl.AppendText("/");
            newUrl.AppendEscaped(escapedTarget.GetText());
            commandText.Set("method=move+document%3a5%2e0%2e2%2e6738&service_name=&oldUrl=");
            commandText.AppendText(oldUrl.GetText());
            commandText.AppendText("&newUrl=");
            commandText.AppendText(newUrl.GetText());
            commandText.AppendText("&url_list=[]&rename_option=findbacklinks&docopy=");
            commandText.AppendText(copy ? "true" : "false");
            requestText.Set(commandText.GetText());
            shouldParseResponse = false;
            SendAuthorRequest(requestText, responseText);
            CheckServerResponse(responseText.GetText());
        }

        /// <summary>
        /// Maps a list name to the URL segment of a matching library. With resolution on, the text
        /// before the first slash is matched and the rest is appended again. Each list from
        /// GetListCollection yields the segment before /Forms/ in its DefaultViewUrl, and the first
        /// list whose title or segment contains the name wins. Example: Shared/Sub against
        /// /sites/a/Shared Documents/Forms/AllItems.aspx gives Shared Documents/Sub. With
        /// resolution off, the result is the name with characters outside codes 1 to 128 removed.
        /// </summary>
        private void ResolveLibraryName(string name, TextBuilder result) {
            if (resolveLibraryNames) {
                TextBuilder method = new TextBuilder();
                TextBuilder title = new TextBuilder();
                TextBuilder viewUrl = new TextBuilder();
                TextBuilder listName = new TextBuilder();
                TextBuilder remainder = new TextBuilder();
                listName.Set(name);
                int slash = listName.IndexOf("/");
                if (slash != -1) {
                    remainder.Set(name);
                    listName.Substring(0, slash);
                    remainder.KeepLeft(slash);
                }
                base.ApplyCredentials();
                BuildSoapRequest("GetListCollection", method);
                SetAttachmentsEnabled(true);
                base.SendRequestWithPaths(ListsEndpoint.GetText(), method.GetText() + "/Lists/*/");
                for (int index = 0; index < attachments.GetCount(); index++) {
                    pendingPart = attachments.Get(index);
                    viewUrl.Set(base.GetResponseValue("DefaultViewUrl"));
                    title.Set(base.GetResponseValue("Title"));
                    // A view URL without /Forms/ after its first character is cleared, so that
                    // list can never match.
                    if ((viewUrl.IndexOf("/Forms/")) > 0) {
                        viewUrl.Substring(0, viewUrl.LastIndexOf("/Forms/"));
                        viewUrl.KeepLeft(viewUrl.LastIndexOf("/") + 1);
                    }
                    else {
                        viewUrl.Clear();
                    }
                    if ((viewUrl.GetLength()) > 0) {
                        if (title.Contains(listName.GetText()) || viewUrl.Contains(listName.GetText())) {
                            result.Set(viewUrl.GetText());
                            break;
                        }
                    }
                }
                if ((remainder.GetLength()) > 0) {
                    result.AppendText(remainder.GetText());
                }
                ((SoapRequest) this).SetTimeout((int) base.GetHandler());
            }
            else {
                TextBuilder source = new TextBuilder();
                result.Clear();
                source.Set(name);
                for (int index = 0; index < source.GetLength(); index++) {
                    char current = source.CharAt(index);
                    if (current > '\0' && current <= '\u0080') {
                        result.AppendChar(current);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the QueryOptions element from the Subfolder, paging token and Scope settings,
        /// adding each only when it is non-empty. Example: with library Docs resolved to Shared
        /// Documents, Subfolder Docs/Reports becomes Shared Documents/Reports before EncodeValue
        /// runs on it.
        /// </summary>
        private void BuildQueryOptions(TextBuilder options) {
            options.Set("<QueryOptions>");
            if ((subfolder.GetLength()) > 0) {
                TextBuilder folder = new TextBuilder();
                // The prefix is swapped for the resolved library only when resolution is on;
                // otherwise Subfolder is sent as given.
                if (subfolder.StartsWith(GetLibraryName()) && resolveLibraryNames) {
                    TextBuilder relative = new TextBuilder();
                    relative.AppendText(subfolder.GetText());
                    relative.KeepLeft(GetLibraryName().Length);
                    folder.AppendText(GetResolvedLibrary());
                    folder.AppendText(relative.GetText());
                }
                else {
                    folder.Set(subfolder.GetText());
                }
                options.AppendText("<Folder>");
                // EncodeValue runs on the folder text only, before it is placed between the Folder
                // tags.
                EncodeValue(folder);
                options.AppendText(folder.GetText());
                options.AppendText("</Folder>");
            }
            if ((pagingPosition.GetLength()) > 0) {
                options.AppendText("<Paging ListItemCollectionPositionNext=\"");
                // The token is added through AppendNormalized, unlike the Scope value, which is
                // appended as is.
                options.AppendNormalized(pagingPosition.GetText());
                options.AppendText("\" />");
            }
            if ((scope.GetLength()) > 0) {
                options.AppendText("<ViewAttributes Scope=\"");
                options.AppendText(scope.GetText());
                options.AppendText("\" />");
            }
            options.AppendText("</QueryOptions>");
        }

        /// <summary>
        /// Handles named settings. A setting with no value returns the current value as text, and
        /// one with a value stores it and returns an empty string. Per-document entries such as
        /// DocumentFileName are read-only and take their row from ParseIndex. Names not matched
        /// here go to the base class.
        /// </summary>
        protected internal override string ProcessSetting(SettingPair setting) {
            if (setting.NameIs("RowLimit")) {
                if (setting.HasNoValue()) {
                    return rowLimit.GetText();
                }
                rowLimit.Set(setting.GetValueString());
            }
            else if (setting.NameIs("RawEntry")) {
                if (setting.HasNoValue()) {
                    return rawEntry.GetText();
                }
                rawEntry.Set(setting.GetValueString());
            }
            else if (setting.NameIs("Subfolder")) {
                if (setting.HasNoValue()) {
                    return subfolder.GetText();
                }
                subfolder.Set(setting.GetValueString());
            }
            else if (setting.NameIs("DocMetaInfo")) {
                if (setting.HasNoValue()) {
                    return docMetaInfo.GetText();
                }
                docMetaInfo.Set(setting.GetValueString());
            }
            else if (setting.NameIs("DocComment")) {
                if (setting.HasNoValue()) {
                    return docComment.GetText();
                }
                docComment.Set(setting.GetValueString());
            }
            else if (setting.NameIs("PagingId")) {
                if (setting.HasNoValue()) {
                    return pagingId.GetText();
                }
                // Goes through AppendPagingId so that the full paging token is rewritten around
                // the new id.
                AppendPagingId(setting.GetValueString());
            }
            else if (setting.NameIs("Scope")) {
                if (setting.HasNoValue()) {
                    return scope.GetText();
                }
                scope.Set(setting.GetValueString());
            }
            else if (setting.NameIs("VersionURL")) {
                if (setting.HasNoValue()) {
                    return versionUrl.GetText();
                }
                // VersionURL, LibraryName, LastModified and Query store GetValue, while the other
                // text settings store GetValueString.
                versionUrl.Set(setting.GetValue());
            }
            else if (setting.NameIs("ResolveLibraryNames")) {
                if (setting.HasNoValue()) {
                    // Boolean settings are read back through string concatenation, which gives
                    // True or False.
                    return resolveLibraryNames + "";
                }
                resolveLibraryNames = setting.GetValueAsBool();
            }
            else if (setting.NameIs("LibraryName")) {
                if (setting.HasNoValue()) {
                    // Reading LibraryName resolves first and can trigger a site lookup. Writing it
                    // sets the resolved cache directly and leaves the raw library name untouched.
                    EnsureLibrary();
                    return resolvedLibrary.GetText();
                }
                resolvedLibrary.Set(setting.GetValue());
            }
            else if (setting.NameIs("ViewId")) {
                if (setting.HasNoValue()) {
                    return viewId.GetText();
                }
                viewId.Set(setting.GetValueString());
            }
            else if (setting.NameIs("UseSOAP")) {
                if (setting.HasNoValue()) {
                    return useSoap + "";
                }
                useSoap = setting.GetValueAsBool();
            }
            else if (setting.NameIs("CheckInType")) {
                if (setting.HasNoValue()) {
                    return checkInType + "";
                }
                // Sent as CheckinType on SOAP check-ins unless it is -1.
                checkInType = setting.GetValueAsInt();
            }
            else if (setting.NameIs("CheckOutToLocal")) {
                if (setting.HasNoValue()) {
                    return checkOutToLocal + "";
                }
                checkOutToLocal = setting.GetValueAsBool();
            }
            else if (setting.NameIs("LastModified")) {
                if (setting.HasNoValue()) {
                    return lastModified.GetText() + "";
                }
                lastModified.Set(setting.GetValue());
            }
            else if (setting.NameIs("StoreDocumentList")) {
                if (setting.HasNoValue()) {
                    return storeDocumentList + "";
                }
                storeDocumentList = setting.GetValueAsBool();
            }
            else if (setting.NameIs("DocumentCount")) {
                if (setting.HasNoValue()) {
                    // Counts documentNames, which only GetResponseBody fills, and only while
                    // storeDocumentList is on; a supplied value is ignored.
                    return documentNames.Count() + "";
                }
            }
            else if (setting.NameIs("DocumentIndex")) {
                if (setting.HasNoValue()) {
                    return documentIndex + "";
                }
                // Any integer is accepted; the field settings treat a negative value as the
                // current row.
                int index = setting.GetValueAsInt();
                documentIndex = index;
            }
            else if (setting.NameIs("DocumentFileName")) {
                if (setting.HasNoValue()) {
                    int index = setting.ParseIndex();
                    // An out-of-range index gives an empty string instead of throwing, and the
                    // same check guards each per-document setting below.
                    if (index < 0 || index >= documentNames.Count()) {
                        return "";
                    }
                    return documentNames.GetItemText(index);
                }
            }
            else if (setting.NameIs("DocumentFileReference")) {
                if (setting.HasNoValue()) {
                    int index = setting.ParseIndex();
                    if (index < 0 || index >= documentReferences.Count()) {
                        return "";
                    }
                    return documentReferences.GetItemText(index);
                }
            }
            else if (setting.NameIs("DocumentCreated")) {
                if (setting.HasNoValue()) {
                    int index = setting.ParseIndex();
                    if (index < 0 || index >= documentCreated.Count()) {
                        return "";
                    }
                    return documentCreated.GetItemText(index);
                }
            }
            else if (setting.NameIs("DocumentModified")) {
                if (setting.HasNoValue()) {
                    int index = setting.ParseIndex();
                    if (index < 0 || index >= documentModified.Count()) {
                        return "";
                    }
                    return documentModified.GetItemText(index);
                }
            }
            else if (setting.NameIs("DocumentAuthor")) {
                if (setting.HasNoValue()) {
                    int index = setting.ParseIndex();
                    if (index < 0 || index >= documentAuthors.Count()) {
                        return "";
                    }
                    return documentAuthors.GetItemText(index);
                }
            }
            else if (setting.NameIs("DocumentCheckedOutBy")) {
                if (setting.HasNoValue()) {
                    int index = setting.ParseIndex();
                    if (index < 0 || index >= documentCheckedOutBy.Count()) {
                        return "";
                    }
                    return documentCheckedOutBy.GetItemText(index);
                }
            }
            else if (setting.NameIs("DocumentSourceControlVersion")) {
                if (setting.HasNoValue()) {
                    int index = setting.ParseIndex();
                    if (index < 0 || index >= documentVersions.Count()) {
                        return "";
                    }
                    return documentVersions.GetItemText(index);
                }
            }
            else if (setting.NameIs("DocumentIsFolder")) {
                if (setting.HasNoValue()) {
                    int index = setting.ParseIndex();
                    if (index < 0 || index >= documentIsFolder.Count()) {
                        return "";
                    }
                    return documentIsFolder.GetItemText(index);
                }
            }
            else if (setting.NameIs("IncludeOrderById")) {
                if (setting.HasNoValue()) {
                    return includeOrderById + "";
                }
                includeOrderById = setting.GetValueAsBool();
            }
            else if (setting.NameIs("DocumentFieldCount")) {
                if (setting.HasNoValue()) {
                    // A negative documentIndex answers from currentFields, the row parsed last.
                    // Otherwise documentIndex is checked against documentFields before its stored
                    // map is read, and 0 is returned when the check fails.
                    if (documentIndex < 0) {
                        return currentFields.m() + "";
                    }
                    else if ((documentFields.o()) > documentIndex) {
                        return ((FieldMap) documentFields.T(documentIndex)).m() + "";
                    }
                    else {
                        return "0";
                    }
                }
            }
            else if (setting.NameIs("DocumentFieldName")) {
                if (setting.HasNoValue()) {
                    if (documentIndex < 0) {
                        return currentFields.s(setting.ParseIndex());
                    }
                    else if ((documentFields.o()) > documentIndex) {
                        return ((FieldMap) documentFields.T(documentIndex)).s(setting.ParseIndex());
                    }
                    else {
                        return "";
                    }
                }
            }
            else if (setting.NameIs("DocumentFieldValue")) {
                if (documentIndex < 0) {
                    return currentFields.K(setting.ParseIndex());
                }
                else if ((documentFields.o()) > documentIndex) {
                    return ((FieldMap) documentFields.T(documentIndex)).K(setting.ParseIndex());
                }
                else {
                    return "";
                }
            }
            else if (setting.NameIs("Query")) {
                if (setting.HasNoValue()) {
                    return query.GetText();
                }
                query.Set(setting.GetValue());
            }
            else if (setting.NameIs("GetDocsMetaInfo")) {
                // GetDocsMetaInfo and GetDocument act as commands: supplying a value runs the
                // request, and reading them returns an empty string.
                if (!(setting.HasNoValue())) {
                    GetDocsMetaInfo(setting.GetValue());
                }
            }
            else if (setting.NameIs("GetDocument")) {
                if (!(setting.HasNoValue())) {
                    GetDocument(setting.GetValue());
                }
            }
            else if (setting.NameIs("IncludeFieldsWithViewId")) {
                if (setting.HasNoValue()) {
                    return includeFieldsWithViewId + "";
                }
                includeFieldsWithViewId = setting.GetValueAsBool();
            }
            else if (setting.NameIs("AllowTransferEventOnly")) {
                if (setting.HasNoValue()) {
                    return allowTransferEventOnly + "";
                }
                allowTransferEventOnly = setting.GetValueAsBool();
            }
            else {
                return base.ProcessSetting(setting);
            }
            return "";
        }

        /// <summary>
        /// Forwards one listing row to the sink. Without a sink the row is dropped, though the
        /// stored lists still keep it when storeDocumentList is on.
        /// </summary>
        public void ReportListItem(string fileName, string fileRef, string created, string modified, string editor, string checkedOutBy, string version, bool isFolder) {
            if (sink != null) {
                sink.WriteBlobEntry(fileName, fileRef, created, modified, editor, checkedOutBy, version, isFolder);
            }
        }

        /// <summary>
        /// Forwards one version to the sink's WriteBlob; nothing happens without a sink.
        /// </summary>
        public void ReportVersion(string version, string url, string createdBy, long size, string comments, string created) {
            if (sink != null) {
                sink.WriteBlob(version, url, createdBy, size, comments, created);
            }
        }
    }
}
