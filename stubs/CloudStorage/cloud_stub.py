#!/usr/bin/env python3
"""Stand-in for the cloud services the remote workbook sources and the OAuth sign-ins call,
which can't be had here.

One server on 127.0.0.1 that the code reaches through its proxy settings (proxy_server /
proxy_port, ProxyServer / ProxyPort): it answers plain HTTP requests with absolute URLs and
CONNECT tunnels, whose TLS it ends with a self-signed certificate made by openssl at start (the
connection then sets SSLServerCert=*). Each request is routed by its host name:

  - OAuth 2.0 authorization and token endpoints (login.microsoftonline.com, accounts.google.com,
    oauth2.googleapis.com, www.googleapis.com/oauth2, api.box.com/oauth2, api.dropboxapi.com/oauth2,
    iam.bluemix.net, and /oauth2/authorize + /oauth2/token on any host): authorization-code,
    refresh-token, client-credentials, password and JWT-bearer grants. Codes come from the
    authorize endpoint (a redirect to redirect_uri with code and state) and are good once;
    tokens are random and remembered, refresh tokens can be used again.
  - Google Cloud Storage JSON API (storage.googleapis.com): object download (alt=media),
    listing with prefix and pageToken, delete, rewriteTo copy, resumable upload.
  - Google Drive API v3 (www.googleapis.com/drive/v3, /upload/drive/v3): files by id, listing with
    the q terms the source sends (trashed, mimeType, 'ID' in parents, sharedWithMe) and pageToken,
    alt=media download, delete, folder creation, copy (also in a /batch/drive/v3 batch), parents change
    (PATCH), multipart upload.
  - Azure Data Lake Storage Gen2 (ACCOUNT.dfs.core.windows.net): filesystem creation, path listing
    (directory, recursive), file read, create + append + flush, delete (recursive: 100 paths a call, then
    x-ms-continuation).
  - Box API 2.0 (api.box.com, upload.box.com): folders and their items (marker paging), files and
    their content, search by name, delete, folder creation, upload.
  - Microsoft Graph OneDrive (graph.microsoft.com/v1.0/me/drive, /drives/ID/items/ID): upload
    (PUT root:/path:/content), download, children, sharedWithMe, copy, move (PATCH), delete.
  - Dropbox API v2 (api.dropboxapi.com, content.dropboxapi.com): upload, download, list_folder
    and its continue pages, delete_v2, copy_v2, move_v2, users/get_current_account.
  - WebHDFS (/webhdfs/v1/... on any host, also asked directly at the stand-in's address):
    OPEN, LISTSTATUS, GETFILESTATUS, CREATE, MKDIRS, DELETE.
  - Azure Files (ACCOUNT.file.core.windows.net): create share, directory and file, put range,
    list directory, get file; requests need a SharedKey or bearer Authorization or a SAS (sig=).
  - IBM Cloud Object Storage (*.cloud-object-storage.appdomain.cloud, S3 API in path style, with a
    bearer token the stand-in issued): object upload and download, ListObjectsV2 with prefix.
  - --forward HOSTSUFFIX=PORT: requests for matching hosts are passed unchanged (same Host
    header, same path, so signed requests stay valid) to a real local server, e.g. s3rver for
    *.amazonaws.com / *.wasabisys.com / *.oraclecloud.com and Azurite for *.blob.core.windows.net.

What the services are sent is kept in memory. GET /_stub/state (on the stand-in's own address)
returns the tokens and objects it holds as JSON, for tests to look at.

Usage: cloud_stub.py [--port N] [--client-id ID --client-secret SECRET] [--forward SUFFIX=PORT]...
Prints "PORT <n>" once it listens. With --client-id, token requests must carry that client
(else 401 invalid_client).
"""
import argparse, base64, json, os, select, socket, ssl, subprocess, sys, tempfile, threading, time, uuid
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote, unquote, urlencode, urlparse

LOCK = threading.Lock()


class State:
    def __init__(self, client_id, client_secret):
        self.client_id = client_id
        self.client_secret = client_secret
        self.codes = {}           # code -> {"client_id", "redirect_uri", "scope", "challenge", "method"}
        self.access_tokens = {}   # token -> scope
        self.refresh_tokens = {}  # token -> scope
        self.buckets = {}         # bucket -> {name: {"data", "updated", "created", "type"}}
        self.uploads = {}         # upload id -> {"bucket", "name", "data"}
        self.forwards = []        # (host suffix, port)
        self.dropbox = {}         # lower-cased path -> {"name", "path", "data", "modified"} (folders: data None)
        self.dropbox_cursors = {} # cursor -> remaining entries
        self.hdfs = {}            # absolute path -> {"data", "modified"} (directories: data None)
        self.shares = {}          # (account, share) -> {path: {"data", "modified"}} (directories: data None)
        self.drive = {"root": {"id": "root", "name": "My Drive", "parents": [], "folder": True, "data": None,
                               "created": now_text(), "modified": now_text(), "trashed": False}}  # id -> file
        self.datalake = {}        # (account, filesystem) -> {path: {"data", "modified"}} (directories: data None)
        self.box = {"0": {"id": "0", "name": "All Files", "type": "folder", "parent": None, "data": None,
                          "created": now_text(), "modified": now_text()}}  # id -> item
        self.onedrive = {"": {"id": "root", "data": None, "created": now_text(), "modified": now_text()}}  # path -> item

    def new_tokens(self, scope, with_refresh=True):
        access = "at-" + uuid.uuid4().hex
        self.access_tokens[access] = scope
        reply = {"access_token": access, "token_type": "Bearer", "expires_in": "3600", "scope": scope}
        if with_refresh:
            refresh = "rt-" + uuid.uuid4().hex
            self.refresh_tokens[refresh] = scope
            reply["refresh_token"] = refresh
        return reply


STATE = None


