/*
 * Implements file operations against the Dropbox HTTP API (delete, move, rename, download, upload,
 * space usage, folder sharing, property updates) and object-storage listing and token calls
 * against IBM Cloud endpoints. Each operation class starts in FI(IDn), reads its inputs from the
 * context, builds a JSON or form body, and sends it through DropboxRequest or IbmCosRequest, which
 * override the header, parser and error hooks of IPJ. Operations that pass themselves to
 * request.q.UU or a WDW parser also implement UG, which runs during the exchange and either writes
 * outputs or fills instance fields that FI reads afterwards. Batch operations can take their
 * entries from a temporary table whose name ends in "#TEMP". Most operations finish by setting
 * values with CO and calling ns on the context.
 */
using System;

namespace rxo220k
{
    /// <summary>
    /// Deletes one path with files/delete_v2, or several with files/delete_batch when
    /// ObjectPathsAggregate is given as either a "#TEMP" table name or literal entries text.
    /// </summary>
    internal class DeleteResourceOperation : IXl, WBU
    {

        private string path;
        private string objectPaths;
        private WEK connection;
        private WDm body;

        public string FY()
        {
            return null;
        }

        public void FI(IDn a)
        {
            // The fields are kept on the instance because FI is the only place that sets them; UG
            // and UW ignore them.
            this.path = a.nO("path");
            this.objectPaths = a.nO("ObjectPathsAggregate");
            this.connection = (WEK) a.nj("connection");
            // When WnC.mU holds for ObjectPathsAggregate, the single-path request is sent and the
            // batch body below is never built.
            if (WnC.mU(this.objectPaths))
            {
                // The path is run through JsonEscaper.d before being placed between quotes, so a
                // path such as a"b is sent as "a\"b".
                this.SendRequest("{\"path\": \"" + JsonEscaper.d(this.path) + "\"}", a, "https://api.dropboxapi.com/2/files/delete_v2");
                return;
            }
            this.body = new WDm();
            // A "#TEMP" suffix marks a temporary table on the connection; any other value is
            // placed into the body unchanged as the entries value.
            if (this.objectPaths.EndsWith("#TEMP")) {
                Wft table;
                try {
                    // A failure while opening the table is rethrown wrapped in WSG, so callers see
                    // one exception type for table access problems.
                    table = this.connection.IT().i(new EvdeFen.Sql.SqlTable(this.objectPaths));
                } catch(System.Exception ex) {
                    throw new WSG(ex);
                }

                // Rows are read only when table.DX() is above zero; otherwise the body keeps no
                // entries element.
                if(table.DX() > 0) {
                    int pathColumn = table.vD("path");
                    int index = 0;
                    while(table.DP()) {
                        String entryPath = table.vT(pathColumn);
                        // Each row adds one indexed element, so three rows give entries[0],
                        // entries[1] and entries[2], each with a quoted, escaped path.
                        this.body.g("/json/entries[" + index + "]/path", "\"" + JsonEscaper.d(entryPath) + "\"");
                        ++index;
                    }
                }
            } else {
                // The value is inserted without added quotes, so it has to be JSON text already,
                // for example an array of objects with a path member.
                this.body.g("/json/entries", this.objectPaths);
            }

            this.SendRequest(this.body.ToString(), a, "https://api.dropboxapi.com/2/files/delete_batch");
        }

        /// <summary>
        /// Shared by the single and batch cases: posts the body, and sets success to "true" only
        /// when request.X.t() equals 200; for any other value nothing is written and ns is not
        /// called.
        /// </summary>
        private void SendRequest(String requestBody, IDn context, String url)
        {
            DropboxRequest request = new DropboxRequest(context);
            request.r(requestBody, url);
            // Registers this operation with the request's parser before the post, which is how the
            // UG and UW members become reachable during the exchange.
            request.q.UU(this);
            request.o("post");
            if(request.X.t() != 200) {
                return;
            }

            context.CO("success", "true");
            context.ns();
        }

        public void UG(IDn a)
        {
        }

        public void UW(JIa<IDt> a)
        {
        }
    }



    /// <summary>
    /// Downloads a Dropbox file, a zipped folder, or a Paper document, and either saves it under a
    /// local folder, streams it, or returns the bytes as FileData.
    /// </summary>
    internal class DownloadFileOperation : IXl, WBU
    {
        /// <summary>
        /// Set only in UG, so a value exists only after UG has run during ParseMetadata; the
        /// save-to-disk branch in FI depends on that.
        /// </summary>
        private String fileName;
        private String fileType;
        private String exportFormat;
        private bool asZip;

        public void FI(IDn a)
        {
            WEK connection = (WEK)a.nj("connection");
            String downloadTo = a.nO("DownloadTo");
            JWl outputStream = (JWl) a.nj("stream:FileStream");
            // A non-empty DownloadTo triggers the connection.p check with WPR.e before any request
            // is built.
            if(!WnC.mU(downloadTo)) {
                connection.p(WPR.e, "DownloadFile");
            }

            this.fileType = a.nO("FileType");
            String id = a.nO("Id");
            String revision = a.nO("Revision");
            String path = a.nO("Path");
            // fileType, asZip and exportFormat are stored on the instance because BuildApiArg,
            // ParseMetadata and UG all read them after FI sets them.
            this.asZip = WnC.Ef(a.nO("AsZip"), false);
            this.exportFormat = WnC.Es(a.nO("ExportFormat"), "html");
            String apiArg = this.BuildApiArg(id, revision, path);
            // Paper documents use a separate endpoint on api.dropboxapi.com; other files use
            // content.dropboxapi.com, with the "_zip" suffix added when AsZip is set.
            bool isPaper = WnC.Ep(this.fileType, "paper");
            String url;
            if(isPaper) {
                url = "https://api.dropboxapi.com/2/paper/docs/download";
            }
            else {
                url = "https://content.dropboxapi.com/2/files/download" + (this.asZip ? "_zip" : "");
            }

            DropboxRequest request = new DropboxRequest(a);
            request.q.UU(this);
            ((IPm)request.q).B(false);
            request.Uh(url);
            // The download arguments travel in the Dropbox-API-Arg header rather than in the
            // request body.
            request.I.g("Dropbox-API-Arg", apiArg);
            // The output stream is attached only when no DownloadTo folder is given; when a folder
            // is given, the bytes are collected in the buffer and written to disk below.
            if(WnC.mU(downloadTo) && outputStream != null) {
                request.I.Sd(outputStream);
            }

            request.Uv(apiArg);
            WBD buffer = new WBD();
            // The response is directed into a WBD buffer so that both the saved file data and any
            // error text can be read back from it afterwards.
            request.X.x(buffer);
            try {
                request.X.a();
            }
            catch(System.Exception ex) {
                // When the error response type matches text/plain, the buffered body becomes the
                // message, prefixed by the value of request.X.t() in brackets, for example "[409]
                // path/not_found/"; otherwise the text comes from WnC.vp(ex).
                if(WnC.iG(request.X.o(), "text/plain", true)) {
                    throw new IDH("", "[" + request.X.t() + "] " + buffer.e());
                }

                throw new IDH("", WnC.vp(ex));
            }

            // The metadata arrives as JSON in the dropbox-api-result response header and is parsed
            // by ParseMetadata, whose UG callback sets fileName.
            String result = (String)request.X.H().J("dropbox-api-result");
            this.ParseMetadata(a, connection, result);
            byte[] data = buffer.S();
            if(!WnC.mU(downloadTo)) {
                // A separator from JlG.e() is appended unless WnC.iX already accepts the trimmed
                // folder with it, so the folder and the file name join into one path.
                downloadTo = WnC.iX(downloadTo.Trim(), JlG.e(), true) ? downloadTo : downloadTo + JlG.e();
                WtX.t(a, data, downloadTo + this.fileName, 2);
            }
            else if(outputStream == null) {
                a.CO("FileData", WnC.Nq(data));
            }

            a.CO("Success", "true");
            a.ns();
        }

