using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// One side of a comparison as ColumnMapper.ResolveComparison resolves it: Column the column (GetColumn gives it too),
    /// Text its name or single value, Values the values of a list.
    /// </summary>
    internal class ComparisonSide
    {
        public ColumnInfo Column;
        public string Text;
        public string[] Values = new string[0];

        public ColumnInfo GetColumn() => Column;
    }
}
