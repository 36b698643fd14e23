namespace HubSpotConnector
{
    /// <summary>
    /// Walks the keys of a table: wI (HasMoreElements) tells whether a key is left, wc (NextElement) takes it.
    /// </summary>
    public interface IKeyEnumerator
    {
        bool wI();

        object wc();

        bool HasMoreElements();

        object NextElement();
    }
}
