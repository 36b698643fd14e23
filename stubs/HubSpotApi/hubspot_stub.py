#!/usr/bin/env python3
"""Stand-in for the CRM's REST API (v3, and of the legacy API the companies and owners), which can't be had here.

An HTTP server on 127.0.0.1 that answers the routes the connector in 005_HubSpotConnector calls:
objects (list with `after` paging and the `associations=` of each record, get, search with filter groups and sorts, create, update,
delete, batch create/update/archive), associations (types named in the singular or plural), properties, object schemas, file upload and
GDPR delete, and the OAuth authorise and token endpoints. Everything it is sent is kept in memory
and answered from. A fresh account has the standard objects with a few built-in properties and
no records. GET /_stub/state returns what it holds as JSON, for tests to look at.
The legacy API's companies (/companies/v2/companies: paged list with offset and limit, the recently
modified ones with offset, count and total, create, update and delete with {"properties": [{"name",
"value"}]}) and owners (/owners/v2/owners) answer from the same records as the v3 companies.

Requests need "Authorization: Bearer <token>" with a token it knows: the one given with --token
(all scopes) or one it issued at /oauth/v1/token (the scopes asked for at /oauth/authorize).
A missing or unknown token gets 401, a token without the object's scope 403, as the API does.
A search takes at most 3 filter groups of at most 3 filters (else 400).

Usage: hubspot_stub.py [--port N] [--token T] [--client-id ID --client-secret S]
Prints "PORT <n>" once it listens.
"""
import argparse, json, re, sys, threading, time, uuid
from email.parser import BytesParser
from email.policy import HTTP
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlparse

LOCK = threading.Lock()
BUILTIN = {
    "contacts": ["firstname", "lastname", "email", "phone"],
    "companies": ["name", "domain", "city"],
    "deals": ["dealname", "amount", "closedate"],
    "tickets": ["subject", "content"],
    "products": ["name", "price"],
    "line_items": ["name", "quantity"],
    "quotes": ["hs_title"],
    "tasks": ["hs_task_subject"], "notes": ["hs_note_body"], "calls": ["hs_call_title"],
    "emails": ["hs_email_subject"], "meetings": ["hs_meeting_title"],
    "feedback_submissions": ["hs_content"],
}
NOT_FOUND_AUTH = ("Authentication credentials not found. This API supports both API Key and OAuth 2.0 "
                  "authentication and you can find more details at https://developers.hubspot.com/docs/methods/auth/oauth-overview")


def plural(type_):  # an object type named in the singular ("company"), as the API takes it, by its plural name
    return next((n for n in BUILTIN if type_ in (n[:-1], n[:-3] + "y")), type_)


def now():
    return time.strftime("%Y-%m-%dT%H:%M:%S.000Z", time.gmtime())


class Account:
    def __init__(self, token, client_id, client_secret):
        self.next_id = 1
        self.objects = {name: {} for name in BUILTIN}
        self.properties = {name: [self.prop(p, p.capitalize(), "string", "string", builtin=True) for p in props]
                           for name, props in BUILTIN.items()}
        self.schemas = {}
        self.associations = []  # (from type, from id, to type, to id, type)
        self.files = {}
        self.tokens = {token: None} if token else {}  # token -> scopes (None: all)
        self.codes = {}
        self.refresh = {}
        self.client = (client_id, client_secret)
        self.requests = []

    def new_id(self):
        with LOCK:
            value = self.next_id
            self.next_id += 1
        return str(value)

    @staticmethod
    def prop(name, label, type_, field_type, builtin=False, **extra):
        value = {"name": name, "label": label, "type": type_, "fieldType": field_type, "description": "",
                 "groupName": extra.pop("groupName", "contactinformation"), "options": extra.pop("options", []),
                 "modificationMetadata": {"readOnlyValue": False}}
        if not builtin:
            value["createdUserId"] = "1"
        value.update(extra)
        return value


class ApiError(Exception):
    def __init__(self, status, message, category="VALIDATION_ERROR"):
        super().__init__(message)
        self.status, self.message, self.category = status, message, category