def now_text():
    return time.strftime("%Y-%m-%dT%H:%M:%S.000Z", time.gmtime())


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    tls_host = None  # set on the handler that serves a CONNECT tunnel

    def log_message(self, fmt, *args):
        pass

    # ---- plumbing
    def target(self):
        """Host (without port) and path+query of the request."""
        if self.path.startswith("http://") or self.path.startswith("https://"):
            parts = urlparse(self.path)
            return parts.hostname or "", parts.path + ("?" + parts.query if parts.query else "")
        host = self.tls_host or (self.headers.get("Host") or "").split(":")[0]
        return host, self.path

    def body(self):
        length = int(self.headers.get("Content-Length") or 0)
        return self.rfile.read(length) if length else b""

    def reply(self, status, body=b"", content_type="application/json", headers=None):
        if isinstance(body, (dict, list)):
            body = json.dumps(body).encode()
        elif isinstance(body, str):
            body = body.encode()
        self.send_response(status)
        if body or status not in (204, 304):
            self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        for name, value in (headers or {}).items():
            self.send_header(name, value)
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def error(self, status, code, message):
        self.reply(status, {"error": code, "error_description": message,
                            "message": message})

    def bearer(self):
        auth = self.headers.get("Authorization") or ""
        token = auth[7:] if auth.lower().startswith("bearer ") else None
        with LOCK:
            return token if token in STATE.access_tokens else None

    # ---- CONNECT: end TLS and serve the tunnel with a handler of its own
    def do_CONNECT(self):
        host = self.path.split(":")[0]
        self.send_response(200, "Connection established")
        self.end_headers()
        self.wfile.flush()
        context = self.server.tls_context
        try:
            tls = context.wrap_socket(self.connection, server_side=True)
        except (ssl.SSLError, OSError):
            self.close_connection = True
            return
        handler_class = type("TunnelHandler", (Handler,), {"tls_host": host})
        try:
            handler_class(tls, self.client_address, self.server)
        except (OSError, ssl.SSLError):
            pass
        self.close_connection = True

    def do_GET(self):
        self.dispatch()

    def do_POST(self):
        self.dispatch()

    def do_PUT(self):
        self.dispatch()

    def do_DELETE(self):
        self.dispatch()

    def do_HEAD(self):
        self.dispatch()

    def do_PATCH(self):
        self.dispatch()

    def dispatch(self):
        host, path = self.target()
        for suffix, port in STATE.forwards:
            if host == suffix or host.endswith("." + suffix) or host.endswith(suffix):
                return self.forward(port, path)
        parts = urlparse(path)
        route = parts.path
        if route == "/_stub/state" and host in ("127.0.0.1", "localhost", ""):
            with LOCK:
                state = {"access_tokens": sorted(STATE.access_tokens),
                         "refresh_tokens": sorted(STATE.refresh_tokens),
                         "buckets": {b: sorted(o) for b, o in STATE.buckets.items()}}
            return self.reply(200, state)
        if route.endswith("/authorize") or route.endswith("/auth") or route.endswith("/oauth2/v2/auth"):
            return self.authorize(parse_qs(parts.query))
        if route.endswith("/token") or route.endswith("/identity/token"):
            return self.token()
        if host == "storage.googleapis.com":
            return self.gcs(route, parse_qs(parts.query))
        if host == "www.googleapis.com" and route == "/batch/drive/v3" and self.command == "POST":
            return self.drive_batch()
        if host == "www.googleapis.com" and (route.startswith("/drive/v3/") or route.startswith("/upload/drive/v3/")):
            return self.drive(route, parse_qs(parts.query))
        if host == "graph.microsoft.com" and (route.startswith("/v1.0/me/drive") or route.startswith("/v1.0/drives/")):
            return self.onedrive(route)
        if host in ("api.dropboxapi.com", "content.dropboxapi.com"):
            return self.dropbox(host, route)
        if route.startswith("/webhdfs/v1"):
            return self.webhdfs(route[len("/webhdfs/v1"):] or "/", parse_qs(parts.query))
        if host.endswith(".dfs.core.windows.net"):
            return self.datalake(host.split(".")[0], route, parse_qs(parts.query))
        if host in ("api.box.com", "upload.box.com"):
            return self.box(route, parse_qs(parts.query))
        if host.endswith(".file.core.windows.net"):
            return self.azure_files(host.split(".")[0], route, parse_qs(parts.query))
        if host.endswith(".cloud-object-storage.appdomain.cloud"):
            return self.cos(route, parse_qs(parts.query))
        self.error(404, "not_found", "The stand-in does not serve %s%s." % (host, route))

    # ---- forwarding to a real local server
    def forward(self, port, path):
        data = self.body()
        upstream = socket.create_connection(("127.0.0.1", port))
        try:
            head = "%s %s HTTP/1.1\r\n" % (self.command, path)
            for name, value in self.headers.items():
                if name.lower() in ("proxy-connection", "connection", "keep-alive"):
                    continue
                head += "%s: %s\r\n" % (name, value)
            head += "Connection: close\r\n\r\n"
            upstream.sendall(head.encode("latin-1") + data)
            response = b""
            while True:
                chunk = upstream.recv(65536)
                if not chunk:
                    break
                response += chunk
        finally:
            upstream.close()
        header_end = response.find(b"\r\n\r\n")
        status_line, *header_lines = response[:header_end].decode("latin-1").split("\r\n")
        payload = response[header_end + 4:]
        headers = {}
        chunked = False
        length = None
        for line in header_lines:
            name, _, value = line.partition(":")
            if name.lower() == "transfer-encoding" and "chunked" in value.lower():
                chunked = True
                continue
            if name.lower() in ("connection", "keep-alive"):
                continue
            if name.lower() == "content-length":
                length = value.strip()
                continue
            headers[name.strip()] = value.strip()
        if chunked:
            payload = dechunk(payload)
        status = int(status_line.split(" ")[1])
        self.send_response(status)
        for name, value in headers.items():
            self.send_header(name, value)
        self.send_header("Content-Length", length if self.command == "HEAD" and length else str(len(payload)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(payload)

    # ---- OAuth 2.0
    def authorize(self, query):
        client_id = (query.get("client_id") or [""])[0]
        redirect = (query.get("redirect_uri") or [""])[0]
        state = (query.get("state") or [None])[0]
        if STATE.client_id and client_id != STATE.client_id:
            return self.error(400, "unauthorized_client", "Unknown client_id.")
        code = "code-" + uuid.uuid4().hex
        with LOCK:
            STATE.codes[code] = {"client_id": client_id, "redirect_uri": redirect,
                                 "scope": (query.get("scope") or [""])[0],
                                 "challenge": (query.get("code_challenge") or [None])[0],
                                 "method": (query.get("code_challenge_method") or ["plain"])[0]}
        target = redirect + ("&" if "?" in redirect else "?") + urlencode(
            dict([("code", code)] + ([("state", state)] if state else [])))
        self.reply(302, "", "text/plain", {"Location": target})

    def token(self):
        form = {k: v[0] for k, v in parse_qs(self.body().decode()).items()}
        auth = self.headers.get("Authorization") or ""
        if auth.lower().startswith("basic "):
            user, _, secret = base64.b64decode(auth[6:]).decode().partition(":")
            form.setdefault("client_id", unquote(user))
            form.setdefault("client_secret", unquote(secret))
        if STATE.client_id and (form.get("client_id") != STATE.client_id or
                                form.get("client_secret", STATE.client_secret) != STATE.client_secret):
            return self.error(401, "invalid_client", "The client id or secret is wrong.")
        grant = form.get("grant_type", "")
        with LOCK:
            if grant == "authorization_code":
                entry = STATE.codes.pop(form.get("code", ""), None)
                if entry is None:
                    return self.error(400, "invalid_grant", "The authorization code is not valid.")
                if entry["redirect_uri"] and form.get("redirect_uri") != entry["redirect_uri"]:
                    return self.error(400, "invalid_grant", "The redirect_uri does not match.")
                if entry["challenge"]:
                    verifier = form.get("code_verifier", "")
                    if entry["method"] == "S256":
                        import hashlib
                        verifier = base64.urlsafe_b64encode(hashlib.sha256(verifier.encode()).digest()).decode().rstrip("=")
                    if verifier != entry["challenge"]:
                        return self.error(400, "invalid_grant", "The code_verifier does not match.")
                return self.reply(200, STATE.new_tokens(entry["scope"]))
            if grant == "refresh_token":
                scope = STATE.refresh_tokens.get(form.get("refresh_token", ""))
                if scope is None:
                    return self.error(400, "invalid_grant", "The refresh token is not valid.")
                return self.reply(200, STATE.new_tokens(scope))
            if grant in ("client_credentials", "password", "urn:ietf:params:oauth:grant-type:jwt-bearer",
                         "urn:ibm:params:oauth:grant-type:apikey"):
                return self.reply(200, STATE.new_tokens(form.get("scope", ""), grant != "client_credentials"))
        self.error(400, "unsupported_grant_type", "The grant type %r is not supported." % grant)

    # ---- Google Cloud Storage JSON API
    def gcs(self, route, query):
        if self.bearer() is None:
            return self.reply(401, {"error": {"code": 401, "message": "Invalid Credentials"}})
        parts = [unquote(p) for p in route.split("/")]
        # /upload/storage/v1/b/{bucket}/o?uploadType=resumable&name=...
        if route.startswith("/upload/storage/v1/b/") and self.command == "POST":
            bucket = parts[5]
            upload = uuid.uuid4().hex
            with LOCK:
                STATE.uploads[upload] = {"bucket": bucket, "name": (query.get("name") or [""])[0], "data": b""}
            self.body()
            return self.reply(200, {}, headers={"Location": "https://storage.googleapis.com/upload/session/" + upload})
        if route.startswith("/upload/session/") and self.command == "PUT":
            upload = parts[3]
            data = self.body()
            with LOCK:
                entry = STATE.uploads.get(upload)
                if entry is None:
                    return self.reply(404, {"error": {"code": 404, "message": "No such upload."}})
                entry["data"] += data
                content_range = self.headers.get("Content-Range") or ""
                total = content_range.rpartition("/")[2]
                if total != "*" and total and len(entry["data"]) < int(total):
                    return self.reply(308, "", "text/plain", {"Range": "bytes=0-%d" % (len(entry["data"]) - 1)})
                self.put_object(entry["bucket"], entry["name"], entry["data"])
                del STATE.uploads[upload]
            return self.reply(200, {"name": entry["name"], "bucket": entry["bucket"]})
        if len(parts) < 6 or parts[1:4] != ["storage", "v1", "b"] or parts[5] != "o":
            return self.reply(404, {"error": {"code": 404, "message": "Not Found"}})
        bucket = parts[4]
        with LOCK:
            objects = STATE.buckets.setdefault(bucket, {})
            if len(parts) == 6:
                prefix = (query.get("prefix") or [""])[0]
                names = sorted(n for n in objects if n.startswith(prefix))
                start = int((query.get("pageToken") or ["0"])[0])
                page = names[start:start + 1000]
                reply = {"items": [{"name": n, "updated": objects[n]["updated"], "timeCreated": objects[n]["created"]}
                                   for n in page]}
                if start + 1000 < len(names):
                    reply["nextPageToken"] = str(start + 1000)
                return self.reply(200, reply)
            name = parts[6]
            if len(parts) > 7 and parts[7] == "rewriteTo":
                source = objects.get(name)
                if source is None:
                    return self.reply(404, {"error": {"code": 404, "message": "No such object: %s/%s" % (bucket, name)}})
                self.body()
                self.put_object(parts[9], parts[11], source["data"])
                return self.reply(200, {"done": True, "resource": {"name": parts[11]}})
            entry = objects.get(name)
            if entry is None:
                return self.reply(404, {"error": {"code": 404, "message": "No such object: %s/%s" % (bucket, name)}})
            if self.command == "DELETE":
                del objects[name]
                return self.reply(204)
            if (query.get("alt") or [""])[0] == "media":
                return self.reply(200, entry["data"], entry["type"])
            return self.reply(200, {"name": name, "bucket": bucket, "size": str(len(entry["data"])),
                                    "updated": entry["updated"], "timeCreated": entry["created"]})

    # ---- Azure Data Lake Storage Gen2 (filesystem create, path list with directory, recursive and
    #      continuation, file read, file create + append + flush, delete)
    def datalake(self, account, route, query):
        # The service reads the path decoded, so a "%2F" separates like "/".
        parts = [p for p in unquote(route).strip("/").split("/") if p]
        if not parts:
            return self.reply(400, {"error": {"code": "InvalidUri", "message": "The filesystem is missing."}})
        if not self.azure_authorized():
            return self.reply(403, {"error": {"code": "AuthenticationFailed", "message": "No valid credentials."}},
                              headers={"x-ms-error-code": "AuthenticationFailed"})
        fs, path = parts[0], "/".join(parts[1:])
        resource = (query.get("resource") or [""])[0]
        action = (query.get("action") or [""])[0]
        with LOCK:
            key = (account, fs)
            if resource == "filesystem" and self.command == "PUT":
                STATE.datalake.setdefault(key, {})
                return self.reply(201, "", "text/plain")
            paths = STATE.datalake.get(key)
            if paths is None:
                return self.reply(404, {"error": {"code": "FilesystemNotFound", "message": "The specified filesystem does not exist."}},
                                  headers={"x-ms-error-code": "FilesystemNotFound"})
            if resource == "filesystem" and self.command == "GET":
                directory = (query.get("directory") or [""])[0].strip("/")
                recursive = (query.get("recursive") or ["false"])[0] == "true"
                if directory and directory not in paths:
                    return self.reply(404, {"error": {"code": "PathNotFound", "message": "The specified path does not exist."}},
                                      headers={"x-ms-error-code": "PathNotFound"})
                prefix = directory + "/" if directory else ""
                listed = [{"name": p, "isDirectory": "true" if e["data"] is None else "false",
                           "contentLength": "0" if e["data"] is None else str(len(e["data"])), "lastModified": e["modified"]}
                          for p, e in sorted(paths.items())
                          if p.startswith(prefix) and p != directory and (recursive or "/" not in p[len(prefix):])]
                return self.reply(200, {"paths": listed})
            if self.command == "PUT":
                segments = path.split("/")
                for depth in range(1, len(segments) + (1 if resource == "directory" else 0)):
                    paths.setdefault("/".join(segments[:depth]), {"data": None, "modified": self.date_header()})
                if resource == "file":
                    paths[path] = {"data": b"", "modified": self.date_header()}
                return self.reply(201, "", "text/plain")
            entry = paths.get(path)
            if entry is None:
                return self.reply(404, {"error": {"code": "PathNotFound", "message": "The specified path does not exist."}},
                                  headers={"x-ms-error-code": "PathNotFound"})
            if self.command == "PATCH" and action == "append":
                position = int((query.get("position") or ["0"])[0])
                entry.setdefault("pending", b"")
                entry["pending"] = entry["pending"][:position] + self.body()
                return self.reply(202, "", "text/plain")
            if self.command == "PATCH" and action == "flush":
                entry["data"] = entry.pop("pending", entry["data"])
                entry["modified"] = self.date_header()
                return self.reply(200, "", "text/plain")
            if self.command == "DELETE":
                # A recursive delete removes at most 100 paths a call, the deepest first, and hands back
                # x-ms-continuation while any are left; the client sends it on its next call.
                doomed = sorted([p for p in paths if p == path or p.startswith(path + "/")], key=lambda p: -p.count("/"))
                if (query.get("recursive") or ["false"])[0] == "true":
                    doomed = doomed[:100]
                for p in doomed:
                    del paths[p]
                left = [p for p in paths if p == path or p.startswith(path + "/")]
                return self.reply(200, "", "text/plain", {"x-ms-continuation": str(len(left))} if left else None)
            if entry["data"] is None:
                return self.reply(400, {"error": {"code": "InvalidFlushOperation", "message": "The path is a directory."}})
            return self.reply(200, entry["data"], "application/octet-stream")

    # ---- Box API 2.0 (folders/ID, folders/ID/items with marker paging, files/ID, files/ID/content,
    #      search by name, delete, folder creation, upload to upload.box.com/api/2.0/files/content)
    def box(self, route, query):
        if self.bearer() is None:
            return self.reply(401, {"type": "error", "status": 401, "code": "unauthorized", "message": "Unauthorized"})
        items = STATE.box
        parts = [unquote(p) for p in route.strip("/").split("/") if p]
        if parts and parts[0] == "api":
            parts = parts[1:]
        with LOCK:
            if parts[-2:] == ["files", "content"] and self.command == "POST":
                fields, data = self.form_parts(self.body())
                attributes = json.loads(fields.get("attributes") or "{}")
                item = self.box_add(attributes.get("name", "file"), "file", attributes.get("parent", {}).get("id", "0"), data)
                return self.reply(201, {"total_count": 1, "entries": [self.box_meta(item)]})
            if parts[1:] == ["folders"] and self.command == "POST":
                body = json.loads(self.body() or b"{}")
                item = self.box_add(body.get("name"), "folder", body.get("parent", {}).get("id", "0"), None)
                return self.reply(201, self.box_meta(item))
            if parts[1:] == ["search"]:
                name = (query.get("query") or [""])[0].strip('"')
                found = [self.box_meta(i) for i in items.values() if i["id"] != "0" and i["name"] == name]
                return self.reply(200, {"total_count": len(found), "entries": found, "offset": 0, "limit": 200})
            if len(parts) < 3 or parts[1] not in ("files", "folders"):
                return self.reply(404, {"type": "error", "status": 404, "code": "not_found", "message": "Not Found"})
            item = items.get(parts[2])
            if item is None or item["type"] != parts[1][:-1]:
                return self.reply(404, {"type": "error", "status": 404, "code": "not_found", "message": "Not Found"})
            if self.command == "DELETE":
                for child in [i for i in items if items[i]["parent"] == item["id"]]:
                    del items[child]
                del items[item["id"]]
                return self.reply(204)
            if parts[3:] == ["content"]:
                return self.reply(200, item["data"], "application/octet-stream")
            if parts[3:] == ["items"]:
                children = sorted((i for i in items.values() if i["parent"] == item["id"]), key=lambda i: i["name"])
                start = int((query.get("marker") or query.get("offset") or ["0"])[0] or 0)
                page = children[start:start + 1000]
                reply = {"entries": [self.box_meta(i) for i in page], "limit": 1000}
                if start + 1000 < len(children):
                    reply["next_marker"] = str(start + 1000)
                return self.reply(200, reply)
            return self.reply(200, self.box_meta(item))

    def box_add(self, name, kind, parent, data):
        item_id = str(len(STATE.box) + 1000)
        STATE.box[item_id] = {"id": item_id, "name": name, "type": kind, "parent": parent, "data": data,
                              "created": now_text(), "modified": now_text()}
        return STATE.box[item_id]

    def box_meta(self, item):
        path, parent = [], item["parent"]
        while parent is not None:
            path.insert(0, {"type": "folder", "id": parent, "name": STATE.box[parent]["name"]})
            parent = STATE.box[parent]["parent"]
        meta = {"type": item["type"], "id": item["id"], "name": item["name"], "created_at": item["created"],
                "modified_at": item["modified"], "path_collection": {"total_count": len(path), "entries": path}}
        if item["data"] is not None:
            meta["size"] = len(item["data"])
        return meta

    def form_parts(self, body):
        """Fields and file content of a multipart/form-data body."""
        boundary = (self.headers.get("Content-Type") or "").split("boundary=")[-1].strip('"').encode()
        fields, data = {}, b""
        for section in body.split(b"--" + boundary):
            if b"\r\n\r\n" not in section:
                continue
            head, content = section.split(b"\r\n\r\n", 1)
            if content.endswith(b"\r\n"):
                content = content[:-2]
            name = head.decode("latin-1").split('name="', 1)[-1].split('"', 1)[0]
            if "filename=" in head.decode("latin-1"):
                data = content
            else:
                fields[name] = content.decode("utf-8")
        return fields, data

    # ---- Google Drive API v3 (files/{id}, files list with q and pageToken, alt=media download,
    #      delete, create folder, copy, PATCH parents, multipart upload)
    FOLDER = "application/vnd.google-apps.folder"

    def drive(self, route, query):
        if self.bearer() is None:
            return self.reply(401, {"error": {"code": 401, "message": "Invalid Credentials"}})
        files = STATE.drive
        with LOCK:
            if route.startswith("/upload/drive/v3/files") and self.command == "POST":
                metadata, data = self.multipart(self.body())
                return self.reply(200, self.drive_meta(self.drive_add(metadata, data)))
            parts = [unquote(p) for p in route.split("/") if p]  # drive, v3, files, [id], [copy]
            if len(parts) == 3:
                if self.command == "POST":
                    metadata = json.loads(self.body() or b"{}")
                    return self.reply(200, self.drive_meta(self.drive_add(metadata, None)))
                q = (query.get("q") or [""])[0]
                matches = [f for f in files.values() if f["id"] != "root" and self.drive_match(f, q)]
                matches.sort(key=lambda f: f["name"])
                start = int((query.get("pageToken") or ["0"])[0])
                reply = {"files": [self.drive_meta(f) for f in matches[start:start + 100]]}
                if start + 100 < len(matches):
                    reply["nextPageToken"] = str(start + 100)
                return self.reply(200, reply)
            entry = files.get(parts[3])
            if entry is None or entry["trashed"]:
                return self.reply(404, {"error": {"code": 404, "message": "File not found: %s." % parts[3]}})
            if len(parts) > 4 and parts[4] == "copy":
                metadata = json.loads(self.body() or b"{}")
                copy = dict(entry, parents=metadata.get("parents", entry["parents"]), name=metadata.get("name", entry["name"]))
                return self.reply(200, self.drive_meta(self.drive_add(copy, entry["data"], copy)))
            if self.command == "DELETE":
                del files[parts[3]]
                return self.reply(204)
            if self.command == "PATCH":
                add = (query.get("addParents") or [""])[0]
                remove = (query.get("removeParents") or [""])[0]
                entry["parents"] = [p for p in entry["parents"] if p not in remove.split(",")] + [p for p in add.split(",") if p]
                metadata = json.loads(self.body() or b"{}")
                entry["name"] = metadata.get("name", entry["name"])
                return self.reply(200, self.drive_meta(entry))
            if (query.get("alt") or [""])[0] == "media":
                if entry["folder"]:
                    return self.reply(403, {"error": {"code": 403, "message": "Only files with binary content can be downloaded."}})
                return self.reply(200, entry["data"], "application/octet-stream")
            return self.reply(200, self.drive_meta(entry))

    def drive_batch(self):
        """A multipart/mixed batch of Drive requests; the parts the sources send are file copies
        (POST .../files/ID/copy with their own Authorization header). Each reply part holds the
        HTTP reply of its request."""
        boundary = (self.headers.get("Content-Type") or "").split("boundary=")[-1].strip('"')
        replies = []
        for section in self.body().decode().split("--" + boundary):
            if not section.strip() or section.startswith("--"):
                continue
            content_id = ""
            head, _, inner = section.lstrip("\r\n").partition("\r\n\r\n")
            for line in head.split("\r\n"):
                if line.lower().startswith("content-id:"):
                    content_id = line.split(":", 1)[1].strip()
            request_head, _, payload = inner.partition("\r\n\r\n")
            lines = request_head.split("\r\n")
            method, url = lines[0].split(" ")[:2]
            headers = {l.split(":", 1)[0].strip().lower(): l.split(":", 1)[1].strip() for l in lines[1:] if ":" in l}
            parts = [unquote(p) for p in urlparse(url).path.split("/") if p]
            token = headers.get("authorization", "")[7:]
            with LOCK:
                entry = STATE.drive.get(parts[3]) if len(parts) > 4 and parts[4] == "copy" and method == "POST" else None
                if token not in STATE.access_tokens:
                    status, body = "401 Unauthorized", {"error": {"code": 401, "message": "Invalid Credentials"}}
                elif entry is None or entry["trashed"]:
                    status, body = "404 Not Found", {"error": {"code": 404, "message": "File not found: %s." % url}}
                else:
                    metadata = json.loads(payload.strip() or "{}")
                    copy = dict(entry, parents=metadata.get("parents", entry["parents"]), name=metadata.get("name", entry["name"]))
                    status, body = "200 OK", self.drive_meta(self.drive_add(copy, entry["data"], copy))
            replies.append("--batch_reply\r\nContent-Type: application/http\r\nContent-ID: response-%s\r\n\r\n"
                           "HTTP/1.1 %s\r\nContent-Type: application/json; charset=UTF-8\r\n\r\n%s\r\n" % (content_id, status, json.dumps(body)))
        self.reply(200, "".join(replies) + "--batch_reply--\r\n", "multipart/mixed; boundary=batch_reply")

    def drive_add(self, metadata, data, template=None):
        file_id = uuid.uuid4().hex[:20]
        entry = {"id": file_id, "name": metadata.get("name", "Untitled"), "parents": metadata.get("parents") or ["root"],
                 "folder": metadata.get("mimeType") == self.FOLDER, "data": data, "created": now_text(),
                 "modified": now_text(), "trashed": False}
        STATE.drive[file_id] = entry
        return entry

    def drive_meta(self, entry):
        return {"kind": "drive#file", "id": entry["id"], "name": entry["name"], "parents": entry["parents"],
                "mimeType": self.FOLDER if entry["folder"] else "application/octet-stream", "shared": False,
                "ownedByMe": True, "createdTime": entry["created"], "modifiedTime": entry["modified"]}

    def drive_match(self, entry, q):
        """The q terms the sources send: trashed=false, mimeType[!]='...', sharedWithMe=true and
        ('ID' in parents or ...), joined by AND."""
        import re
        for term in re.split(r"\s+and\s+", q.strip(), flags=re.I) if q.strip() else []:
            term = term.strip()
            if term.startswith("(") and term.endswith(")"):
                term = term[1:-1]
            if term.lower() == "trashed=false":
                if entry["trashed"]:
                    return False
            elif term.lower().startswith("mimetype!="):
                if entry["folder"] == (term.split("=", 1)[1].strip("'") == self.FOLDER):
                    return False
            elif term.lower().startswith("mimetype="):
                if entry["folder"] != (term.split("=", 1)[1].strip("'") == self.FOLDER):
                    return False
            elif term.lower() == "sharedwithme=true":
                return False
            elif " in parents" in term:
                ids = re.findall(r"'([^']*)' in parents", term)
                if not any(p in entry["parents"] for p in ids):
                    return False
        return True

    def multipart(self, body):
        """Metadata (JSON) and content of a multipart/related upload."""
        boundary = (self.headers.get("Content-Type") or "").split("boundary=")[-1].strip('"').encode()
        sections = [p for p in body.split(b"--" + boundary) if p.strip(b"\r\n-")]
        metadata, data = {}, b""
        for index, section in enumerate(sections):
            content = section.split(b"\r\n\r\n", 1)[1] if b"\r\n\r\n" in section else b""
            if content.endswith(b"\r\n"):
                content = content[:-2]
            if index == 0:
                metadata = json.loads(content or b"{}")
            else:
                data = content
        return metadata, data

    # ---- Microsoft Graph OneDrive (me/drive root:/path: items, children, content, sharedWithMe,
    #      drives/{id}/items/{id}, copy, PATCH move, DELETE)
    def onedrive(self, route):
        if self.bearer() is None:
            return self.reply(401, {"error": {"code": "InvalidAuthenticationToken", "message": "Access token is empty or not valid."}})
        route = unquote(route)
        items = STATE.onedrive
        suffix = ""
        for end in ("/content", "/children", "/copy"):
            if route.endswith(end) or route.endswith(":" + end):
                suffix = end
                route = route[:-len(end)].rstrip(":")
                break
        if route.endswith("/sharedWithMe"):
            return self.reply(200, {"value": []})
        if "/root:" in route:
            path = route.split("/root:", 1)[1].strip("/").lower()
        elif "/items/" in route:
            item_id = route.rsplit("/items/", 1)[1]
            path = next((p for p, e in items.items() if e["id"] == item_id), None)
        else:
            path = ""
        with LOCK:
            if self.command == "PUT" and suffix == "/content":
                data = self.body()
                parts = path.split("/")
                for depth in range(1, len(parts)):
                    items.setdefault("/".join(parts[:depth]), {"id": uuid.uuid4().hex, "data": None, "created": now_text(), "modified": now_text()})
                items[path] = {"id": items[path]["id"] if path in items else uuid.uuid4().hex, "data": data, "created": now_text(), "modified": now_text()}
                return self.reply(201, self.onedrive_item(path))
            if path is None or path not in items:
                return self.reply(404, {"error": {"code": "itemNotFound", "message": "The resource could not be found."}})
            entry = items[path]
            if suffix == "/content":
                if entry["data"] is None:
                    return self.reply(400, {"error": {"code": "invalidRequest", "message": "The item is a folder."}})
                return self.reply(200, entry["data"], "application/octet-stream")
            if suffix == "/children":
                prefix = path + "/" if path else ""
                children = [self.onedrive_item(p) for p in sorted(items)
                            if p and p.startswith(prefix) and "/" not in p[len(prefix):]]
                return self.reply(200, {"value": children})
            if suffix == "/copy" or self.command == "PATCH":
                body = json.loads(self.body() or b"{}")
                folder = (body.get("parentReference", {}).get("path") or "/").split("root:")[-1].strip("/").lower()
                target = (folder + "/" if folder else "") + body.get("name", path.rsplit("/", 1)[-1]).lower()
                items[target] = dict(entry, id=uuid.uuid4().hex if suffix == "/copy" else entry["id"])
                if self.command == "PATCH":
                    del items[path]
                    return self.reply(200, self.onedrive_item(target))
                return self.reply(202, "", "text/plain", {"Location": "https://graph.microsoft.com/v1.0/monitor"})
            if self.command == "DELETE":
                for p in [p for p in items if p == path or p.startswith(path + "/")]:
                    del items[p]
                return self.reply(204)
            return self.reply(200, self.onedrive_item(path))

    @staticmethod
    def onedrive_item(path):
        entry = STATE.onedrive[path]
        item = {"id": entry["id"], "name": path.rsplit("/", 1)[-1] if path else "root",
                "createdDateTime": entry["created"], "lastModifiedDateTime": entry["modified"],
                "parentReference": {"driveId": "stand-in-drive", "path": "/drive/root:/" + path.rsplit("/", 1)[0] if "/" in path else "/drive/root:"}}
        if entry["data"] is None:
            item["folder"] = {"childCount": sum(1 for p in STATE.onedrive if p.startswith(path + "/") and "/" not in p[len(path) + 1:])}
        else:
            item["file"] = {"mimeType": "application/octet-stream"}
            item["size"] = len(entry["data"])
        return item

    # ---- Dropbox API v2 (files/upload, download, list_folder[/continue], delete_v2, copy_v2, move_v2,
    #      users/get_current_account)
    def dropbox(self, host, route):
        if self.bearer() is None:
            return self.reply(401, {"error_summary": "invalid_access_token/", "error": {".tag": "invalid_access_token"}})
        body = self.body()
        arg = json.loads(self.headers.get("Dropbox-API-Arg") or "{}")
        params = arg if host == "content.dropboxapi.com" else (json.loads(body or b"{}") if body.strip() else {})
        with LOCK:
            files = STATE.dropbox
            if route == "/2/files/upload":
                self.dropbox_put(params["path"], body)
                return self.reply(200, self.dropbox_meta(files[params["path"].lower()]))
            if route == "/2/files/download":
                entry = files.get(params.get("path", "").lower())
                if entry is None or entry["data"] is None:
                    return self.reply(409, {"error_summary": "path/not_found/", "error": {".tag": "path", "path": {".tag": "not_found"}}})
                return self.reply(200, entry["data"], "application/octet-stream",
                                  {"Dropbox-API-Result": json.dumps(self.dropbox_meta(entry))})
            if route == "/2/files/list_folder":
                folder = params.get("path", "").lower().rstrip("/")
                if folder and (folder not in files or files[folder]["data"] is not None):
                    return self.reply(409, {"error_summary": "path/not_found/", "error": {".tag": "path", "path": {".tag": "not_found"}}})
                entries = [self.dropbox_meta(e) for p, e in sorted(files.items())
                           if p.startswith(folder + "/") and (params.get("recursive") or "/" not in p[len(folder) + 1:])]
                return self.dropbox_page(entries)
            if route == "/2/files/list_folder/continue":
                return self.dropbox_page(STATE.dropbox_cursors.pop(params.get("cursor", ""), []))
            if route == "/2/files/delete_v2":
                entry = files.pop(params.get("path", "").lower(), None)
                if entry is None:
                    return self.reply(409, {"error_summary": "path_lookup/not_found/"})
                return self.reply(200, {"metadata": self.dropbox_meta(entry)})
            if route in ("/2/files/copy_v2", "/2/files/move_v2"):
                entry = files.get(params.get("from_path", "").lower())
                if entry is None:
                    return self.reply(409, {"error_summary": "from_lookup/not_found/"})
                self.dropbox_put(params["to_path"], entry["data"])
                if route == "/2/files/move_v2":
                    del files[params["from_path"].lower()]
                return self.reply(200, {"metadata": self.dropbox_meta(files[params["to_path"].lower()])})
            if route == "/2/users/get_current_account":
                return self.reply(200, {"account_id": "dbid:stand-in", "root_info": {".tag": "user", "root_namespace_id": "1", "home_namespace_id": "1"}})
        self.reply(400, {"error_summary": "unknown endpoint " + route})

    def dropbox_put(self, path, data):
        parts = path.strip("/").split("/")
        for depth in range(1, len(parts)):
            folder = "/" + "/".join(parts[:depth])
            STATE.dropbox.setdefault(folder.lower(), {"name": parts[depth - 1], "path": folder, "data": None, "modified": now_text()})
        STATE.dropbox[path.lower()] = {"name": parts[-1], "path": path, "data": data, "modified": time.strftime("%Y-%m-%dT%H:%M:%SZ", time.gmtime())}

    @staticmethod
    def dropbox_meta(entry):
        meta = {".tag": "folder" if entry["data"] is None else "file", "name": entry["name"],
                "path_lower": entry["path"].lower(), "path_display": entry["path"], "id": "id:" + entry["path"].lower()}
        if entry["data"] is not None:
            meta.update({"size": len(entry["data"]), "server_modified": entry["modified"], "client_modified": entry["modified"]})
        return meta

    def dropbox_page(self, entries):
        page, rest = entries[:100], entries[100:]
        cursor = uuid.uuid4().hex
        if rest:
            STATE.dropbox_cursors[cursor] = rest
        return self.reply(200, {"entries": page, "cursor": cursor, "has_more": bool(rest)})

    # ---- WebHDFS REST API (OPEN, LISTSTATUS, GETFILESTATUS, CREATE, MKDIRS, DELETE)
    def webhdfs(self, path, query):
        op = (query.get("op") or [""])[0].upper()
        path = "/" + unquote(path).strip("/")
        with LOCK:
            files = STATE.hdfs
            files.setdefault("/", {"data": None, "modified": int(time.time() * 1000)})
            def not_found():
                return self.reply(404, {"RemoteException": {"exception": "FileNotFoundException",
                                        "javaClassName": "java.io.FileNotFoundException", "message": "File " + path + " does not exist."}})
            def status(name, entry):
                return {"pathSuffix": name, "type": "DIRECTORY" if entry["data"] is None else "FILE",
                        "length": 0 if entry["data"] is None else len(entry["data"]), "modificationTime": entry["modified"],
                        "owner": "stand-in", "group": "supergroup", "permission": "755", "replication": 1, "blockSize": 134217728}
            if op == "OPEN":
                entry = files.get(path)
                if entry is None or entry["data"] is None:
                    return not_found()
                return self.reply(200, entry["data"], "application/octet-stream")
            if op == "GETFILESTATUS":
                entry = files.get(path)
                return self.reply(200, {"FileStatus": status("", entry)}) if entry else not_found()
            if op == "LISTSTATUS":
                entry = files.get(path)
                if entry is None:
                    return not_found()
                if entry["data"] is not None:
                    return self.reply(200, {"FileStatuses": {"FileStatus": [status("", entry)]}})
                prefix = path.rstrip("/") + "/"
                children = [status(p[len(prefix):], e) for p, e in sorted(files.items())
                            if p.startswith(prefix) and "/" not in p[len(prefix):] and p != path]
                return self.reply(200, {"FileStatuses": {"FileStatus": children}})
            if op in ("CREATE", "MKDIRS"):
                data = self.body() if op == "CREATE" else None
                parts = path.strip("/").split("/")
                for depth in range(1, len(parts) + (1 if op == "MKDIRS" else 0)):
                    files.setdefault("/" + "/".join(parts[:depth]), {"data": None, "modified": int(time.time() * 1000)})
                if op == "CREATE":
                    files[path] = {"data": data, "modified": int(time.time() * 1000)}
                    return self.reply(201, "", "text/plain", {"Location": "hdfs://stand-in" + path})
                return self.reply(200, {"boolean": True})
            if op == "DELETE":
                removed = [p for p in files if p == path or p.startswith(path.rstrip("/") + "/")]
                for p in removed:
                    del files[p]
                return self.reply(200, {"boolean": bool(removed)})
        self.reply(400, {"RemoteException": {"exception": "IllegalArgumentException", "message": "Invalid value for webhdfs parameter \"op\": " + op}})

    # ---- Azure Files REST API (list directory, get file, create share/directory/file, put range)
    def azure_files(self, account, route, query):
        parts = [unquote(p) for p in route.strip("/").split("/") if p]
        if not parts:
            return self.reply(400, "<Error><Code>InvalidUri</Code></Error>", "application/xml")
        share, path = parts[0], "/".join(parts[1:])
        if not self.azure_authorized():
            return self.reply(403, "<Error><Code>AuthenticationFailed</Code><Message>No valid credentials.</Message></Error>",
                              "application/xml", {"x-ms-error-code": "AuthenticationFailed"})
        restype = (query.get("restype") or [""])[0]
        comp = (query.get("comp") or [""])[0]
        with LOCK:
            key = (account, share)
            if restype == "share" and self.command == "PUT":
                STATE.shares.setdefault(key, {"": {"data": None, "modified": self.date_header()}})
                return self.reply(201, "", "text/plain")
            files = STATE.shares.get(key)
            if files is None:
                return self.reply(404, "<Error><Code>ShareNotFound</Code></Error>", "application/xml", {"x-ms-error-code": "ShareNotFound"})
            if restype == "directory" and comp == "list":
                if path not in files or files[path]["data"] is not None:
                    return self.reply(404, "<Error><Code>ResourceNotFound</Code></Error>", "application/xml", {"x-ms-error-code": "ResourceNotFound"})
                prefix = path + "/" if path else ""
                entries = ""
                for p, e in sorted(files.items()):
                    if p and p.startswith(prefix) and "/" not in p[len(prefix):] and p != path:
                        tag = "Directory" if e["data"] is None else "File"
                        size = "" if e["data"] is None else "<Content-Length>%d</Content-Length>" % len(e["data"])
                        entries += "<%s><Name>%s</Name><Properties>%s<LastModified>%s</LastModified></Properties></%s>" % (
                            tag, escape_xml(p[len(prefix):]), size, e["modified"], tag)
                return self.reply(200, '<?xml version="1.0" encoding="utf-8"?><EnumerationResults><Entries>%s</Entries><NextMarker /></EnumerationResults>' % entries, "application/xml")
            if restype == "directory" and self.command == "PUT":
                files[path] = {"data": None, "modified": self.date_header()}
                return self.reply(201, "", "text/plain")
            if self.command == "PUT" and comp == "range":
                entry = files.get(path)
                start = int((self.headers.get("x-ms-range") or "bytes=0-0")[6:].split("-")[0])
                data = self.body()
                entry["data"] = entry["data"][:start] + data + entry["data"][start + len(data):]
                return self.reply(201, "", "text/plain")
            if self.command == "PUT":
                size = int(self.headers.get("x-ms-content-length") or 0)
                files[path] = {"data": bytes(size), "modified": self.date_header()}
                return self.reply(201, "", "text/plain")
            entry = files.get(path)
            if entry is None or entry["data"] is None:
                return self.reply(404, "<Error><Code>ResourceNotFound</Code><Message>The specified resource does not exist.</Message></Error>",
                                  "application/xml", {"x-ms-error-code": "ResourceNotFound"})
            return self.reply(200, entry["data"], "application/octet-stream")

    # ---- IBM Cloud Object Storage, S3 API in path style with an IAM bearer token (object PUT and
    #      GET, ListObjectsV2 with prefix and continuation-token); objects kept as Cloud Storage's
    def cos(self, route, query):
        if self.bearer() is None:
            self.body()
            return self.reply(403, "<Error><Code>AccessDenied</Code><Message>Access Denied</Message></Error>", "application/xml")
        bucket, _, name = unquote(route).lstrip("/").partition("/")
        with LOCK:
            if self.command == "PUT":
                self.put_object(bucket, name, self.body())
                return self.reply(200, "", "text/plain")
            objects = STATE.buckets.get(bucket)
            entry = (objects or {}).get(name)
            if objects is None or name and entry is None:
                code = "NoSuchBucket" if objects is None else "NoSuchKey"
                return self.reply(404, "<Error><Code>%s</Code><Message>%s/%s does not exist.</Message></Error>" % (code, bucket, name), "application/xml")
            if name:
                return self.reply(200, entry["data"], entry["type"])
            names = sorted(n for n in objects if n.startswith((query.get("prefix") or [""])[0]))
            start = int((query.get("continuation-token") or ["0"])[0])
            contents = "".join("<Contents><Key>%s</Key><LastModified>%s</LastModified><Size>%d</Size></Contents>" % (
                escape_xml(n), objects[n]["updated"], len(objects[n]["data"])) for n in names[start:start + 1000])
            more = "<NextContinuationToken>%d</NextContinuationToken>" % (start + 1000) if start + 1000 < len(names) else ""
            return self.reply(200, '<?xml version="1.0" encoding="UTF-8"?><ListBucketResult><Name>%s</Name><IsTruncated>%s</IsTruncated>%s%s</ListBucketResult>' % (
                escape_xml(bucket), "true" if more else "false", contents, more), "application/xml")

    def azure_authorized(self):
        auth = self.headers.get("Authorization") or ""
        if auth.startswith("SharedKey ") or auth.lower().startswith("bearer ") and self.bearer():
            return True
        return "sig=" in self.path

    @staticmethod
    def date_header():
        return time.strftime("%a, %d %b %Y %H:%M:%S GMT", time.gmtime())

    def put_object(self, bucket, name, data):
        objects = STATE.buckets.setdefault(bucket, {})
        created = objects[name]["created"] if name in objects else now_text()
        objects[name] = {"data": data, "updated": now_text(), "created": created,
                         "type": "application/octet-stream"}


def escape_xml(text):
    return text.replace("&", "&amp;").replace("<", "&lt;").replace(">", "&gt;")


def dechunk(data):
    out = b""
    while data:
        line, _, rest = data.partition(b"\r\n")
        size = int(line.split(b";")[0] or b"0", 16)
        if size == 0:
            break
        out += rest[:size]
        data = rest[size + 2:]
    return out


def make_tls_context():
    folder = tempfile.mkdtemp(prefix="cloudstub")
    key, cert = os.path.join(folder, "key.pem"), os.path.join(folder, "cert.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2",
                    "-subj", "/CN=cloud-stand-in", "-keyout", key, "-out", cert],
                   check=True, stdout=subprocess.DEVNULL, stderr=subprocess.DEVNULL)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    return context


def main():
    global STATE
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--client-id")
    parser.add_argument("--client-secret")
    parser.add_argument("--forward", action="append", default=[], help="HOSTSUFFIX=PORT")
    args = parser.parse_args()
    STATE = State(args.client_id, args.client_secret)
    for item in args.forward:
        suffix, _, port = item.partition("=")
        STATE.forwards.append((suffix, int(port)))
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    server.daemon_threads = True
    server.tls_context = make_tls_context()
    print("PORT %d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
