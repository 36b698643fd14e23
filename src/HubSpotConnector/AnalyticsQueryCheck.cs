namespace HubSpotConnector
{
    /// <summary>
    /// Checks an analytics query: Reset starts a check, GetGranularityIndex gives the position of a granularity (an
    /// error for one the API does not know), SetDimension takes the dimension and
    /// CheckDrilldowns the criteria: a second drilldown needs a
    /// first, and drilldowns need a dimension.
    /// </summary>
    internal static class AnalyticsQueryCheck
    {
        private static readonly string[] Granularities = { "total", "daily", "weekly", "monthly", "summarize/daily", "summarize/weekly", "summarize/monthly" };

        [System.ThreadStatic]
        private static string dimension;

        public static void Reset() => dimension = null;

        public static int GetGranularityIndex(string granularity)
        {
            int index = System.Array.FindIndex(Granularities, g => StringUtil.EqualsIgnoreCase(g, granularity));
            if (index < 0) throw new ConnectorException("500", "The granularity " + granularity + " is not supported; use one of " + string.Join(", ", Granularities) + ".");
            return index;
        }

        public static void SetDimension(int dimensionIndex, string name) => dimension = dimensionIndex < 0 ? null : name;

        public static void CheckDrilldowns(int dimensionIndex, int granularityIndex, SchemaList<string> criteriaNames)
        {
            bool first = criteriaNames.Exists(n => StringUtil.EqualsIgnoreCase(n, "firstdrilldown")), second = criteriaNames.Exists(n => StringUtil.EqualsIgnoreCase(n, "seconddrilldown"));
            if (second && !first) throw new ConnectorException("500", "SecondDrilldown needs a FirstDrilldown.");
            if ((first || second) && StringUtil.IsNullOrEmpty(dimension)) throw new ConnectorException("500", "A drilldown needs a dimension.");
        }
    }
}
