namespace SharePointConnector
{
    /// <summary>
    /// The random-number component CryptoHelper keeps; nothing reads from it.
    /// </summary>
    internal class RandomSource
    {
    }
}
