namespace HubSpotConnector
{
    /// <summary>
    /// Tells association tables from object tables by their table type.
    /// </summary>
    internal static class AssociationReader
    {
        public static bool IsAssociationTable(EvdeFen.Sql.TableInfo table) => table != null && StringUtil.EqualsIgnoreCase(table.GetExtraInfo("other:hubspottabletype"), "associations");
    }
}