        /// <summary>
        /// Chooses the Dropbox-API-Arg JSON. For fileType "file" the checks run in the order
        /// revision, then Id, then Path, and the first one that is set wins; any other type needs
        /// an Id as doc_id plus an export_format.
        /// </summary>
        private String BuildApiArg(String id, String revision, String path)
        {
            String result;
            WDm json = new WDm();
            json.J(false);
            if(WnC.Ep(this.fileType, "file")) {
                if(!WnC.mU(revision)) {
                    // Revision and Id are added as plain values with WDC<WDK>.P, while Path below
                    // is quoted and escaped first and added with WDC<WDK>.W.
                    json.M("/json/path", revision, WDC<WDK>.P);
                    result = json.ToString();
                    return result;
                }

                if(!WnC.mU(id)) {
                    json.M("/json/path", id, WDC<WDK>.P);
                    result = json.ToString();
                    return result;
                }

                if(!WnC.mU(path)) {
                    path = "\"" + JsonEscaper.d(path) + "\"";
                    json.M("/json/path", path, WDC<WDK>.W);
                    result = json.ToString();
                    return result;
                }

                // Reached only when revision, Id and Path are all unset for a "file" request.
                throw new IDH("Execute Request", "To query this table you must specify a file Id.");
            }

            if(!WnC.mU(id)) {
                json.M("/json/doc_id", id, WDC<WDK>.P);
            }
            else {
                throw new IDH("Execute Request", "To query this table you must specify a file Id.");
            }

            json.M("/json/export_format", WnC.mt(this.exportFormat), WDC<WDK>.P);
            result = json.ToString();
            return result;
        }

        /// <summary>
        /// Maps the response metadata onto the DownloadFile columns. Each column with an
        /// other:internalname maps root plus that name to the column name; for example,
        /// internalname "name" with a zip download maps "/json/metadata/name".
        /// </summary>
        private void ParseMetadata(IDn context, WEK connection, String result)
        {
            aQK columns = connection.M("", "", "DownloadFile");
            String root = "/json";
            // The zip variant nests the metadata one level deeper, so the root moves to
            // /json/metadata for non-Paper zip downloads.
            if(!WnC.Ep(this.fileType, "paper") && this.asZip) {
                root = "/json/metadata";
            }

            Jlz mappings = new Jlz();
            int index = 0;
            while(index < columns.p()) {
                String internalName = columns.Iz(index, "other:internalname");
                if(!WnC.mU(internalName)) {
                    String columnName = columns.r(index);
                    mappings.M(root + "/" + internalName, columnName);
                }

                ++index;
            }

            WDW parser = new WDW(context);
            parser.c(mappings);
            parser.u(true);
            parser.Qw(false);
            // Passes this operation to the parser, which connects ParseMetadata to UG and so to
            // the setting of fileName.
            parser.J(this);
            parser.c(result, root);
        }

        public string FY()
        {
            return null;
        }

        /// <summary>
        /// Derives the saved file name from the parsed row: Paper documents use title plus ".html"
        /// or ".markdown" depending on exportFormat, and other files use name, with ".zip" appended
        /// when asZip is set.
        /// </summary>
        public void UG(IDn a)
        {
            if(WnC.Ep(this.fileType, "paper")) {
                this.fileName = a.nW().nk("title");
                String extension = JIt.o(this.exportFormat, "html") ? ".html" : ".markdown";
                this.fileName += extension;
            }
            else {
                String extension = "";
                if(this.asZip) {
                    extension = ".zip";
                }

                this.fileName = a.nW().nk("name") + extension;
            }
        }

        public void UW(JIa<IDt> a)
        {
        }
    }



    /// <summary>
    /// Error-message source for the Dropbox operations, used through the static J helper, which
    /// passes the singleton Q to WSS.M.
    /// </summary>
    internal class DropboxErrorMessages : WyU
    {
        public static DropboxErrorMessages Q = new DropboxErrorMessages();

        private JIR<String, String> translations;

        private DropboxErrorMessages()
        {
            this.translations = new JIR<String, String>();
            // Each call registers a message template as a key with a paired value in the
            // translations map.
            this.translations.hn("Column {0} is required", "");
            this.translations.hn("Operator {0} not supported", "");
            this.translations.hn("The query field is not specified. When selecting files/folders without an Id, a query or a name to search by is required.", "");
            this.translations.hn("When specifying the {0} you should also specify a search term.", "");
        }

        /// <summary>
        /// Returns b unchanged unless a equals WSS.i and the lookup of b in translations yields a
        /// value for which WnC.mU is false; in that case the looked-up text replaces b.
        /// </summary>
        public String k(String a, String b)
        {
            String message = b;
            if(a.Equals(WSS.i)) {
                String translated = this.translations.q(b);
                if(!WnC.mU(translated)) {
                    message = translated;
                }
            }

            return message;
        }

        public static IDH J(String a, String b, params Object[] c)
        {
            return WSS.M(DropboxErrorMessages.Q, a, b, c);
        }
    }

