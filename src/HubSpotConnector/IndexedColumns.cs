namespace HubSpotConnector
{
    /// <summary>
    /// Columns by position: P gives the one at the index.
    /// </summary>
    internal interface IndexedColumns<T>
    {
        T P(int index);
    }
}
