namespace HubSpotConnector
{
    /// <summary>
    /// What a handler runs in: its input values, named objects, the output rows it writes, and
    /// the requests it sends.
    /// </summary>
    internal interface IConnectionSettings
    {
        /// <summary>The (first) input value of the name.</summary>
        string GetProperty(string name);

        /// <summary>The input value of the name at the index.</summary>
        string GetProperty(string name, int index);

        /// <summary>How many input values the name has.</summary>
        int GetPropertyCount(string name);

        /// <summary>The named object ("connection", "query", "stream:content", ...).</summary>
        object GetObject(string name);

        void SetObject(string name, object value);

        /// <summary>The request options set as "opsettings".</summary>
        object GetRequestOptions();

        /// <summary>Sets a value of the current output row.</summary>
        void SetColumnValue(string name, string value);

        /// <summary>Pushes the current output row and starts a new one.</summary>
        void WriteRow();

        /// <summary>A new empty row.</summary>
        IResponse NewRow();

        /// <summary>The current output row.</summary>
        IResponse GetRow();

        /// <summary>Runs the executor with the request's settings and hands each row of the answer to the consumer.</summary>
        void ExecuteRequest(ConnectorBase2 executor, IResponse request, IPageConsumer consumer);

        /// <summary>As ExecuteRequest, with the row the executor starts writing to.</summary>
        void ExecuteRequest(ConnectorBase2 executor, IResponse request, IPageConsumer consumer, IResponse row);

        /// <summary>Runs the executor with the request's settings and returns the rows of the answer.</summary>
        IResponse[] ExecuteForRows(ConnectorBase2 executor, IResponse request, IResponse row);

        /// <summary>Runs another handler with the given input values, writing to the same output.</summary>
        void RunHandler(ConnectorBase2 handler, IResponse input);
    }
}