    /// <summary>
    /// Escapes text for insertion between JSON quotes; callers add the surrounding quotes
    /// themselves.
    /// </summary>
    internal class JsonEscaper
    {

        private static Object syncRoot;

        static JsonEscaper()
        {
            JsonEscaper.syncRoot = new Object();
        }

        public static String d(String a)
        {
            if(a == null) {
                return "";
            }

            JWR builder = new JWR();
            int index = 0;
            while(index < a.Length) {
                char current = a[index];
                if(current == '"' || current == '\\') {
                    builder.zj('\\');
                    builder.zj(current);
                }
                else if(current >= ' ' && (current <= '~')) {
                    builder.zj(current);
                }
                else {
                    builder.zj("\\u");
                    // The {0:x4} format pads to four hex digits, which covers the whole char range
                    // from 0 to 0xFFFF; characters outside the Basic Multilingual Plane come out
                    // as two separate escapes, one per surrogate.
                    builder.zj(String.Format("{0:x4}", new Object[] { (int)current }));
                }

                ++index;
            }

            return builder.ToString();
        }
    }

    /// <summary>
    /// IPJ subclass used by every Dropbox call; it adds impersonation, content-type and team-root
    /// headers, chooses a paging or non-paging parser, and maps known error texts to specific
    /// exceptions.
    /// </summary>
    internal class DropboxRequest : IPJ
    {

        public DropboxRequest()
        {
        }

        public DropboxRequest(IDn b)
            : base(b)
        {
        }

        /// <summary>
        /// Header hook. An admin or user impersonation header carries ImpersonateUserId according
        /// to ImpersonateUserMode, and only when the canImpersonate check passes.
        /// </summary>
        public override void UX()
        {
            if(WnC.Ef(this.L.nO("canImpersonate"), true)) {
                if(WnC.Ep(this.L.nj().nk("ImpersonateUserMode"), "admin")) {
                    this.I.g("Dropbox-API-Select-Admin", this.L.nj().nk("ImpersonateUserId"));
                }
                else if(WnC.Ep(this.L.nj().nk("ImpersonateUserMode"), "user")) {
                    this.I.g("Dropbox-API-Select-User", this.L.nj().nk("ImpersonateUserId"));
                }
            }

            if(WnC.Ef(this.L.nO("isTeamNamespaceCall"), false)) {
                // Team-namespace calls pass an empty value to I.Fc instead of application/json.
                this.I.Fc("");
            }
            else {
                this.I.Fc("application/json");
            }

            // The Dropbox-API-Path-Root header is added only when supportsTeams,
            // IncludeTeamResources and a TeamNamespaceID all pass their checks; the id is escaped
            // because it is placed inside a JSON string.
            if(WnC.Ef(this.L.nO("supportsTeams"), false) && WnC.Ef(this.L.nO("IncludeTeamResources"), false) && !WnC.mU(this.L.nO("TeamNamespaceID"))) {
                this.I.g("Dropbox-API-Path-Root", "{\".tag\": \"namespace_id\", \"namespace_id\": \"" + JsonEscaper.d(this.L.nO("TeamNamespaceID")) + "\"}");
            }
        }

        public override IPt UO()
        {
            String operationName = this.L.nO("operationname");
            // Because && binds tighter than ||, this reads as (a delete-links call under the
            // dropboxadoDelete op) or (a named operation that is not a team-namespace call and is
            // downloadfile or deletepermanently); those cases get a non-paging IPm parser.
            if(WnC.Ef(this.L.nO("isDeleteLinks"), false) && WnC.Ep(this.L.nO("_op"), "dropboxadoDelete") || !WnC.mU(operationName) && !WnC.Ef(this.L.nO("isTeamNamespaceCall"), false) && (WnC.Ep(operationName, "downloadfile") || WnC.Ep(operationName, "deletepermanently"))) {
                return new IPm(this.L);
            }

            // Every other call gets an IPy pager in which the response cursor feeds rows@next and
            // has_more feeds hasMore, so list calls can continue from the cursor.
            IPy pager = new IPy(this.L, false);
            pager.v.M("/json/cursor", "rows@next");
            pager.v.M("/json/has_more", "hasMore");
            pager.a.H("application/json");
            pager.UW();
            return pager;
        }

        /// <summary>
        /// Maps error text before falling back to the base handler: not_found or invalid_file
        /// becomes an aRS naming callingoperation, pattern mismatches pass their text through as
        /// aRS, and Dropbox Business messages go through DropboxErrorMessages with the value of
        /// X.t().
        /// </summary>
        public override void UL(System.Exception b)
        {
            if(b != null) {
                String message = this.u();
                if(message.Contains("not_found") || message.Contains("invalid_file")) {
                    throw new aRS("The resource you tried to " + this.L.nO("callingoperation") + " was not found");
                }

                if(message.Contains("did not match pattern")) {
                    throw new aRS(message);
                }

                if(message.Contains("Dropbox Business")) {
                    IDH error = DropboxErrorMessages.J("" + this.X.t(), message, new Object[0]);
                    throw error;
                }
            }

            // Reached when b is null or when no known text matched.
            base.UL(b);
        }
    }



    /// <summary>
    /// Shared base for the sharing calls: posts a body, records the .tag and async job id through
    /// UG, and polls check_job_status when Dropbox answers with an asynchronous job.
    /// </summary>
    internal class SharingOperationBase : WBU
    {

        /// <summary>
        /// Filled by UG from the parsed "_tag" value and read by SendSharingRequest after each
        /// parse.
        /// </summary>
        private String status = "";
        /// <summary>
        /// Kept from the first response that carries one, because UG fills it only while it is
        /// still empty per WnC.mU.
        /// </summary>
        private String asyncJobId = "";

        internal void SendSharingRequest(IDn context, String url, JWR body)
        {
            DropboxRequest request = new DropboxRequest(context);
            request.r(body.ToString(), url);
            request.q.UU(this);
            String response = request.d("post");
            WDW parser = new WDW(context);
            parser.J(this);
            parser.c(response, "/json");
            // Polling starts only when the first response's tag is async_job_id and an id was
            // captured.
            if(WnC.Ep(this.status, "async_job_id") && !WnC.mU(this.asyncJobId)) {
                int attempt = 0;
                // At most 20 status checks are made, one immediately after another; the loop stops
                // early when a parse sets the status to "complete", and after 20 attempts the last
                // status seen is reported.
                while(attempt < 20) {
                    body = new JWR();
                    body.zj("{\"async_job_id\":\"").zj(this.asyncJobId).zj("\"}");
                    // The same request object is reused for polling: X.K receives the new body and
                    // I.mu the check_job_status address before each post.
                    request.X.K(body.ToString());
                    request.I.mu("https://api.dropboxapi.com/2/sharing/check_job_status");
                    response = request.d("post");
                    WDW statusParser = new WDW(context);
                    statusParser.J(this);
                    statusParser.c(response, "/json");
                    if(WnC.Ep(this.status, "complete")) {
                        break;
                    }

                    ++attempt;
                }
            }

            // Status is written to the output row when it is not null, whether or not the job
            // reached "complete".
            if(this.status != null) {
                context.nW().CR("Status", this.status);
            }

            context.ns();
        }

