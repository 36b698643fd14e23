namespace HubSpotConnector
{
    /// <summary>
    /// Checks an analytics query: t starts a check, i gives the position of a granularity (an
    /// error for one the API does not know), H(dimension index, dimension) takes the dimension and
    /// H(dimension index, granularity index, criteria) the criteria: a second drilldown needs a
    /// first, and drilldowns need a dimension.
    /// </summary>
    internal static class agX
    {
        private static readonly string[] Granularities = { "total", "daily", "weekly", "monthly", "summarize/daily", "summarize/weekly", "summarize/monthly" };

        [System.ThreadStatic]
        private static string dimension;

        public static void t() => dimension = null;

        public static int i(string granularity)
        {
            int index = System.Array.FindIndex(Granularities, g => StringUtil.EqualsIgnoreCase(g, granularity));
            if (index < 0) throw new ConnectorException("500", "The granularity " + granularity + " is not supported; use one of " + string.Join(", ", Granularities) + ".");
            return index;
        }

        public static void H(int dimensionIndex, string name) => dimension = dimensionIndex < 0 ? null : name;

        public static void H(int dimensionIndex, int granularityIndex, SchemaList<string> criteriaNames)
        {
            bool first = criteriaNames.Exists(n => StringUtil.EqualsIgnoreCase(n, "firstdrilldown")), second = criteriaNames.Exists(n => StringUtil.EqualsIgnoreCase(n, "seconddrilldown"));
            if (second && !first) throw new ConnectorException("500", "SecondDrilldown needs a FirstDrilldown.");
            if ((first || second) && StringUtil.IsNullOrEmpty(dimension)) throw new ConnectorException("500", "A drilldown needs a dimension.");
        }
    }
}
