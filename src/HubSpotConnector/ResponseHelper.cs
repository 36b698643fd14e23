namespace HubSpotConnector
{
    /// <summary>
    /// Row helpers of the request executors.
    /// </summary>
    internal static class ResponseHelper
    {
        /// <summary>Tells the settings how many rows the operation changed (the named object "@affectedrows").</summary>
        public static void SetAffectedRows(IConnectionSettings settings, int rows) => settings.SetObject("@affectedrows", rows);

        /// <summary>Hands on the settings' current row as the given number of answer rows.</summary>
        public static void q(IConnectionSettings settings, int rows)
        {
            IResponse row = settings.GetRow();
            for (int i = 0; i < rows; i++)
            {
                if (i > 0)
                {
                    settings.GetRow().SetNames((System.Collections.Hashtable)row.GetNames().Clone());
                    settings.GetRow().SetValues((System.Collections.ArrayList)row.GetValues().Clone());
                }
                settings.WriteRow();
            }
        }
    }
}