        public void UG(IDn a)
        {
            this.status = a.nW().nk("_tag");
            if(WnC.mU(this.asyncJobId)) {
                this.asyncJobId = a.nW().nk("async_job_id");
            }
        }

        public void UW(JIa<IDt> a)
        {
        }
    }



    /// <summary>
    /// OAuth setup for Dropbox: in APP mode it asks for offline token access, which is how Dropbox
    /// issues refresh tokens, and it sets application/json on the WBS settings it passes to b.iO.
    /// </summary>
    internal class DropboxOAuthSettings : IPD
    {

        public override void Ij(IDn a, JKm b)
        {
            if(WnC.Ep(a.nO("AuthMode"), "APP")) {
                b.kf().M("token_access_type", "offline");
            }

            WBS settings = new WBS(a.nj());
            settings.d("application/json");
            b.iO(settings);
        }
    }



    /// <summary>
    /// Adds token_access_type=offline on every refresh, with no check on the auth mode.
    /// </summary>
    internal class DropboxOAuthRefreshSettings : IPX
    {

        public override void IW(IDn a, JKm b)
        {
            b.kf().M("token_access_type", "offline");
        }
    }



    /// <summary>
    /// Reads the account's used and allocated space from users/get_space_usage.
    /// </summary>
    internal class SpaceUsageOperation : IXl, WBU
    {
        public void FI(IDn a)
        {
            DropboxRequest request = new DropboxRequest(a);
            // The body is the JSON literal null, because this endpoint takes no arguments.
            request.r("null", "https://api.dropboxapi.com/2/users/get_space_usage");
            request.q.UU(this);
            request.o("post");
        }

        public string FY()
        {
            return null;
        }

        /// <summary>
        /// Used is always set; Allocated is set only when the allocation tag matches "individual",
        /// so other allocation kinds leave it unset.
        /// </summary>
        public void UG(IDn a)
        {
            String used = a.nW().nk("used");
            a.CO("Used", used);
            if(JIt.o(a.nW().nk("allocation_.tag"), "individual")) {
                String allocated = a.nW().nk("allocation_allocated");
                a.CO("Allocated", allocated);
            }

            a.ns();
        }

        public void UW(JIa<IDt> a)
        {
        }
    }



    /// <summary>
    /// Moves one item with files/move_v2, or many with files/move_batch_v2 using entries from a
    /// "#TEMP" table or literal entries text.
    /// </summary>
    internal class MoveResourceOperation : IXl, WBU
    {

        /// <summary>
        /// Created once in the constructor and added to in FI, so the same instance keeps what
        /// earlier FI calls wrote.
        /// </summary>
        private WDm body;
        private bool allowOwnershipTransfer;
        private bool autoRename;
        private String fromPath;
        private String toPath;
        private String objectPaths;
        private WEK connection;

        public MoveResourceOperation()
        {
            this.body = new WDm();
        }

        public string FY()
        {
            return null;
        }

        public void FI(IDn a)
        {
            this.fromPath = a.nO("from_path");
            this.toPath = a.nO("to_path");
            this.autoRename = WnC.Ef(a.nO("autorename"), false);
            this.allowOwnershipTransfer = WnC.Ef(a.nO("allow_ownership_transfer"), false);
            this.objectPaths = a.nO("ObjectPathsAggregate");
            this.connection = (WEK) a.nj("connection");
            // allow_ownership_transfer and autorename are written for both the single and batch
            // cases, as lowercase strings produced by WnC.mH.
            this.body.g("/json/allow_ownership_transfer", (WnC.mH(this.allowOwnershipTransfer)).ToLower());
            this.body.g("/json/autorename", (WnC.mH(this.autoRename)).ToLower());
            if(WnC.mU(this.objectPaths)) {
                this.body.g("/json/from_path", "\"" + JsonEscaper.d(this.fromPath) + "\"");
                this.body.g("/json/to_path", "\"" + JsonEscaper.d(this.toPath) + "\"");
                SendRequest(this.body.ToString(), a, "https://api.dropboxapi.com/2/files/move_v2");
                return;
            }

            // As in the delete operation, a "#TEMP" suffix names a temporary table; any other
            // value must already be JSON text for the entries element.
            if(this.objectPaths.EndsWith("#TEMP")) {
                Wft table;
                try {
                    table = this.connection.IT().i(new EvdeFen.Sql.SqlTable(this.objectPaths));
                } catch(System.Exception ex) {
                    throw new WSG(ex);
                }

                if(table.DX() > 0) {
                    int fromColumn = table.vD("from_path");
                    int toColumn = table.vD("to_path");
                    int index = 0;
                    while(table.DP()) {
                        String entryFrom = table.vT(fromColumn);
                        String entryTo = table.vT(toColumn);
                        // Each row adds a from/to pair at the same index, so row 0 gives
                        // entries[0]/from_path and entries[0]/to_path.
                        this.body.g("/json/entries[" + index + "]/from_path", "\"" + JsonEscaper.d(entryFrom) + "\"");
                        this.body.g("/json/entries[" + index + "]/to_path", "\"" + JsonEscaper.d(entryTo) + "\"");
                        ++index;
                    }
                }
            } else {
                this.body.g("/json/entries", this.objectPaths);
            }

            this.SendRequest(this.body.ToString(), a, "https://api.dropboxapi.com/2/files/move_batch_v2");
        }

        /// <summary>
        /// Sets success to "true" only when request.X.t() equals 200; RenameResourceOperation reads
        /// that value back.
        /// </summary>
        private void SendRequest(String requestBody, IDn context, String url)
        {
            DropboxRequest request = new DropboxRequest(context);
            request.r(requestBody, url);
            request.q.UU(this);
            request.o("post");
            if(request.X.t() != 200) {
                return;
            }

            context.CO("success", "true");
            context.ns();
        }

        public void UG(IDn a)
        {
        }

        public void UW(JIa<IDt> a)
        {
        }
    }



