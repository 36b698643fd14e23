using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// One side of a comparison as ColumnMapper.p resolves it: buu the column (Xh gives it too),
    /// j its name or single value, S the values of a list.
    /// </summary>
    internal class fc
    {
        public ColumnInfo buu;
        public string j;
        public string[] S = new string[0];

        public ColumnInfo Xh() => buu;
    }
}
