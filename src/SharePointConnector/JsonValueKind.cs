namespace SharePointConnector
{
    /// <summary>
    /// Value kind under which JsonBodyBuilder.h writes a value as a quoted JSON string.
    /// </summary>
    internal class JsonValueKind
    {
        public const int String = JsonValueWriters<JsonConstants>.String;
    }
}