    /// <summary>
    /// Token-request settings for Dropbox: a WBS built from the connection context with
    /// application/json, handed to b.iO.
    /// </summary>
    internal class DropboxTokenSettings : IPo
    {
        public override void Ih(IDn a, JKm b)
        {
            WBS settings = new WBS(a.nj());
            settings.d("application/json");
            b.iO(settings);
        }
    }



    /// <summary>
    /// Renames by computing a sibling path and running MoveResourceOperation through the context
    /// with from_path and to_path.
    /// </summary>
    internal class RenameResourceOperation : IXl
    {
        private IDt parameters;
        private IDn context;
        internal String path;
        internal String newName;

        public string FY()
        {
            return null;
        }

        public void FI(IDn a)
        {
            this.context = a;
            this.parameters = this.context.nL();
            // WnC.LX is called with the context and the parameters before path and newName are
            // read from those parameters.
            WnC.LX(this.context.nj(), this.parameters, false);
            this.path = this.parameters.nk("path");
            this.newName = this.parameters.nk("newName");
            // Both inputs are required; either one failing WnC.mU stops the call before any
            // request is made.
            if(WnC.mU(this.path) || WnC.mU(this.newName)) {
                throw new IDH("500", "The input newName and path need to be specified in order to use the RenameResource stored procedure");
            }

            this.parameters.CR("from_path", this.path);
            this.parameters.CR("to_path", this.BuildTargetPath());
            // Runs the move as a nested operation and takes "success" from its first result row;
            // that value is set only when the move response matched 200.
            String success = (this.context.CC(new MoveResourceOperation(), this.parameters))[0].nk("success");
            // nU("*") is applied to the output row before Success is set.
            a.nW().nU("*");
            a.CO("Success", WnC.mt(success));
            a.ns();
        }

        /// <summary>
        /// Keeps everything up to and including the last slash and appends the new name. For
        /// "/docs/a.txt" the slash index is 5, so JIt.o gets 0 and 6, and "b.txt" leads to
        /// "/docs/b.txt". A path with no slash is rejected.
        /// </summary>
        private String BuildTargetPath()
        {
            int lastSlash = this.path.LastIndexOf("/");
            if(lastSlash == -1) {
                throw new IDH("500", "Please enter a valid path!");
            }

            return JIt.o(this.path, 0, lastSlash + 1) + this.newName;
        }
    }



    /// <summary>
    /// Shares a folder through sharing/share_folder, with optional policy fields and a force_async
    /// flag; the async polling is inherited.
    /// </summary>
    internal class ShareFolderOperation : SharingOperationBase, IXl
    {

        internal static int[] switchValues;

        public void FI(IDn a)
        {
            String path = a.nO("Path");
            String aclUpdatePolicy = a.nO("AclUpdatePolicy");
            String memberPolicy = a.nO("MemberPolicy");
            String sharedLinkPolicy = a.nO("SharedLinkPolicy");
            String viewerInfoPolicy = a.nO("ViewerInfoPolicy");
            bool forceAsync = WnC.Ef(a.nO("ForceAsync"), false);
            JWR body = new JWR();
            // The JSON is built by hand: each optional policy ends in a comma, and force_async
            // always follows last and closes the object, so the output stays valid whatever
            // policies are omitted.
            if(path != null) {
                body.zj("{\"path\":\"" + JsonEscaper.d(path) + "\",");
                if(aclUpdatePolicy != null) {
                    // Each policy goes through WnC.mR, is lowercased, and is then escaped before
                    // being quoted.
                    body.zj("\"acl_update_policy\":\"" + JsonEscaper.d((WnC.mR(aclUpdatePolicy)).ToLower()) + "\",");
                }

                if(memberPolicy != null) {
                    body.zj("\"member_policy\":\"" + JsonEscaper.d((WnC.mR(memberPolicy)).ToLower()) + "\",");
                }

                if(sharedLinkPolicy != null) {
                    body.zj("\"shared_link_policy\":\"" + JsonEscaper.d((WnC.mR(sharedLinkPolicy)).ToLower()) + "\",");
                }

                if(viewerInfoPolicy != null) {
                    body.zj("\"viewer_info_policy\":\"" + JsonEscaper.d((WnC.mR(viewerInfoPolicy)).ToLower()) + "\",");
                }

                body.zj("\"force_async\":" + (WnC.mH(forceAsync)).ToLower() + "}");
                this.SendSharingRequest(a, "https://api.dropboxapi.com/2/sharing/share_folder", body);
                return;
            }

            // Reached only when Path is null.
            throw new IDH("Execute Request", "To query this table you must specify a file Id.");
        }



        public string FY()
        {
            return null;
        }
    }



    /// <summary>
    /// Stops sharing a folder by shared folder id through sharing/unshare_folder, sending the
    /// leave_a_copy flag.
    /// </summary>
    internal class UnshareFolderOperation : SharingOperationBase, IXl
    {
        public void FI(IDn a)
        {
            String folderId = a.nO("FolderId");
            bool leaveCopy = WnC.Ef(a.nO("LeaveCopy"), false);
            JWR body = new JWR();
            // FolderId is required; a null value falls through to the exception below.
            if(folderId != null) {
                body.zj("{\"shared_folder_id\":\"" + JsonEscaper.d(folderId) + "\",");
                body.zj("\"leave_a_copy\":" + (WnC.mH(leaveCopy)).ToLower() + "}");
                this.SendSharingRequest(a, "https://api.dropboxapi.com/2/sharing/unshare_folder", body);
                return;
            }

            throw new IDH("Execute Request", "To query this table you must specify a file Id.");
        }



        public string FY()
        {
            return null;
        }
    }



    /// <summary>
    /// Adds or updates file property fields for one template on a path through
    /// file_properties/properties/update, and can also remove one named field.
    /// </summary>
    internal class UpdateResourceOperation : IXl, WBU
    {

        private String fieldsToUpdate;
        private String path;
        private String removeField;
        private String templateId;
        private WEK connection;
        private WDm body;

        public string FY()
        {
            return null;
        }

