namespace SharePointConnector
{
    /// <summary>
    /// Makes the records (JsonNodeBuilder) the operations pass around.
    /// </summary>
    internal static class JsonObjectFactory
    {
        public static JsonNodeBuilder Create()
        {
            return new JsonNodeBuilder();
        }

        public static JsonNodeBuilder T() { return Create(); }

        /// <summary>A copy of a record (null stays null).</summary>
        public static JsonNodeBuilder Copy(JsonNodeBuilder source)
        {
            return source == null ? null : source.Clone();
        }
    }
}
