namespace SharePointActions
{
    /// <summary>
    /// Called by a client for each result row it has put into the procedure's output table.
    /// </summary>
    internal interface IResultWriter
    {
        void Write(IDataProcedure proc);
    }
}