        public void FI(IDn b)
        {
            this.fieldsToUpdate = b.nO("AddorUpdateFields");
            this.path = b.nO("path");
            this.removeField = b.nO("remove_fields");
            this.templateId = b.nO("template_id");
            this.connection = (WEK) b.nj("connection");
            this.body = new WDm();
            // The path is written before validation, so a failing check leaves a partly built body
            // on the instance.
            this.body.g("/json/path", "\"" + JsonEscaper.d(this.path) + "\"");
            if(WnC.mU(this.fieldsToUpdate)) {
                throw DropboxErrorMessages.J("UpdateResource", "The input {0} is required for the {1}", new Object[] { "AddorUpdateFields", "UpdateResource stored procedure" });
            }

            if(WnC.mU(this.templateId)) {
                throw DropboxErrorMessages.J("UpdateResource", "The input {0} is required for the {1}", new Object[] { "template_id", "UpdateResource stored procedure" });
            }

            // Fields come either from a "#TEMP" table with name and value columns or from JSON
            // text placed as the add_or_update_fields value.
            if(this.fieldsToUpdate.EndsWith("#TEMP")) {
                Wft table;
                try {
                    table = this.connection.IT().i(new EvdeFen.Sql.SqlTable(this.fieldsToUpdate));
                } catch(System.Exception ex) {
                    throw new WSG(ex);
                }

                if(table.DX() > 0) {
                    int nameColumn = table.vD("name");
                    int valueColumn = table.vD("value");
                    int index = 0;
                    while(table.DP()) {
                        String name = table.vT(nameColumn);
                        String value = table.vT(valueColumn);
                        // Each row adds a name and a value at the same index inside the single
                        // property group at index 0.
                        this.body.g("/json/update_property_groups[0]/add_or_update_fields[" + index + "]/name", "\"" + JsonEscaper.d(name) + "\"");
                        this.body.g("/json/update_property_groups[0]/add_or_update_fields[" + index + "]/value", "\"" + JsonEscaper.d(value) + "\"");
                        ++index;
                    }
                }
            } else {
                this.body.g("/json/update_property_groups[0]/add_or_update_fields", this.fieldsToUpdate);
            }

            if(!WnC.mU(this.removeField)) {
                // Only one field can be removed, placed at remove_fields[0].
                this.body.g("/json/update_property_groups[0]/remove_fields[0]", "\"" + JsonEscaper.d(this.removeField) + "\"");
            }

            this.body.g("/json/update_property_groups[0]/template_id", "\"" + JsonEscaper.d(this.templateId) + "\"");
            this.SendUpdate(this.body.ToString(), b);
        }

        /// <summary>
        /// Posts the update. An IDH is swallowed only when its text contains "(Unknown Source)" or
        /// the null-reference message and request.X.t() is 200; every other IDH is rethrown.
        /// </summary>
        private void SendUpdate(String requestBody, IDn context)
        {
            DropboxRequest request = new DropboxRequest(context);
            request.r(requestBody, "https://api.dropboxapi.com/2/file_properties/properties/update");
            request.q.UU(this);
            try {
                request.o("post");
            }
            catch(IDH ex) {
                bool knownFault = WnC.vp(ex).Contains("(Unknown Source)") || WnC.vp(ex).Contains("Object reference not set to an instance of an object.");
                if(!knownFault || request.X.t() != 200) {
                    throw ex;
                }
            }

            // After a swallowed exception, success is still set only when the value is 200.
            if(request.X.t() != 200) {
                return;
            }

            context.CO("success", "true");
            context.ns();
        }

        public void UG(IDn b)
        {
        }

        public void UW(JIa<IDt> b)
        {
        }
    }



    /// <summary>
    /// Uploads bytes from a local file or from a supplied stream to files/upload, building the
    /// Dropbox-API-Arg header and parsing the returned metadata into the UploadFile columns.
    /// </summary>
    internal class UploadFileOperation : IXl, WBU
    {
        public void FI(IDn b)
        {
            WEK connection = (WEK)b.nj("connection");
            if(!WnC.mU(b.nO("LocalFilePath"))) {
                connection.p(WPR.e, "UploadFile");
            }

            String path = b.nO("Path");
            String localFilePath = b.nO("LocalFilePath");
            JWl content = (JWl)b.nj("stream:content");
            String fileName = b.nO("FileName");
            // && binds tighter than ||, so this fails when Path is missing, or when no local path
            // is given and either the content stream or FileName is missing.
            if(WnC.mU(path) || WnC.mU(localFilePath) && (content == null || WnC.mU(fileName))) {
                throw new IDH("Execute Request", "Path and LocalFilePath (or Content and FileName), are required inputs to upload a file.");
            }

            // Without a FileName, the name comes from JlG's S() for the local path.
            if(WnC.mU(fileName) && !WnC.mU(localFilePath)) {
                fileName = new JlG(localFilePath).S();
            }

            // The local path takes precedence; when it is absent, the bytes come from the content
            // stream.
            byte[] data = WnC.mU(localFilePath) ? WnC.t(content) : WtX.B(b, localFilePath, 2);
            DropboxRequest request = new DropboxRequest(b);
            request.r(null, "https://content.dropboxapi.com/2/files/upload");
            request.q.UU(this);
            request.X.J(data);
            // The body carries raw bytes as application/octet-stream, while all upload options go
            // in the Dropbox-API-Arg header.
            request.I.mN(true);
            request.I.Fc("application/octet-stream");
            request.I.g("Dropbox-API-Arg", this.BuildApiArg(b, path, fileName));
            String response = request.d("post");
            this.ParseResult(b, connection, response);
        }

        /// <summary>
        /// Maps "/json/" plus each column's other:internalname to that column, using the same
        /// pattern as the download metadata but with a fixed /json root.
        /// </summary>
        private void ParseResult(IDn context, WEK connection, String response)
        {
            aQK columns = connection.M("", "", "UploadFile");
            Jlz mappings = new Jlz();
            int index = 0;
            while(index < columns.p()) {
                String internalName = columns.Iz(index, "other:internalname");
                if(!WnC.mU(internalName)) {
                    String columnName = columns.r(index);
                    mappings.M("/json/" + internalName, columnName);
                }

                ++index;
            }

            WDW parser = new WDW(context);
            parser.c(mappings);
            parser.Qw(false);
            parser.QH(false);
            parser.J(this);
            parser.c(response, "/json");
        }

