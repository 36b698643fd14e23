namespace System.Data.CData.HubSpot
{
    /// <summary>
    /// What a schema or row transform of a sync is given (SyncTransformEventHandler).
    /// </summary>
    public class TransformEventArgs : EventArgs
    {
    }
}
