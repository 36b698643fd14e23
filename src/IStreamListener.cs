using SharePointConnector;

/// <summary>
/// Follows the element path of a streaming parser (XmlStream, JsonStream): jWH when an element
/// starts, tB with its text when it ends. The path buffer is the parser's own, read at the call.
/// </summary>
internal interface IStreamListener
{
    void jWH(TextBuffer path);
    void tB(TextBuffer path, string value);
}
