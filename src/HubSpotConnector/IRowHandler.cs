namespace HubSpotConnector
{
    /// <summary>Takes each value RowWriter reads, at the path RowWriter holds for it.</summary>
    internal interface IRowHandler
    {
        void HandleProperty(string s);
    }
}
