namespace HubSpotConnector
{
    /// <summary>Takes the blocks of an answer's body as HttpRequestSender reads them (axis 1: the body).</summary>
    internal interface IHttpHandler
    {
        void OnBlockReceived(int axis, long pos, int size, byte[] val);
    }
}
