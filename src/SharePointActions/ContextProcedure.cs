using SharePointConnector;

namespace SharePointActions
{
    /// <summary>
    /// Runs an action in a ConnectionContext, the context the provider's operations run in:
    /// inputs come from the context's input record, the connection's settings from its ConnProps,
    /// and each output row goes out through the context's PushRecord. The row being built is kept here
    /// until the action completes it or the action ends.
    /// </summary>
    internal class ContextProcedure : IDataProcedure, IProcedureExecutor, IFileService
    {
        private readonly ConnectionContext context;
        private ValueTable output = new ValueTable();

        public ContextProcedure(ConnectionContext context)
        {
            this.context = context;
        }

        /// <summary>
        /// Runs an action as a registered operation: in the context, with the row it left
        /// unfinished sent out after it.
        /// </summary>
        public static void Run(IAction action, ConnectionContext context)
        {
            ContextProcedure procedure = new ContextProcedure(context);
            action.Execute(procedure);
            if (!procedure.output.IsEmpty())
            {
                procedure.ResultTableComplete();
            }
        }

        public string GetParameterString(string name)
        {
            return context.GetInput(name);
        }

        public string GetParameterString(string name, int index)
        {
            return context.cd(name, index);
        }

        public int GetParameterCount(string name)
        {
            return context.GetCount(name);
        }

        /// <summary>
        /// "connection" is the context's SharePointConnection, made from the connection's
        /// settings the first time it is asked for.
        /// </summary>
        public object GetParameter(string name)
        {
            object value = context.GetObject(name);
            if (value == null && Utils.EqualsIgnoreCase(name, "connection"))
            {
                ValueTable settings = new ValueTable();
                Copy(context.ConnProps(), settings);
                value = new SharePointConnection(settings);
                context.SetObject("connection", value);
            }
            return value;
        }

        public IDataTable GetParameters()
        {
            ValueTable parameters = new ValueTable();
            Copy(context.GetInput(), parameters);
            return parameters;
        }

        public void SetParameter(string name, string value)
        {
            output.Put(name, value);
        }

        public IDataTable GetOutputTable()
        {
            return output;
        }

        public void ResultTableComplete()
        {
            JsonNodeBuilder record = context.GetOutput();
            foreach (string name in output.GetColumnNames())
            {
                for (int index = 0; index < output.GetValueCount(name); index++)
                {
                    record.dS(name, output.GetValue(name, index), index);
                }
            }
            context.PushRecord();
            output = new ValueTable();
        }

        public IDataTable CreateTable()
        {
            return new ValueTable();
        }

        public void LogInfo(string message, string detail)
        {
            context.AddMessage(message, detail);
        }

        /// <summary>
        /// "file.service" is this procedure when the context holds none.
        /// </summary>
        public object GetService(string name)
        {
            object service = context.GetObject(name);
            return service == null && Utils.EqualsIgnoreCase(name, "file.service") ? this : service;
        }

        public string GetFileName(string path)
        {
            return AttributeMatcher.GetFileName(path);
        }

        /// <summary>
        /// Runs the action on a context whose input is the table, with this context's
        /// connection; its rows become rows of this context.
        /// </summary>
        public void ExecuteProcedure(IAction action, IDataTable parameters)
        {
            JsonNodeBuilder input = new JsonNodeBuilder();
            foreach (string name in parameters.GetColumnNames())
            {
                for (int index = 0; index < parameters.GetValueCount(name); index++)
                {
                    input.dS(name, parameters.GetValue(name, index), index);
                }
            }
            ConnectionContext child = new ConnectionContext(input);
            child.SetConnProps(context.ConnProps());
            child.SetObject("connection", GetParameter("connection"));
            Run(action, child);
            foreach (JsonNodeBuilder record in child.GetRecords())
            {
                context.GetOutput().Reset(record);
                context.PushRecord();
            }
        }

        private static void Copy(JsonNodeBuilder record, ValueTable table)
        {
            foreach (string name in record.GetNames())
            {
                for (int index = 0; index < record.GetCount(name); index++)
                {
                    table.AddValue(name, record.GetValueAt(name, index), index);
                }
            }
        }
    }
}
