namespace SharePointConnector
{
    /// <summary>
    /// Takes a response body as characters, piece by piece (Write), and is told when it has ended (End).
    /// The CSV, fixed-width, XML and JSON parsers implement it.
    /// </summary>
    internal interface IStreamListener
    {
        void Write(char[] buffer, int offset, int count);
        void End();
    }
}
