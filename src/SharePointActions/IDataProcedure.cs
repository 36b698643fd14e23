namespace SharePointActions
{
    /// <summary>
    /// The procedure an action runs in: named (possibly multi-valued) inputs, the output row being
    /// built, logging and services. SharePointConnector.ActionContext is this contract under its
    /// own names (GetInput, SetOutput, GetOutput, PushRecord, AddMessage, GetObject).
    /// </summary>
    internal interface IDataProcedure
    {
        string GetParameterString(string name);

        string GetParameterString(string name, int index);

        int GetParameterCount(string name);

        object GetParameter(string name);

        IDataTable GetParameters();

        void SetParameter(string name, string value);

        IDataTable GetOutputTable();

        void ResultTableComplete();

        IDataTable CreateTable();

        void LogInfo(string message, string detail);

        object GetService(string name);
    }
}
