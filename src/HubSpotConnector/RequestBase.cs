using System;
using System.Collections;
using System.Linq;

namespace HubSpotConnector
{
    /// <summary>
    /// Sends the request its settings describe (url, requesttype, postdata) and hands each row of
    /// the JSON answer on: the node at repeatelement (or repeatElementXpath, default /json; of a
    /// list of paths the first that is an array, else the first) gives one row per array item,
    /// one row for an object, and for a single value the row of the object holding it; the paths
    /// below it add their values to the row. Nested names are joined with dots ("labels.plural",
    /// "associations.0.name"). A path below ending in /associations (the associations= of a list,
    /// by object type) gives a row per associated object instead, as does the answer of a
    /// generalAssociationsSelect; such a row holds AssociationId and Type (the object type), and the pair's
    /// ids as from.id and to.id (the insert paths of the pair tables' columns).
    /// Errors and empty answers go to HandleError.
    /// </summary>
    internal class RequestBase : ConnectorBase2
    {
        /// <summary>The settings of the request.</summary>
        protected IConnectionSettings M;
        private string method = "GET";
        private string url;
        /// <summary>The multipart form of an upload.</summary>
        public HttpRequestSender dhi;

        public RequestBase()
        {
        }

        public RequestBase(IConnectionSettings c)
        {
            M = c;
        }

        public virtual IHttpRequest CreateHttpRequest() => new HttpRequest2(M, false);

        public virtual void SetMethod(string c) => method = c;

        /// <summary>Raises the error; an empty answer (no error) gives no rows.</summary>
        public virtual void HandleError(Exception c)
        {
            if (c == null) return;
            throw c is ConnectorException ? c : new ConnectorException(c.Message, c);
        }

        public void Execute(IConnectionSettings d)
        {
            M = d;
            SetMethod(StringUtil.Coalesce(d.GetProperty("requesttype"), "GET"));
            string text;
            try
            {
                text = CreateHttpRequest().Send(method, d.GetProperty("url"), d.GetProperty("postdata"));
            }
            catch (Exception e)
            {
                HandleError(e);
                return;
            }
            if (StringUtil.IsNullOrEmpty(text))
            {
                HandleError(null);
                return;
            }
            WriteRows(text, StringUtil.Coalesce(d.GetProperty("repeatelement"), StringUtil.Coalesce(d.GetProperty("repeatElementXpath"), "/json")));
        }

        /// <summary>Starts a multipart POST to the URL; the fields go into dhi.</summary>
        public void b(string contentType, string target)
        {
            url = target;
            dhi = new HttpRequestSender();
        }

        /// <summary>Sends the multipart form and returns the answer's text; the name is the operation's, for errors.</summary>
        public string Tl(string operation)
        {
            SetMethod("POST");
            try
            {
                HttpRequest2 request = CreateHttpRequest() as HttpRequest2 ?? new HttpRequest2(M, false);
                return request.Send("POST", url, dhi.Body(), dhi.ContentType);
            }
            catch (ConnectorException e)
            {
                throw new ConnectorException(e.GetCode(), operation + " failed: " + e.v());
            }
        }

        private void WriteRows(string text, string repeat)
        {
            object root = k.Parse(text);
            string[] paths = StringUtil.SplitList(repeat, true, ',');
            string path = paths.FirstOrDefault(p => k.Select(root, p) is IList) ?? (paths.Length > 0 ? paths[0] : "/json");
            object node = k.Select(root, path);
            if (node == null || node is string || node is k.JsonLiteral)
            {
                int slash = path.TrimEnd('/').LastIndexOf('/');
                node = slash > 0 ? k.Select(root, path.Substring(0, slash)) : root;
            }
            IList items = node as IList ?? new object[] { node };
            string links = paths.FirstOrDefault(p => p.StartsWith(path + "/") && p.EndsWith("/associations"));
            if (StringUtil.ParseBool(M.GetProperty("generalAssociationsSelect"), false))
            {
                k.JsonObject record = new k.JsonObject();
                record.Set("id", M.GetProperty("generalAssociationsSelectID"));
                foreach (object link in k.Select(root, "/json/results") as IList ?? new object[0]) WriteRow(root, record, paths, path, link, M.GetProperty("generalAssociationsSelectType"));
                return;
            }
            foreach (object item in items)
            {
                if (links == null) WriteRow(root, item, paths, path, null, null);
                else foreach (var type in k.Select(item, links.Substring(path.Length)) as k.JsonObject ?? new k.JsonObject())
                    foreach (object link in k.Select(type.Value, "/results") as IList ?? new object[0]) WriteRow(root, item, paths, path, link, type.Key);
            }
        }

        /// <summary>Writes the item's row; an associated object (link) adds its AssociationId and Type (its object type), and from.id and to.id.</summary>
        private void WriteRow(object root, object item, string[] paths, string path, object link, string type)
        {
            IResponse row = M.GetRow();
            Flatten(item, item is k.JsonObject ? "" : "value.", row);
            foreach (string nested in paths)
            {
                if (nested.StartsWith(path + "/")) Flatten(k.Select(item, nested.Substring(path.Length)), "", row);
            }
            if (link != null)
            {
                row.SetValue("AssociationId", Text(k.Select(link, "/id")));
                row.SetValue("Type", type);
                row.SetValue("from.id", Text(k.Select(item, "/id")));
                row.SetValue("to.id", Text(k.Select(link, "/id")));
            }
            for (int i = 0; i < M.GetPropertyCount("staticxpaths"); i++)
                row.SetValue(M.GetProperty("staticnames", i), Text(k.Select(root, M.GetProperty("staticxpaths", i))));
            M.WriteRow();
        }

        private static void Flatten(object node, string name, IResponse row)
        {
            if (node == null && name.Length == 0) return;
            if (node is k.JsonObject)
            {
                foreach (var member in (k.JsonObject)node) Flatten(member.Value, name + member.Key + ".", row);
            }
            else if (node is IList)
            {
                IList list = (IList)node;
                for (int i = 0; i < list.Count; i++) Flatten(list[i], name + i + ".", row);
            }
            else
            {
                row.SetValue(name.TrimEnd('.'), Text(node));
            }
        }

        private static string Text(object node) => node == null ? null : node is string ? (string)node : node.ToString();
    }
}
