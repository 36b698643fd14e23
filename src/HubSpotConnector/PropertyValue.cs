using EvdeFen.Sql;

namespace HubSpotConnector
{
    /// <summary>
    /// A value given for a column of a request: from a WHERE comparison or an INSERT/UPDATE.
    /// S is the value (C replaces it), j the column, v the column's name.
    /// </summary>
    internal class PropertyValue
    {
        private readonly string name;
        private string value;
        private readonly ComparisonType comparison;
        private readonly ColumnInfo column;

        public PropertyValue(string name, string value, ComparisonType comparison, ColumnInfo column)
        {
            this.name = name;
            this.value = value;
            this.comparison = comparison;
            this.column = column;
        }

        public string S() => value;

        public void C(string text) => value = text;

        public ColumnInfo j() => column;

        public string v() => column != null ? column.GetColumnName() : name;

        public ComparisonType GetComparison() => comparison;
    }
}
