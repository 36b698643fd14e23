namespace SharePointActions
{
    /// <summary>
    /// Runs another action as a child procedure whose inputs are the given table.
    /// </summary>
    internal interface IProcedureExecutor
    {
        void ExecuteProcedure(IAction action, IDataTable parameters);
    }
}
