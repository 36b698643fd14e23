namespace SharePointActions
{
    /// <summary>
    /// A SharePoint action run as a stored procedure: it reads its inputs from the procedure and
    /// writes its outputs back to it.
    /// </summary>
    internal interface IAction
    {
        void Execute(IDataProcedure proc);

        string GetActionID();
    }
}
