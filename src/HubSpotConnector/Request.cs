namespace HubSpotConnector
{
    /// <summary>
    /// A request an IRequestHandler handles.
    /// </summary>
    internal sealed class Request
    {
    }
}
