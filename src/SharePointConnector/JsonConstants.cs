namespace SharePointConnector
{
    /// <summary>
    /// JSON names the JSON readers and writers share: A stands for an empty property name inside
    /// an object, so that it still forms a path segment.
    /// </summary>
    internal class JsonConstants
    {
        public static string A
        {
            get { return "_"; }
        }
    }
}
