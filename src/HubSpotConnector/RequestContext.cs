using System;
using System.Collections;
using System.Collections.Generic;

namespace HubSpotConnector
{
    /// <summary>
    /// The settings a handler runs in. The top context collects the output rows; a context made
    /// for a request hands the rows it pushes to the request's consumer instead.
    /// </summary>
    internal class RequestContext : IConnectionSettings
    {
        private readonly IResponse input;
        private readonly Hashtable objects;
        private readonly Action<IResponse> sink;
        /// <summary>
        /// The row being built. WriteRow hands it to the sink and starts a new one.
        /// </summary>
        private IResponse current = new Response();

        public RequestContext(IResponse input, Hashtable objects, Action<IResponse> sink)
        {
            this.input = input;
            this.objects = objects;
            this.sink = sink;
        }

        /// <summary>A top context whose output rows go to the list.</summary>
        public RequestContext(IResponse input, Hashtable objects, List<IResponse> output) : this(input, objects, output.Add)
        {
        }

        public string GetProperty(string name) => input.GetValue(name);

        public string GetProperty(string name, int index) => input.GetIndexedValue(name, index);

        public int GetPropertyCount(string name) => input.GetValueCount(name);

        /// <summary>The named object; "input" is this context's own input row.</summary>
        public object GetObject(string name) => name == "input" ? input : objects[name];

        public void SetObject(string name, object value) => objects[name] = value;

        /// <summary>
        /// A stored "opsettings" object wins. Otherwise a new request is made on each call,
        /// carrying the stored connection.
        /// </summary>
        public object GetRequestOptions() => objects["opsettings"] ?? new HttpClientRequest { Connection = objects["connection"] as EvdeFen.Sql.IDataConnection };

        public void SetColumnValue(string name, string value) => current.SetValue(name, value);

        public void WriteRow()
        {
            // The sink keeps this very object, so it must be replaced rather than cleared for
            // reuse.
            sink(current);
            current = new Response();
        }

        public IResponse NewRow() => new Response();

        public IResponse GetRow() => current;

        public void ExecuteRequest(ConnectorBase2 executor, IResponse request, IPageConsumer consumer)
        {
            // The child shares the objects table, so objects it sets are seen by this context
            // afterwards.
            executor.Execute(new RequestContext(request, objects, consumer.HandleResponse));
        }

        public void ExecuteRequest(ConnectorBase2 executor, IResponse request, IPageConsumer consumer, IResponse row)
        {
            RequestContext context = new RequestContext(request, objects, consumer.HandleResponse);
            // The child starts from the given row, so values already set on it carry into the
            // first row the request writes.
            context.current = row ?? new Response();
            executor.Execute(context);
        }

        public IResponse[] ExecuteForRows(ConnectorBase2 executor, IResponse request, IResponse row)
        {
            List<IResponse> rows = new List<IResponse>();
            // Rows are collected into the list and returned instead of going to a consumer.
            RequestContext context = new RequestContext(request, objects, rows);
            context.current = row ?? new Response();
            executor.Execute(context);
            return rows.ToArray();
        }

        public void RunHandler(ConnectorBase2 handler, IResponse request)
        {
            // The handler reads another input but writes to this context's sink.
            handler.Execute(new RequestContext(request, objects, sink));
        }
    }
}