        /// <summary>
        /// Builds the upload arguments. mode is given with "add" passed to WnC.Es, autorename and
        /// mute are always written, and strict_conflict, client_modified, content_hash and
        /// property_groups are written only when set.
        /// </summary>
        private String BuildApiArg(IDn context, String folder, String fileName)
        {
            String mode = WnC.Es(context.nO("Mode"), "add");
            bool autoRename = WnC.Ef(context.nO("AutoRename"), false);
            bool mute = WnC.Ef(context.nO("Mute"), false);
            bool strictConflict = WnC.Ef(context.nO("StrictConflict"), false);
            String clientModified = context.nO("ClientModified");
            String contentHash = context.nO("ContentHash");
            String propertyGroups = context.nO("PropertyGroups");
            WDm json = new WDm();
            json.J(false);
            // A slash is appended unless WnC.iX accepts the folder with "/", so folder "/docs" and
            // FileName "a.txt" join as "/docs/a.txt".
            folder = WnC.iX(folder, "/", true) ? folder : folder + "/";
            folder = "\"" + JsonEscaper.d(folder + fileName) + "\"";
            json.M("/json/path", folder, WDC<WDK>.W);
            json.M("/json/mode", WnC.mt(mode), WDC<WDK>.P);
            json.M("/json/autorename", (WnC.mH(autoRename)).ToLower(), WDC<WDK>.I);
            json.M("/json/mute", (WnC.mH(mute)).ToLower(), WDC<WDK>.I);
            if(strictConflict) {
                json.M("/json/strict_conflict", "true", WDC<WDK>.I);
            }

            if(!WnC.mU(clientModified)) {
                json.M("/json/client_modified", clientModified, WDC<WDK>.P);
            }

            if(!WnC.mU(contentHash)) {
                json.M("/json/content_hash", contentHash, WDC<WDK>.P);
            }

            if(!WnC.mU(propertyGroups)) {
                // property_groups is inserted as JSON text without quoting.
                json.M("/json/property_groups", propertyGroups, WDC<WDK>.W);
            }

            return json.ToString();
        }

        public string FY()
        {
            return null;
        }

        /// <summary>
        /// Success is the WnC.mH form of whether the parsed row has an id, which is the only sign
        /// of an upload here.
        /// </summary>
        public void UG(IDn b)
        {
            String id = b.nW().nk("id");
            b.CO("Success", WnC.mH(!WnC.mU(id)));
            b.ns();
        }

        public void UW(JIa<IDt> b)
        {
        }
    }



    /// <summary>
    /// IPJ subclass for IBM Cloud Object Storage and related IBM calls; it picks an XML or JSON
    /// parser from the content type, sets up next-page handling, and signs requests with a bearer
    /// token or with access keys.
    /// </summary>
    internal class IbmCosRequest : IPJ
    {

        /// <summary>
        /// Starts true and is cleared by CreateParser when no page provider is available or it is
        /// disabled; nothing in this class sets it back to true.
        /// </summary>
        private bool usePageProvider;

        public IbmCosRequest()
        {
            this.usePageProvider = true;
        }

        public override IPt UO()
        {
            // The base parser is used when either context check passes WnC.mU; otherwise the
            // parser is chosen from defaultcontenttype.
            if(WnC.mU(this.L.nO("defaultcontenttype")) || WnC.mU(this.L.nO(""))) {
                return base.UO();
            }

            return this.CreateParser(this.L.nO("defaultcontenttype"));
        }

        /// <summary>
        /// When the content-type header arrives, the parser is replaced to match it. An IDH from
        /// building the parser is stored in dvf rather than thrown, and base.GL runs in every case.
        /// </summary>
        public override void GL(String b, String c)
        {
            try {
                if(WnC.Ep(b, "content-type")) {
                    this.q = this.CreateParser(c);
                }
            }
            catch(IDH ex) {
                this.dvf = ex;
            }

            base.GL(b, c);
        }

        private IPt CreateParser(String contentType)
        {
            if(this.L == null || this.L.nj("PAGEPROVIDER") == null || WnC.Ef(this.L.nO("disablePageProvider"), false)) {
                this.usePageProvider = false;
            }

            // A type that matches "xml" gets an IoW parser paged by NextContinuationToken; any
            // other type gets an IPn parser paged by /json/next_url.
            if(WnC.iG(contentType, "xml", true)) {
                IoW xmlParser = new IoW(this.L);
                this.SetNextPagePath(xmlParser, "/ListBucketResult/NextContinuationToken");
                xmlParser.u.p('_');
                xmlParser.UW();
                xmlParser.UU(this);
                return xmlParser;
            }

            IPn jsonParser = new IPn(this.L);
            this.SetNextPagePath(jsonParser, "/json/next_url");
            jsonParser.UW();
            return jsonParser;
        }

        /// <summary>
        /// With a page provider, the next-page path is set on the parser's own member (u for IoW, l
        /// for IPn); without one, the path is mapped to rows@next so the caller reads the next page
        /// from the row.
        /// </summary>
        private void SetNextPagePath(IPt parser, String path)
        {
            if(this.usePageProvider) {
                if(parser is IoW) {
                    ((IoW)parser).u.d(path);
                    return;
                }

                if(parser is IPn) {
                    ((IPn)parser).l.y(path);
                    return;
                }

                return;
            }

            parser.v.M(path, "rows@next");
        }

        /// <summary>
        /// Auth hook: a token gives a Bearer header; otherwise AccessKey, SecretKey and Region are
        /// all required and passed to IEv.g with the request.
        /// </summary>
        public override void UY()
        {
            if(!WnC.mU(this.L.nO("token"))) {
                this.I.N("Bearer " + this.L.nO("token"));
            }
            else {
                if(WnC.mU(this.L.nO("AccessKey")) || WnC.mU(this.L.nO("SecretKey")) || WnC.mU(this.L.nO("Region"))) {
                    throw IbmCosErrorMessages.t("500", "Access Token is null.", new Object[0]);
                }

                IEv.g(this.I, this.I.vw(), this.L.nO("AccessKey"), this.L.nO("SecretKey"), this.L.nO("Region"));
            }

            // The ibm-service-instance-id header is added only when that value is set.
            if(WnC.mU(this.L.nO("ibm-service-instance-id"))) {
                return;
            }

            this.I.g("ibm-service-instance-id", this.L.nO("ibm-service-instance-id"));
        }

        public override void UX()
        {
            // Jobs calls use application/json; all others use application/xml.
            if(WnC.Ef(this.L.nO("isJobs"), false)) {
                this.I.Fc("application/json");
                return;
            }

            this.I.Fc("application/xml");
        }

        /// <summary>
        /// The 404 check runs first, so it applies even when no exception was passed; a null
        /// exception, or one whose text contains "Interrupted", then returns silently.
        /// </summary>
        public override void UL(System.Exception b)
        {
            if(this.X.t() == 404) {
                throw new aRS("The resource you tried to select was not found");
            }

            if(b == null || WnC.vp(b).Contains("Interrupted")) {
                return;
            }

            base.UL(b);
        }
    }



