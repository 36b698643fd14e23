namespace SharePointConnector
{
    /// <summary>
    /// Marker of a transfer component's listener that EventSinkBase also is; no component of this
    /// provider raises events through it.
    /// </summary>
    internal interface AED
    {
    }
}
