namespace HubSpotConnector
{
    /// <summary>
    /// Walks the keys of a table: HasMoreElements tells whether a key is left, NextElement takes it.
    /// </summary>
    public interface IKeyEnumerator
    {
        bool HasMoreElements();

        object NextElement();
    }
}
