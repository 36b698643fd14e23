namespace HubSpotConnector
{
    /// <summary>
    /// The HTTP status of the last answer the current thread received.
    /// </summary>
    internal static class HttpContext
    {
        [System.ThreadStatic]
        private static int status;

        public static int G() => status;

        internal static void Set(int value) => status = value;
    }
}
