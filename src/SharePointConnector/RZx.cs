namespace SharePointConnector
{
    /// <summary>
    /// Value kind under which JsonBodyBuilder.h writes a value as a quoted JSON string.
    /// </summary>
    internal class RZx
    {
        public const int f = JsonValueWriters<JsonConstants>.imo;
    }
}
