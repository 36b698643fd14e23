namespace HubSpotConnector
{
    /// <summary>
    /// Columns by position: Get gives the one at the index.
    /// </summary>
    internal interface IndexedColumns<T>
    {
        T Get(int index);
    }
}
