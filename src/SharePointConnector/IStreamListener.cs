namespace SharePointConnector
{
    /// <summary>
    /// Takes a response body as characters, piece by piece (dO), and is told when it has ended (jlz).
    /// The CSV, fixed-width, XML and JSON parsers implement it.
    /// </summary>
    internal interface IStreamListener
    {
        void dO(char[] buffer, int offset, int count);
        void jlz();
    }
}