    /// <summary>
    /// Obtains an IAM access token from the IBM identity endpoint with either a refresh token or an
    /// API key, and outputs the access token, refresh token and expiry.
    /// </summary>
    internal class IbmTokenOperation : IXl
    {
        public void FI(IDn a)
        {
            WBS settings = new WBS(a.nj());
            settings.mu("https://iam.bluemix.net/identity/token");
            settings.N("Basic " + WnC.Ns(""));
            settings.Fc("application/x-www-form-urlencoded");
            settings.Fr(true);
            // refresh_token is added to settings.vt(), and access_token and refresh_token to
            // settings.vD(); errorMessage and errorCode are set as the error paths in the JSON
            // response.
            settings.vt().Add("refresh_token");
            settings.Fd(true);
            settings.vD().Add("access_token");
            settings.vD().Add("refresh_token");
            settings.If().Add("/json/errorMessage");
            settings.IK().Add("/json/errorCode");
            WQv request = new WQv(settings);
            // The grant type follows isRefreshToken: refresh_token with oauthrefreshtoken,
            // otherwise the IBM apikey grant with apikey.
            if(WnC.Ef(a.nO("isRefreshToken"), false)) {
                request.K("refresh_token=" + a.nO("oauthrefreshtoken") + "&grant_type=refresh_token");
            }
            else {
                request.K("apikey=" + a.nO("apikey") + "&grant_type=urn:ibm:params:oauth:grant-type:apikey");
            }

            String response = new WBX().r(request);
            WDW parser = new WDW(a);
            parser.d(null, "/json", true);
            parser.M(response);
            JIa<IDt> rows = parser.vj();
            // Outputs are set only when the parse yields at least one row, and are read from the
            // first row.
            if(rows.XD() > 0) {
                String accessToken = rows.XG(0).nk("access_token");
                String refreshToken = rows.XG(0).nk("refresh_token");
                String expiresIn = rows.XG(0).nk("expires_in");
                a.CO("OAuthAccessToken", accessToken);
                a.CO("OAuthRefreshToken", refreshToken);
                a.CO("ExpiresIn", expiresIn);
                a.ns();
            }
        }

        public string FY()
        {
            return null;
        }
    }



    /// <summary>
    /// Error-message source for the IBM requests, used through the static t helper with the
    /// singleton i; k follows the same lookup rule as the Dropbox class.
    /// </summary>
    internal class IbmCosErrorMessages : WyU
    {
        public static IbmCosErrorMessages i = new IbmCosErrorMessages();

        private JIR<String, String> translations;

        private IbmCosErrorMessages()
        {
            this.translations = new JIR<String, String>();
            this.translations.hn("Column {0} is required", "");
            this.translations.hn("Operator {0} not supported", "");
        }

        public static IDH t(String a, String b, params Object[] c)
        {
            return WSS.M(IbmCosErrorMessages.i, a, b, c);
        }

        public String k(String a, String b)
        {
            String message = b;
            if(a.Equals(WSS.i)) {
                String translated = this.translations.q(b);
                if(!WnC.mU(translated)) {
                    message = translated;
                }
            }

            return message;
        }
    }



    /// <summary>
    /// Lists buckets for a region with extended details, adding the owner's id and display name to
    /// each bucket row and passing each row through nP.
    /// </summary>
    internal class ListBucketsOperation : IXl, IDy
    {
        private IDn context;

        public string FY()
        {
            return null;
        }

        public void FI(IDn a)
        {
            this.context = a;
            IDt parameters = a.nL();
            WnC.LX(a.nj(), parameters, false);
            // The Region parameter is passed to WnC.Es together with "us-south" before IEv.y
            // builds the URL with the "?extended" suffix.
            String region = WnC.Es(parameters.nk("Region"), "us-south");
            parameters.CR("requesttype", "get");
            parameters.CR("url", IEv.y(region, "", "", "?extended"));
            parameters.CR("defaultcontenttype", "xml");
            parameters.CR("repeatelementxpath", "/ListAllMyBucketsResult/Buckets/Bucket");
            // elementname# and elementpath# are set twice, each name directly before its path,
            // pairing ownerid and ownerdisplayname with their XML paths.
            parameters.CR("elementname#", "ownerid");
            parameters.CR("elementpath#", "/ListAllMyBucketsResult/Owner/ID");
            parameters.CR("elementname#", "ownerdisplayname");
            parameters.CR("elementpath#", "/ListAllMyBucketsResult/Owner/DisplayName");
            a.XI(new IbmCosRequest(), parameters, this);
        }

        /// <summary>
        /// Row callback: converts LocationConstraint with IEv.V when present, then calls ns on the
        /// stored context.
        /// </summary>
        public void nP(IDt a)
        {
            String locationConstraint = a.nk("LocationConstraint");
            if(locationConstraint != null) {
                this.context.CO("LocationConstraint", IEv.V(locationConstraint));
            }

            this.context.ns();
        }
    }



    /// <summary>
    /// Lists IBM resource instances from the resource controller as JSON through IbmCosRequest.
    /// </summary>
    internal class ListResourceInstancesOperation : IXl
    {

        public string FY()
        {
            return null;
        }

        public void FI(IDn a)
        {
            IDt parameters = a.nL();
            WnC.LX(a.nj(), parameters, false);
            // When the context carries rows@next, that value from the parameters is appended to
            // the host in place of the first-page path, which continues the listing from where the
            // previous page ended.
            String url = "https://resource-controller.cloud.ibm.com" + ((a.nO("rows@next") != null) ? parameters.nk("rows@next") : "/v2/resource_instances");
            parameters.CR("url", url);
            parameters.CR("defaultcontenttype", "json");
            parameters.CR("requesttype", "get");
            a.CY(new IbmCosRequest(), parameters);
        }
    }



    /// <summary>
    /// Lists a bucket's objects as XML; the request in parameters supplies the URL, and
    /// IbmCosRequest's XML parser handles the NextContinuationToken paging.
    /// </summary>
    internal class ListObjectsOperation : IXl
    {
        public string FY()
        {
            return null;
        }

        public void FI(IDn a)
        {
            IDt parameters = a.nL();
            WnC.LX(a.nj(), parameters, false);
            // Each Contents element of the listing becomes one row.
            parameters.CR("repeatelementxpath", "/ListBucketResult/Contents");
            parameters.CR("requesttype", "get");
            parameters.CR("defaultcontenttype", "xml");
            a.CY(new IbmCosRequest(), parameters);
        }
    }



    internal class ModuleMarker
    {

        public ModuleMarker()
        {
        }
    }
}
