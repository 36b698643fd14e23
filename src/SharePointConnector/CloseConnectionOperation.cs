namespace SharePointConnector
{
    /// <summary>
    /// The registered operation MELMETRO.EXCELADOOPS.CLOSECONNECTION: releases the workbook the
    /// session kept open for buffered changes (its "_excelFileHandle"), which saves them, then
    /// closes the session the context runs on (its "connection" object).
    /// </summary>
    internal class CloseConnectionOperation : ICommand
    {
        public void Execute(ConnectionContext context)
        {
            ConnectionContext2 connection = context.GetObject("connection") as ConnectionContext2;
            if (connection == null) return;
            string handle = connection.GetConnectionProperty("_excelFileHandle");
            if (!AttributeMatcher.IsNullOrEmpty(handle))
            {
                JsonNodeBuilder close = new JsonNodeBuilder();
                close.SetAttribute("handle", handle);
                context.ExecuteTransferProcedure(new CloseCommand(), close, null);
                connection.SetConnectionProperty("_excelFileHandle", "");
            }
            connection.Close();
        }
    }
}