def matches(record, flt):
    prop, op, value = flt.get("propertyName"), flt.get("operator", "EQ"), flt.get("value")
    actual = record["id"] if prop in ("hs_object_id", "id") else record["properties"].get(prop)
    if op == "HAS_PROPERTY":
        return actual not in (None, "")
    if op == "NOT_HAS_PROPERTY":
        return actual in (None, "")
    if actual is None:
        return op == "NEQ"

    def key(v):
        try:
            return (0, float(v))
        except (TypeError, ValueError):
            return (1, str(v).lower())
    a, b = key(actual), key(value)
    return {"EQ": a == b, "NEQ": a != b, "GT": a > b, "GTE": a >= b, "LT": a < b, "LTE": a <= b}.get(op, False)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    account = None

    def log_message(self, *args):
        pass

    # ---- plumbing -------------------------------------------------------------------------
    def send_json(self, status, body):
        data = b"" if body is None else json.dumps(body).encode()
        self.send_response(status)
        if body is not None:
            self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        # One request a connection: a client never reuses a connection the stand-in may have left mid-body.
        self.send_header("Connection", "close")
        self.close_connection = True
        self.end_headers()
        self.wfile.write(data)

    def body_bytes(self):
        length = int(self.headers.get("Content-Length") or 0)
        return self.rfile.read(length) if length else b""

    def handle_any(self, method):
        url = urlparse(self.path)
        path, query = unquote(url.path).rstrip("/"), parse_qs(url.query)
        raw = self.body_bytes()
        acc = self.account
        acc.requests.append({"method": method, "path": path, "query": url.query,
                             "body": raw.decode("utf-8", "replace")[:20000]})
        try:
            if path == "/_stub/state":
                return self.send_json(200, {"objects": acc.objects, "properties": acc.properties,
                                            "schemas": acc.schemas, "files": {k: {kk: vv for kk, vv in v.items() if kk != "content"}
                                                                               for k, v in acc.files.items()},
                                            "associations": acc.associations, "requests": acc.requests})
            if path == "/oauth/authorize":
                return self.authorize(query)
            if path == "/oauth/v1/token" and method == "POST":
                return self.token(parse_qs(raw.decode()))
            self.check_auth(path, method)
            status, body = self.route(method, path, query, raw)
            self.send_json(status, body)
        except ApiError as e:
            self.send_json(e.status, {"status": "error", "message": e.message,
                                      "correlationId": str(uuid.uuid4()), "category": e.category})

    def do_GET(self): self.handle_any("GET")
    def do_POST(self): self.handle_any("POST")
    def do_PATCH(self): self.handle_any("PATCH")
    def do_DELETE(self): self.handle_any("DELETE")
    def do_PUT(self): self.handle_any("PUT")

    # ---- OAuth ----------------------------------------------------------------------------
    def authorize(self, query):
        client_id = (query.get("client_id") or [""])[0]
        if self.account.client[0] and client_id != self.account.client[0]:
            raise ApiError(400, "Invalid client_id.")
        code = uuid.uuid4().hex
        self.account.codes[code] = (query.get("scope") or [""])[0].split()
        redirect = (query.get("redirect_uri") or [""])[0]
        state = (query.get("state") or [""])[0]
        self.send_json(200, {"code": code, "redirect_uri": redirect, "state": state})

    def token(self, form):
        get = lambda k: (form.get(k) or [""])[0]
        if self.account.client[0] and (get("client_id"), get("client_secret")) != self.account.client:
            raise ApiError(400, "Invalid client credentials.", "BAD_CLIENT_ID")
        grant = get("grant_type")
        if grant == "authorization_code":
            if get("code") not in self.account.codes:
                raise ApiError(400, "Invalid authorization code.", "BAD_AUTH_CODE")
            scopes = self.account.codes.pop(get("code"))
        elif grant == "refresh_token":
            if get("refresh_token") not in self.account.refresh:
                raise ApiError(400, "Invalid refresh token.", "BAD_REFRESH_TOKEN")
            scopes = self.account.refresh[get("refresh_token")]
        else:
            raise ApiError(400, "Unsupported grant_type.")
        access, refresh = uuid.uuid4().hex, uuid.uuid4().hex
        self.account.tokens[access] = scopes or None
        self.account.refresh[refresh] = scopes
        self.send_json(200, {"access_token": access, "refresh_token": refresh, "expires_in": 1800, "token_type": "bearer"})

    def check_auth(self, path, method):
        header = self.headers.get("Authorization") or ""
        token = header[7:] if header.lower().startswith("bearer ") else None
        if token not in self.account.tokens:
            raise ApiError(401, NOT_FOUND_AUTH, "INVALID_AUTHENTICATION")
        scopes = self.account.tokens[token]
        m = re.match(r"/crm/v3/objects/([^/]+)", path)
        if scopes is not None and m:
            needed = "crm.objects.%s.%s" % (m.group(1), "read" if method == "GET" or path.endswith("/search") else "write")
            if needed not in scopes:
                raise ApiError(403, "This oauth-token (%s) does not have proper permissions! (requires any of [%s])"
                               % (token[:8], needed), "MISSING_SCOPES")

    # ---- routes ---------------------------------------------------------------------------
    def route(self, method, path, query, raw):
        body = json.loads(raw) if raw and "json" in (self.headers.get("Content-Type") or "") else None
        acc = self.account
        m = re.fullmatch(r"/crm/v3/objects/([^/]+)/batch/(create|update|archive|read)", path)
        if m and method == "POST":
            return self.batch(m.group(1), m.group(2), body or {})
        m = re.fullmatch(r"/crm/v3/objects/([^/]+)/search", path)
        if m and method == "POST":
            return self.search(m.group(1), body or {})
        m = re.fullmatch(r"/crm/v3/objects/([^/]+)/([^/]+)/associations/([^/]+)", path)
        if m and method == "GET":
            return 200, {"results": self.linked(m.group(1), m.group(2), m.group(3))}
        m = re.fullmatch(r"/crm/v3/objects/([^/]+)(?:/([^/]+))?", path)
        if m:
            return self.objects_route(method, m.group(1), m.group(2), query, body)
        m = re.fullmatch(r"/crm/v3/associations/([^/]+)/([^/]+)/batch/(create|archive)", path)
        if m and method == "POST":
            return self.associate(m.group(1), m.group(2), m.group(3), body or {})
        m = re.fullmatch(r"/crm/v3/associations/([^/]+)/([^/]+)/types", path)
        if m and method == "GET":
            return 200, {"results": [{"id": "1", "name": "%s_to_%s" % (m.group(1).rstrip("s"), m.group(2).rstrip("s"))}]}
        m = re.fullmatch(r"/crm/v3/properties/([^/]+)(?:/([^/]+))?", path)
        if m:
            return self.properties_route(method, m.group(1), m.group(2), body)
        m = re.fullmatch(r"/crm-object-schemas/v3/schemas(?:/([^/]+))?", path)
        if m:
            return self.schemas_route(method, m.group(1), body)
        if path.startswith("/companies/v2/companies") or path == "/owners/v2/owners":
            return self.legacy_route(method, path, query, body)
        if path == "/files/v3/files" and method == "POST":
            return self.upload(raw)
        m = re.fullmatch(r"/files/v3/files/([^/]+)/gdpr-delete", path)
        if m and method == "DELETE":
            if acc.files.pop(m.group(1), None) is None:
                raise ApiError(404, "File %s not found." % m.group(1), "OBJECT_NOT_FOUND")
            return 204, None
        raise ApiError(404, "No route for %s %s." % (method, path), "NOT_FOUND")

    def legacy_route(self, method, path, query, body):
        if path == "/owners/v2/owners":
            return 200, []
        companies = self.store("companies")
        out = lambda r: {"companyId": int(r["id"]), "properties": {k: {"value": v} for k, v in r["properties"].items()}}
        props = lambda b: {p["name"]: p["value"] for p in (b or {}).get("properties", [])}
        if path == "/companies/v2/companies/paged" and method == "GET":
            offset, limit = int((query.get("offset") or ["0"])[0]), min(int((query.get("limit") or ["100"])[0]), 250)
            records = list(companies.values())
            page = records[offset:offset + limit]
            return 200, {"companies": [out(r) for r in page], "has-more": offset + limit < len(records), "offset": offset + len(page)}
        if path == "/companies/v2/companies/recent/modified" and method == "GET":
            offset, count = int((query.get("offset") or ["0"])[0]), min(int((query.get("count") or ["100"])[0]), 100)
            records = list(companies.values())
            page = records[offset:offset + count]
            return 200, {"results": [out(r) for r in page], "hasMore": offset + count < len(records),
                         "offset": offset + len(page), "total": len(records)}
        if path == "/companies/v2/companies" and method == "POST":
            return 200, out(self.create("companies", props(body)))
        m = re.fullmatch(r"/companies/v2/companies/([^/]+)", path)
        if m and method == "PUT":
            return 200, out(self.update("companies", m.group(1), props(body)))
        if m and method == "DELETE":
            if companies.pop(m.group(1), None) is None:
                raise ApiError(404, "Company not found.", "OBJECT_NOT_FOUND")
            return 200, {"companyId": int(m.group(1)), "deleted": True}
        raise ApiError(404, "No route for %s %s." % (method, path), "NOT_FOUND")

    def store(self, type_):
        if type_ not in self.account.objects:
            if not any(s["name"] == type_ or s["fullyQualifiedName"] == type_ or s["objectTypeId"] == type_
                       for s in self.account.schemas.values()):
                raise ApiError(400, "Unable to infer object type from: %s" % type_)
            self.account.objects[type_] = {}
        return self.account.objects[type_]

    def check_properties(self, type_, props):
        props.pop("hs_object_id", None)
        known = {p["name"] for p in self.account.properties.get(type_, [])}
        unknown = [k for k in props if k not in known]
        if unknown:
            raise ApiError(400, "Property values were not valid: %s does not exist" % ", ".join(unknown))

    def record_out(self, record, wanted=None):
        props = dict(record["properties"])
        if wanted:
            props = {k: v for k, v in props.items() if k in wanted}
        props["hs_object_id"] = record["id"]
        props.setdefault("createdate", record["createdAt"])
        return {"id": record["id"], "properties": props, "createdAt": record["createdAt"],
                "updatedAt": record["updatedAt"], "archived": record["archived"]}

    def create(self, type_, props):
        self.check_properties(type_, props)
        rid, stamp = self.account.new_id(), now()
        record = {"id": rid, "properties": {k: (None if v is None else str(v)) for k, v in props.items()},
                  "createdAt": stamp, "updatedAt": stamp, "archived": False}
        self.store(type_)[rid] = record
        return record

    def update(self, type_, rid, props):
        record = self.store(type_).get(rid)
        if record is None:
            raise ApiError(404, "Object not found.  objectId are usually numeric.", "OBJECT_NOT_FOUND")
        self.check_properties(type_, props)
        record["properties"].update({k: (None if v is None else str(v)) for k, v in props.items()})
        record["updatedAt"] = now()
        return record

    def linked(self, from_type, from_id, to_type):
        return [{"id": a[3], "type": a[4]} for a in self.account.associations
                if a[0] == plural(from_type) and a[1] == from_id and a[2] == plural(to_type)]

    def objects_route(self, method, type_, rid, query, body):
        store = self.store(type_)
        wanted = ",".join(query.get("properties", [])).split(",") if query.get("properties") else None
        if method == "GET" and rid is None:
            limit = min(int((query.get("limit") or ["10"])[0]), 100)
            after = int((query.get("after") or ["0"])[0] or 0)
            archived = (query.get("archived") or ["false"])[0] == "true"
            records = [r for r in store.values() if r["archived"] == archived]
            page = records[after:after + limit]
            result = {"results": [self.record_out(r, wanted) for r in page]}
            for out in result["results"]:  # associations=<types>: the ids each record is associated with, by type
                for to_type in ",".join(query.get("associations", [])).split(","):
                    if to_type and self.linked(type_, out["id"], to_type):
                        out.setdefault("associations", {})[to_type] = {"results": self.linked(type_, out["id"], to_type)}
            if after + limit < len(records):
                result["paging"] = {"next": {"after": str(after + limit), "link": "?after=%d" % (after + limit)}}
            return 200, result
        if method == "GET":
            if rid not in store:
                raise ApiError(404, "Object not found.  objectId are usually numeric.", "OBJECT_NOT_FOUND")
            return 200, self.record_out(store[rid], wanted)
        if method == "POST" and rid is None:
            return 201, self.record_out(self.create(type_, (body or {}).get("properties", {})))
        if method == "PATCH" and rid:
            return 200, self.record_out(self.update(type_, rid, (body or {}).get("properties", {})))
        if method == "DELETE" and rid:
            if store.pop(rid, None) is None:
                raise ApiError(404, "Object not found.  objectId are usually numeric.", "OBJECT_NOT_FOUND")
            return 204, None
        raise ApiError(405, "Method %s not allowed." % method)

    def search(self, type_, body):
        groups = body.get("filterGroups") or []
        if len(groups) > 3 or any(len(g.get("filters") or []) > 3 for g in groups):
            raise ApiError(400, "There was a problem with the request: too many filters or filter groups (at most 3 of 3).")
        records = [r for r in self.store(type_).values() if not r["archived"]]
        if groups:
            records = [r for r in records if any(all(matches(r, f) for f in g.get("filters") or []) for g in groups)]
        for sort in reversed(body.get("sorts") or []):
            name = sort.get("propertyName")
            records.sort(key=lambda r: (r["properties"].get(name) is None, str(r["properties"].get(name) or "")),
                         reverse=sort.get("direction") == "DESCENDING")
        after = int(body.get("after") or 0)
        limit = min(int(body.get("limit") or 10), 100)
        page = records[after:after + limit]
        wanted = [p for p in body.get("properties") or [] if p]
        result = {"total": len(records), "results": [self.record_out(r, wanted or None) for r in page]}
        if after + limit < len(records):
            result["paging"] = {"next": {"after": str(after + limit)}}
        return 200, result

    def batch(self, type_, action, body):
        inputs = body.get("inputs") or []
        if len(inputs) > 100:
            raise ApiError(400, "Batch of %d inputs exceeds the limit of 100." % len(inputs))
        if action == "create":
            out = [self.record_out(self.create(type_, i.get("properties", {}))) for i in inputs]
        elif action == "update":
            missing = [i.get("id") for i in inputs if i.get("id") not in self.store(type_)]
            if missing:
                raise ApiError(400, "Could not update objects: %s not found." % ", ".join(str(m) for m in missing), "OBJECT_NOT_FOUND")
            out = [self.record_out(self.update(type_, i["id"], i.get("properties", {}))) for i in inputs]
        elif action == "archive":
            for i in inputs:
                record = self.store(type_).get(i.get("id"))
                if record is not None:
                    record["archived"] = True
            return 204, None
        else:
            out = [self.record_out(self.store(type_)[i["id"]]) for i in inputs if i.get("id") in self.store(type_)]
        return 201 if action == "create" else 200, {"status": "COMPLETE", "results": out,
                                                    "startedAt": now(), "completedAt": now()}

    def associate(self, from_type, to_type, action, body):
        results = []
        for i in body.get("inputs") or []:
            key = (plural(from_type), str(i["from"]["id"]), plural(to_type), str(i["to"]["id"]), i.get("type"))
            if action == "create":
                self.account.associations.append(key)
                results.append({"from": {"id": key[1]}, "to": [{"id": key[3], "type": key[4]}]})
            else:
                self.account.associations = [a for a in self.account.associations if a[:4] != key[:4]]
        if action == "archive":
            return 204, None
        return 201, {"status": "COMPLETE", "results": results}

    def properties_route(self, method, type_, name, body):
        self.store(type_)
        props = self.account.properties.setdefault(type_, [])
        if method == "GET" and name is None:
            return 200, {"results": props}
        existing = next((p for p in props if p["name"] == name), None)
        if method == "POST" and name is None:
            body = body or {}
            if any(p["name"] == body.get("name") for p in props):
                raise ApiError(409, "A property named %s already exists." % body.get("name"), "OBJECT_ALREADY_EXISTS")
            for field in ("name", "label", "type", "fieldType", "groupName"):
                if not body.get(field):
                    raise ApiError(400, "Property %s is required." % field)
            prop = self.account.prop(body["name"], body["label"], body["type"], body["fieldType"],
                                     **{k: v for k, v in body.items() if k not in ("name", "label", "type", "fieldType")})
            props.append(prop)
            return 201, prop
        if existing is None:
            raise ApiError(404, "Couldn't find a Property with the given name '%s'" % name, "OBJECT_NOT_FOUND")
        if method == "GET":
            return 200, existing
        if method == "PATCH":
            existing.update({k: v for k, v in (body or {}).items() if k != "name"})
            return 200, existing
        if method == "DELETE":
            props.remove(existing)
            return 204, None
        raise ApiError(405, "Method %s not allowed." % method)

    def schemas_route(self, method, sid, body):
        schemas = self.account.schemas
        if method == "GET" and sid is None:
            return 200, {"results": list(schemas.values())}
        if method == "POST" and sid is None:
            body = body or {}
            if not body.get("name") or not (body.get("labels") or {}).get("plural"):
                raise ApiError(400, "name and labels are required.")
            type_id = "2-%d" % (100 + len(schemas))
            fqn = "p_%s" % body["name"]
            schema = {"id": type_id, "objectTypeId": type_id, "name": body["name"], "fullyQualifiedName": fqn,
                      "labels": body["labels"], "primaryDisplayProperty": body.get("primaryDisplayProperty"),
                      "requiredProperties": body.get("requiredProperties", []),
                      "searchableProperties": body.get("searchableProperties", []),
                      "associations": [{"id": str(i), "name": "%s_to_%s" % (body["name"], a), "fromObjectTypeId": type_id,
                                        "toObjectTypeId": a} for i, a in enumerate(body.get("associatedObjects", []))],
                      "createdAt": now()}
            schemas[type_id] = schema
            self.account.objects[fqn] = {}
            self.account.properties[fqn] = [self.account.prop(p["name"], p.get("label", p["name"]), p.get("type", "string"),
                                                              p.get("fieldType", "text")) for p in body.get("properties", [])]
            return 201, schema
        schema = next((s for s in schemas.values() if sid in (s["id"], s["name"], s["fullyQualifiedName"])), None)
        if schema is None:
            raise ApiError(404, "Object schema %s not found." % sid, "OBJECT_NOT_FOUND")
        if method == "GET":
            return 200, schema
        if method == "PATCH":
            schema.update({k: v for k, v in (body or {}).items() if k in ("labels", "primaryDisplayProperty",
                                                                          "requiredProperties", "searchableProperties",
                                                                          "secondaryDisplayProperties", "restorable")})
            return 200, schema
        if method == "DELETE":
            del schemas[schema["id"]]
            self.account.objects.pop(schema["fullyQualifiedName"], None)
            return 204, None
        raise ApiError(405, "Method %s not allowed." % method)

    def upload(self, raw):
        message = BytesParser(policy=HTTP).parsebytes(
            b"Content-Type: " + (self.headers.get("Content-Type") or "").encode() + b"\r\n\r\n" + raw)
        fields, file_name, content = {}, None, None
        for part in message.iter_parts() if message.is_multipart() else []:
            name = part.get_param("name", header="content-disposition")
            if part.get_filename():
                file_name, content = part.get_filename(), part.get_payload(decode=True)
            else:
                fields[name] = part.get_payload(decode=True).decode()
        if file_name is None:
            raise ApiError(400, "A file is required.")
        options = json.loads(fields.get("options") or "{}")
        if not options.get("access"):
            raise ApiError(400, "options.access is required.")
        fid = self.account.new_id()
        self.account.files[fid] = {"id": fid, "name": file_name, "size": len(content), "folderPath": fields.get("folderPath"),
                                   "folderId": fields.get("folderId"), "access": options["access"], "content": content}
        return 201, {"id": fid, "name": file_name, "size": len(content), "access": options["access"]}


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--token", default="")
    parser.add_argument("--client-id", default="")
    parser.add_argument("--client-secret", default="")
    args = parser.parse_args()
    Handler.account = Account(args.token, args.client_id, args.client_secret)
    server = ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("PORT %d" % server.server_address[1], flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
