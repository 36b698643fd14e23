namespace SharePointConnector
{
    /// <summary>
    /// Values written for cells that are given no value of their own.
    /// </summary>
    internal static class ValueDefaults
    {
        /// <summary>The text of a cell with no value: empty, as the SQL commands write it.</summary>
        public static readonly string Text = "";
    }
}
