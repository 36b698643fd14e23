namespace SharePointConnector
{
    /// <summary>
    /// Receives the records JsonRowParser reads: E for each row, L for each object outside the rows.
    /// </summary>
    internal interface JsonRowHandler
    {
        void E(ConnectionContext record);
        void L(ConnectionContext record);
    }
}
