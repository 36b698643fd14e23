namespace SharePointActions
{
    /// <summary>
    /// Deletes a list; ClassCreateList runs it to take back a list whose set-up failed.
    /// </summary>
    internal class ClassDeleteList : IAction
    {
        public void Execute(IDataProcedure proc)
        {
            SPListsClient sp = new SPListsClient(this);
            SPHelper.LoadConnection(proc, sp);
            SPHelper.VerifyNotEmpty("list", proc);
            try
            {
                sp.DeleteList(proc.GetParameterString("list"));
            }
            catch (EvdeFenSharePointException e)
            {
                SPHelper.LogException(proc, sp, e);
                SPHelper.WarnOrRaise(proc, e);
            }
            SPHelper.LogStatementEvent(proc, sp);
            proc.SetParameter("result", "true");
        }

        public string GetActionID()
        {
            return "";
        }
    }
}
